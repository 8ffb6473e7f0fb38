using System;
using System.Buffers.Binary;

namespace Zalsabex.Audio.AirPlay
{
    /// <summary>
    /// The pixel dimensions of a JPEG, read from its header.  Now Playing ships
    /// them with the artwork.
    /// </summary>
    internal static class JpegSize
    {
        /// <summary>
        /// The image's width and height, or false where the bytes are not a JPEG.
        /// </summary>
        public static bool TryRead(ReadOnlySpan<byte> jpeg, out int width, out int height)
        {
            width = height = 0;
            // A JPEG begins with the SOI marker FF D8, so anything else is rejected.
            if (jpeg.Length < 4 || jpeg[0] != 0xFF || jpeg[1] != 0xD8)
            {
                return false;
            }

            var offset = 2;
            while (offset + 4 <= jpeg.Length)
            {
                if (jpeg[offset] != 0xFF)
                {
                    return false;
                }

                var marker = jpeg[offset + 1];
                // An FF byte repeated before a marker is fill and is skipped one byte at a time.
                if (marker == 0xFF)
                {
                    offset++;
                    continue;
                }
                // Markers 01 and D0 to D8 stand alone and have no length field.
                if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD8))
                {
                    offset += 2;
                    continue;
                }
                // Reaching end of image or start of scan without an SOF means no size is
                // available.
                if (marker == 0xD9 || marker == 0xDA)
                {
                    return false;
                }

                var segment = BinaryPrimitives.ReadUInt16BigEndian(jpeg.Slice(offset + 2, 2));
                // The segment length counts its own two bytes, so a value below 2 is malformed.
                if (segment < 2)
                {
                    return false;
                }

                if (IsStartOfFrame(marker))
                {
                    if (offset + 9 > jpeg.Length)
                    {
                        return false;
                    }
                    // An SOF holds its length, then precision, then height and width, each
                    // big-endian.
                    height = BinaryPrimitives.ReadUInt16BigEndian(jpeg.Slice(offset + 5, 2));
                    width = BinaryPrimitives.ReadUInt16BigEndian(jpeg.Slice(offset + 7, 2));
                    return width > 0 && height > 0;
                }

                offset += 2 + segment;
            }
            return false;
        }

        /// <summary>The JPEG markers that carry an SOF (start-of-frame) header.</summary>
        private static bool IsStartOfFrame(byte marker)
            => marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
    }
}
