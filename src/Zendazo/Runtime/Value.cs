/*
 * Represents script values as immutable objects: an abstract Value with one sealed subclass per
 * payload kind (string, CLR object, boolean, double, and an inside/outside object pair). The
 * static Make overloads map null to the shared UndefinedValue and hand out shared instances for
 * booleans, the integers 0 to 399 and the doubles 0, 1 and -1. Each subclass converts its payload
 * to a number, a boolean or a string on request. Equality uses double dispatch: Op_eq_Value on one
 * value calls the Op_eq_ method matching its own kind on the other value, so the other value's
 * type decides how the comparison is done.
 */
using System;
using System.Runtime.CompilerServices;

namespace Zendazo.Runtime
{
    public abstract class Value
    {
        /// <summary>
        /// These are the raw IEEE bit patterns of +0.0, 1.0 and -1.0. Comparing bits rather than
        /// doubles means -0.0 (sign bit set) does not match zero and gets its own instance.
        /// </summary>
        private const long DoubleZeroBits = 0L;
        private const long DoubleOneBits  = 0x3FF0000000000000L;
        private const long DoubleNegOneBits = unchecked((long)0xBFF0000000000000L);

        // All Int values inside the cache range return identical instances
        // of value.  Value instances are immutable.
        private static readonly Value[] __icache = BuildIntCache();

        public static readonly Value UndefinedValue = new UndefinedValue();

        public static readonly Value TrueValue = new BooleanValue(true);
        public static readonly Value FalseValue = new BooleanValue(false);

        // cached instances for NumberValue
        private static readonly Value DoubleZero   = new NumberValue(0.0);
        private static readonly Value DoubleOne    = new NumberValue(1.0);
        private static readonly Value DoubleNegOne = new NumberValue(-1.0);

        public abstract double GetNumber();
        public abstract bool GetBoolean();
        public abstract string GetString();
        public abstract object GetObject();
        public abstract object GetDynamicValue();

        internal abstract bool Op_eq_str(string b);
        internal abstract bool Op_eq_bool(bool b);
        internal abstract bool Op_eq_double(double b);
        internal abstract bool Op_eq_object(object o);
        internal abstract bool Op_eq_Value(Value r);

        /// <summary>
        /// Unlike MakeDynamic, this does not unwrap boxed primitives: Make((object)5) gives an
        /// ObjectValue whose GetNumber is 0, while MakeDynamic((object)5) gives the cached
        /// NumberValue 5.
        /// </summary>
        public static Value Make(object o)
        {
            return o != null ? new ObjectValue(o) : UndefinedValue;
        }

