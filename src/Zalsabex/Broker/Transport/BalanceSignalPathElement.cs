/*
 * Immutable balance step of a signal path that keeps a quality rating and a balance given either
 * as a number or as text, compared by all three stored values.
 */
namespace Zalsabex.Broker.Transport
{
	public class BalanceSignalPathElement : SignalPathElementBase, Api.BalanceSignalPathElement
	{
		private readonly double? _value;
		private readonly string _strvalue;
		private readonly Api.SignalPathQuality _quality;

		public BalanceSignalPathElement(Api.SignalPathQuality quality, object value)
		{
			_quality = quality;
			// The untyped value is split by runtime type: a boxed double such as 0.5 fills _value,
			// a string fills _strvalue, and anything else, including a boxed int, leaves both
			// null.
			_value = (value is double) ? (double)value : (double?)null;
			_strvalue = (value is string) ? (string)value : null;
		}
		public double? Value { get { return _value; } }
		public string StringValue { get { return _strvalue; } }
		public override Api.SignalPathQuality Quality { get { return _quality; } }
		public override string ToString ()
		{
			return $"Balance Value={_value}/{_strvalue} Quality={_quality}";
		}
		public override int GetHashCode ()
		{
			return _value.GetHashCode()
				^ _quality.GetHashCode()
				^ (_strvalue ?? "").GetHashCode()
				;
		}
		public override bool Equals (object o)
		{
			var o2 = o as BalanceSignalPathElement;
			if (o2 == null)
				return false;
			return o2._value == _value
				&& o2._quality == _quality
				&& o2._strvalue == _strvalue
				;
		}
	}
}
