using System;
using Zalsabex.Broker.Tidal;

namespace Zalsabex.Broker.Tidal
{
	internal static class TidalSoundQuality
	{
		/// <summary>
		/// Returns the subscription's highest quality, lifted from High to Hires for PREMIUM and
		/// PREMIUM_PLUS, then capped at typeclamped. Example: PREMIUM with High and a cap of
		/// Lossless gives Lossless.
		/// </summary>
		public static Zalsabex.Tidal.SoundQuality Effective(Zalsabex.Tidal.Subscription subscription, Zalsabex.Tidal.SoundQuality typeclamped)
		{
			// NOTE: Accounts on the included/generic subscription return PREMIUM_PLUS as their
			// subscription.type but still have a HighestSoundQuality of High -- even though they
			// have access to Lossless. Upconvert to hires when subscription type is PREMIUM_PLUS
			// or PREMIUM to get Lossless.

			Zalsabex.Tidal.SoundQuality sq = subscription.HighestSoundQuality;
			if(subscription.Type == "PREMIUM_PLUS" || subscription.Type == "PREMIUM")
			{
				// upconvert high to hires when unlocking lossless
				if(sq == Zalsabex.Tidal.SoundQuality.High)
					sq = Zalsabex.Tidal.SoundQuality.HiRes;
			}

			// Don't exceed the quality selected for this user.
			return (sq <= typeclamped) ? sq : typeclamped;
		}
	}
}
