using System;

namespace Zalsabex.KKBox
{
    /// <summary>
    /// Stored form of a sound quality: its enum name. Reading ignores case and takes LOSSLESS,
    /// the level an account starts with, for a name it doesn't know.
    /// </summary>
    public static class KKBoxUtils
    {
        public static SoundQuality ParseSoundQuality(string s)
        {
            return Enum.TryParse<SoundQuality>(s, true, out var q) ? q : SoundQuality.LOSSLESS;
        }

        public static string SoundQualityToString(SoundQuality q)
        {
            return q.ToString();
        }
    }
}
