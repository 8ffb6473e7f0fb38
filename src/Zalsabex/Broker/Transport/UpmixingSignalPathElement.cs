/*
 * Immutable upmixing step of a signal path with an optional mode and a quality rating; ToString
 * omits both, while Equals and GetHashCode use both.
 */
namespace Zalsabex.Broker.Transport
{
	public class UpmixingSignalPathElement : SignalPathElementBase, Api.UpmixingSignalPathElement
	{
		private readonly string _mode;
		private readonly Api.SignalPathQuality _quality;
		public UpmixingSignalPathElement(Api.SignalPathQuality quality, string mode = null)
		{
			_quality = quality;
			_mode = mode;
		}
		public string Mode { get { return _mode; } }
		public override Api.SignalPathQuality Quality { get { return _quality; } }
		public override string ToString ()
		{
			return $"Upmixing";
		}
		public override int GetHashCode ()
		{
			// XOR of the mode hash, with null read as an empty string, and the quality hash.
			return (_mode ?? "").GetHashCode()
				^ _quality.GetHashCode()
				;
		}
		public override bool Equals (object o)
		{
			var o2 = o as UpmixingSignalPathElement;
			if (o2 == null)
				return false;
			return o2._mode == _mode
				&& o2._quality == _quality
				;
		}
	}
}
