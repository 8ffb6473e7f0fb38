/*
 * Holds the metadata kept for one cached image (key, size, ETag, expiry, original dimensions,
 * detected features and a last-used value) and turns it into a ByteBuffer and back. ToByteBuffer
 * writes the fields through BinaryMessageUtils in a fixed order. The ByteBuffer constructor reads
 * them back in that same order with a shared position cursor, so the two methods must always
 * change together. Features travel as an optional JSON string.
 */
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

        public ByteBuffer ToByteBuffer()
        {
            using (var bufferStream = new ByteBufferStream())
            {
                Messaging.BinaryMessageUtils.WriteLong(Size, bufferStream);
                Messaging.BinaryMessageUtils.WriteString(Key, bufferStream);
                Messaging.BinaryMessageUtils.WriteOptionalString(ETag, bufferStream);
                Messaging.BinaryMessageUtils.WriteOptionalDateTime(Expiration, bufferStream);
                Messaging.BinaryMessageUtils.WriteOptionalInteger(OriginalWidth, bufferStream);
                Messaging.BinaryMessageUtils.WriteOptionalInteger(OriginalHeight, bufferStream);
                Messaging.BinaryMessageUtils.WriteLong(LastUsed, bufferStream);
                // A null feature set is written as an absent optional string, which the reader
                // below turns back into a null OriginalFeatures rather than an empty face list.
                if (OriginalFeatures != null)
                    Messaging.BinaryMessageUtils.WriteOptionalString(JSON.JsonEncode(OriginalFeatures.ToJson(), false, false), bufferStream);
                else
                    Messaging.BinaryMessageUtils.WriteOptionalString(null, bufferStream);

                // Retain runs before the using block disposes the stream, so the buffer handed to
                // the caller outlives the stream.
                return bufferStream.Buffer.Retain();
            }
        }

        public CachedImage() { }

        public CachedImage(ByteBuffer bb)
        {
            // Each read advances pos past its field, so the reads must match ToByteBuffer's write
            // order field for field.
            int pos = 0;
            var buffer = bb.Data;
            Size = Messaging.BinaryMessageUtils.ReadLong(buffer, ref pos);
            Key = Messaging.BinaryMessageUtils.ReadString(buffer, ref pos);
            ETag = Messaging.BinaryMessageUtils.ReadOptionalString(buffer, ref pos);
            Expiration = Messaging.BinaryMessageUtils.ReadOptionalDateTime(buffer, ref pos);
            OriginalWidth = Messaging.BinaryMessageUtils.ReadOptionalInteger(buffer, ref pos);
            OriginalHeight = Messaging.BinaryMessageUtils.ReadOptionalInteger(buffer, ref pos);
            LastUsed = Messaging.BinaryMessageUtils.ReadLong(buffer, ref pos);
            var featurestring = Messaging.BinaryMessageUtils.ReadOptionalString(buffer, ref pos);
            if (featurestring != null)
            {
                OriginalFeatures = ImageFeatures.FromJson(JSON.JsonDecode(featurestring) as JDictionary);
            }
        }
    }
}
