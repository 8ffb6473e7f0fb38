/*
 * Builds a flat record of one musical work and round-trips it through a versioned binary form. The
 * base layer is the metadata or, failing that, the local record's own metadata, and an optional
 * overlay of edits goes on top. The record also gets merge keys and a merge quality score.
 * WorkLiteData does the merging and the serialization. WorkData extends it by holding the source
 * objects, exposing parts and sections from metadata, and building, on demand, the same record
 * without the overlay. Classical fields are stored in the binary form only when at least one of
 * them holds a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using MusicDb;
using Eldelin.Msg.Metadata;

namespace Zalsabex.Broker.Music
{
	public class WorkData : WorkLiteData
	{
		private LocalWork _local;
		private Work _metadata;
		private WorkOverlay _overlay;
		private WorkData _basedata;

		public WorkData BaseData
		{
			// Built once from the same local and metadata with a null overlay and then cached, so
			// it shows the base values before any overlay edit.
			get { return _basedata ?? (_basedata = new WorkData(_local, _metadata, null)); }
		}

		public WorkOverlay Overlay
		{
			get { return _overlay; }
		}

		public LocalWork Local
		{
			get { return _local; }
		}

		public Work Metadata
		{
			get { return _metadata; }
		}

		public WorkData(LocalWork local, Work metadata, WorkOverlay overlay)
			: base(local, metadata, overlay)
		{
			_local = local;
			_metadata = metadata;
			_overlay = overlay;

			// Parts and sections come only from metadata; a work built from local metadata gets
			// empty lists, never null.
			if (metadata != null)
			{
				Parts = metadata.Parts;
				Sections = metadata.Sections;
			}
			else
			{
				Parts = Array.Empty<Part>();
				Sections = Array.Empty<Section>();
			}
		}

		public IList<Part> Parts { get; private set; }
		public IList<Section> Sections { get; private set; }
	}


	public class WorkLiteData
	{
		/// <summary>
		/// A null local is accepted when metadata is present, and the local layer then adds no
		/// timestamp. RemoveComposerIds starts empty so it is never null when the overlay has no
		/// composer edits.
		/// </summary>
		public WorkLiteData(LocalWork local, Work metadata, WorkOverlay overlay)
		{
			RemoveComposerIds = Array.Empty<long>();

			if (metadata != null)
			{
				// the base layer
				WorkId = TinySooid.Get(metadata.WorkId);
				ZalsabexWorkId = TinySooid.Get(metadata.ZalsabexWorkId);
				ComposerIds = metadata.ComposerIds.Select(x => TinySooid.Get(x)).ToArray();
				SourceWorkIds = metadata.SourceWorkIds.Select(x => TinySooid.Get(x)).ToArray();
				Timestamp = Math.Max(Timestamp, metadata.Timestamp ?? 0);
				Title = metadata.Title;
				Type = metadata.Type;
				Period = metadata.Period;
				CompositionStartDate = LoadHelper.ConvertOptionalDate(metadata.CompositionStartDate);
				CompositionEndDate = LoadHelper.ConvertOptionalDate(metadata.CompositionEndDate);
				// A work with metadata is identified, which alone makes _ComputeHasClassicalData
				// true and so gives it a MergeQuality of at least 3.
				IsIdentified = true;
				IsGloballyInteresting = metadata.IsGloballyInteresting ?? false;
				CatalogNumbers = CatalogNumberMunge.Munge(metadata.ComposerIds, metadata.Title, metadata.MainClassificationNumber, metadata.SecondaryClassificationNumber);
				LengthSeconds = metadata.LengthSeconds;
				MetadataContentHash = metadata.ContentHash ?? 0;
				Form = metadata.Form;
				Popularity = metadata.Popularity;
			}
			else if(local != null && local.LocalMetadata != null)
			{
				// The work id comes from the local record itself, not its metadata. Type, period,
				// dates, length, popularity and hash stay unset here.
				WorkId = TinySooid.Get(local.WorkId);
				Title = local.LocalMetadata.Title;
				ComposerIds = local.LocalMetadata.ComposerIds.Select(x => TinySooid.Get(x)).ToArray();
				SourceWorkIds = Array.Empty<long>();
				CatalogNumbers = CatalogNumberMunge.Munge(local.LocalMetadata.ComposerIds, local.LocalMetadata.Title, null, null);
			}
			else
			{
				throw new FormatException("Invalid MusicDb.LocalWork: base layer not found");
			}

			// Merge keys use the base title and base catalog numbers, because they are built
			// before the overlay is applied, and partial catalog numbers add no key. A number with
			// system X and number 12 gives the key C||X|12.
			var mergeKeys = new List<string>();
			mergeKeys.Add(Zalsabex.KeyNameHelper.DefaultWorkMergeKey(Title, null));
			foreach (var cn in CatalogNumbers)
				if (!cn.IsPartial)
					mergeKeys.Add("C||" + cn.SystemName + "|" + cn.Number);
			MergeKeys = mergeKeys.ToArray();

			if (local != null)
				Timestamp = Math.Max(Timestamp, local.Timestamp ?? 0);

			// the overlay layer
			if (overlay != null)
			{
				Timestamp = Math.Max(Timestamp, overlay.Timestamp ?? 0);
				// Each clear flag is checked before its replacement value, so an overlay that both
				// clears and sets a field ends with the set value.
				if (overlay.ClearBaseComposerIds ?? false)
					ComposerIds = Array.Empty<long>();
				// Removals apply to base and added ids alike, and duplicates are then dropped:
				// base [1,2], add [3,2] and remove [1] give [2,3]. The removal list is stored in
				// RemoveComposerIds only in this branch.
				if (overlay.AddComposerIds.Count + overlay.RemoveComposerIds.Count > 0)
				{
					var xs = overlay.AddComposerIds.Select(x => TinySooid.Get(x));
					var rms = overlay.RemoveComposerIds.Select(x => TinySooid.Get(x)).ToArray();
					RemoveComposerIds = rms;
					ComposerIds = ComposerIds.Concat(xs).Where(x => !rms.Contains(x)).Distinct().ToArray();
				}
				if (overlay.Title != null)
					Title = overlay.Title;
				if (overlay.ClearBaseType ?? false)
					Type = null;
				if (overlay.Type != null)
					Type = overlay.Type;
				if (overlay.ClearBasePeriod ?? false)
					Period = null;
				if (overlay.Period != null)
					Period = overlay.Period;
				if (overlay.ClearBaseForm ?? false)
					Form = null;
				if (overlay.Form != null)
					Form = overlay.Form;
				if (overlay.ClearBaseCompositionStartDate ?? false)
					CompositionStartDate = NullDateValue.Empty;
				if (overlay.CompositionStartDate != null)
					CompositionStartDate = overlay.CompositionStartDate.ToNullDateValue();
				if (overlay.ClearBaseCompositionEndDate ?? false)
					CompositionEndDate = NullDateValue.Empty;
				if (overlay.CompositionEndDate != null)
					CompositionEndDate = overlay.CompositionEndDate.ToNullDateValue();
				// Tags come only from the overlay; with no overlay they are an empty array.
				Tags = overlay.Tags.ToArray();
				if (overlay.ClearBaseCatalogNumbers ?? false)
					CatalogNumbers = Array.Empty<CatalogNumberData>();
				// Follows the same add, remove and dedupe order as composer ids; Contains and
				// Distinct rely on CatalogNumberData equality.
				if (overlay.AddCatalogNumbers.Count + overlay.RemoveCatalogNumbers.Count > 0)
				{
					var xs = overlay.AddCatalogNumbers.Select(x => new CatalogNumberData(x));
					var rms = overlay.RemoveCatalogNumbers.Select(x => new CatalogNumberData(x)).ToSet();
					CatalogNumbers = CatalogNumbers.Concat(xs).Where(x => !rms.Contains(x)).Distinct().ToArray();
				}
				if (overlay.ClearBaseInstrumentation ?? false)
					this.Instrumentation = null;
				if (overlay.Instrumentation != null)
					this.Instrumentation = new InstrumentationData(overlay.Instrumentation);
			}
			else
			{
				Tags = Array.Empty<string>();
			}

			// Runs after all layers so it sees overlay values. A null result leaves whatever
			// Instrumentation the overlay set, and any other result replaces it.
			var converted = InstrumentationMunge.GetInstrumentation(this);
			if (converted != null)
				this.Instrumentation = new InstrumentationData(converted);

			var hasClassicalData = _ComputeHasClassicalData();

			// Ranks the record from 6 down to 1. Being globally interesting outranks classical
			// data without source works: classical data, no source works and globally interesting
			// give 4, not 3.
			if (hasClassicalData && SourceWorkIds.Length > 0 && IsGloballyInteresting)
				MergeQuality = 6;
			else if (hasClassicalData && SourceWorkIds.Length > 0)
				MergeQuality = 5;
			else if (IsGloballyInteresting)
				MergeQuality = 4;
			else if (hasClassicalData)
				MergeQuality = 3;
			else if (SourceWorkIds.Length > 0)
				MergeQuality = 2;
			else
				MergeQuality = 1;
		}

		/// <summary>
		/// Mirrors ToByteBuffer field by field and rejects any version byte but
		/// BinaryFormatVersion. When the classical flag is false, those fields keep their defaults
		/// and CatalogNumbers becomes empty so it is never null.
		/// </summary>
		public WorkLiteData(ByteBuffer bb)
		{
			var data = bb.Data;
			var offset = 0;

			var version = BinaryHelper.ReadByte(data, ref offset);
			if (version != BinaryFormatVersion)
				throw new InvalidVersionException();

			WorkId = BinaryHelper.ReadLong(data, ref offset);
			ZalsabexWorkId = BinaryHelper.ReadOptionalLong(data, ref offset);
			Timestamp = BinaryHelper.ReadLong(data, ref offset);
			SourceWorkIds = BinaryHelper.ReadLongArray(data, ref offset);
			ComposerIds = BinaryHelper.ReadLongArray(data, ref offset);
			RemoveComposerIds = BinaryHelper.ReadLongArray(data, ref offset);
			Title = BinaryHelper.ReadString(data, ref offset);
			Tags = BinaryHelper.ReadStringList(data, ref offset);
			IsGloballyInteresting = BinaryHelper.ReadBoolean(data, ref offset);
			MetadataContentHash = BinaryHelper.ReadLong(data, ref offset);
			MergeQuality = BinaryHelper.ReadInteger(data, ref offset);
			MergeKeys = BinaryHelper.ReadStringList(data, ref offset);
			Popularity = BinaryHelper.ReadOptionalDouble(data, ref offset);

			var hasClassicalData = BinaryHelper.ReadBoolean(data, ref offset);
			if (hasClassicalData)
			{
				Type = BinaryHelper.ReadOptionalString(data, ref offset);
				Period = BinaryHelper.ReadOptionalString(data, ref offset);
				CompositionStartDate = MusicBinaryHelper.ReadNullDateValue(data, ref offset);
				CompositionEndDate = MusicBinaryHelper.ReadNullDateValue(data, ref offset);
				CatalogNumbers = MusicBinaryHelper.ReadCatalogNumberList(data, ref offset);
				Form = BinaryHelper.ReadOptionalString(data, ref offset);
				Instrumentation = MusicBinaryHelper.ReadOptionalInstrumentation(data, ref offset);
				IsIdentified = BinaryHelper.ReadBoolean(data, ref offset);
				LengthSeconds = BinaryHelper.ReadOptionalInteger(data, ref offset);
			}
			else
			{
				CatalogNumbers = Array.Empty<CatalogNumberData>();
			}
		}

		/// <summary>
		/// True when any classical field holds a value; tags, popularity and merge data do not
		/// count. CatalogNumbers must be non-null here, which every constructor path ensures.
		/// </summary>
		private bool _ComputeHasClassicalData()
		{
			return !(Type == null && Period == null && !CompositionStartDate.HasValue && !CompositionEndDate.HasValue && CatalogNumbers.Length == 0 && Form == null && Instrumentation == null && !IsIdentified && !LengthSeconds.HasValue);
		}

		/// <summary>
		/// Passes each id the record holds to the operation: the work id, source work ids, composer
		/// ids and removed composer ids.
		/// </summary>
		public void Vacuum(VacuumOperation op)
		{
			op.VisitTinySooid(WorkId);
			foreach (var x in SourceWorkIds)
				op.VisitTinySooid(x);
			foreach (var x in ComposerIds)
				op.VisitTinySooid(x);
			foreach (var x in RemoveComposerIds)
				op.VisitTinySooid(x);
		}

		public long WorkId { get; private set; }
		public long? ZalsabexWorkId { get; private set; }
		public long Timestamp { get; private set; }
		public long[] SourceWorkIds { get; private set; }
		public long[] ComposerIds { get; private set; }
		public long[] RemoveComposerIds { get; private set; }
		public string Title { get; private set; }
		public string Type { get; private set; }
		public string[] Tags { get; private set; }
		public string Period { get; private set; }
		public NullDateValue CompositionStartDate { get; private set; }
		public NullDateValue CompositionEndDate { get; private set; }
		public bool IsIdentified { get; private set; }
		public bool IsGloballyInteresting { get; private set; }
		public CatalogNumberData[] CatalogNumbers { get; private set; }
		public string Form { get; private set; }
		public InstrumentationData Instrumentation { get; private set; }
		public int? LengthSeconds { get; private set; }
		public long MetadataContentHash { get; private set; }
		public int MergeQuality { get; private set; }
		public string[] MergeKeys { get; private set; }
		public double? Popularity { get; private set; }

		public const byte BinaryFormatVersion = 50;

		public ByteBuffer ToByteBuffer()
		{
			using (var bbs = new ByteBufferStream())
			{
				BinaryHelper.WriteByte(BinaryFormatVersion, bbs);
				BinaryHelper.WriteLong(WorkId, bbs);
				BinaryHelper.WriteOptionalLong(ZalsabexWorkId, bbs);
				BinaryHelper.WriteLong(Timestamp, bbs);
				BinaryHelper.WriteLongArray(SourceWorkIds, bbs);
				BinaryHelper.WriteLongArray(ComposerIds, bbs);
				BinaryHelper.WriteLongArray(RemoveComposerIds, bbs);
				BinaryHelper.WriteString(Title, bbs);
				BinaryHelper.WriteStringList(Tags, bbs);
				BinaryHelper.WriteBoolean(IsGloballyInteresting, bbs);
				BinaryHelper.WriteLong(MetadataContentHash, bbs);
				BinaryHelper.WriteInteger(MergeQuality, bbs);
				BinaryHelper.WriteStringList(MergeKeys, bbs);
				BinaryHelper.WriteOptionalDouble(Popularity, bbs);

				// A false flag means every classical field was null, empty, false or without
				// value, so skipping them drops no set value.
				var hasClassicalData = _ComputeHasClassicalData();
				BinaryHelper.WriteBoolean(hasClassicalData, bbs);
				if (hasClassicalData)
				{
					BinaryHelper.WriteOptionalString(Type, bbs);
					BinaryHelper.WriteOptionalString(Period, bbs);
					MusicBinaryHelper.WriteNullDateValue(CompositionStartDate, bbs);
					MusicBinaryHelper.WriteNullDateValue(CompositionEndDate, bbs);
					MusicBinaryHelper.WriteCatalogNumberList(CatalogNumbers, bbs);
					BinaryHelper.WriteOptionalString(Form, bbs);
					MusicBinaryHelper.WriteOptionalInstrumentation(Instrumentation, bbs);
					BinaryHelper.WriteBoolean(IsIdentified, bbs);
					BinaryHelper.WriteOptionalInteger(LengthSeconds, bbs);
				}

				return bbs.Buffer.Retain();
			}
		}
	}
}