        public static Value MakeConcat(string a, string b)
        {
            // Nulls are absorbed: (null, null) gives UndefinedValue and ("ab", null) gives "ab"
            // alone, with no tag handling in either case.
            if (a == null && b == null)
            {
                return UndefinedValue;
            }
            
            if (a == null)
            {
                return new StringValue(b);
            }

            if (b == null)
            {
                return new StringValue(a);
            }

            // A tag found on a takes precedence over one on b, and it is applied again to the
            // joined text.
            var tag = LanguageTag.Get(a) ?? LanguageTag.Get(b);
            return tag != null ? new StringValue(LanguageTag.Apply(a + b, tag)) : new StringValue(a + b);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Value Make(string s)
        {
            return s != null ? new StringValue(s) : UndefinedValue;
        }

        public static Value MakeDynamic(object o)
        {
            if (o == null) return UndefinedValue;
            if (o is int) return Value.Make((int)o);
            // Widening to long keeps values above int.MaxValue positive, so 4000000000u stays
            // 4000000000 before Make(long) stores it as a double.
            if (o is uint) return Value.Make((long)(uint)o);
            if (o is short) return Value.Make((short)o);
            if (o is ushort) return Value.Make((ushort)o);
            if (o is long) return Value.Make((long)o);
            if (o is ulong) return Value.Make((ulong)o);
            if (o is byte) return Value.Make((byte)o);
            if (o is sbyte) return Value.Make((sbyte)o);
            if (o is char) return Value.Make((char)o);
            if (o is float) return Value.Make((float)o);
            if (o is double) return Value.Make((double)o);
            if (o is Boolean) return Value.Make((Boolean)o);
            if (o is String) return Value.Make((String)o);
            // Anything unmatched, including a Value passed as object, is wrapped as an
            // ObjectValue.
            return Value.Make(o);
        }

        // Builds the process-lifetime immutable range 0..399.
        private static Value[] BuildIntCache()
        {
            // The cache is filled during static initialisation, before any Make(int) call can read
            // it.
            var arr = new Value[CachedIntMaxExclusive];
            for (int i = 0; i < CachedIntMaxExclusive; i++) arr[i] = new NumberValue(i);
            return arr;
        }

        private const int CachedIntMaxExclusive = 400;

        // This is public and inlined to it should tight up hot paths
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Value Make(int num)
        {
            // The unsigned cast turns negatives into huge values, so one comparison checks both
            // bounds: 42 returns __icache[42], while -1 becomes 4294967295 and allocates a new
            // NumberValue.
            return (uint)num < CachedIntMaxExclusive ? __icache[num] : new NumberValue(num);
        }

        public static Value Make(short num){ return Value.Make((int)num); }
        public static Value Make(ushort num){ return Value.Make((int)num); }
        public static Value Make(char num){ return Value.Make((int)num); }
        public static Value Make(byte num){ return Value.Make((int)num); }
        public static Value Make(sbyte num){ return Value.Make((int)num); }
        /// <summary>
        /// Long, ulong and float go through Make(double), so only 0, 1 and -1 are shared: Make(5)
        /// returns a cached instance but Make(5L) and Make(5.0) each allocate.
        /// </summary>
        public static Value Make(long num){ return Value.Make((double)num); }
        public static Value Make(ulong num){ return Value.Make((double)num); }
        public static Value Make(float num){ return Value.Make((double)num); }

        // fastest, but certainly not the prettiest
       // all numbers stored as doubles.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Value Make(double num)
        {
            long bits = BitConverter.DoubleToInt64Bits(num);
            // NaN and all other values fall through to a new instance, so reference equality holds
            // only for these three constants.
            if (bits == DoubleZeroBits) return DoubleZero;
            if (bits == DoubleOneBits) return DoubleOne;
            if (bits == DoubleNegOneBits) return DoubleNegOne;
            return new NumberValue(num);
        }

        // bool, does a bracket check to "cache" true false
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Value Make(bool b)
        {
            return b ? TrueValue : FalseValue;
        }

        // Make a value from another value, this short circuits
        // wrapping and forces a direct path.  Marginal value.
        public static Value Make(Value v)
        {
            return v;
        }

       
        // Returns the string conversion of the value.
        // Used by the debugger and otherwise. Better to
        // avoid when you can.
        public override string ToString()
        {
            return GetString();
        }

        /// <summary>
        /// This is a reference check against the singleton, so it relies on undefined values always
        /// being that one shared instance.
        /// </summary>
        public bool IsUndefined { get { return UndefinedValue == this; } }

       
        /// <summary>
        /// The other operand is converted to a number: a string through Helpers.ToNumber, a boolean
        /// as 1 or 0.
        /// </summary>
        internal bool Op_gt(String b) { return GetNumber() > Helpers.ToNumber(b); }
        internal bool Op_gt(Boolean b) { return GetNumber() > (b ? 1 : 0); }
        internal bool Op_gt(Double b) { return GetNumber() > b; }

        internal bool Op_lt(String b) { return GetNumber() < Helpers.ToNumber(b); }
        internal bool Op_lt(Boolean b) { return GetNumber() < (b ? 1 : 0); }
        internal bool Op_lt(Double b) { return GetNumber() < b; }

        /// <summary>
        /// Each "or equal" form is the negation of the opposite strict comparison, so it shares
        /// that comparison's conversion rules.
        /// </summary>
        internal bool Op_ge(Double b) { return !Op_lt(b); }
        internal bool Op_ge(Boolean b) { return !Op_lt(b); }
        internal bool Op_ge(String b) { return !Op_lt(b); }

        internal bool Op_le(String b) { return !Op_gt(b); }
        internal bool Op_le(Boolean b) { return !Op_gt(b); }
        internal bool Op_le(Double b) { return !Op_gt(b); }

        public override int GetHashCode()
        {
            // Falls back to reference identity; every subclass shown here overrides it with a hash
            // of its payload.
            return base.GetHashCode();
        }

        public override bool Equals(object o)
        {
            Value v = o as Value;
            // Trace for StringValue("1").Equals(NumberValue(1)): StringValue.Op_eq_Value calls
            // NumberValue.Op_eq_str("1"), which compares Helpers.ToNumber("1") with 1.0. A
            // non-Value argument is simply unequal.
            return v != null && Op_eq_Value(v);
        }
    }

