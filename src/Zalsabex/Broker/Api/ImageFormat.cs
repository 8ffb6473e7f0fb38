/*
 * Enumerates image formats with fixed values, and because Unknown is zero an unset ImageFormat
 * reads as Unknown.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api {
    public enum ImageFormat
    {
        Unknown  = 0,
        Jpeg     = 1,
        Png      = 2,
        Gif      = 3,
        Bmp      = 4,
        Tiff     = 5,
        Dxt1     = 6,
        Dxt2     = 7,
        Dxt3     = 8,
        Dxt4     = 9,
        Dxt5     = 10,
        BrooRaw  = 11,
    }
}
