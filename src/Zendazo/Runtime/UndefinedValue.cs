/*
 * Models the undefined value: it reads as 0, false or an empty string, and compares equal to each
 * of those and to null.
 */
using System.Collections.Concurrent;

namespace Zendazo.Runtime
{
	public sealed class UndefinedValue : Value
	{
		public override double GetNumber() { return 0; }
		public override bool GetBoolean() { return false; }
		public override string GetString() { return ""; }
		public override object GetObject() { return Undefined.Instance; }

		public override object GetDynamicValue()
		{
			return null;
		}

		internal override bool Op_eq_str(string b)
		{
			return b == "";
		}

		internal override bool Op_eq_double(double b)
		{
			return b == 0;
		}

		internal override bool Op_eq_bool(bool b)
		{
			return !b;
		}

		internal override bool Op_eq_object(object o)
		{
			return o == null;
		}

		internal override bool Op_eq_Value(Value r)
		{
			// The other value decides, by checking whether it equals null.
			return r.Op_eq_object(null);
		}

		public override int GetHashCode()
		{
			return 12345;
		}
	}
}
