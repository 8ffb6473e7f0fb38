/*
 * Holds a work's instrumentation as two arrays of elements, a summary and a detail list. Each can
 * be built from music database records, read from a byte buffer, or written to a stream. Reading
 * uses a shared `pos` cursor that each field read moves forward, so elements are decoded in
 * sequence from one buffer. The reader and writer must use the same field order, or later fields
 * are misread. `ToApi` converts the stored arrays into broker API objects.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Base;
using MsgMetadata = Eldelin.Msg.Metadata;
using Zalsabex.Broker.Api;
using Zalsabex.Logging;
using Utils = Base.Utils;

namespace Zalsabex.Broker.Music
{
	public class InstrumentationElementData
	{
		public InstrumentationElementData(MusicDb.InstrumentationElement data)
		{
			// The database holds the type as text, and it is parsed into the enum here.
			Type = Utils.Parse<InstrumentationElementType>(data.Type);
			Name = data.Name;
			// A missing custom flag is treated as false.
			IsCustom = data.IsCustom ?? false;
			Count = data.Count;
		}

		public InstrumentationElementType Type { get; private set; }
		public string Name { get; internal set; }
		public bool IsCustom { get; private set; }
		public int? Count { get; private set; }


		public Zalsabex.Broker.Api.InstrumentationElement ToApi()
		{
			return new Zalsabex.Broker.Api.InstrumentationElement() {
				Type = Type,
				Name = Name,
				IsCustom = IsCustom,
				Count = Count,
			};
		}

		/// <summary>
		/// Reads fields in the order `WriteTo` writes them: the type as an integer, the name, the
		/// custom flag, then the optional count. `pos` ends just past this element.
		/// </summary>
		public InstrumentationElementData(byte[] r, ref int pos)
		{
			Type = (InstrumentationElementType)BinaryHelper.ReadInteger(r, ref pos);
			Name = BinaryHelper.ReadString(r, ref pos);
			IsCustom = BinaryHelper.ReadBoolean(r, ref pos);
			Count = BinaryHelper.ReadOptionalPositiveInteger(r, ref pos);
		}

		public void WriteTo(System.IO.Stream s)
		{
			BinaryHelper.WriteInteger((int)Type, s);
			BinaryHelper.WriteString(Name, s);
			BinaryHelper.WriteBoolean(IsCustom, s);
			BinaryHelper.WriteOptionalPositiveInteger(Count, s);
		}
	}

	public class InstrumentationData
	{
		public InstrumentationElementData[] Summary { get; private set; }
		public InstrumentationElementData[] Details { get; private set; }

		public InstrumentationData(MusicDb.Instrumentation data)
		{
			// Both lists are copied into arrays once. Later changes to the database objects do not
			// reach this instance.
			Summary = data.Summary.Select(x => new InstrumentationElementData(x)).ToArray();
			Details = data.Details.Select(x => new InstrumentationElementData(x)).ToArray();
		}

		/// <summary>
		/// The layout is a count followed by that many elements for the summary, then the same for
		/// the details. For example, 2 summary and 0 detail entries read as 2, element, element, 0.
		/// </summary>
		public InstrumentationData(byte[] r, ref int pos)
		{
			var count = BinaryHelper.ReadInteger(r, ref pos);
			Summary = new InstrumentationElementData[count];
			for (int i = 0; i < count; i++) {
				Summary[i] = new InstrumentationElementData(r, ref pos);
			}
			count = BinaryHelper.ReadInteger(r, ref pos);
			Details = new InstrumentationElementData[count];
			for (int i = 0; i < count; i++) {
				Details[i] = new InstrumentationElementData(r, ref pos);
			}
		}
		public void WriteTo(System.IO.Stream s)
		{
			BinaryHelper.WriteInteger(Summary.Length, s);
			foreach (var v in Summary) {
				v.WriteTo(s);
			}
			BinaryHelper.WriteInteger(Details.Length, s);
			foreach (var v in Details) {
				v.WriteTo(s);
			}
		}

		public Zalsabex.Broker.Api.Instrumentation ToApi()
		{
			return new Zalsabex.Broker.Api.Instrumentation() {
				Summary = Summary.Select(x => x.ToApi()).ToDataList(),
				Details = Details.Select(x => x.ToApi()).ToDataList(),
			};
		}
	}
}
