using System;
using Base;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// Storage model for a play.  A play is any use of a music item.  It may be to enqueue it,
    /// or playback a portion of it.  If partially played we store the duration.
    /// </summary>
    public class Play
    {
        /// <summary>
        /// Unique ID for this play.  This is the storage engine key.
        /// </summary>
        public long PlayId { get; set; }

        /// <summary>
        /// The Profile that is making use of the item.
        /// </summary>
        public Guid ProfileId { get; set; }

        /// <summary>
        /// The duration of playback.  If zero the track was not played - usually a queue
        /// only interaction.
        /// </summary>
        public int Seconds { get; set; }

        /// <summary>
        /// The date and time of the interaction.
        /// </summary>
        public DateTime Time { get; set; }

        /// <summary>
        /// The broker that this play originated on.
        /// </summary>
        public Guid BrokerId { get; set; }

        /// <summary>
        /// Was this play deleted?  Needed because the play needs to propagate to the server.
        /// </summary>
        public bool Deleted { get; set; }

        /// <summary>
        /// Was this play heard on this broker or on another device?  This flag
        /// is created by the UI because it is normally known at the play time.  In the
        /// situation where the broker that the UI is connected to is not the same as
        /// the play originated on we do not have enough context at the time of storage.
        /// Sigh!
        /// </summary>
        public bool? IsFromSwim { get; set; }

        /// <summary>
        /// Was this play heard from a MixEngine I.E. Radio
        /// </summary>
        public bool? IsFromMix { get; set; }

        /// <summary>
        /// Was this play heard from the mobile app?
        /// </summary>
        public bool? IsFromMobile { get; set; }

        /// <summary>
        /// Should this play be synced to the server?
        /// </summary>
        public bool Synced { get; set; }

        /// <summary>
        /// The Media ID - stored for bucket represenation or easy access.
        /// </summary>
        public long? MediaId { get; set; }

        /// <summary>
        /// The Metadata ID - stored for bucket represenation or easy access.
        /// </summary>
        public long? MetadataId { get; set; }

        /// <summary>
        /// The Content ID - stored for bucket represenation or easy access.
        /// </summary>
        public long? ContentId { get; set; }

        /// <summary>
        /// The Library ID - stored for bucket represenation or easy access.
        /// </summary>
        public long? LibraryId { get; set; }

        /// <summary>
        /// Device signature - stored for bucket representation or easy access.
        /// </summary>
        public byte[] FileSignature { get; set; }

        /// <summary>
        /// The time of the last sync.
        /// </summary>
        public DateTime UpdateTimestamp { get; set; }

        public Play()
        {
        }


        #region Disk serialization
        /// <summary>
        /// Reads the fields in exactly the order ToByteBuffer writes them. Any new field has to be
        /// appended at the end and guarded by a pos &lt; length check, so that shorter records
        /// still load.
        /// </summary>
        public Play(long play_id, byte[] r, int length)
        {
            // Read offset, advanced by each BinaryHelper read. Fields have no tags, so a single
            // misplaced read shifts every later field.
            int pos = 0;

            PlayId = play_id;
            ProfileId = BinaryHelper.ReadGuid(r, ref pos);
            MediaId = BinaryHelper.ReadOptionalLong(r, ref pos);
            MetadataId = BinaryHelper.ReadOptionalLong(r, ref pos);
            ContentId = BinaryHelper.ReadOptionalLong(r, ref pos);
            LibraryId = BinaryHelper.ReadOptionalLong(r, ref pos);
            Seconds = BinaryHelper.ReadInteger(r, ref pos);
            Time = BinaryHelper.ReadDateTime(r, ref pos);
            BrokerId = BinaryHelper.ReadGuid(r, ref pos);
            Synced = BinaryHelper.ReadBoolean(r, ref pos);
            FileSignature = BinaryHelper.ReadByteArray(r, ref pos);
            Deleted = BinaryHelper.ReadBoolean(r, ref pos);

            // Three-state flag stored as one byte: 0 is null, 1 is true, 2 is false. Any other
            // byte leaves IsFromSwim unchanged, which is null for a fresh object.
            switch (BinaryHelper.ReadByte(r, ref pos))
            {
                case 0:
                    IsFromSwim = null;
                    break;
                case 1:
                    IsFromSwim = true;
                    break;
                case 2:
                    IsFromSwim = false;
                    break;
            }

            // Everything after IsFromSwim is optional on read. A record that ends here gets
            // UpdateTimestamp = Time and null IsFromMix and IsFromMobile.
            if (pos < length)
            {
                UpdateTimestamp = BinaryHelper.ReadDateTime(r, ref pos);

                // A stored DateTime.MinValue is treated as unset and replaced with the play time,
                // so UpdateTimestamp always holds a real time after loading.
                if (UpdateTimestamp == DateTime.MinValue)
                {
                    UpdateTimestamp = Time;
                }
            }
            else
            {
                UpdateTimestamp = Time;
            }

            // IsFromMix and IsFromMobile are nested so that a record ending after IsFromMix still
            // loads. IsFromMobile is only read when a further byte remains.
            if (pos < length)
            {
                switch (BinaryHelper.ReadByte(r, ref pos))
                {
                    case 0:
                        IsFromMix = null;
                        break;
                    case 1:
                        IsFromMix = true;
                        break;
                    case 2:
                        IsFromMix = false;
                        break;
                }

                if (pos < length)
                {
                    switch (BinaryHelper.ReadByte(r, ref pos))
                    {
                        case 0:
                            IsFromMobile = null;
                            break;
                        case 1:
                            IsFromMobile = true;
                            break;
                        case 2:
                            IsFromMobile = false;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Always writes the full layout, including all optional trailing fields, in the same order
        /// the reading constructor expects. PlayId is not written because it is the storage key.
        /// </summary>
        public ByteBuffer ToByteBuffer()
        {
            using (var bbs = new ByteBufferStream())
            {
                BinaryHelper.WriteGuid(ProfileId, bbs);
                BinaryHelper.WriteOptionalLong(MediaId, bbs);
                BinaryHelper.WriteOptionalLong(MetadataId, bbs);
                BinaryHelper.WriteOptionalLong(ContentId, bbs);
                BinaryHelper.WriteOptionalLong(LibraryId, bbs);
                BinaryHelper.WriteInteger(Seconds, bbs);
                BinaryHelper.WriteDateTime(Time, bbs);
                BinaryHelper.WriteGuid(BrokerId, bbs);
                BinaryHelper.WriteBoolean(Synced, bbs);
                BinaryHelper.WriteByteArray(FileSignature, bbs);
                BinaryHelper.WriteBoolean(Deleted, bbs);

                // Same encoding as the reader: null is 0, true is 1, false is 2. Exactly one of
                // these three branches runs.
                if (IsFromSwim == null)
                {
                    BinaryHelper.WriteByte(0, bbs);
                }
                if (IsFromSwim == true)
                {
                    BinaryHelper.WriteByte(1, bbs);
                }
                if (IsFromSwim == false)
                {
                    BinaryHelper.WriteByte(2, bbs);
                }

                // Must stay after the IsFromSwim byte, because the reader expects UpdateTimestamp
                // at this position.
                BinaryHelper.WriteDateTime(UpdateTimestamp, bbs);

                if (IsFromMix == null)
                {
                    BinaryHelper.WriteByte(0, bbs);
                }
                if (IsFromMix == true)
                {
                    BinaryHelper.WriteByte(1, bbs);
                }
                if (IsFromMix == false)
                {
                    BinaryHelper.WriteByte(2, bbs);
                }
                // IsFromMobile is last in the record. The reader only reaches it when IsFromMix
                // was also present.
                if (IsFromMobile == null)
                {
                    BinaryHelper.WriteByte(0, bbs);
                }
                if (IsFromMobile == true)
                {
                    BinaryHelper.WriteByte(1, bbs);
                }
                if (IsFromMobile == false)
                {
                    BinaryHelper.WriteByte(2, bbs);
                }

                // Retained because the stream is disposed when the using block ends, while the
                // buffer is returned to the caller.
                return bbs.Buffer.Retain();
            }
        }
        #endregion
    }
}
