using System;
using Base;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// Profile listen later bucket item - tied to a profile.  Each profile has it's own bucket.
    /// This information is tied directly to a Profile.  Unlike fav/ban which only tracks a single state
    /// (fav, ban, unknown), here we tack how much of the item was heard and the state.  This is a one way
    /// process - once the state has reached ListenState.Heard, this fact will not change and just be updated
    /// to increase the seconds.  With Fav/Ban ... heard means you listed to > x seconds, but if you later
    /// skip the rest of it, it still counts as heard.  In the ListenLater world, skipping the track marks it
    /// as partial (partially heard in a generic sense), and it will never be marked as Heard, even if you
    /// skip to the end.  Also note that heard and partial and stored per entity (track, album, performer) so
    /// that they can be tracked in ListenState.Heard per album.
    /// </summary>
    public class ProfileListenLaterData
    {
        public Guid ProfileId { get; set; }

        public long MediaId { get; set; }

        public ProfileListenState State { get; set; }

        public DateTime StateTimestamp { get; set; }

        public long DurationPlayed { get; set; }

        public bool Synced { get; set; }

        public long? MetadataId { get; set; }

        public long? LibraryId { get; set; }

        public string DataType { get; set; }

        public ProfileListenLaterData()
        {
        }

        /// <summary>
        /// Derived from the id alone and never stored. An id that none of the three checks matches
        /// becomes "unknown".
        /// </summary>
        private string GetDataType(long mediaid)
        {
            if (Api.Utils.IsTrackId(mediaid))
                return "track";
            else if (Api.Utils.IsAlbumId(mediaid))
                return "album";
            else if (Api.Utils.IsPerformerId(mediaid))
                return "performer";
            else
                return "unknown";
        }

        public ProfileListenLaterData(Guid profile_id, long media_id, ProfileListenState state, DateTime statetimestamp)
        {
            ProfileId = profile_id;
            MediaId = media_id;
            State = state;
            StateTimestamp = statetimestamp;
            Synced = false;
            // DataType is computed rather than persisted, so it is always consistent with MediaId.
            DataType = GetDataType(media_id);
        }

        /// <summary>
        /// ProfileId and MediaId come from the key. DataType is recomputed from MediaId, because
        /// ToByteBuffer does not write it.
        /// </summary>
        public ProfileListenLaterData(Guid profile_id, long media_id, byte[] r)
        {
            int pos = 0;

            ProfileId = profile_id;
            MediaId = media_id;
            // State is stored as one byte, so enum values must fit in 0 to 255.
            State = (ProfileListenState)BinaryHelper.ReadByte(r, ref pos);
            StateTimestamp = BinaryHelper.ReadDateTime(r, ref pos);
            DurationPlayed = BinaryHelper.ReadLong(r, ref pos);
            Synced = BinaryHelper.ReadBoolean(r, ref pos);
            MetadataId = BinaryHelper.ReadOptionalLong(r, ref pos);
            LibraryId = BinaryHelper.ReadOptionalLong(r, ref pos);
            DataType = GetDataType(media_id);
        }

        /// <summary>
        /// The layout is State, StateTimestamp, DurationPlayed, Synced, MetadataId, LibraryId. This
        /// record stores no ContentId or FileSignature, unlike the fav/ban and rating records.
        /// </summary>
        public ByteBuffer ToByteBuffer()
        {
            using (var bbs = new ByteBufferStream())
            {
                BinaryHelper.WriteByte((byte)State, bbs);
                BinaryHelper.WriteDateTime(StateTimestamp, bbs);
                BinaryHelper.WriteLong(DurationPlayed, bbs);
                BinaryHelper.WriteBoolean(Synced, bbs);
                BinaryHelper.WriteOptionalLong(MetadataId, bbs);
                BinaryHelper.WriteOptionalLong(LibraryId, bbs);
                return bbs.Buffer.Retain();
            }
        }
    }
}
