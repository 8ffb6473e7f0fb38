/*
 * Records which speaker adjustments a setup step applies, as three flags for distance, gain and
 * phase. The quality rating is not stored but derived from the gain flag alone, and equality
 * compares all three flags.
 */
namespace Zalsabex.Broker.Transport
{
	public class SpeakerSetupSignalPathElement : SignalPathElementBase, Api.SpeakerSetupSignalPathElement
	{
		private readonly bool _has_distance_adjustment;
		private readonly bool _has_gain_adjustment;
		private readonly bool _has_phase_adjustment;
		public SpeakerSetupSignalPathElement(bool has_distance_adjustment, bool has_gain_adjustment, bool has_phase_adjustment)
		{
			_has_distance_adjustment = has_distance_adjustment;
			_has_gain_adjustment = has_gain_adjustment;
			_has_phase_adjustment = has_phase_adjustment;
		}
		public bool HasDistanceAdjustment { get { return _has_distance_adjustment; } }
		public bool HasGainAdjustment { get { return _has_gain_adjustment; } }
		public bool HasPhaseAdjustment { get { return _has_phase_adjustment; } }
		/// <summary>
		/// Gain alone decides: distance, gain, phase of (true, false, true) is Lossless, while any
		/// setup with gain set is HighQuality.
		/// </summary>
		public override Api.SignalPathQuality Quality { get { return _has_gain_adjustment ? Api.SignalPathQuality.HighQuality : Api.SignalPathQuality.Lossless; } }
		public override string ToString ()
		{
			return $"SpeakerSetup HasDistanceAdjustment={_has_distance_adjustment} HasGainAdjustment={_has_gain_adjustment} HasPhaseAdjustment={_has_phase_adjustment}";
		}
		public override int GetHashCode ()
		{
			// Each bool hashes to 1 or 0 and the three are XORed, so (true, true, false) hashes to
			// 0 just as all-false does; Equals still separates them.
			return _has_distance_adjustment.GetHashCode()
				^ _has_gain_adjustment.GetHashCode()
				^ _has_phase_adjustment.GetHashCode()
				;
		}
		public override bool Equals (object o)
		{
			var o2 = o as SpeakerSetupSignalPathElement;
			if (o2 == null)
				return false;
			return o2._has_distance_adjustment == _has_distance_adjustment
				&& o2._has_gain_adjustment == _has_gain_adjustment
				&& o2._has_phase_adjustment == _has_phase_adjustment
				;
		}
	}
}
