/*
 * Represents a value that is its own object: it converts to 0, true and "[object FullTypeName]",
 * and equals other objects or values only by reference.
 */
using System.Collections.Concurrent;

namespace Zendazo.Runtime
{
	public class SelfObjectValue : Value
	{
		public override double GetNumber() { return 0; }
		public override bool GetBoolean() { return true; }
		public override string GetString() { return "[object " + this.GetType().FullName + "]"; }
		public override object GetObject() { return this; }

		public override object GetDynamicValue()
		{
			return this;
		}

		internal override bool Op_eq_str(string b)
		{
			// Inside an instance method this is never null, so any string Helpers.ToBoolean treats
			// as true matches.
			return Helpers.ToBoolean(b) == (this != null);
		}

		internal override bool Op_eq_double(double b)
		{
			return (this == null) == (b != 0);
		}

		internal override bool Op_eq_bool(bool b)
		{
			return (this != null) == b;
		}

		internal override bool Op_eq_object(object o)
		{
			return ReferenceEquals(this, o);
		}

		internal override bool Op_eq_Value(Value r)
		{
			return ReferenceEquals(this, r);
		}
	}
}
