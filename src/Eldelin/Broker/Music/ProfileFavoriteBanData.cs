using System;
using Base;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// Profile Favorite Bucket Item - tied to a profile.  Each profile has it's own bucket.
    /// This information is tied directly to a Profile.
    /// </summary>
    public class ProfileFavoriteBanData
    {
        /// <summary>
        /// This is used to look up this favorite/ban datum.
        /// </summary>
        public Guid ProfileId { get; set; }

        public long MediaId { get; set; }

        /// <summary>
        /// Is this favorite media, banned, or unknown?
        /// </summary>
        public ProfileMediaState State { get; set; }

        /// <summary>
        /// The time the state changed.
        /// </summary>
        public DateTime StateTimestamp { get; set; }

        /// <summary>
        /// Should this fav/ban be synced to the server?
        /// </summary>
        public bool Synced { get; set; }

        /// <summary>
        /// The Metadata ID - stored for bucket represenation.
        /// </summary>
        public long? MetadataId { get; set; }

        /// <summary>
        /// The Content ID - stored for bucket represenation.
        /// </summary>
        public long? ContentId { get; set; }

        /// <summary>
        /// The Library ID - stored for bucket represenation.
        /// </summary>
        public long? LibraryId { get; set; }

        /// <summary>
        /// Device signature - stored for bucket representation  or easy access
        /// </summary>
        public byte[] FileSignature { get; set; }

        /// <summary>
        /// Default ctor.
        /// </summary>
        public ProfileFavoriteBanData()
        {
        }

        /// <summary>
        /// A new state change starts out unsynced, so it is picked up for syncing to the server.
        /// </summary>
        public ProfileFavoriteBanData(Guid profile_id, long media_id, ProfileMediaState state, DateTime statetimestamp)
        {
            ProfileId = profile_id;
            MediaId = media_id;
            State = state;
            StateTimestamp = statetimestamp;
            Synced = false;
        }

        /// <summary>
        /// ProfileId and MediaId come from the storage key, not from the bytes. The value stores
        /// only the fields written by ToByteBuffer.
        /// </summary>
        public ProfileFavoriteBanData(Guid profile_id, long media_id, byte[] r)
        {
            int pos = 0;

            ProfileId = profile_id;
            MediaId = media_id;
            // State is stored as a single byte. An enum value above 255 would not survive the
            // round trip.
            State = (ProfileMediaState)BinaryHelper.ReadByte(r, ref pos);
            StateTimestamp = BinaryHelper.ReadDateTime(r, ref pos);
            Synced = BinaryHelper.ReadBoolean(r, ref pos);
            MetadataId = BinaryHelper.ReadOptionalLong(r, ref pos);
            ContentId = BinaryHelper.ReadOptionalLong(r, ref pos);
            LibraryId = BinaryHelper.ReadOptionalLong(r, ref pos);
            FileSignature = BinaryHelper.ReadByteArray(r, ref pos);
        }

        /// <summary>
        /// The field order here must match the reading constructor exactly. Unlike Play, this
        /// record has no length checks, so nothing can be appended without changing the reader as
        /// well.
        /// </summary>
        public ByteBuffer ToByteBuffer()
        {
            using (var bbs = new ByteBufferStream())
            {
                BinaryHelper.WriteByte((byte)State, bbs);
                BinaryHelper.WriteDateTime(StateTimestamp, bbs);
                BinaryHelper.WriteBoolean(Synced, bbs);
                BinaryHelper.WriteOptionalLong(MetadataId, bbs);
                BinaryHelper.WriteOptionalLong(ContentId, bbs);
                BinaryHelper.WriteOptionalLong(LibraryId, bbs);
                BinaryHelper.WriteByteArray(FileSignature, bbs);
                return bbs.Buffer.Retain();
            }
        }
    }
}
