/*
 * Holds the compact form of a track's metadata as a versioned binary record. One constructor
 * decodes bytes written by WriteTo; the other copies the full BasicTrackMetadata message,
 * including performer, album and location ids. The first byte is the format version, and decoding
 * throws on a mismatch so BasicDb can rebuild the record from the full message.
 */
using System;
using Base;
using System.IO;
using System.Linq;
using Zalsabex.Broker;
using Zalsabex.Broker.Music;

namespace Eldelin.Broker.Music {

    public class LoadBasicTrack
    {
        /// <summary>
        /// Needs a new value whenever the field order or encoding changes.
        /// </summary>
        private const byte BinaryFormatVersion = 2;

        public long TrackId { get; private set; }

        public Guid? BrokerId { get; private set; }

        public long[] PerformerIds { get; private set; }

        public Guid LocationId { get; private set; }
        public long AlbumId { get; private set; }

        public string Title { get; private set; }
        public int LengthMs { get; private set; }
        public int TrackNumber { get; private set; }
        public int MediaNumber { get; private set; }

        public bool IsPlayable { get; private set; }

        public double? Popularity { get; private set; }

        /// <summary>
        /// Fields are read in exactly the order WriteTo writes them; a version byte other than
        /// BinaryFormatVersion throws before TrackId is read.
        /// </summary>
        public LoadBasicTrack(byte[] r)
        {

            var off = 0;

            var file_version = BinaryHelper.ReadByte(r, ref off);
            if (file_version != BinaryFormatVersion) {
                throw new Base.InvalidVersionException();
            }

            TrackId = BinaryHelper.ReadLong(r, ref off);

            BrokerId = BinaryHelper.ReadOptionalGuid(r, ref off);

            PerformerIds = BinaryHelper.ReadLongArray(r, ref off);

            LocationId = BinaryHelper.ReadGuid(r, ref off);
            AlbumId = BinaryHelper.ReadLong(r, ref off);

            Title = BinaryHelper.ReadString(r, ref off);
            LengthMs = BinaryHelper.ReadInteger(r, ref off);
            TrackNumber = BinaryHelper.ReadInteger(r, ref off);
            MediaNumber = BinaryHelper.ReadInteger(r, ref off);

            IsPlayable = BinaryHelper.ReadBoolean(r, ref off);

            // Popularity is optional, so a record can carry no value and the property stays null.
            Popularity = BinaryHelper.ReadOptionalDouble(r, ref off);
        }

        public LoadBasicTrack(Eldelin.Msg.Metadata.BasicTrackMetadata full)
        {
            TrackId = full.TrackId;

            BrokerId = full.BrokerId;

            // ToArray gives this object its own copy of the performer ids.
            PerformerIds = full.PerformerIds.ToArray();

            LocationId = full.LocationId;
            AlbumId = full.AlbumId;

            Title = full.Title;
            LengthMs = full.LengthMs;
            TrackNumber = full.TrackNumber;
            MediaNumber = full.MediaNumber;

            // An unset IsPlayable defaults to true, unlike the performer flags, which default to
            // false.
            IsPlayable = full.IsPlayable ?? true;

            Popularity = full.Popularity;
        }

        public void WriteTo(Stream ms)
        {
            BinaryHelper.WriteByte(BinaryFormatVersion, ms);

            BinaryHelper.WriteLong(TrackId, ms);

            BinaryHelper.WriteOptionalGuid(BrokerId, ms);

            BinaryHelper.WriteLongArray(PerformerIds, ms);

            BinaryHelper.WriteGuid(LocationId, ms);
            BinaryHelper.WriteLong(AlbumId, ms);

            BinaryHelper.WriteString(Title, ms);
            BinaryHelper.WriteInteger(LengthMs, ms);
            BinaryHelper.WriteInteger(TrackNumber, ms);
            BinaryHelper.WriteInteger(MediaNumber, ms);

            BinaryHelper.WriteBoolean(IsPlayable, ms);

            BinaryHelper.WriteOptionalDouble(Popularity, ms);
        }

        /// <summary>
        /// Retains the buffer before the stream is disposed, so the returned buffer stays usable.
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
