/*
 * Flattens a work's layers (optional metadata, an optional local record and an optional overlay)
 * into one record of title, composers, catalog numbers, classical attributes, merge keys and merge
 * quality, and serializes it to a versioned binary buffer. The WorkLiteData constructor takes a
 * base from metadata or else from the local record, builds merge keys from that base, applies the
 * overlay's edits, munges instrumentation and then ranks merge quality. Classical-only fields are
 * written only when _ComputeHasClassicalData finds one set, and the writer and reader share that
 * flag. WorkData adds parts, sections, the raw layers and a cached copy built without the overlay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicDb;
using Eldelin.Msg.Metadata;
using Base;
using Zalsabex;

namespace Eldelin.Broker.Music
{
    #region public class WorkData

    public class WorkData : WorkLiteData
    {
        #region Constructors

        /// <summary>
        /// Parts and Sections come straight from metadata and the overlay never touches them;
        /// without metadata they are empty arrays, not null.
        /// </summary>
        public WorkData(LocalWork local, Work metadata, WorkOverlay overlay)
            : base(local, metadata, overlay)
        {
            _local = local;
            _metadata = metadata;
            _overlay = overlay;

            if(null != metadata)
            {
                Parts = metadata.Parts;
                Sections = metadata.Sections;
            }
            else
            {
                Parts = EmptyArray<Part>.Instance;
                Sections = EmptyArray<Section>.Instance;
            }

        }

        #endregion Constructors

        #region Public Constructor Properties

        /// <summary>
        /// Builds on first read and caches a WorkData from the same local and metadata layers with
        /// no overlay, giving the base title, type, composer ids and catalog numbers before any
        /// overlay edit.
        /// </summary>
        public WorkData BaseData { get
        {
            if(null != _basedata)
                return _basedata;
            return _basedata = new WorkData(_local, _metadata, null);
        } }

        public IList<Part> Parts { get; private set; }

        public IList<Section> Sections { get; private set; }

        public WorkOverlay Overlay { get { return _overlay; } }

        public LocalWork Local { get { return _local; } }

        public Work Metadata { get { return _metadata; } }

        #endregion Public Constructor Properties

        #region Private Data Members

        LocalWork _local;
        Work _metadata;
        WorkOverlay _overlay;
        WorkData _basedata;

        #endregion Private Data MembersS

    }

    #endregion public class WorkData

    #region public class WorkLiteData

    public class WorkLiteData
    {
        #region Constructors

        /// <summary>
        /// Throws FormatException when metadata is null and either local or its LocalMetadata is
        /// null; a null local is accepted when metadata is present.
        /// </summary>
        public WorkLiteData(LocalWork local, Work metadata, WorkOverlay overlay)
        {
            // Set first so the field is an empty array, not null, whenever no overlay removes
            // composers, because Vacuum and ToByteBuffer iterate it.
            RemoveComposerIds = EmptyArray<long>.Instance;

            if (null != metadata)
            {
                // metadata assembly
                WorkId = TinySooid.Get(metadata.WorkId);
                // Only the metadata branch sets this id, IsIdentified, IsGloballyInteresting,
                // Popularity, the content hash and the classical attributes; a local-only base
                // leaves them null, false or zero.
                ZalsabexWorkId = TinySooid.Get(metadata.ZalsabexWorkId);
                ComposerIds = metadata.ComposerIds.Select(x =>
                    (long)TinySooid.Get(x)).ToArray();
                SourceWorkIds = metadata.SourceWorkIds.Select(x =>
                    (long)TinySooid.Get(x)).ToArray();
                Timestamp = Math.Max(Timestamp, metadata.Timestamp.GetValueOrDefault());
                Title = metadata.Title;
                Type = metadata.Type;
                Period = metadata.Period;
                CompositionStartDate = LoadHelper.ConvertOptionalDate(metadata.CompositionStartDate);
                CompositionEndDate = LoadHelper.ConvertOptionalDate(metadata.CompositionEndDate);
                IsIdentified = true;
                IsGloballyInteresting = metadata.IsGloballyInteresting.GetValueOrDefault();
                CatalogNumbers = CatalogNumberMunge.Munge(metadata.ComposerIds,
                    metadata.Title, metadata.MainClassificationNumber, metadata.SecondaryClassificationNumber);
                LengthSeconds = metadata.LengthSeconds;
                MetadataContentHash = metadata.ContentHash.GetValueOrDefault();
                Form = metadata.Form;
                Popularity = metadata.Popularity;
            }
            else if (null != local && null != local.LocalMetadata)
            {
                // local assembly
                WorkId = TinySooid.Get(local.WorkId);
                // The local base takes its id from local.WorkId rather than LocalMetadata, and
                // builds catalog numbers from composer ids and title alone, with both
                // classification numbers null.
                Title = local.LocalMetadata.Title;
                ComposerIds = local.LocalMetadata.ComposerIds.Select(x =>
                    (long)TinySooid.Get(x)).ToArray();
                SourceWorkIds = EmptyArray<long>.Instance;
                CatalogNumbers = CatalogNumberMunge.Munge(local.LocalMetadata.ComposerIds, local.LocalMetadata.Title, null, null);
            }
            else
            {
                throw new System.FormatException("Invalid MusicDb.LocalWork: base layer not found");
            }

            // generate merge keys
            List<String> mergekeys = new List<String>();
            // Merge keys come from the base title and catalog numbers before the overlay is
            // applied, so an overlay title or catalog change never alters them. Each non-partial
            // catalog number adds a key such as C||X|12 for system X and number 12; partial
            // numbers add none.
            mergekeys.Add( KeyNameHelper.DefaultWorkMergeKey(Title, null) );
            foreach (CatalogNumberData catno in CatalogNumbers)
            {
                if (!catno.IsPartial)
                {
                    mergekeys.Add("C||" + catno.SystemName + "|" + catno.Number);
                }
            }
            MergeKeys = mergekeys.ToArray();

            // overlay local change
            if (null != local)
            {
                //
                // local picks up the timestamps :)
                //
                Timestamp = Math.Max(Timestamp, local.Timestamp.GetValueOrDefault());
            }

            // overlay overlay change
            if (null != overlay)
            {
                // Timestamp ends as the largest metadata, local and overlay timestamp, starting
                // from zero, with a missing one counting as zero.
                Timestamp = Math.Max(Timestamp, overlay.Timestamp.GetValueOrDefault());
                // Each Clear flag is applied before the matching replacement, so an overlay that
                // clears and sets a field ends with its own value, and one that only clears leaves
                // the field empty.
                if (overlay.ClearBaseComposerIds ?? false)
                {
                    ComposerIds = EmptyArray<long>.Instance;
                }
                if (overlay.AddComposerIds.Count
                  + overlay.RemoveComposerIds.Count > 0)
                {
                    // Adds are appended, anything removed is dropped even if also added, and
                    // duplicates collapse keeping first position: base 1,2 with adds 3,2 and
                    // removes 1 gives 2,3.
                    IEnumerable<long> adds = overlay.AddComposerIds.Select(x => 
                        (long)TinySooid.Get(x));
                    long[] rms = overlay.RemoveComposerIds.Select(x => 
                        (long)TinySooid.Get(x)).ToArray();
                    // The converted removals are kept so they are serialized and visited by Vacuum
                    // along with the surviving ids.
                    RemoveComposerIds = rms;
                    ComposerIds =
                            ComposerIds.Concat(adds).Where(x =>
                                ! rms.Contains(x)).Distinct().ToArray();
                }
                if (null != overlay.Title)
                {
                    Title = overlay.Title;
                }
                if (overlay.ClearBaseType ?? false)
                {
                    Type = null;
                }
                if (null != overlay.Type)
                {
                    Type = overlay.Type;
                }
                if (overlay.ClearBasePeriod ?? false)
                {
                    Period = null;
                }
                if (null != overlay.Period)
                {
                    Period = overlay.Period;
                }
                if (overlay.ClearBaseForm ?? false)
                {
                    Form = null;
                }
                if (null != overlay.Form)
                {
                    Form = overlay.Form;
                }
                if (overlay.ClearBaseCompositionStartDate ?? false)
                {
                    CompositionStartDate = NullDateValue.Empty;
                }
                if (null != overlay.CompositionStartDate)
                {
                    CompositionStartDate = overlay.CompositionStartDate.ToNullDateValue();
                }
                if (overlay.ClearBaseCompositionEndDate ?? false)
                {
                    CompositionEndDate = NullDateValue.Empty;
                }
                if (null != overlay.CompositionEndDate)
                {
                    CompositionEndDate = overlay.CompositionEndDate.ToNullDateValue();
                }
                // Tags come only from the overlay; without one they are an empty array.
                Tags = overlay.Tags.ToArray();
                if (overlay.ClearBaseCatalogNumbers ?? false)
                {
                    CatalogNumbers = EmptyArray<CatalogNumberData>.Instance;
                }
                // Same append, remove and de-duplicate rule as composer ids, with entries wrapped
                // in CatalogNumberData and removals matched through a set by that type's equality.
                if (overlay.AddCatalogNumbers.Count + overlay.RemoveCatalogNumbers.Count > 0)
                {
                    IEnumerable<CatalogNumberData> adds =
                            overlay.AddCatalogNumbers.Select(x => new CatalogNumberData(x));
                    var rms = (overlay.RemoveCatalogNumbers.Select(x => new CatalogNumberData(x))).ToSet();
                            
                    CatalogNumbers = CatalogNumbers.Concat(adds).Where(x =>
                            ! rms.Contains(x)).Distinct().ToArray();
                }
                if (overlay.ClearBaseInstrumentation ?? false)
                {
                    Instrumentation = null;
                }
                if (null != overlay.Instrumentation)
                {
                    Instrumentation = new InstrumentationData(overlay.Instrumentation);
                }
            }
            else
            {
                Tags = EmptyArray<string>.Instance;
            }

            // Runs after the overlay so it sees the final fields through this; a non-null result
            // replaces any instrumentation the overlay set, while null keeps it.
            MusicDb.Instrumentation munged_instr = InstrumentationMunge.GetInstrumentation(this);
            if (null != munged_instr)
            {
                Instrumentation = new InstrumentationData(munged_instr);
            }

            // Ranks from 6 down to 1: classical data, source ids and global interest give 6;
            // classical data with source ids gives 5; global interest gives 4; classical data
            // alone gives 3; source ids give 2; nothing gives 1. A metadata base always sets
            // IsIdentified, so it lands on 3 or higher. A local-only base gets 1, or 3 when
            // catalog numbers or overlay fields supply classical data.
            bool has_classical_data = _ComputeHasClassicalData();
            if (has_classical_data && SourceWorkIds.Length != 0 && IsGloballyInteresting)
                MergeQuality = 6;
            else if (has_classical_data && SourceWorkIds.Length != 0)
                MergeQuality = 5;
            else if (IsGloballyInteresting)
                MergeQuality = 4;
            else if (has_classical_data)
                MergeQuality = 3;
            else if (SourceWorkIds.Length != 0)
                MergeQuality = 2;
            else
                MergeQuality = 1;
        }

        /// <summary>
        /// Reads the layout written by ToByteBuffer in the same order; a first byte other than
        /// BinaryFormatVersion raises InvalidVersionException.
        /// </summary>
        public WorkLiteData(ByteBuffer bb)
        {
            byte[] data = bb.Data;
            int idx = 0;

            byte version = BinaryHelper.ReadByte(data, ref idx);
            if (BinaryFormatVersion != version)
                throw new InvalidVersionException();

            WorkId = BinaryHelper.ReadLong(data, ref idx);
            ZalsabexWorkId = BinaryHelper.ReadOptionalLong(data, ref idx);
            Timestamp = BinaryHelper.ReadLong(data, ref idx);
            SourceWorkIds = BinaryHelper.ReadLongArray(data, ref idx);
            ComposerIds = BinaryHelper.ReadLongArray(data, ref idx);
            RemoveComposerIds = BinaryHelper.ReadLongArray(data, ref idx);
            Title = BinaryHelper.ReadString(data, ref idx);
            Tags = BinaryHelper.ReadStringList(data, ref idx);
            IsGloballyInteresting = BinaryHelper.ReadBoolean(data, ref idx);
            MetadataContentHash = BinaryHelper.ReadLong(data, ref idx);
            MergeQuality = BinaryHelper.ReadInteger(data, ref idx);
            MergeKeys = BinaryHelper.ReadStringList(data, ref idx);
            Popularity = BinaryHelper.ReadOptionalDouble(data, ref idx);

            // The classical block exists only when the writer's flag was true. Otherwise those
            // fields keep their defaults, and CatalogNumbers becomes an empty array so
            // _ComputeHasClassicalData, which reads its Length, works on a deserialized record and
            // yields the same flag again.
            bool has_classical_data = BinaryHelper.ReadBoolean(data, ref idx);
            if (has_classical_data)
            {
                Type = BinaryHelper.ReadOptionalString(data, ref idx);
                Period = BinaryHelper.ReadOptionalString(data, ref idx);
                CompositionStartDate = MusicBinaryHelper.ReadNullDateValue(data, ref idx);
                CompositionEndDate = MusicBinaryHelper.ReadNullDateValue(data, ref idx);
                CatalogNumbers = MusicBinaryHelper.ReadCatalogNumberList(data, ref idx);
                Form = BinaryHelper.ReadOptionalString(data, ref idx);
                Instrumentation = MusicBinaryHelper.ReadOptionalInstrumentation(data, ref idx);
                IsIdentified = BinaryHelper.ReadBoolean(data, ref idx);
                LengthSeconds = BinaryHelper.ReadOptionalInteger(data, ref idx);
            }
            else
            {
                CatalogNumbers = EmptyArray<CatalogNumberData>.Instance;
            }
        }

        #endregion Constructors

        #region Private Methods

        /// <summary>
        /// True when any classical-only field holds a value or the record is identified. The
        /// constructor uses it for MergeQuality and ToByteBuffer uses it to decide on the classical
        /// block; CatalogNumbers must not be null when it runs.
        /// </summary>
        private bool _ComputeHasClassicalData()
        {
            return (null != Type)
                || (null != Period)
                || CompositionStartDate.HasValue
                || CompositionEndDate.HasValue
                || CatalogNumbers.Length > 0
                || null != Form
                || null != Instrumentation
                || IsIdentified
                || LengthSeconds.HasValue;
        }


        #endregion Private Methods

        #region ToByteBuffer

        /// <summary>
        /// Writes the version byte, the fields every record has, then the classical flag and, only
        /// when it is true, the classical block. The ByteBuffer constructor reads in this order, so
        /// any layout change needs BinaryFormatVersion changed so that old buffers are rejected
        /// rather than misread.
        /// </summary>
        public ByteBuffer ToByteBuffer()
        {
            using (ByteBufferStream bbstream = new ByteBufferStream())
            {
                BinaryHelper.WriteByte(BinaryFormatVersion, bbstream);
                BinaryHelper.WriteLong(WorkId, bbstream);
                BinaryHelper.WriteOptionalLong(ZalsabexWorkId, bbstream);
                BinaryHelper.WriteLong(Timestamp, bbstream);
                BinaryHelper.WriteLongArray(SourceWorkIds, bbstream);
                BinaryHelper.WriteLongArray(ComposerIds, bbstream);
                BinaryHelper.WriteLongArray(RemoveComposerIds, bbstream);
                BinaryHelper.WriteString(Title, bbstream);
                BinaryHelper.WriteStringList(Tags, bbstream);
                BinaryHelper.WriteBoolean(IsGloballyInteresting, bbstream);
                BinaryHelper.WriteLong(MetadataContentHash, bbstream);
                BinaryHelper.WriteInteger(MergeQuality, bbstream);
                BinaryHelper.WriteStringList(MergeKeys, bbstream);
                BinaryHelper.WriteOptionalDouble(Popularity, bbstream);

                bool has_classical_data = _ComputeHasClassicalData();
                BinaryHelper.WriteBoolean(has_classical_data, bbstream);
                if (has_classical_data)
                {
                    BinaryHelper.WriteOptionalString(Type, bbstream);
                    BinaryHelper.WriteOptionalString(Period, bbstream);
                    MusicBinaryHelper.WriteNullDateValue(CompositionStartDate, bbstream);
                    MusicBinaryHelper.WriteNullDateValue(CompositionEndDate, bbstream);
                    MusicBinaryHelper.WriteCatalogNumberList(CatalogNumbers, bbstream);
                    BinaryHelper.WriteOptionalString(Form, bbstream);
                    MusicBinaryHelper.WriteOptionalInstrumentation(Instrumentation, bbstream);
                    BinaryHelper.WriteBoolean(IsIdentified, bbstream);
                    BinaryHelper.WriteOptionalInteger(LengthSeconds, bbstream);
                }

                // The buffer is retained before the using block disposes the stream, and the
                // retained buffer goes to the caller.
                return bbstream.Buffer.Retain();
            }
        }

        #endregion ToByteBuffer

        #region public Basic Deconstructors

        /// <summary>
        /// Passes the work id and every source, composer and removed composer id to op;
        /// ZalsabexWorkId is not visited.
        /// </summary>
        public void Vacuum(VacuumOperation op)
        {
            op.VisitTinySooid(WorkId);
            foreach (long lv in SourceWorkIds)
            {
                op.VisitTinySooid(lv);
            }
            foreach (long lv in ComposerIds)
            {
                op.VisitTinySooid(lv);
            }
            foreach (long lv in RemoveComposerIds)
            {
                op.VisitTinySooid(lv);
            }
        }
        #endregion public Basic Deconstructors


        #region Public Overlay Properties

        // Covered by overlay
        public long WorkId { get; private set; }
        /// <summary>
        /// Stays null for a local-only base and is written as an optional value.
        /// </summary>
        public long? ZalsabexWorkId { get; private set; }
        public long Timestamp { get; private set; }
        public long[] SourceWorkIds { get; private set; }
        public long[] ComposerIds { get; private set; }
        /// <summary>
        /// Composer ids the overlay removed, in converted form; they are already subtracted from
        /// ComposerIds.
        /// </summary>
        public long[] RemoveComposerIds { get; private set; }
        public string Title { get; private set; }
        public string Type { get; private set; }
        public string[] Tags { get; private set; }

        #endregion Public Overlay Properties

        #region Classical-Only Public Overlay Properties

        // Covered by overlay
        public string Period { get; private set; }
        /// <summary>
        /// The overlay's clear flags set NullDateValue.Empty, and _ComputeHasClassicalData checks
        /// HasValue.
        /// </summary>
        public NullDateValue CompositionStartDate { get; private set; }
        public NullDateValue CompositionEndDate { get; private set; }

        #endregion Classical-Only Public Overlay Properties

        #region Public MusicDb Metadata Properties

        // Usually covered by overlay
        public bool IsIdentified { get; private set; }
        public bool IsGloballyInteresting { get; private set; }

        #endregion Public MusicDb Metadata Properties

        #region Classical-Only Public MusicDb Metadata Properties

        // Usually covered by overlay
        public CatalogNumberData[] CatalogNumbers { get; private set; }
        public string Form { get; private set; }
        public InstrumentationData Instrumentation { get; private set; }
        public int? LengthSeconds { get; private set; } // seconds
        public long MetadataContentHash { get; private set; }

        #endregion Classical-Only Public MusicDb Metadata Properties

        #region Public MusicDb Simple Properties

        // Derivative
        public int MergeQuality { get; private set; }
        /// <summary>
        /// MergeQuality and MergeKeys are derived in the constructor and read back from a buffer as
        /// stored, without being recomputed.
        /// </summary>
        public string[] MergeKeys { get; private set; }
        public double? Popularity { get; private set; }

        #endregion Public MusicDb Simple Properties

        #region Constants

        public const byte BinaryFormatVersion = 50;

        #endregion Constants
    }

    #endregion public class WorkLiteData
}
