/*
 * Holds the compact form of an album's metadata and converts it to and from a versioned binary
 * record. One constructor decodes a record made by WriteTo; the other copies fields from the full
 * BasicAlbumMetadata message. ToByteBuffer wraps WriteTo for storage. Reading and writing must
 * keep the same field order, and the leading version byte lets an older record be rejected before
 * it is misread.
 */
using System;
using Base;
using System.IO;
using System.Linq;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker;
using Zalsabex.Broker.Music;

namespace Eldelin.Broker.Music {

    public class LoadBasicAlbum
    {
        /// <summary>
        /// A change to field order or encoding needs a new value here, so records in the old layout
        /// throw InvalidVersionException on read.
        /// </summary>
        private const byte BinaryFormatVersion = 6;

        public long AlbumId { get; private set; }
        public long[] MainPerformerIds { get; private set; }

        public Guid? BrokerId { get; private set; }

        public string ImageUrl { get; private set; }
        public long? ImageId { get; private set; }

        public string Title { get; private set; }
        public string PerformedBy { get; private set; }

        public NullDateValue Date { get; private set; }
        public AlbumType Type { get; private set; }

        /// <summary>
        /// Reads fields in the order WriteTo writes them, moving off past each. A first byte other
        /// than BinaryFormatVersion throws before any field is read.
        /// </summary>
        public LoadBasicAlbum(byte[] r)
        {
            var off = 0;

            var file_version = BinaryHelper.ReadByte(r, ref off);
            if (file_version != BinaryFormatVersion) {
                throw new Base.InvalidVersionException();
            }

            AlbumId = BinaryHelper.ReadLong(r, ref off);
            MainPerformerIds = BinaryHelper.ReadLongArray(r, ref off);

            BrokerId = BinaryHelper.ReadOptionalGuid(r, ref off);

            ImageUrl = BinaryHelper.ReadOptionalString(r, ref off);
            ImageId = BinaryHelper.ReadOptionalPositiveLong(r, ref off);

            Title = BinaryHelper.ReadString(r, ref off);
            PerformedBy = BinaryHelper.ReadString(r, ref off);

            Date = MusicBinaryHelper.ReadNullDateValue(r, ref off);
            Type = (AlbumType)BinaryHelper.ReadByte(r, ref off);
        }

        public LoadBasicAlbum(Eldelin.Msg.Metadata.BasicAlbumMetadata full)
        {
            AlbumId = full.AlbumId;
            // ToArray copies the id list, so later changes to the message's list do not reach this
            // object.
            MainPerformerIds = full.MainPerformerIds.ToArray();

            BrokerId = full.BrokerId;

            ImageUrl = full.ImageUrl;
            ImageId = full.ImageId;

            Title = full.Title;
            PerformedBy = full.PerformedBy;

            // A missing date becomes NullDateValue.Empty rather than null.
            Date = full.Date == null ? NullDateValue.Empty : full.Date.ToNullDateValue();
            Type = Utils.Parse<AlbumType>(full.Type);
        }

        public void WriteTo(Stream ms)
        {
            BinaryHelper.WriteByte(BinaryFormatVersion, ms);

            BinaryHelper.WriteLong(AlbumId, ms);
            BinaryHelper.WriteLongArray(MainPerformerIds, ms);

            BinaryHelper.WriteOptionalGuid(BrokerId, ms);

            BinaryHelper.WriteOptionalString(ImageUrl, ms);
            BinaryHelper.WriteOptionalPositiveLong(ImageId, ms);

            BinaryHelper.WriteString(Title, ms);
            BinaryHelper.WriteOptionalString(PerformedBy, ms);

            MusicBinaryHelper.WriteNullDateValue(Date, ms);

            // Type is written as a single byte and cast back to AlbumType on read.
            BinaryHelper.WriteByte((byte)Type, ms);
        }

        /// <summary>
        /// Writes into a ByteBufferStream and retains its buffer before the stream is disposed, so
        /// the returned buffer outlives the stream.
        /// </summary>
        public Base.ByteBuffer ToByteBuffer()
        {
            using (var rr = new Base.ByteBufferStream())
            {
                WriteTo(rr);
                return rr.Buffer.Retain();
            }
        }
    }
}
