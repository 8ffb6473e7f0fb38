using System;

namespace QuameRio
{
    /// <summary>
    /// A texture on the device. Content* describe the image inside it (a texture may be larger
    /// than its image: UV extents run 0..0xffff over the whole texture). Dispose hands the texture
    /// back to its device target.
    /// </summary>
    public interface DeviceTexture : IDisposable, IComparable<DeviceTexture>
    {
        uint Id { get; }
        int Width { get; }
        int Height { get; }
        int ContentWidth { get; set; }
        int ContentHeight { get; set; }
        ushort ContentUvWidth { get; set; }
        ushort ContentUvHeight { get; set; }
        bool ContentIsOpaque { get; set; }
        bool ContentIsPremultiplied { get; set; }

        void Update(int x, int y, int w, int h, nint buf, int bufChannels, int bytesPerChannel, bool updateMipmaps = false);
    }
}
