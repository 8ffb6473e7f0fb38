using System;
using Base;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// Profile rating bucket item - tied to a profile.  Each profile has it's own bucket
    /// of item ratings.  This information is tied directly to a Profile.
    /// </summary>
    public class ProfileRatingData
    {
        /// <summary>
        /// This is used to look up this rating data.
        /// </summary>
        public Guid ProfileId { get; set; }

        public long MediaId { get; set; }

        /// <summary>
        /// If null, the rating was deleted.
        /// </summary>
        public int? Rating { get; set; }

        /// <summary>
        /// The time the rating was set or cleared.
        /// </summary>
        public DateTime RatingTimestamp { get; set; }

        /// <summary>
        /// Should this rating be syncd to the server?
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
        public ProfileRatingData()
        {
        }

        /// <summary>
        /// A null rating records a cleared rating. It still carries a timestamp and starts
        /// unsynced, so the clearing can be synced to the server.
        /// </summary>
        public ProfileRatingData(Guid profile_id, long media_id, int? rating, DateTime ratingtimestamp)
        {
            ProfileId = profile_id;
            MediaId = media_id;
            Rating = rating;
            RatingTimestamp = ratingtimestamp;
            Synced = false;
        }

        /// <summary>
        /// ProfileId and MediaId come from the key. The field order must match ToByteBuffer, and
        /// there are no length checks.
        /// </summary>
        public ProfileRatingData(Guid profile_id, long media_id, byte[] r)
        {
            int pos = 0;

            ProfileId = profile_id;
            MediaId = media_id;
            // Read as an optional value, so a cleared (null) rating round-trips as null rather
            // than as 0.
            Rating = BinaryHelper.ReadOptionalInteger(r, ref pos);
            RatingTimestamp = BinaryHelper.ReadDateTime(r, ref pos);
            Synced = BinaryHelper.ReadBoolean(r, ref pos);
            MetadataId = BinaryHelper.ReadOptionalLong(r, ref pos);
            ContentId = BinaryHelper.ReadOptionalLong(r, ref pos);
            LibraryId = BinaryHelper.ReadOptionalLong(r, ref pos);
            FileSignature = BinaryHelper.ReadByteArray(r, ref pos);
        }

        public ByteBuffer ToByteBuffer()
        {
            using (var bbs = new ByteBufferStream())
            {
                BinaryHelper.WriteOptionalInteger(Rating, bbs);
                BinaryHelper.WriteDateTime(RatingTimestamp, bbs);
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
