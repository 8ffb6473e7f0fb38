using System;
using Base;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// Represents anything a user can search for: searches, artists, genres, album, tracks, etc 
    /// This bucket will have new items added to replace the Search Recent or Performer Recent
    /// </summary>
    public class Recent
    {
        /// <summary>
        /// Unique id for the recent container
        /// </summary>
        public long RecentId { get; set; } = GenerateRecentId();

        /// <summary>
        /// The Profile that is making use of the item.
        /// </summary>
        public Guid ProfileId { get; set; }

        /// <summary>
        /// The date and time of the interaction - this should be the time the search or Media was searched for, selected or played.
        /// </summary>
        public DateTime Time { get; set; } = RealTime.UtcNow;

        /// <summary>
        /// The type of recent this object represents searches, artists, genres, albums, etc
        /// </summary>
        public string DataType { get; set; }

        /// <summary>
        /// Used for Artist searches where some search results are for either a performer or for composer
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Can represent a media id, an artist id, a genre Id etc.
        /// </summary>
        public long? MetadataId { get; set; }

        /// <summary>
        /// Content id of the media - this is for playlists, tracks and albums
        /// </summary>
        public long? ContentId { get; set; }

        /// <summary>
        /// Library id where the media item that was picked came from - this is for playlists, tracks and albums
        /// </summary>
        public long? LibraryId { get; set; }

        /// <summary>
        /// The text string that was searched for.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Genre selected - can be not used
        /// </summary>
        public string Genre { get; set; }


        public Recent()
        {
        }

        #region Disk serialization
        /// <summary>
        /// RecentId and ProfileId come from the key. Assigning RecentId here overwrites the id that
        /// the field initializer generated.
        /// </summary>
        public Recent(Guid profile_id, long recent_id, byte[] r, int length)
        {
            int pos = 0;

            ProfileId = profile_id;
            RecentId = recent_id;
            Time = BinaryHelper.ReadDateTime(r, ref pos);
            DataType = BinaryHelper.ReadString(r, ref pos);
            Type = BinaryHelper.ReadString(r, ref pos);
            MetadataId = BinaryHelper.ReadOptionalLong(r, ref pos);
            ContentId = BinaryHelper.ReadOptionalLong(r, ref pos);
            LibraryId = BinaryHelper.ReadOptionalLong(r, ref pos);

            // A trailing text field exists only for "string" and "genre" records. Any other
            // DataType ends after LibraryId, so reader and writer must branch on the same values.
            if (DataType == "string")
            {
                Text = BinaryHelper.ReadOptionalString(r, ref pos);
            }
            else if (DataType == "genre")
            {
                Genre = BinaryHelper.ReadOptionalString(r, ref pos);
            }
        }

        public ByteBuffer ToByteBuffer()
        {
            using (var bbs = new ByteBufferStream())
            {
                BinaryHelper.WriteDateTime(Time, bbs);
                BinaryHelper.WriteString(DataType, bbs);
                BinaryHelper.WriteString(Type, bbs);
                BinaryHelper.WriteOptionalLong(MetadataId, bbs);
                BinaryHelper.WriteOptionalLong(ContentId, bbs);
                BinaryHelper.WriteOptionalLong(LibraryId, bbs);
                // Text and Genre share the same trailing slot. Which one gets written depends only
                // on DataType, so setting Text on a "genre" record is not stored.
                if (DataType == "string")
                    BinaryHelper.WriteOptionalString(Text, bbs);
                else if (DataType == "genre")
                    BinaryHelper.WriteOptionalString(Genre, bbs);
                return bbs.Buffer.Retain();

            }
        }
        #endregion

        /// <summary>
        /// Generate an Id based on the date and time that is descending with the latest being the smalled id
        /// </summary>
        /// <returns></returns>
        private static long GenerateRecentId()
        {
            // Latest first
            long ReverseBytes(long value)
            {
                // BitConverter follows machine byte order. On a little-endian machine this swaps
                // the bytes, for example 0x0102 becomes 0x0201000000000000.
                byte[] bytes = BitConverter.GetBytes(value);
                return ((long)bytes[0] << 56) | ((long)bytes[1] << 48) | ((long)bytes[2] << 40) | ((long)bytes[3] << 32) |
                 ((long)bytes[4] << 24) | ((long)bytes[5] << 16) | ((long)bytes[6] << 8) | (long)bytes[7];
            }

            // Subtracting from Int64.MaxValue makes later times give smaller values, so newer
            // items sort first. Two calls within the same tick get the same id.
            return ReverseBytes(Int64.MaxValue - RealTime.UtcNow.Ticks);
        }

        public override string ToString()
        {

            return $"ProfileId={ProfileId} Time={Time} DataType={DataType} Type={Type} MetadataId={MetadataId} ContentId={ContentId} LibraryId={LibraryId} Text={Text} Genre={Genre}";
        }
    }
}
