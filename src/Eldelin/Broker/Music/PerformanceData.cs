/*
 * Flattens a performance's layers (a required local record, optional metadata and an optional
 * overlay) into a compact read-only record that can be written to and read back from a versioned
 * binary buffer. PerformanceLiteData takes ids, length and completeness from metadata when it is
 * present, otherwise only the work id from the local record, and keeps the newest timestamp across
 * all layers. PerformanceData also keeps the raw layers and offers a cached copy built without the
 * overlay. ToByteBuffer and the ByteBuffer constructor must handle the same fields in the same
 * order.
 */
using System;
using System.Linq;
using Eldelin.Broker.Music;
using Base;
using MusicDb;
using Eldelin.Msg.Metadata;

namespace Eldelin.Broker.Music
{
    #region public class PerformanceData

    public class PerformanceData : PerformanceLiteData
    {
        #region Constructors

        public PerformanceData(LocalPerformance local, Performance metadata, PerformanceOverlay overlay)
            : base(local, metadata, overlay)
        {
            _local = local;
            _metadata = metadata;
            _overlay = overlay;
        }

        #endregion Constructors

        #region Public Constructor Properties

        /// <summary>
        /// Builds on first read, then caches, a PerformanceData from the same local and metadata
        /// layers with no overlay. With metadata 100, local 200 and overlay 300, Timestamp is 300
        /// here and 200 on BaseData.
        /// </summary>
        public PerformanceData BaseData
        {
            get
            {
                if (null != _basedata)
                    return _basedata;
                return _basedata = new PerformanceData(_local, _metadata, null);
            }
        }

        public PerformanceOverlay Overlay { get { return _overlay; } }

        public LocalPerformance Local { get { return _local; } }

        public Performance Metadata { get { return _metadata; } }

        #endregion Public Constructor Properties

        #region Private Members

        /// <summary>
        /// Kept so BaseData can rebuild from the layers; _basedata stays null until BaseData is
        /// first read.
        /// </summary>
        LocalPerformance _local;
        Performance _metadata;
        PerformanceOverlay _overlay;
        PerformanceData _basedata;

        #endregion Private Members
    }

    #endregion public class PerformanceData

    #region public class PerformanceLiteData

    public class PerformanceLiteData
    {
        #region Constructors

        /// <summary>
        /// Throws InvalidOperationException when local is null and FormatException when there is
        /// neither metadata nor local.LocalMetadata. Timestamp starts at zero and rises to the
        /// largest metadata, local and overlay timestamp, with a missing timestamp counting as
        /// zero; the overlay changes nothing else here.
        /// </summary>
        public PerformanceLiteData(LocalPerformance local, Performance metadata, PerformanceOverlay overlay)
        {
            if (local == null)
            {
                throw (new System.InvalidOperationException("local data missing"));
            }
            PerformanceId = TinySooid.Get(local.PerformanceId);

            // metadata
            if (null != metadata)
            {
                // Only this metadata branch sets IsIdentified, the length, the completeness flag
                // and the content hash.
                SourcePerformanceIds = metadata.SourcePerformanceIds.Select(x =>
                    (long)TinySooid.Get(x)).ToArray();
                Timestamp = Math.Max(Timestamp, metadata.Timestamp.GetValueOrDefault());
                WorkId = TinySooid.Get(metadata.WorkId);
                LengthSeconds = (int?)(metadata.LengthSeconds);
                IsIdentified = true;
                MetadataContentHash = metadata.ContentHash.GetValueOrDefault();
                IsComplete = metadata.IsComplete;
            }
            else if (null != local.LocalMetadata)
            {
                // SourcePerformanceIds becomes an empty array rather than null because Vacuum and
                // ToByteBuffer iterate it; IsIdentified stays false.
                WorkId = TinySooid.Get(local.LocalMetadata.WorkId);
                SourcePerformanceIds = EmptyArray<long>.Instance;
            }
            else
            {
                throw new System.FormatException("Invalid MusicDb.LocalPerformance: base layer not found");
            }

            // local changes
            if (null != local)
            {
                //
                // local picks up timestamps!
                //
                Timestamp = Math.Max(Timestamp, local.Timestamp.GetValueOrDefault());
            }

            // overlay changes
            if (null != overlay)
            {
                Timestamp = Math.Max(Timestamp, overlay.Timestamp.GetValueOrDefault());
            }
        }

