using System;
using System.Buffers.Binary;

namespace QuameRio
{
    /// <summary>
    /// Which colours the pixels of a texture's data hold (255 where a colour is present, 0 where
    /// not), and whether they are stored blue first.
    /// </summary>
    public readonly record struct ColourOrder(byte R, byte G, byte B, byte A, bool BlueFirst)
    {
        public static readonly ColourOrder RGBA = new ColourOrder(255, 255, 255, 255, false);
        public static readonly ColourOrder RGB = new ColourOrder(255, 255, 255, 0, false);
        public static readonly ColourOrder BGRA = new ColourOrder(255, 255, 255, 255, true);
        public static readonly ColourOrder Red = new ColourOrder(255, 0, 0, 0, false);
    }

    /// <summary>
    /// Flags of GdiApi.GetImageInformation's last item.
    /// </summary>
    public static class ImageInformation
    {
        public const int IS_OPAQUE = 1;
        public const int IS_SRGB = 2;
    }

    /// <summary>
    /// Reads what a texture load needs to know about image data before decoding it.
    /// </summary>
    public static class GdiApi
    {
        const uint AstcMagic = 0x5CA1AB13;

        /// <summary>
        /// The data's encoding, the size it loads at, its original size, its channel count, its
        /// colour order and ImageInformation flags. Raw data is targetWidth x targetHeight; an
        /// encoded image's size comes from its header.
        /// </summary>
        public static unsafe (TextureDataEncoding, int, int, uint, uint, int, ColourOrder, int) GetImageInformation(nint dataPtr, int dataLength, int targetWidth, int targetHeight, TextureDataEncoding dataEncoding)
        {
            var span = new ReadOnlySpan<byte>((void*)dataPtr, dataLength);
            switch (dataEncoding)
            {
                case TextureDataEncoding.RAW_R8:
                    return (dataEncoding, targetWidth, targetHeight, (uint)targetWidth, (uint)targetHeight, 1, ColourOrder.Red, ImageInformation.IS_OPAQUE);
                case TextureDataEncoding.RAW_BGRA8:
                    return (dataEncoding, targetWidth, targetHeight, (uint)targetWidth, (uint)targetHeight, 4, ColourOrder.BGRA, 0);
                case TextureDataEncoding.ENCODED_UNCOMPRESSED_RGB:
                    return (dataEncoding, targetWidth, targetHeight, (uint)targetWidth, (uint)targetHeight, 3, ColourOrder.RGB, ImageInformation.IS_OPAQUE);
                case TextureDataEncoding.ENCODED_UNCOMPRESSED_RGBA:
                    return (dataEncoding, targetWidth, targetHeight, (uint)targetWidth, (uint)targetHeight, 4, ColourOrder.RGBA, 0);
            }
            if (dataLength >= 16 && BinaryPrimitives.ReadUInt32LittleEndian(span) == AstcMagic)
            {
                // ASTC header: magic, block x/y/z, then 24-bit little-endian x, y and z sizes.
                var w = span[7] | (span[8] << 8) | (span[9] << 16);
                var h = span[10] | (span[11] << 8) | (span[12] << 16);
                return (TextureDataEncoding.COMPRESSED_ASTC, w, h, (uint)w, (uint)h, 4, ColourOrder.RGBA, 0);
            }
            var format = Meltelio.Utils.DetectFormat((byte*)dataPtr, dataLength, out var width, out var height, out var bpp);
            if (format == Meltelio.ImageFormat.Unknown || width <= 0 || height <= 0)
                throw new FormatException("unknown image data");
            var channels = bpp == 8 ? 1 : bpp == 24 ? 3 : 4;
            var order = channels == 1 ? ColourOrder.Red : channels == 3 ? ColourOrder.RGB : ColourOrder.RGBA;
            return (TextureDataEncoding.ENCODED_AUTODETECT, width, height, (uint)width, (uint)height, channels, order, channels < 4 ? ImageInformation.IS_OPAQUE : 0);
        }
    }
}
