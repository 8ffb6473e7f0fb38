/*
 * Immutable audio-distribution step of a signal path, defined by a method string and a quality
 * rating; two instances are equal when both values match.
 */
namespace Zalsabex.Broker.Transport
{
	public class AudioDistributionSignalPathElement : SignalPathElementBase, Api.AudioDistributionSignalPathElement
	{
		private readonly string _method;
		private readonly Api.SignalPathQuality _quality;

		public AudioDistributionSignalPathElement(Api.SignalPathQuality quality, string method)
		{
			_quality = quality;
			_method = method;
		}
		public string Method { get { return _method; } }
		public override Api.SignalPathQuality Quality { get { return _quality; } }
		public override string ToString ()
		{
			return $"AudioDistribution Method={_method} Quality={_quality}";
		}
		public override int GetHashCode ()
		{
			// XORs the method hash, with null treated as an empty string, and the quality hash;
			// these are exactly the fields Equals compares.
			return (_method ?? "").GetHashCode()
				^ _quality.GetHashCode()
				;
		}
		public override bool Equals (object o)
		{
			var o2 = o as AudioDistributionSignalPathElement;
			if (o2 == null)
				return false;
			return o2._method == _method
				&& o2._quality == _quality
				;
		}
	}
}
