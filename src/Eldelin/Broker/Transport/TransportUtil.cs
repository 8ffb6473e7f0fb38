/*
 * Static transport helpers: the accepted sample rates, decibel and linear gain conversion, zone
 * display names, and checks on a dictionary's item_type entry.
 */
using System;
using System.Collections.Generic;

namespace Eldelin.Broker.Transport
{
	public static class TransportUtil
	{
		/// <summary>
		/// The sample rates are listed in ascending order.
		/// </summary>
		public static readonly int[] ValidSampleRates = new int[]
		{
			44100,
			48000,
			88200,
			96000,
			176400,
			192000,
			352800,
			384000,
			705600,
			768000,
			2822400,
			5644800,
			11289600,
			22579200
		};

		/// <summary>
		/// The conversion is 10^(dB/20), so 0 dB gives 1.0 and 6 dB gives about 1.995.
		/// LinearGainToDbGain is its inverse.
		/// </summary>
		public static double DbGainToLinearGain(double gain)
		{
			return Math.Pow(10.0, gain/20.0);
		}

		public static double LinearGainToDbGain(double gain)
		{
			// Math.Log10 gives negative infinity for a gain of 0 and NaN for a negative gain.
			return Math.Log10(gain)*20.0;
		}

		public static string MakeDisplayName(string zonename, string productname, string modelname)
		{
			string result;

			// The product name takes precedence over the model name. For example, ("Kitchen",
			// null, "X1") gives "Kitchen (X1)", and all nulls give "".
			string devicename = productname ?? modelname;

			if (zonename != null && devicename != null)
				result = string.Format("{0} ({1})", zonename, devicename);
			else
				result = zonename ?? devicename ?? "";

			return result;
		}

		public static bool IsFromSwim(this Dictionary<string, string> dict)
		{
			string itemType;

			// A null dictionary or a missing key returns false. The matching is exact and
			// case-sensitive.
			if (dict == null || !dict.TryGetValue("item_type", out itemType))
				return false;

			return itemType == "shuffle" || itemType == "radio";
		}

        public static bool IsFromMix(this Dictionary<string, string> dict)
        {
            string itemType;

            if (dict == null || !dict.TryGetValue("item_type", out itemType))
                return false;

            return itemType == "mix";
        }
	}
}