    public sealed class StringValue : Value
    {
        private readonly string _s;

        public StringValue(string s)
        {
            _s = s;
        }

        public override double GetNumber()
        {
            double d;
            // Parsing uses the invariant culture and allows exponents, so "1e3" gives 1000, and
            // text that does not parse, such as "abc", gives 0.
            return double.TryParse(_s, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d) ? d : 0;
        }

        public override int GetHashCode()
        {
            return _s.GetHashCode();
        }

        public override bool GetBoolean()
        {
            // Only the empty string is false, so "0" and "false" are both true.
            return _s != "";
        }

        public override string GetString()
        {
            return _s;
        }

        public override object GetObject()
        {
            return new Primitive(typeof(System.String));
        }

        public override object GetDynamicValue()
        {
            return _s;
        }

        /// <summary>
        /// Ordinal string equality, with no numeric or truthiness conversion.
        /// </summary>
        internal override bool Op_eq_str(string b) { return _s == b; }
        internal override bool Op_eq_double(double b) { return Helpers.ToNumber(_s) == b; }
        internal override bool Op_eq_bool(bool b) { return Helpers.ToBoolean(_s) == b; }
        /// <summary>
        /// Only a string object with the same content matches; any other object type is unequal.
        /// </summary>
        internal override bool Op_eq_object(object o) { return o is string && ((string)o) == _s; }
        internal override bool Op_eq_Value(Value r) { return r.Op_eq_str(_s); }
    }

    public sealed class ObjectValue : Value
    {
        private readonly object _o;

        public ObjectValue(object o)
        {
            _o = o;
        }

        public override int GetHashCode() { return _o.GetHashCode(); }

        /// <summary>
        /// Whatever object is wrapped, the value reads as number 0 and boolean true.
        /// </summary>
        public override double GetNumber() { return 0; }

        public override bool GetBoolean()
        {
            return true;
        }

        public override string GetString()
        {
            // Prints the wrapped type's full name, for example "[object
            // System.Text.StringBuilder]", not the object's own ToString.
            return "[object " + _o.GetType().FullName + "]";
        }

        public override object GetObject()
        {
            return _o;
        }

        public override object GetDynamicValue()
        {
            return _o;
        }

        /// <summary>
        /// These comparisons treat the wrapped object as a truthy value: a string side compares by
        /// Helpers.ToBoolean, and for a double, which Make never pairs with a null object, the
        /// result is true only when b is non-zero.
        /// </summary>
        internal override bool Op_eq_str(string b) { return Helpers.ToBoolean(b) == (_o != null); }
        internal override bool Op_eq_double(double b) { return (_o == null) != (b != 0); }
        internal override bool Op_eq_bool(bool b) { return (_o != null) == b; }
        internal override bool Op_eq_object(object o) { return Helpers.Op_eq(o, _o); }
        /// <summary>
        /// Hands the raw wrapped object to the other value's Op_eq_object, so the other value's
        /// kind decides the rule.
        /// </summary>
        internal override bool Op_eq_Value(Value r) { return r.Op_eq_object(_o); }
    }

    public sealed class BooleanValue : Value
    {
        private readonly bool _b;

        public BooleanValue(bool b)
        {
            _b = b;
        }

        public override int GetHashCode()
        {
            return _b.GetHashCode();
        }

        public override double GetNumber()
        {
            return _b ? 1 : 0;
        }

        public override bool GetBoolean()
        {
            return _b;
        }

