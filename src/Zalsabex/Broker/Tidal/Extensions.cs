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
		/// Maps each neutral level to the TIDAL level of the same name. Any value not listed
		/// throws ArgumentException.
		/// </summary>
		public static SoundQuality ToTidal(this Api.TidalStreamFormat api_sq)
		{
			switch (api_sq)
			{
				case Api.TidalStreamFormat.HiRes:             return SoundQuality.HiRes;
				case Api.TidalStreamFormat.Lossless:          return SoundQuality.Lossless;
				case Api.TidalStreamFormat.High:              return SoundQuality.High;
				case Api.TidalStreamFormat.Low:               return SoundQuality.Low;
				case Api.TidalStreamFormat.AchievableLossless:return SoundQuality.AchievableLossless;
				case Api.TidalStreamFormat.BasicLossless:     return SoundQuality.BasicLossless;
				case Api.TidalStreamFormat.HiResLossless:     return SoundQuality.HiResLossless;
				case Api.TidalStreamFormat.None:              return SoundQuality.None;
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
				case SoundQuality.HiRes:    return Api.TidalStreamFormat.HiRes;
				case SoundQuality.Lossless: return Api.TidalStreamFormat.Lossless;
				case SoundQuality.High:     return Api.TidalStreamFormat.High;
				case SoundQuality.Low:      return Api.TidalStreamFormat.Low;
				case SoundQuality.AchievableLossless: return Api.TidalStreamFormat.AchievableLossless;
				case SoundQuality.BasicLossless:      return Api.TidalStreamFormat.BasicLossless;
				case SoundQuality.HiResLossless:      return Api.TidalStreamFormat.HiResLossless;
				case SoundQuality.None:               return Api.TidalStreamFormat.None;
				default:
					throw new System.ArgumentException("tidal_sq");
			}
		}
	}
}
