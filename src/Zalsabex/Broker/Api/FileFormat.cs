/*
 * Audio file formats. The numbering skips 9 to 11 and 16, so not every int up to 19 is a defined
 * value.
 */
namespace Zalsabex.Broker.Api
{
    public enum FileFormat : int
    {
        Unknown = 0,
        Flac = 1,
        Aac = 2,
        Alac = 3,
        Mp3 = 4,
        Wav = 5,
        Ogg = 6,
        Aiff = 7,
        Wma = 8,
        Tidal = 12,
        Dsf = 13,
        Dff = 14,
        Qobuz = 15,
        KKBox = 17,
        Mp4 = 18,
        AdaptiveMp4 = 19,
    }
}
