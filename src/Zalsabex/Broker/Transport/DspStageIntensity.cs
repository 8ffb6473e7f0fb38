using System.Collections.Generic;
using System.Linq;
using Zalsabex.Analytics;

namespace Zalsabex.Broker.Transport
{
	// Pure helper that computes the dsp_* analytics properties from per-filter
	// state. Callers collect the (enabled, ...) tuples; this class only folds
	// them together.
	internal static class DspStageIntensity
	{
		// Adds the dsp_* properties described by these tuples.
		public static void AddProps(
			IDictionary<string, Zalsabex.Analytics.PropertyValue> props,
			bool src_enabled, string src_mode, int? src_max_output_rate,
			IEnumerable<(bool enabled, int band_count)> peqs,
			IEnumerable<(bool enabled, int? tap_count)> convolutions)
		{
			// The SRC mode and rate are reported only when SRC is enabled. A null mode or rate is
			// left out even then.
			if (src_enabled)
			{
				if (src_mode != null) props["dsp_src_mode"] = src_mode;
				if (src_max_output_rate.HasValue) props["dsp_src_max_output_rate"] = src_max_output_rate.Value;
			}

			// Sum over the enabled stages only; the property is absent when
			// no stage is enabled.
			var peq_bands = peqs.Where(x => x.enabled).Select(x => x.band_count).ToList();
			// Example: PEQs (true, 5), (false, 3) and (true, 2) give a band count of 7.
			if (peq_bands.Count > 0) props["dsp_peq_band_count"] = peq_bands.Sum();

			// Enabled convolutions without a known tap count are ignored. If none are left, the
			// property is absent.
			var conv_taps = convolutions.Where(x => x.enabled && x.tap_count.HasValue).Select(x => x.tap_count.Value).ToList();
			if (conv_taps.Count > 0) props["dsp_convolution_tap_count"] = conv_taps.Sum();
		}

		//   * max_sample_rate, power_of_2_upsampling -> the highest supported
		//     PCM rate <= 768k.
		//   * dsd -> the DSD rate itself.
		//   * custom -> the highest chosen rate; null if none was picked.
		public static int? SrcMaxOutputRate(string mode,
			IEnumerable<int> supported_pcm_rates, int dsd_output_rate,
			IEnumerable<int> custom_output_rates)
		{
			switch (mode)
			{
				case "max_sample_rate":
				case "power_of_2_upsampling":
					// Max over an empty sequence of int? returns null, so having no supported rate
					// at or below 768000 yields null.
					return supported_pcm_rates.Where(x => x <= 768000).Cast<int?>().Max();
				case "dsd":
					return dsd_output_rate;
				case "custom":
					return custom_output_rates.Cast<int?>().Max();
				default:
					// Any other mode, including null, yields null, so no rate property is added.
					return null;
			}
		}
	}
}
