using Zalsabex.Tidal;

namespace Zalsabex.Broker.Tidal
{
	/// <summary>
	/// TIDAL-specific converters between the Broker.Api neutral enum and the
	/// TIDAL SoundQuality enum. The neutral API enum can outlive TIDAL, so these
	/// cannot live in Broker.Api (which must not reference Zalsabex.Tidal).
	/// </summary>
	public static class Extensions
	{
		/// <summary>
		/// Maps each neutral level to its TIDAL level. The names are shifted one step: neutral
		/// Hires becomes TIDAL Lossless and neutral Best becomes TIDAL Hires. Any value not listed
		/// throws ArgumentException.
		/// </summary>
		public static SoundQuality ToTidal(this Api.TidalStreamFormat api_sq)
		{
			switch (api_sq)
			{
				case Api.TidalStreamFormat.Best:              return SoundQuality.HiRes;
				case Api.TidalStreamFormat.Hires:             return SoundQuality.Lossless;
				case Api.TidalStreamFormat.Standard:          return SoundQuality.High;
				case Api.TidalStreamFormat.BasicLossy:        return SoundQuality.Low;
				case Api.TidalStreamFormat.AchievableLossLess:return SoundQuality.AchievableLossless;
				case Api.TidalStreamFormat.BasicLossLess:     return SoundQuality.BasicLossless;
				default:
					throw new System.ArgumentException("api");
			}
		}
		/// <summary>
		/// Exact inverse of ToTidal, so a value converted one way and back comes out unchanged. Any
		/// new level must be added to both switches or it throws here.
		/// </summary>
		public static Api.TidalStreamFormat ToApi(this SoundQuality tidal_sq)
		{
			switch (tidal_sq)
			{
				case SoundQuality.HiRes:    return Api.TidalStreamFormat.Best;
				case SoundQuality.Lossless: return Api.TidalStreamFormat.Hires;
				case SoundQuality.High:     return Api.TidalStreamFormat.Standard;
				case SoundQuality.Low:      return Api.TidalStreamFormat.BasicLossy;
				case SoundQuality.AchievableLossless: return Api.TidalStreamFormat.AchievableLossLess;
				case SoundQuality.BasicLossless:      return Api.TidalStreamFormat.BasicLossLess;
				default:
					throw new System.ArgumentException("tidal_sq");
			}
		}
	}
}