        /// <summary>
        /// A first byte other than BinaryFormatVersion raises InvalidVersionException before any
        /// field is read.
        /// </summary>
        public PerformanceLiteData(ByteBuffer bb)
        {
            byte[] data = bb.Data;
            int idx = 0;

            byte version = BinaryHelper.ReadByte(data, ref idx);
            if (BinaryFormatVersion != version)
                throw new InvalidVersionException();

            // Each read advances idx past the previous field, so this order must match
            // ToByteBuffer exactly.
            PerformanceId = BinaryHelper.ReadLong(data, ref idx);
            Timestamp = BinaryHelper.ReadLong(data, ref idx);
            WorkId = BinaryHelper.ReadLong(data, ref idx);
            MetadataContentHash = BinaryHelper.ReadLong(data, ref idx);
            SourcePerformanceIds = BinaryHelper.ReadLongArray(data, ref idx);
            LengthSeconds = BinaryHelper.ReadOptionalPositiveInteger(data, ref idx);
            IsIdentified = BinaryHelper.ReadBoolean(data, ref idx);
            IsComplete = BinaryHelper.ReadOptionalBoolean(data, ref idx);
        }

        #endregion Constructors

        #region public Basic Deconstructors

        /// <summary>
        /// Passes the performance id, each source performance id, then the work id to op.
        /// </summary>
        public void Vacuum(VacuumOperation op)
        {
            op.VisitTinySooid(PerformanceId);
            foreach (long lv in SourcePerformanceIds)
            {
                op.VisitTinySooid(lv);
            }
            op.VisitTinySooid(WorkId);
        }

        #endregion public Basic Deconstructors

        #region Public Overlayed MusicDb Properties

        public long PerformanceId { get; private set; }
        public long Timestamp { get; private set; }
        public long[] SourcePerformanceIds { get; private set; }

        #endregion Public Overlayed MusicDb Properties

        #region Public Overlayed Classical-Only MusicDb Properties

        public long WorkId { get; private set; }

        #endregion Public Overlayed Classical-Only MusicDb Properties

        #region Public Simple Classical-Only MusicDb Properties

        public int? LengthSeconds { get; private set; }
        public bool IsIdentified { get; private set; }
        public bool? IsComplete { get; private set; }
        public long MetadataContentHash { get; private set; }

        #endregion Public Simple Classical-Only MusicDb Properties

        #region ToByteBuffer

        /// <summary>
        /// The ByteBuffer constructor reads fields in this order. Adding, removing or reordering a
        /// field needs BinaryFormatVersion changed, so buffers in the old layout are rejected
        /// instead of misread.
        /// </summary>
        public ByteBuffer ToByteBuffer()
        {
            using (ByteBufferStream bbstream = new ByteBufferStream())
            {
                BinaryHelper.WriteByte(BinaryFormatVersion, bbstream);
                BinaryHelper.WriteLong(PerformanceId, bbstream);
                BinaryHelper.WriteLong(Timestamp, bbstream);
                BinaryHelper.WriteLong(WorkId, bbstream);
                BinaryHelper.WriteLong(MetadataContentHash, bbstream);
                BinaryHelper.WriteLongArray(SourcePerformanceIds, bbstream);
                BinaryHelper.WriteOptionalPositiveInteger(LengthSeconds, bbstream);
                BinaryHelper.WriteBoolean(IsIdentified, bbstream);
                BinaryHelper.WriteOptionalBoolean(IsComplete, bbstream);

                // The buffer is retained before the using block disposes the stream, and the
                // retained buffer goes to the caller.
                return bbstream.Buffer.Retain();
            }
        }

        #endregion ToByteBuffer

        #region Constants

        public const byte BinaryFormatVersion = 12;

        #endregion Constants
    }

    #endregion public class PerformanceLiteData
}
