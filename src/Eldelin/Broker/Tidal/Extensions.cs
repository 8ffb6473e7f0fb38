/*
 * Converts between the broker API's TidalStreamFormat and the Zalsabex Tidal SoundQuality enum in
 * both directions, with one case per quality level. The two switches mirror each other, so a round
 * trip returns the starting value. Any value without a case throws ArgumentException, so a member
 * added to either enum needs a matching case in both methods.
 */
using System;
using Eldelin.Broker.Api;

namespace Eldelin.Broker.Tidal
{
    public static class Extensions
    {
        /// <summary>
        /// Maps each API format to the SoundQuality member of the same name, for example Hi_Fi to
        /// SoundQuality.Hi_Fi.
        /// </summary>
        public static Zalsabex.Tidal.SoundQuality ToTidal(this TidalStreamFormat api_sq)
        {
            switch (api_sq)
            {
                case TidalStreamFormat.Hi_Res_Flac: return Zalsabex.Tidal.SoundQuality.Hi_Res_Flac;
                case TidalStreamFormat.Hi_Res: return Zalsabex.Tidal.SoundQuality.Hi_Res;
                case TidalStreamFormat.Hi_Fi: return Zalsabex.Tidal.SoundQuality.Hi_Fi;
                case TidalStreamFormat.High_320: return Zalsabex.Tidal.SoundQuality.High_320;
                case TidalStreamFormat.Low_96: return Zalsabex.Tidal.SoundQuality.Low_96;
                case TidalStreamFormat.Low_48: return Zalsabex.Tidal.SoundQuality.Low_48;
                default: throw new ArgumentException("api");
            }
        }

        /// <summary>
        /// Inverse of ToTidal. Values cast from integers that match no listed member reach the
        /// default branch and throw.
        /// </summary>
        public static TidalStreamFormat ToApi(this Zalsabex.Tidal.SoundQuality tidal_sq)
        {
            switch (tidal_sq)
            {
                case Zalsabex.Tidal.SoundQuality.Hi_Res_Flac: return TidalStreamFormat.Hi_Res_Flac;
                case Zalsabex.Tidal.SoundQuality.Hi_Res: return TidalStreamFormat.Hi_Res;
                case Zalsabex.Tidal.SoundQuality.Hi_Fi: return TidalStreamFormat.Hi_Fi;
                case Zalsabex.Tidal.SoundQuality.High_320: return TidalStreamFormat.High_320;
                case Zalsabex.Tidal.SoundQuality.Low_96: return TidalStreamFormat.Low_96;
                case Zalsabex.Tidal.SoundQuality.Low_48: return TidalStreamFormat.Low_48;
                default: throw new ArgumentException("tidal_sq");
            }
        }
    }
}
