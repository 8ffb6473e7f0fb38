/*
 * Wraps a catalog number as a system name, a number string and a partial flag, and converts
 * between the metadata, music database and broker API forms. Text output goes through the metadata
 * form, so `ToString` formats exactly as that type does.
 */
using System.Diagnostics.CodeAnalysis;
using Base;
using MsgMetadata = Eldelin.Msg.Metadata;
using Zalsabex.Broker.Api;
using Zalsabex.Logging;

namespace Zalsabex.Broker.Music
{
	public struct CatalogNumberData
	{
		public string SystemName;
		public string Number;
		public bool IsPartial;

		public override string ToString()
		{
			return ToCatalogNumber().ToString();
		}

		public CatalogNumberData(Zalsabex.Metadata.CatalogNumber num)
		{
			SystemName = num.SystemName;
			Number = num.Number;
			IsPartial = num.IsPartial;
		}

		public CatalogNumberData(MusicDb.CatalogNumber num)
		{
			SystemName = num.SystemName;
			Number = num.Number;
			// The database value is nullable, and a missing flag counts as not partial.
			IsPartial = num.IsPartial ?? false;
		}

		public CatalogNumberData(string systemname, string number, bool is_partial)
		{
			SystemName = systemname;
			Number = number;
			IsPartial = is_partial;
		}

		public Zalsabex.Metadata.CatalogNumber ToCatalogNumber()
		{
			// The two trailing arguments are always passed as -1 here.
			return new Zalsabex.Metadata.CatalogNumber(SystemName, Number, IsPartial, -1, -1);
		}

		public Zalsabex.Broker.Api.CatalogNumber ToApi()
		{
			return new Zalsabex.Broker.Api.CatalogNumber() {
				SystemName = SystemName,
				Number = Number,
				IsPartial = IsPartial
			};
		}
	}
}
