/*
 * Immutable equalizer step of a signal path holding a subtype string, an optional gain in decibels
 * and a quality rating, with value equality over all three.
 */
namespace Zalsabex.Broker.Transport
{
	public class EQSignalPathElement : SignalPathElementBase, Api.EQSignalPathElement
	{
		private readonly string _subtype;
		private readonly double? _gain;
		private readonly Api.SignalPathQuality _quality;
		public EQSignalPathElement(Api.SignalPathQuality quality, string subtype, double? gain)
		{
			_quality = quality;
			_subtype = subtype;
			_gain = gain;
		}
		public string Subtype { get { return _subtype; } }
		public double? GainDb { get { return _gain; } }
		public override Api.SignalPathQuality Quality { get { return _quality; } }
		public override string ToString ()
		{
			return $"EQ Subtype={Subtype} Gain={GainDb} Quality={_quality}";
		}
		public override int GetHashCode ()
		{
			// XOR of the three field hashes: a null gain contributes 0 and a null subtype hashes
			// as an empty string.
			return _gain.GetHashCode()
				^ (_subtype ?? "").GetHashCode()
				^ _quality.GetHashCode()
				;
		}
		public override bool Equals (object o)
		{
			var o2 = o as EQSignalPathElement;
			if (o2 == null)
				return false;
			return o2._subtype == _subtype
				&& o2._gain == _gain
				&& o2._quality == _quality
				;
		}
	}
}
