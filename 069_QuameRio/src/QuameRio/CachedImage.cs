using Base;
using System;

namespace QuameRio
{
    public sealed class CachedImage
    {
        public long Size { get; set; }
        public string Key { get; set; }
        public string ETag { get; set; }
        public DateTime? Expiration { get; set; }
        public int? OriginalWidth { get; set; }
        public int? OriginalHeight { get; set; }
        public ImageFeatures OriginalFeatures { get; set; } //face detection results
        public long LastUsed { get; set; }

        /// <summary>
        /// Field order here is the binary format. The constructor below must read the fields in
        /// exactly this sequence, and any new field belongs at the end, after the features.
        /// </summary>
        public ByteBuffer ToByteBuffer()
        {
            using (var bufferStream = new ByteBufferStream())
            {
                Zendazo.Runtime.BinaryHelper.WriteLong(Size, bufferStream);
                Zendazo.Runtime.BinaryHelper.WriteString(Key, bufferStream);
                Zendazo.Runtime.BinaryHelper.WriteOptionalString(ETag, bufferStream);
                Zendazo.Runtime.BinaryHelper.WriteOptionalDateTime(Expiration, bufferStream);
                Zendazo.Runtime.BinaryHelper.WriteOptionalInteger(OriginalWidth, bufferStream);
                Zendazo.Runtime.BinaryHelper.WriteOptionalInteger(OriginalHeight, bufferStream);
                Zendazo.Runtime.BinaryHelper.WriteLong(LastUsed, bufferStream);
                // Features are stored as an optional JSON string, so a null OriginalFeatures is
                // written as an absent string rather than as empty JSON.
                if (OriginalFeatures != null)
                    Zendazo.Runtime.BinaryHelper.WriteOptionalString(JSON.JsonEncode(OriginalFeatures.ToJson(), false, false), bufferStream);
                else
                    Zendazo.Runtime.BinaryHelper.WriteOptionalString(null, bufferStream);

                // Returns a retained buffer, so it stays valid after the stream is disposed.
                return bufferStream.Buffer.Retain();
            }
        }

        public CachedImage() { }

        /// <summary>
        /// Reads the fields in the same order ToByteBuffer writes them, advancing pos through the
        /// buffer.
        /// </summary>
        public CachedImage(ByteBuffer bb)
        {
            int pos = 0;
            var buffer = bb.Data;
            Size = Zendazo.Runtime.BinaryHelper.ReadLong(buffer, ref pos);
            Key = Zendazo.Runtime.BinaryHelper.ReadString(buffer, ref pos);
            ETag = Zendazo.Runtime.BinaryHelper.ReadOptionalString(buffer, ref pos);
            Expiration = Zendazo.Runtime.BinaryHelper.ReadOptionalDateTime(buffer, ref pos);
            OriginalWidth = Zendazo.Runtime.BinaryHelper.ReadOptionalInteger(buffer, ref pos);
            OriginalHeight = Zendazo.Runtime.BinaryHelper.ReadOptionalInteger(buffer, ref pos);
            LastUsed = Zendazo.Runtime.BinaryHelper.ReadLong(buffer, ref pos);
            var featurestring = Zendazo.Runtime.BinaryHelper.ReadOptionalString(buffer, ref pos);
            // An absent features string leaves OriginalFeatures null. Decoded JSON that is not an
            // object also gives null, since FromJson returns null for null input.
            if (featurestring != null)
            {
                OriginalFeatures = ImageFeatures.FromJson(JSON.JsonDecode(featurestring) as JDictionary);
            }
        }
    }
}
