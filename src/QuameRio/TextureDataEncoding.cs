namespace QuameRio
{
    /// <summary>
    /// How the bytes handed to a texture load are laid out: an encoded image file (its format read
    /// from the data), raw pixels, or ASTC-compressed blocks uploaded as they are.
    /// </summary>
    public enum TextureDataEncoding
    {
        ENCODED_AUTODETECT,
        ENCODED_UNCOMPRESSED_RGB,
        ENCODED_UNCOMPRESSED_RGBA,
        RAW_R8,
        RAW_BGRA8,
        COMPRESSED_ASTC,
    }
}
