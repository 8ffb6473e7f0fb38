/*
 * Immutable Wisa step of a signal path with a subtype, an optional device name and a quality
 * rating, all three compared in Equals and combined in GetHashCode.
 */
namespace Zalsabex.Broker.Transport
{
	public class WisaSignalPathElement : SignalPathElementBase, Api.WisaSignalPathElement
	{
		private readonly string _subtype;
		private readonly string _wisa_device_name;
		private readonly Api.SignalPathQuality _quality;

		public WisaSignalPathElement(Api.SignalPathQuality quality, string subtype, string wisa_device_name = null)
		{
			_quality = quality;
			_subtype = subtype;
			_wisa_device_name = wisa_device_name;
		}
		public string SubType { get { return _subtype; } }
		public string WisaDeviceName { get { return _wisa_device_name; } }
		public override Api.SignalPathQuality Quality { get { return _quality; } }
		public override string ToString ()
		{
			// The quality is left out of the text even though it takes part in equality.
			return $"Wisa Subtype={SubType} WisaDeviceName={WisaDeviceName}";
		}
		public override int GetHashCode ()
		{
			// A null subtype or device name hashes as an empty string, so leaving the optional
			// device name at its default never makes hashing throw.
			return (_subtype ?? "").GetHashCode()
				^ _quality.GetHashCode()
				^ (_wisa_device_name ?? "").GetHashCode()
				;
		}
		public override bool Equals (object o)
		{
			var o2 = o as WisaSignalPathElement;
			if (o2 == null)
				return false;
			return o2._subtype == _subtype
				&& o2._quality == _quality
				&& o2._wisa_device_name == _wisa_device_name
				;
		}
	}
}
