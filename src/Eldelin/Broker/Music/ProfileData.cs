/*
 * Holds a profile's last-seen time and a server timestamp as a small binary record. The profile id
 * is the record key and is kept outside the payload. The byte-array constructor reads back exactly
 * what ToByteBuffer writes, in the same order.
 */
using System;
using System.Xml.Serialization;
using Base;

namespace Eldelin.Broker.Music
{
    public class ProfileData
    {
        public Guid ProfileId { get; set; }

        /// <summary>
        /// The last time we saw this profile.
        /// </summary>
        public DateTime LastSeen { get; set; }

        /// <summary>
        /// The timestamp used when seconds were recorded.
        /// </summary>
        public long ServerTime { get; set; }

        /// <summary>
        /// ServerTime is not set here and stays 0 until assigned.
        /// </summary>
        public ProfileData(Guid profile_id, DateTime when)
        {
            ProfileId = profile_id;
            LastSeen = when;
        }

        public ProfileData(Guid profile_id, byte[] r)
        {
            int pos = 0;

            ProfileId = profile_id;
            LastSeen = BinaryHelper.ReadDateTime(r, ref pos);
            ServerTime = BinaryHelper.ReadLong(r, ref pos);
        }

        public ByteBuffer ToByteBuffer()
        {
            using (var bbs = new ByteBufferStream())
            {
                // The field order must match the reads in the byte-array constructor, or the
                // values are read into the wrong fields.
                BinaryHelper.WriteDateTime(LastSeen, bbs);
                BinaryHelper.WriteLong(ServerTime, bbs);
                return bbs.Buffer.Retain();
            }
        }
    }
}
