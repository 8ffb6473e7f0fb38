/*
 * Endpoint kinds. The numbering skips 3, 4 and 5, so not every int from 0 to 18 is a defined
 * value.
 */
namespace Zalsabex.Broker.Api
{
    public enum EndpointType : int
    {
        Local = 0,
        Valbedor = 1,
        AirPlay = 2,
        Jalvono = 6,
        Raat = 7,
        Squeezebox = 8,
        HQPlayer = 9,
        Welratra = 10,
        Telnorex = 11,
        Galvelin = 12,
        Linn = 13,
        Cast = 14,
        NowPlaying = 15,
        CalriRioMobile = 16,
        Analog = 17,
        SoundMatic = 18,
    }
}
