/*
 * Builds a flat, read-only record of one performance from a local record, an optional metadata
 * base layer and an optional overlay, and round-trips it through a versioned binary form.
 * PerformanceLiteData does the merging and the serialization. PerformanceData extends it by
 * keeping the source objects and by building, on demand, the same record without the overlay.
 * Records read back from bytes carry only the lite fields.
 */
using System;
using System.Linq;
using Base;
using MusicDb;
using Eldelin.Msg.Metadata;

namespace Zalsabex.Broker.Music
{
	public class PerformanceData : PerformanceLiteData
	{
		private LocalPerformance _local;
		private Performance _metadata;
		private PerformanceOverlay _overlay;
		private PerformanceData _basedata;

		public PerformanceData BaseData
		{
			// Builds once from the same local and metadata layers with a null overlay and caches
			// the result, so Timestamp there ignores the overlay's timestamp.
			get { return _basedata ?? (_basedata = new PerformanceData(_local, _metadata, null)); }
		}

		public PerformanceOverlay Overlay
		{
			get { return _overlay; }
		}

		public LocalPerformance Local
		{
			get { return _local; }
		}

		public Performance Metadata
		{
			get { return _metadata; }
		}

		public PerformanceData(LocalPerformance local, Performance metadata, PerformanceOverlay overlay)
			: base(local, metadata, overlay)
		{
			_local = local;
			_metadata = metadata;
			_overlay = overlay;
		}
	}

	public class PerformanceLiteData
	{
		/// <summary>
		/// A local record is required. The base layer is the metadata if present, else the local
		/// record's own metadata; with neither, the input is rejected. Timestamp ends as the
		/// largest of the layer timestamps, with missing ones counting as 0, and never drops below
		/// the starting default of 0: metadata 100, local 250 and no overlay give 250.
		/// </summary>
		public PerformanceLiteData(LocalPerformance local, Performance metadata, PerformanceOverlay overlay)
		{
			if (local == null)
				throw new InvalidOperationException("local data missing");

			PerformanceId = TinySooid.Get(local.PerformanceId);

			if (metadata != null)
			{
				// the base layer
				// Careful: every piece of data here becomes part of the PerformanceDataQuery contract!
				SourcePerformanceIds = metadata.SourcePerformanceIds.Select(x => TinySooid.Get(x)).ToArray();
				Timestamp = Math.Max(Timestamp, metadata.Timestamp ?? 0);
				WorkId = TinySooid.Get(metadata.WorkId);
				LengthSeconds = metadata.LengthSeconds;
				IsIdentified = true;
				MetadataContentHash = metadata.ContentHash ?? 0;
				IsComplete = metadata.IsComplete;
			}
			else if (local.LocalMetadata != null)
			{
				// Without metadata the record stays unidentified, with no length, hash 0 and no
				// source performances.
				WorkId = TinySooid.Get(local.LocalMetadata.WorkId);
				SourcePerformanceIds = Array.Empty<long>();
			}
			else
			{
				throw new FormatException("Invalid MusicDb.LocalPerformance: base layer not found");
			}

			// Careful: every piece of data here becomes part of the PerformanceDataQuery contract!
			if (local != null)
				Timestamp = Math.Max(Timestamp, local.Timestamp ?? 0);

			// the overlay layer
			if (overlay != null)
			{
				Timestamp = Math.Max(Timestamp, overlay.Timestamp ?? 0);
			}
		}

		/// <summary>
		/// Reads fields in exactly the order ToByteBuffer writes them and rejects any other leading
		/// version byte, so a layout change must touch both methods and the version.
		/// </summary>
		public PerformanceLiteData(ByteBuffer bb)
		{
			var data = bb.Data;
			var offset = 0;

			var version = BinaryHelper.ReadByte(data, ref offset);
			if (version != BinaryFormatVersion)
				throw new InvalidVersionException();
			PerformanceId = BinaryHelper.ReadLong(data, ref offset);
			Timestamp = BinaryHelper.ReadLong(data, ref offset);
			WorkId = BinaryHelper.ReadLong(data, ref offset);
			MetadataContentHash = BinaryHelper.ReadLong(data, ref offset);
			SourcePerformanceIds = BinaryHelper.ReadLongArray(data, ref offset);
			LengthSeconds = BinaryHelper.ReadOptionalPositiveInteger(data, ref offset);
			IsIdentified = BinaryHelper.ReadBoolean(data, ref offset);
			IsComplete = BinaryHelper.ReadOptionalBoolean(data, ref offset);
		}

		/// <summary>
		/// Passes each id the record holds to the operation: the performance id, every source
		/// performance id and the work id.
		/// </summary>
		public void Vacuum(VacuumOperation op)
		{
			op.VisitTinySooid(PerformanceId);
			foreach (var x in SourcePerformanceIds)
				op.VisitTinySooid(x);
			op.VisitTinySooid(WorkId);
		}

		// Careful: every piece of data here becomes part of the PerformanceDataQuery contract!
		public long PerformanceId { get; private set; }
		public long Timestamp { get; private set; }
		public long[] SourcePerformanceIds { get; private set; }
		public long WorkId { get; private set; }
		public int? LengthSeconds { get; private set; }
		public bool IsIdentified { get; private set; }
		public bool? IsComplete { get; private set; }
		public long MetadataContentHash { get; private set; }
		
		public const byte BinaryFormatVersion = 12;

		/// <summary>
		/// The buffer is retained inside the using block, before the stream is disposed.
		/// </summary>
		public ByteBuffer ToByteBuffer()
		{
			using (var bbs = new ByteBufferStream())
			{
				BinaryHelper.WriteByte(BinaryFormatVersion, bbs);
				BinaryHelper.WriteLong(PerformanceId, bbs);
				BinaryHelper.WriteLong(Timestamp, bbs);
				BinaryHelper.WriteLong(WorkId, bbs);
				BinaryHelper.WriteLong(MetadataContentHash, bbs);
				BinaryHelper.WriteLongArray(SourcePerformanceIds, bbs);
				BinaryHelper.WriteOptionalPositiveInteger(LengthSeconds, bbs);
				BinaryHelper.WriteBoolean(IsIdentified, bbs);
				BinaryHelper.WriteOptionalBoolean(IsComplete, bbs);
				return bbs.Buffer.Retain();
			}
		}
	}
}
