/*
 * Immutable loudness step of a signal path with an optional text value and a fixed HighQuality
 * rating.
 */
namespace Zalsabex.Broker.Transport
{
	public class LoudnessSignalPathElement : SignalPathElementBase, Api.LoudnessSignalPathElement
	{
		private readonly string _value;
		public LoudnessSignalPathElement(string value = null)
		{
			_value = value;
		}
		public string Value { get { return _value; } }
		public override Api.SignalPathQuality Quality { get { return Api.SignalPathQuality.HighQuality; } }
		public override string ToString ()
		{
			return $"Loudness";
		}
		public override int GetHashCode ()
		{
			// Equality and hashing use only the value; a null value hashes as an empty string and
			// equals another null.
			return (_value ?? "").GetHashCode();
		}
		public override bool Equals (object o)
		{
			var o2 = o as LoudnessSignalPathElement;
			if (o2 == null)
				return false;
			return o2._value == _value;
		}
	}
}
