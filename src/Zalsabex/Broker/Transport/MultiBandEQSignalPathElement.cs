/*
 * Immutable multi-band EQ step of a signal path with a quality rating, an optional numeric value
 * and an optional preset name, all compared in Equals and XORed in GetHashCode.
 */
namespace Zalsabex.Broker.Transport
{
	public class MultiBandEQSignalPathElement : SignalPathElementBase, Api.MultiBandEQSignalPathElement
	{
		private readonly double? _value;
		private readonly string _preset_name;
		private readonly Api.SignalPathQuality _quality;
		public MultiBandEQSignalPathElement(Api.SignalPathQuality quality, object value, string preset_name = null)
		{
			_quality = quality;
			// Only a boxed double is kept: passing 3.0 stores 3.0, while a boxed int 3, a string
			// or null stores null, and no text form of the value is retained.
			_value = (value is double) ? (double)value : (double?)null;
			_preset_name = preset_name;
		}
		public double? Value { get { return _value; } }
		public string PresetName { get { return _preset_name; } }
		public override Api.SignalPathQuality Quality { get { return _quality; } }
		public override string ToString ()
		{
			return $"MultiBandEQ Value={Value} PresetName={PresetName} Quality={_quality}";
		}
		public override int GetHashCode ()
		{
			return _value.GetHashCode()
				^ (_preset_name ?? "").GetHashCode()
				^ _quality.GetHashCode()
				;
		}
		public override bool Equals (object o)
		{
			var o2 = o as MultiBandEQSignalPathElement;
			if (o2 == null)
				return false;
			return o2._value == _value
				&& o2._preset_name == _preset_name
				&& o2._quality == _quality
				;
		}
	}
}
