/*
 * Keeps two running playback-second totals for one profile, listen-later and overall. It converts
 * them to and from a binary payload that leaves out the profile id, which the caller supplies as
 * the record key when reading back.
 */
using System;
using Base;

namespace Eldelin.Broker.Music
{
    public class ProfileTotalPlaytimeData
    {
        public Guid ProfileId { get; set; }

        public long ListenLaterPlaybackSeconds { get; set; }

        public long TotalPlaybackSeconds { get; set; }


        public ProfileTotalPlaytimeData()
        {
        }

        public ProfileTotalPlaytimeData(Guid profile_id, long ll_playback_sec, long total_playback_sec)
        {
            ProfileId = profile_id;
            ListenLaterPlaybackSeconds = ll_playback_sec;
            TotalPlaybackSeconds = total_playback_sec;
        }

        /// <summary>
        /// Reads ListenLaterPlaybackSeconds first and TotalPlaybackSeconds second, matching the
        /// write order in ToByteBuffer, so changing the order on only one side would swap the two
        /// totals.
        /// </summary>
        public ProfileTotalPlaytimeData(Guid profile_id, byte[] r)
        {
            int pos = 0;

            ProfileId = profile_id;
            ListenLaterPlaybackSeconds = BinaryHelper.ReadLong(r, ref pos);
            TotalPlaybackSeconds = BinaryHelper.ReadLong(r, ref pos);
        }

        public ByteBuffer ToByteBuffer()
        {
            using (var bbs = new ByteBufferStream())
            {
                BinaryHelper.WriteLong(ListenLaterPlaybackSeconds, bbs);
                BinaryHelper.WriteLong(TotalPlaybackSeconds, bbs);
                return bbs.Buffer.Retain();
            }
        }
    }
}