        /// <summary>
        /// Booleans print as "1" and "0", not "True" and "False".
        /// </summary>
        public override string GetString()
        {
            return _b ? "1" : "0";
        }

        public override object GetObject()
        {
            return new Primitive(typeof(System.String));
        }

        public override object GetDynamicValue()
        {
            return _b;
        }

        internal override bool Op_eq_str(string b) { return Helpers.ToBoolean(b) == _b; }
        /// <summary>
        /// Numbers and strings are reduced to truthiness before comparing, so 2.0 equals true.
        /// </summary>
        internal override bool Op_eq_double(double b) { return Helpers.ToBoolean(b) == _b; }
        internal override bool Op_eq_bool(bool b) { return _b == b; }
        internal override bool Op_eq_object(object o) { return (o != null) == _b; }
        internal override bool Op_eq_Value(Value r) { return r.Op_eq_bool(_b); }
    }

    public sealed class NumberValue : Value
    {
        internal readonly double _d;

        public NumberValue(double d)
        {
            _d = d;
        }

        public override int GetHashCode()
        {
            return _d.GetHashCode();
        }

        public override double GetNumber()
        {
            return _d;
        }

        public override bool GetBoolean()
        {
            return _d != 0.0;
        }

        public override string GetString()
        {
            // Formatting through decimal avoids exponent notation and keeps at most 15 significant
            // digits. For example, 1e20 prints "100000000000000000000" and 0.1 prints "0.1". NaN,
            // infinities and values beyond decimal's range print by their invariant names or all
            // their digits.
            if (double.IsNaN(_d) || System.Math.Abs(_d) >= (double)decimal.MaxValue)
                return _d.ToString("F0", System.Globalization.CultureInfo.InvariantCulture);
            // Going through decimal also rounds away binary noise, so 0.1 + 0.2 prints "0.3".
            return ((decimal)_d).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public override object GetObject()
        {
            return new Primitive(typeof(System.Double));
        }

        public override object GetDynamicValue()
        {
            return _d;
        }

        internal override bool Op_eq_str(string b) { return Helpers.ToNumber(b) == _d; }
        internal override bool Op_eq_double(double b) { return _d == b; }
        internal override bool Op_eq_bool(bool b) { return Helpers.ToBoolean(_d) == b; }
        /// <summary>
        /// Compared by truthiness: any non-null object equals every non-zero number.
        /// </summary>
        internal override bool Op_eq_object(object o) { return (o != null) == Helpers.ToBoolean(_d); }
        internal override bool Op_eq_Value(Value r) { return r.Op_eq_double(_d); }
    }

    /// <summary>
    /// Pairs an inner object, used for the dynamic value, hashing and equality, with an outer
    /// object, used for GetObject and the string form; both are required. It always reads as number
    /// 0 and boolean true.
    /// </summary>
    public sealed class WrappedObjectValue : Value
    {
        private readonly object _inside;
        private readonly object _outside;

        public WrappedObjectValue(object inside, object outside)
        {
            if(inside == null || outside == null)
            {
                throw new ArgumentException();
            }

            _inside = inside;
            _outside = outside;
        }

        public override double GetNumber()
        {
            return 0;
        }

        public override bool GetBoolean()
        {
            return true;
        }

        public override string GetString()
        {
            // A string outer object is returned as it is; any other outer object goes through its
            // own ToString.
            return (_outside as string) ?? _outside.ToString();
        }

        public override int GetHashCode()
        {
            return _inside.GetHashCode();
        }

        public override object GetObject()
        {
            return _outside;
        }

        public override object GetDynamicValue()
        {
            return _inside;
        }

        internal override bool Op_eq_str(string b) { return Helpers.ToBoolean(b); }
        internal override bool Op_eq_double(double b) { return b != 0; }
        internal override bool Op_eq_bool(bool b) { return b; }
        /// <summary>
        /// Reference comparison: two wrapped values are equal only if they hold the very same inner
        /// object, which Op_eq_Value passes across for the other side to check.
        /// </summary>
        internal override bool Op_eq_object(object o) { return _inside == o; }
        internal override bool Op_eq_Value(Value r) { return r.Op_eq_object(_inside); }   
    }
}
