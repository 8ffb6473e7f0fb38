/*
 * Holds an image file's format, width, height, Bpp and a free-form Type string as plain settable
 * properties.
 */
using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    [ByVal]
    public sealed class AuxFileImageProperties
    {
        public ImageFormat Format { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Bpp { get; set; }
        public string Type { get; set; }
    }
}
