/*
 * Holds the compact form of a performer's metadata as a versioned binary record. It is built
 * either by decoding bytes written by WriteTo or by copying the full BasicPerformerMetadata
 * message. The first byte carries the format version, and a mismatch makes decoding throw so that
 * BasicDb can rebuild the record.
 */
using System;
using Base;
using System.IO;
using Zalsabex.Broker;
using Zalsabex.Broker.Music;

namespace Eldelin.Broker.Music {

    public class LoadBasicPerformer
    {
        /// <summary>
        /// Needs a new value whenever the field layout below changes, so records in the old layout
        /// are rejected.
        /// </summary>
        private const byte BinaryFormatVersion = 3;

        public long PerformerId { get; private set; }

        public Guid? BrokerId { get; private set; }

        public string Name { get; private set; }

        public string ImageUrl { get; private set; }
        public long? ImageId { get; private set; }

        public bool IsVariousArtists { get; private set; }

        public bool IsUnknownComposer { get; private set; }

        /// <summary>
        /// Reads in the same order WriteTo writes. A version mismatch throws
        /// InvalidVersionException before any field is read.
        /// </summary>
        public LoadBasicPerformer(byte[] r)
        {

            var off = 0;

            var file_version = BinaryHelper.ReadByte(r, ref off);
            if (file_version != BinaryFormatVersion) {
                throw new Base.InvalidVersionException();
            }

            PerformerId = BinaryHelper.ReadLong(r, ref off);

            BrokerId = BinaryHelper.ReadOptionalGuid(r, ref off);

            Name = BinaryHelper.ReadString(r, ref off);

            ImageUrl = BinaryHelper.ReadOptionalString(r, ref off);
            ImageId = BinaryHelper.ReadOptionalPositiveLong(r, ref off);

            IsVariousArtists = BinaryHelper.ReadBoolean(r, ref off);
            IsUnknownComposer = BinaryHelper.ReadBoolean(r, ref off);
        }

        public LoadBasicPerformer(Eldelin.Msg.Metadata.BasicPerformerMetadata full)
        {
            PerformerId = full.PerformerId;

            BrokerId = full.BrokerId;

            Name = full.Name;

            ImageUrl = full.ImageUrl;
            ImageId = full.ImageId;

            // Flags missing from the full message default to false.
            IsVariousArtists = full.IsVariousArtists ?? false;
            IsUnknownComposer = full.IsUnknownComposer ?? false;
        }

        public void WriteTo(Stream ms)
        {
            BinaryHelper.WriteByte(BinaryFormatVersion, ms);

            BinaryHelper.WriteLong(PerformerId, ms);

            BinaryHelper.WriteOptionalGuid(BrokerId, ms);

            BinaryHelper.WriteString(Name, ms);

            BinaryHelper.WriteOptionalString(ImageUrl, ms);
            BinaryHelper.WriteOptionalPositiveLong(ImageId, ms);

            BinaryHelper.WriteOptionalBoolean(IsVariousArtists, ms);
            BinaryHelper.WriteOptionalBoolean(IsUnknownComposer, ms);
        }

        /// <summary>
        /// Retains the buffer before the stream is disposed, so the caller receives a buffer that
        /// is still valid.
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
