/*
 * Records which broker holds a track, with its track id and a timestamp, and serializes them as a
 * GUID followed by two longs.
 */
using System;
using System.IO;
using Base;

namespace Zalsabex.Broker.Music
{
	public class SyncData
	{
		/// <summary>
		/// To avoid allocations for hosts which do not need syncdata.
		/// </summary>
		public static readonly SyncData[] EmptySyncData = Array.Empty<SyncData>();

		public Guid BrokerId { get; set; }
		public long TrackId { get; set; }
		public long Timestamp { get; set; }

		/// <summary>
		/// The field order must match `WriteTo`. `pos` advances past all three values.
		/// </summary>
		public SyncData(byte[] r, ref int pos)
		{
			BrokerId = BinaryHelper.ReadGuid(r, ref pos);
			TrackId = BinaryHelper.ReadLong(r, ref pos);
			Timestamp = BinaryHelper.ReadLong(r, ref pos);
		}

		public SyncData(MusicDb.TrackSyncData si)
		{
			BrokerId = si.BrokerId;
			TrackId = si.TrackId;
			Timestamp = si.Timestamp;
		}

		public void WriteTo(Stream s)
		{
			BinaryHelper.WriteGuid(BrokerId, s);
			BinaryHelper.WriteLong(TrackId, s);
			BinaryHelper.WriteLong(Timestamp, s);
		}
	}
}
