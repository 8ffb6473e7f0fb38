/*
 * Immutable delay step of a signal path holding an optional delay in milliseconds and a quality
 * rating, with equality over both.
 */
namespace Zalsabex.Broker.Transport
{
	public class DelaySignalPathElement : SignalPathElementBase, Api.DelaySignalPathElement
	{
		private readonly double? _delay_ms;
		private readonly Api.SignalPathQuality _quality;
		public DelaySignalPathElement(Api.SignalPathQuality quality, double? delay_ms)
		{
			_quality = quality;
			_delay_ms = delay_ms;
		}
		public double? DelayMs { get { return _delay_ms; } }
		public override Api.SignalPathQuality Quality { get { return _quality; } }
		public override string ToString ()
		{
			return $"Delay DelayMs={_delay_ms} Quality={_quality}";
		}
		public override int GetHashCode ()
		{
			return _delay_ms.GetHashCode()
				^ _quality.GetHashCode()
				;
		}
		public override bool Equals (object o)
		{
			var o2 = o as DelaySignalPathElement;
			if (o2 == null)
				return false;
			// Lifted nullable comparison: two null delays are equal, while null against any
			// number, even 0, is not.
			return o2._delay_ms == _delay_ms
				&& o2._quality == _quality
				;
		}
	}
}
