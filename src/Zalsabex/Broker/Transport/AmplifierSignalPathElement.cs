/*
 * Holds one immutable amplifier step of a signal path: a quality rating, a method string and an
 * optional string value, exposed through read-only properties and compared by value.
 */
namespace Zalsabex.Broker.Transport
{
	public class AmplifierSignalPathElement : SignalPathElementBase, Api.AmplifierSignalPathElement
	{
		private readonly string _method;
		private readonly Api.SignalPathQuality _quality;
		private readonly string _string_value;
		
		public AmplifierSignalPathElement(Api.SignalPathQuality quality, string method, string string_value = null)
		{
			_quality = quality;
			_method = method;
			_string_value = string_value;
		}
		public string Method { get { return _method; } }
		public override Api.SignalPathQuality Quality { get { return _quality; } }
		public string StringValue { get { return _string_value; } }
		public override string ToString ()
		{
			return $"Amplifier Method={_method} Quality={_quality}";
		}
		public override int GetHashCode ()
		{
			// The hash leaves out _string_value, which Equals does compare, so equal elements
			// still hash alike; a null method hashes as an empty string.
			return (_method ?? "").GetHashCode()
				^ _quality.GetHashCode()
				;
		}
		public override bool Equals (object o)
		{
			var o2 = o as AmplifierSignalPathElement;
			if (o2 == null)
				return false;
			return o2._method == _method
				&& o2._quality == _quality
				&& o2._string_value == _string_value
				;
		}
	}
}
