/*
 * Linear map between the 0–100 volume and receiver dB at 0.3 dB per step: 0 gives -30 dB, 100
 * gives 0 dB, and mute is sent as -144 dB.
 */
using System;

namespace Zalsabex.Broker.Transport
{
	internal static class AirPlayVolume
	{
		public const double MuteDb = -144.0;

		public static double ToDb(int zalsabexVolume)
		{
			return (double)zalsabexVolume * 0.3 - 30.0;
		}

		public static double ReceiverDb(int zalsabexVolume, bool muted)
		{
			if (!muted)
			{
				return ToDb(zalsabexVolume);
			}
			return MuteDb;
		}

		/// <summary>
		/// Inverse of ToDb, clamped to 1–100: -15 dB gives 50, -30 dB gives 1, and anything below
		/// -30 dB gives null.
		/// </summary>
		public static int? FromDb(double db)
		{
			if (db < -30.0)
			{
				return null;
			}
			return (int)Math.Round(Math.Clamp((db + 30.0) * 100.0 / 30.0, 1.0, 100.0));
		}
	}
}
