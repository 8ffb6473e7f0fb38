/*
 * Immutable Telnorex Air step of a signal path holding a quality rating and a network mode string.
 */
namespace Zalsabex.Broker.Transport
{
	/// <summary>
	/// Telnorex Air step; fields are assigned only by the constructor.
	/// </summary>
	public class TelnorexAirSignalPathElement : SignalPathElementBase, Api.TelnorexAirSignalPathElement
	{
		private Api.SignalPathQuality _quality;
		private string _network_mode;
		public TelnorexAirSignalPathElement(Api.SignalPathQuality quality, string network_mode)
		{
			_quality = quality;
			_network_mode = network_mode;
		}
		public override Api.SignalPathQuality Quality { get { return _quality; } }
		public string NetworkMode { get { return _network_mode; } }
		public override string ToString ()
		{
			return $"TelnorexAir Quality={_quality} NetworkMode={_network_mode}";
		}
		public override int GetHashCode ()
		{
			// Hashes only the quality; since Equals also requires the same quality, equal elements
			// still get equal hashes, and elements differing only in network mode share a hash.
			return _quality.GetHashCode();
		}
		public override bool Equals (object o)
		{
			var o2 = o as TelnorexAirSignalPathElement;
			if (o2 == null)
				return false;
			return o2._quality == _quality
				&& o2._network_mode == _network_mode
				;
		}
	}
}
