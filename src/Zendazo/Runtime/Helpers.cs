/*
 * Runtime operators and conversions for Broo values held as double, int, bool, string or Value.
 * Conversions map booleans to 1 and 0 or "1" and "0", read strings as numbers through
 * StringToNumber, and format numbers with the invariant culture. The Op_* families supply one
 * overload per pair of representations, so a caller with static operand types gets the exact pair;
 * mixed relational pairs convert both sides to numbers, equality against a bool converts the other
 * side to bool, and pairs with a Value defer to that Value's own methods. The object overloads
 * cover untyped operands through Equals and a hash-code-backed ordering.
 */
namespace Zendazo.Runtime
{
    /// <summary>
    /// Helpers contains runtime functions for manipulating Broo values. It
    /// define operation of each presentation and perform value coercing.
    /// </summary>
    public static partial class Helpers
    {
        /// <summary>
        /// Shared empty arrays let callers pass an empty argument or result list without
        /// allocating; Array.Empty returns one cached instance per element type.
        /// </summary>
        public static readonly object[] EmptyObjects = System.Array.Empty<object>();
        public static readonly Value[] EmptyValues = System.Array.Empty<Value>();
        public static readonly string[] EmptyStrings = System.Array.Empty<string>();

        public static int BitwiseNot(int x)
        {
            return ~x;
        }

        /// <summary>
        /// Unwraps a Value into whatever its GetDynamicValue returns; null and every other object
        /// pass through unchanged.
        /// </summary>
        public static object MakeApiValue(object o)
        {
            if (o == null)
            {
                return null;
            }

            if (o is Value)
            {
                return ((Value)o).GetDynamicValue();
            }

            return o;
        }

        /// <summary>
        /// Reference identity settles the common case first, including both arguments null;
        /// otherwise one null side means unequal and the rest is left to left.Equals. Boxed values
        /// of different CLR types are unequal under Equals, so boxed 1 and boxed 1.0 compare false
        /// here even though Op_eq(int, double) says true.
        /// </summary>
        public static bool Op_eq(object left, object right)
        {
            if (left == right)
                return true;
            if (left == null && right == null)
                return true;
            if (left == null && right != null)
                return false;
            if (left != null && right == null)
                return false;

            return left.Equals(right);
        }

        /// <summary>
        /// Null hashes to the fixed value 12345, so null keys still get a stable code.
        /// </summary>
        public static int GetObjectHashCode(object o)
        {
            if (o != null)
                return o.GetHashCode();

            return 12345;
        }

        /// <summary>
        /// Gives the order used by the object relational operators: the same reference or both null
        /// is 0, null sorts before any object, and an object that isn't IComparable sorts before
        /// one that is. Two non-comparable objects, or comparable ones of different runtime types,
        /// are ordered by hash code, which keeps the call from reaching IComparable.CompareTo with
        /// a mismatched type, where built-in types such as int throw ArgumentException. So boxed 2
        /// against boxed 1.5 is ordered by hash codes, not necessarily numerically.
        /// </summary>
        private static int CompareTo(object left, object right)
        {
            if (left == right)
            {
                return 0;
            }

            if (left == null)
            {
                return -1;
            }

            if (right == null)
            {
                return 1;
            }

            var ll = left as System.IComparable;
            var rr = right as System.IComparable;

            // if neither is comparable, compare based on hash code
            if (ll == null
                && rr == null
                )
            {
                return left.GetHashCode().CompareTo(right.GetHashCode());
            }

            if (ll == null)
                return -1;

            if (rr == null)
                return 1;

            if (left.GetType() != right.GetType())
            {
                return left.GetHashCode().CompareTo(right.GetHashCode());
            }

            // Both sides share one runtime type here, so the left operand's CompareTo accepts the
            // right one.
            return ll.CompareTo(rr);
        }

        public static int Xor(int i, int j)
        {
            return i ^ j;
        }

        /// <summary>
        /// Null has no runtime type, so it is reported as NullPlaceHolder and callers always
        /// receive a non-null Type.
        /// </summary>
        public static System.Type GetSystemType(object o)
        {
            if (o != null)
                return o.GetType();
            else
                return typeof(NullPlaceHolder);
        }

        public static bool Op_ne(object left, object right)
        {
            return !Op_eq(left, right);
        }


        /// <summary>
        /// All four object relational operators derive from CompareTo, so null counts as less than
        /// any object and Op_le(null, null) is true.
        /// </summary>
        public static bool Op_le(object left, object right)
        {
            return CompareTo(left, right) <= 0;
        }

        public static bool Op_ge(object left, object right)
        {
            return CompareTo(left, right) >= 0;
        }

        public static bool Op_lt(object left, object right)
        {
            return CompareTo(left, right) < 0;
        }

        public static bool Op_gt(object left, object right)
        {
            return CompareTo(left, right) > 0;
        }

        /// <summary>
        /// ToString - perform stirng conversion
        /// </summary>
        public static string ToString(object p)
        {
            if (p == null)
                return "";

            if (p is double)
                return ToString((double)p);

            if (p is string) 
                return (string)p;

            if (p is bool)
            {
                return (bool)p ? "1" : "0";
            }

            return p.ToString(); // default call to string
        }

        /// <summary>
        /// Skips leading '0' characters, then parses the rest as a floating-point number in the
        /// invariant culture; a failed parse yields 0 rather than an error. "007" skips two zeros
        /// and parses "7", "0.5" parses ".5" as 0.5, "000" leaves an empty string that fails and
        /// yields 0, and "-007" starts with '-' so nothing is skipped and it parses as -7. The
        /// argument must not be null, since its Length is read first.
        /// </summary>
        public static double StringToNumber(string a)
        {
            int index = 0;
            int length = a.Length;

            for (index = 0; index < length; index++)
            {
                if (a[index] != '0')
                    break;
            }

            // NumberStyles.Float admits surrounding whitespace, a leading sign, a decimal point
            // and an exponent but no thousands separators, so "1,000" yields 0 and " 2e3" yields
            // 2000.
            if (!double.TryParse(index == 0 ? a : a.Substring(index), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out double value))
                return 0;

            return value;
        }

        /// <summary>
        /// Always throws; the message calls strings string, types accepted by IsNumeric number, and
        /// any other type by its full CLR name.
        /// </summary>
        public static void ThrowInvalidProperty(System.Type t)
        {
            var typeName = t.FullName;

            if (t == typeof(string))
                typeName = "string";
            else if (IsNumeric(t))
                typeName = "number";
            else if (t == typeof(bool))
                typeName = "boolean";

            throw new InvalidPropertyException("Property access on " + typeName + " value is not allowed");
        }

        /// <summary>
        /// Same naming rules as ThrowInvalidProperty, but raises InvalidSubscriptException for a
        /// subscript on the value.
        /// </summary>
        public static void ThrowInvalidSubscript(System.Type t)
        {
            var typeName = t.FullName;

            if (t == typeof(string))
                typeName = "string";
            else if (IsNumeric(t))
                typeName = "number";
            else if (t == typeof(bool))
                typeName = "boolean";

            throw new InvalidSubscriptException("Subscript on " + typeName + " value is not allowed");
        }

        /// <summary>
        /// Convert value to number - string version
        /// </summary>
        public static double ToNumber(string a)
        {
            return StringToNumber(a);
        }

        /// <summary>
        /// Convert value to number - boolean version
        /// </summary>
        public static double ToNumber(bool a)
        {
            return a ? 1 : 0;
        }

        /// <summary>
        /// Convert value to number - integer version
        /// </summary>
        public static double ToNumber(int a)
        {
            return a;
        }

        /// <summary>
        /// Convert value to number - Value version
        /// </summary>
        public static double ToNumber(Value a)
        {
            return a.GetNumber();
        }

        /// <summary>
        /// Convert value to integer - string version
        /// </summary>
        public static int ToInteger(string a)
        {
            // Parses as a double, then truncates toward zero: "3.9" gives 3 and "-3.9" gives -3.
            return (int)ToNumber(a);
        }

        /// <summary>
        /// Convert value to integer - boolean version
        /// </summary>
        public static int ToInteger(bool a)
        {
            return a ? 1 : 0;
        }

        /// <summary>
        /// Convert value to integer - double version
        /// </summary>
        public static int ToInteger(double a)
        {
            // The C# cast truncates toward zero with no rounding, so 2.7 gives 2 and -2.7 gives
            // -2.
            return (int)a;
        }

        /// <summary>
        /// Convert value to integer - Value version
        /// </summary>
        public static int ToInteger(Value a)
        {
            return (int)(a.GetNumber());
        }

        /// <summary>
        /// Convert value to boolean - string version
        /// </summary>
        public static bool ToBoolean(string s)
        {
            // Exact "1" and "0" are decided without parsing; any other text is true only if it
            // reads as a nonzero number, so "2" and "0.5" are true while "0.0", "abc" and "" are
            // false.
            return (s == "1") || ((s != "0") && ToNumber(s) != 0);
        }

        /// <summary>
        /// Convert value to boolean - integer version
        /// </summary>
        public static bool ToBoolean(int s)
        {
            return (s != 0);
        }

        /// <summary>
        /// Convert value to boolean - double version
        /// </summary>
        public static bool ToBoolean(double s)
        {
            return s != 0;
        }

        /// <summary>
        /// Convert value to boolean - Value version
        /// </summary>
        public static bool ToBoolean(Value s)
        {
            return s.GetBoolean();
        }

        /// <summary>
        /// Convert boolean to string 0 or 1
        /// </summary>
        public static string ToString(bool s)
        {
            return s ? "1" : "0";
        }

        /// <summary>
        /// Convert value to string - integer version
        /// </summary>
        public static string ToString(int s)
        {
            // Invariant formatting keeps the output independent of the host culture, so -5 prints
            // as "-5" everywhere.
            return s.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Convert value to string - double version
        /// </summary>
        public static string ToString(double s)
        {
            // Whole numbers print without a decimal point, so 3.0 becomes "3"; other values go
            // through decimal, so 0.1 prints as "0.1" rather than a long binary expansion. Whole
            // values outside int range print all their digits, and NaN and infinity print by their
            // invariant names.
            if (double.IsNaN(s) || double.IsInfinity(s))
                return s.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
            // 1e10 is whole but above int.MaxValue, so the int cast below can't hold it and F0
            // prints "10000000000".
            if (System.Math.Truncate(s) == s && (s < int.MinValue || s > int.MaxValue))
                return s.ToString("F0", System.Globalization.NumberFormatInfo.InvariantInfo);
            // Whole values in int range print through the int cast, so -0.0 gives "0". A double
            // with a fractional part is below 2^52 in magnitude, so the decimal cast cannot
            // overflow; -2.5 prints as "-2.5".
            return System.Math.Truncate(s) == s ? ((int)s).ToString(System.Globalization.NumberFormatInfo.InvariantInfo) : ((decimal)s).ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Convert value to string - Value version
        /// </summary>
        public static string ToString(Value s)
        {
            return s.GetString();
        }

        public static bool Op_eq(double a, double b)
        {
            return a == b;
        }

        public static bool Op_eq(int a, int b)
        {
            return a == b;
        }

        public static bool Op_eq(bool a, bool b)
        {
            return a == b;
        }

        /// <summary>
        /// Ordinal string equality with no numeric reading, so "1.0" and "1" are unequal here
        /// although Op_le and Op_ge on the same strings both return true.
        /// </summary>
        public static bool Op_eq(string a, string b)
        {
            return a == b;
        }

        /// <summary>
        /// The int widens to double, so 2.0 equals 2 exactly.
        /// </summary>
        public static bool Op_eq(double a, int b)
        {
            return a == b;
        }

        public static bool Op_eq(int a, double b)
        {
            return a == b;
        }

        // convert to boolean
        public static bool Op_eq(bool a, string b)
        {
            // The string goes through ToBoolean(string), so Op_eq(true, "2") is true because any
            // nonzero reading counts as true, whereas the relational operators compare a bool as 1
            // or 0 and Op_gt("2", true) is true.
            return ToBoolean(b) == a;
        }

        public static bool Op_eq(double a, bool b)
        {
            // 0.5 is nonzero, so Op_eq(0.5, true) is true; NaN also counts as true here.
            return ToBoolean(a) == b;
        }

        public static bool Op_eq(string a, bool b)
        {
            return ToBoolean(a) == b;
        }

        public static bool Op_eq(int a, bool b)
        {
            return ToBoolean(a) == b;
        }

        public static bool Op_eq(bool a, double b)
        {
            return ToBoolean(b) == a;
        }

        public static bool Op_eq(bool a, int b)
        {
            return ToBoolean(b) == a;
        }

        // convert to number
        public static bool Op_eq(double a, string b)
        {
            // Unparseable text reads as 0, so Op_eq(0.0, "abc") is true.
            return a == ToNumber(b);
        }

        public static bool Op_eq(string a, double b)
        {
            return ToNumber(a) == b;
        }

        /// <summary>
        /// The string is truncated to an int before comparing, so "3.7" equals 3, while
        /// Op_eq("3.7", 3.0) compares 3.7 with 3.0 and is false.
        /// </summary>
        public static bool Op_eq(string a, int b)
        {
            return b == ToInteger(a);
        }

        public static bool Op_eq(int a, string b)
        {
            return a == ToInteger(b);
        }

        /// <summary>
        /// Equality involving a Value is decided by the Value's own typed methods; the int
        /// overloads pass the int to Op_eq_double.
        /// </summary>
        public static bool Op_eq(Value a, string b)
        {
            return a.Op_eq_str(b);
        }

        public static bool Op_eq(Value a, bool b)
        {
            return a.Op_eq_bool(b);
        }

        // convert to double
        public static bool Op_eq(Value a, int b)
        {
            return a.Op_eq_double(b);
        }

        // convert to double
        public static bool Op_eq(Value a, double b)
        {
            return a.Op_eq_double(b);
        }

        /// <summary>
        /// The swapped-order overloads call the same Value method with the operands exchanged, so
        /// these equalities give the same result whichever side the Value is on.
        /// </summary>
        public static bool Op_eq(string b, Value a)
        {
            return a.Op_eq_str(b);
        }

        // convert to double
        public static bool Op_eq(int b, Value a)
        {
            return a.Op_eq_double(b);
        }

        // convert to double
        public static bool Op_eq(double b, Value a)
        {
            return a.Op_eq_double(b);
        }

        public static bool Op_eq(bool b, Value a)
        {
            return a.Op_eq_bool(b);
        }

        /// <summary>
        /// Value-to-Value equality is left entirely to Op_eq_Value.
        /// </summary>
        public static bool Op_eq(Value a, Value b)
        {
            return a.Op_eq_Value(b);
        }



        /// <summary>
        /// Each Op_ne negates the Op_eq overload with the same operand types, so the two always
        /// disagree; since NaN never equals NaN, Op_ne(NaN, NaN) is true.
        /// </summary>
        public static bool Op_ne(double a, double b)
        {
            return !Op_eq(a, b);
        }

        public static bool Op_ne(double a, int b)
        {
            return !Op_eq(a, b);
        }

        public static bool Op_ne(double a, bool b)
        {
            return !Op_eq(a, b);
        }

        public static bool Op_ne(double a, string b)
        {
            return !Op_eq(a, b);
        }

        // convert to number
        public static bool Op_ne(string a, double b)
        {
            return !Op_eq(a, b);
        }

        public static bool Op_ne(string a, int b)
        {
            return !Op_eq(a, b);
        }

        public static bool Op_ne(string a, bool b)
        {
            return !Op_eq(a, b);
        }

        public static bool Op_ne(string a, string b)
        {
            return !Op_eq(a, b);
        }

        public static bool Op_ne(int a, double b)
        {
            return !Op_eq(a, b);
        }

        public static bool Op_ne(int a, int b)
        {
            return !Op_eq(a, b);
        }

        public static bool Op_ne(int a, bool b)
        {
            return !Op_eq(a, b);
        }

        public static bool Op_ne(int a, string b)
        {
            return !Op_eq(a, b);
        }

        public static bool Op_ne(bool a, double b)
        {
            return !Op_eq(a, b);
        }

        public static bool Op_ne(bool a, int b)
        {
            return !Op_eq(a, b);
        }

        public static bool Op_ne(bool a, bool b)
        {
            return !Op_eq(a, b);
        }

        public static bool Op_ne(bool a, string b)
        {
            return !Op_eq(a, b);
        }

        public static bool Op_ne(Value a, string b)
        {
            return !Op_eq(a, b);
        }

        public static bool Op_ne(Value a, bool b)
        {
            return !Op_eq(a, b);
        }

        // convert to double
        public static bool Op_ne(Value a, int b)
        {
            return !Op_eq(a, b);
        }

        // convert to double
        public static bool Op_ne(Value a, double b)
        {
            return !Op_eq(a, b);
        }

        /// <summary>
        /// The arguments are passed back as (a, b) so that the Value-first Op_eq overload is
        /// chosen.
        /// </summary>
        public static bool Op_ne(string b, Value a)
        {
            return !Op_eq(a, b);
        }

        // convert to double
        public static bool Op_ne(int b, Value a)
        {
            return !Op_eq(a, b);
        }

        // convert to double
        public static bool Op_ne(double b, Value a)
        {
            return !Op_eq(a, b);
        }

        public static bool Op_ne(bool b, Value a)
        {
            return !Op_eq(a, b);
        }

        public static bool Op_ne(Value a, Value b)
        {
            return !Op_eq(a, b);
        }



        /// <summary>
        /// The relational families compare numbers: ints widen to double, bools become 1 or 0, and
        /// strings go through ToNumber. Any comparison involving NaN is false in every direction.
        /// </summary>
        public static bool Op_gt(double a, double b)
        {
            return a > b;
        }

        public static bool Op_gt(double a, int b)
        {
            return a > b;
        }

        // convert to boolean
        public static bool Op_gt(double a, bool b)
        {
            // true counts as 1, so Op_gt(1.5, true) is true and Op_gt(0.5, true) is false.
            return a > (b ? 1 : 0);
        }

        public static bool Op_gt(double a, string b)
        {
            return a > ToNumber(b);
        }

        public static bool Op_gt(string a, double b)
        {
            return ToNumber(a) > b;
        }

        public static bool Op_gt(string a, int b)
        {
            return ToNumber(a) > b;
        }

        // convert to boolean
        public static bool Op_gt(string a, bool b)
        {
            return ToNumber(a) > (b ? 1 : 0);
        }

        public static bool Op_gt(string a, string b)
        {
            // Both strings are read numerically, so "10" is greater than "9" although ordinal text
            // order says the opposite, and two non-numeric strings both read as 0 so neither is
            // greater.
            return ToNumber(a) > ToNumber(b);
        }

        public static bool Op_gt(int a, double b)
        {
            return a > b;
        }

        public static bool Op_gt(int a, int b)
        {
            return a > b;
        }

        // convert to boolean
        public static bool Op_gt(int a, bool b)
        {
            return a > (b ? 1 : 0);
        }

        public static bool Op_gt(int a, string b)
        {
            return a > ToNumber(b);
        }

        // convert to boolean
        public static bool Op_gt(bool a, double b)
        {
            return (a ? 1.0: 0.0) > b;
        }

        // convert to boolean
        public static bool Op_gt(bool a, int b)
        {
            return (a? 1 : 0) > b;
        }

        // convert to boolean
        public static bool Op_gt(bool a, bool b)
        {
            return (a ? 1 : 0) > (b ? 1 : 0);
        }

        // convert to boolean
        public static bool Op_gt(bool a, string b)
        {
            return (a ? 1 : 0) > ToNumber(b);
        }

        public static bool Op_gt(Value a, string b)
        {
            return a.Op_gt(b);
        }

        public static bool Op_gt(Value a, bool b)
        {
            return a.Op_gt(b);
        }

        // convert to double
        public static bool Op_gt(Value a, int b)
        {
            // The cast selects Value's double overload of Op_gt.
            return a.Op_gt((double)b);
        }

        // convert to double
        public static bool Op_gt(Value a, double b)
        {
            return a.Op_gt(b);
        }

        // convert to number
        public static bool Op_gt(string b, Value a)
        {
            // The parameter names are swapped but the first argument is still the left operand:
            // this tests b > a, reducing the Value to its number rather than calling the Value's
            // own Op_gt.
            return ToNumber(b) > a.GetNumber();
        }

        public static bool Op_gt(int b, Value a)
        {
            return b > a.GetNumber();
        }

        // convert to double
        public static bool Op_gt(double b, Value a)
        {
            return b > a.GetNumber();
        }

        // convert to double
        public static bool Op_gt(bool b, Value a)
        {
            return ToNumber(b) > a.GetNumber();
        }

        // convert to double
        public static bool Op_gt(Value a, Value b)
        {
            // The right Value is reduced to its number, and the left Value's Op_gt(double) decides
            // the result.
            return a.Op_gt(b.GetNumber());
        }


        public static bool Op_lt(double a, double b)
        {
            return a < b;
        }

        public static bool Op_lt(double a, int b)
        {
            return a < b;
        }

        // convert to boolean
        public static bool Op_lt(double a, bool b)
        {
            return a < (b ? 1 : 0);
        }

        public static bool Op_lt(double a, string b)
        {
            return a < ToNumber(b);
        }

        public static bool Op_lt(string a, double b)
        {
            return ToNumber(a) < b;
        }

        public static bool Op_lt(string a, int b)
        {
            return ToNumber(a) < b;
        }

        // convert to boolean
        public static bool Op_lt(string a, bool b)
        {
            return ToNumber(a) < (b ? 1 : 0);
        }

        public static bool Op_lt(string a, string b)
        {
            return ToNumber(a) < ToNumber(b);
        }

        public static bool Op_lt(int a, double b)
        {
            return a < b;
        }

        public static bool Op_lt(int a, int b)
        {
            return a < b;
        }

        // convert to boolean
        public static bool Op_lt(int a, bool b)
        {
            return a < (b ? 1 : 0);
        }

        public static bool Op_lt(int a, string b)
        {
            return a < ToNumber(b);
        }

        // convert to boolean
        public static bool Op_lt(bool a, double b)
        {
            return (a ? 1.0 : 0.0) < b;
        }

        // convert to boolean
        public static bool Op_lt(bool a, int b)
        {
            return (a ? 1 : 0) < b;
        }

        // convert to boolean
        public static bool Op_lt(bool a, bool b)
        {
            return (a ? 1 : 0) < (b ? 1 : 0);
        }

        // convert to boolean
        public static bool Op_lt(bool a, string b)
        {
            // Op_lt(false, "0.5") compares 0 with 0.5 and is true.
            return (a ? 1 : 0) < ToNumber(b);
        }

        public static bool Op_lt(Value a, string b)
        {
            return a.Op_lt(b);
        }

        public static bool Op_lt(Value a, bool b)
        {
            return a.Op_lt(b);
        }

        // convert to double
        public static bool Op_lt(Value a, int b)
        {
            // As with Op_gt, the cast selects Value's double overload.
            return a.Op_lt((double)b);
        }

        // convert to double
        public static bool Op_lt(Value a, double b)
        {
            return a.Op_lt(b);
        }

        // convert to number
        public static bool Op_lt(string b, Value a)
        {
            return ToNumber(b) < a.GetNumber();
        }

        public static bool Op_lt(int b, Value a)
        {
            return b < a.GetNumber();
        }

        // convert to double
        public static bool Op_lt(double b, Value a)
        {
            return b < a.GetNumber();
        }

        // convert to double
        public static bool Op_lt(bool b, Value a)
        {
            return ToNumber(b) < a.GetNumber();
        }

        // convert to double
        public static bool Op_lt(Value a, Value b)
        {
            // The right Value is reduced to its number before the left Value's Op_lt(double)
            // decides.
            return a.Op_lt(b.GetNumber());
        }


        /// <summary>
        /// Op_ge and Op_le follow the same conversions as Op_gt and Op_lt; because NaN fails every
        /// comparison, Op_ge(x, y) is not always the negation of Op_lt(x, y).
        /// </summary>
        public static bool Op_ge(double a, double b)
        {
            return a >= b;
        }

        public static bool Op_ge(double a, int b)
        {
            return a >= b;
        }

        // convert to boolean
        public static bool Op_ge(double a, bool b)
        {
            return a >= (b ? 1 : 0);
        }

        public static bool Op_ge(double a, string b)
        {
            return a >= ToNumber(b);
        }

        public static bool Op_ge(string a, double b)
        {
            return ToNumber(a) >= b;
        }

        public static bool Op_ge(string a, int b)
        {
            return ToNumber(a) >= b;
        }

        // convert to boolean
        public static bool Op_ge(string a, bool b)
        {
            return ToNumber(a) >= (b ? 1 : 0);
        }

        public static bool Op_ge(string a, string b)
        {
            // Op_ge("1.0", "1") reads both sides as 1 and is true, although Op_eq on the same
            // strings is false.
            return ToNumber(a) >= ToNumber(b);
        }

        public static bool Op_ge(int a, double b)
        {
            return a >= b;
        }

        public static bool Op_ge(int a, int b)
        {
            return a >= b;
        }

        // convert to boolean
        public static bool Op_ge(int a, bool b)
        {
            return a >= (b ? 1 : 0);
        }

        public static bool Op_ge(int a, string b)
        {
            return a >= ToNumber(b);
        }

        // convert to boolean
        public static bool Op_ge(bool a, double b)
        {
            return (a ? 1.0 : 0.0) >= b;
        }

        // convert to boolean
        public static bool Op_ge(bool a, int b)
        {
            return (a ? 1 : 0) >= b;
        }

        // convert to boolean
        public static bool Op_ge(bool a, bool b)
        {
            return (a ? 1 : 0) >= (b ? 1 : 0);
        }

        // convert to boolean
        public static bool Op_ge(bool a, string b)
        {
            return (a ? 1 : 0) >= ToNumber(b);
        }

        public static bool Op_ge(Value a, string b)
        {
            return a.Op_ge(b);
        }

        public static bool Op_ge(Value a, bool b)
        {
            return a.Op_ge(b);
        }

        // convert to double
        public static bool Op_ge(Value a, int b)
        {
            return a.Op_ge((double)b);
        }

        // convert to double
        public static bool Op_ge(Value a, double b)
        {
            return a.Op_ge(b);
        }

        // convert to number
        public static bool Op_ge(string b, Value a)
        {
            // First argument stays the left operand despite its name: this tests b >= a on plain
            // numbers.
            return ToNumber(b) >= a.GetNumber();
        }

        public static bool Op_ge(int b, Value a)
        {
            return b >= a.GetNumber();
        }

        // convert to double
        public static bool Op_ge(double b, Value a)
        {
            return b >= a.GetNumber();
        }

        // convert to double
        public static bool Op_ge(bool b, Value a)
        {
            return ToNumber(b) >= a.GetNumber();
        }

        // convert to double
        public static bool Op_ge(Value a, Value b)
        {
            // As with the other Value pairs, the right Value is reduced to its number before the
            // left Value decides.
            return a.Op_ge(b.GetNumber());
        }

        public static bool Op_le(double a, double b)
        {
            return a <= b;
        }

        public static bool Op_le(double a, int b)
        {
            return a <= b;
        }

        // convert to boolean
        public static bool Op_le(double a, bool b)
        {
            return a <= (b ? 1 : 0);
        }

        public static bool Op_le(double a, string b)
        {
            return a <= ToNumber(b);
        }

        public static bool Op_le(string a, double b)
        {
            return ToNumber(a) <= b;
        }

        public static bool Op_le(string a, int b)
        {
            return ToNumber(a) <= b;
        }

        // convert to boolean
        public static bool Op_le(string a, bool b)
        {
            return ToNumber(a) <= (b ? 1 : 0);
        }

        public static bool Op_le(string a, string b)
        {
            return ToNumber(a) <= ToNumber(b);
        }

        public static bool Op_le(int a, double b)
        {
            return a <= b;
        }

        public static bool Op_le(int a, int b)
        {
            return a <= b;
        }

        // convert to boolean
        public static bool Op_le(int a, bool b)
        {
            return a <= (b ? 1 : 0);
        }

        public static bool Op_le(int a, string b)
        {
            return a <= ToNumber(b);
        }

        // convert to boolean
        public static bool Op_le(bool a, double b)
        {
            return (a ? 1.0 : 0.0) <= b;
        }

        // convert to boolean
        public static bool Op_le(bool a, int b)
        {
            return (a ? 1 : 0) <= b;
        }

        // convert to boolean
        public static bool Op_le(bool a, bool b)
        {
            return (a ? 1 : 0) <= (b ? 1 : 0);
        }

        // convert to boolean
        public static bool Op_le(bool a, string b)
        {
            return (a ? 1 : 0) <= ToNumber(b);
        }

        public static bool Op_le(Value a, string b)
        {
            return a.Op_le(b);
        }

        public static bool Op_le(Value a, bool b)
        {
            return a.Op_le(b);
        }

        // convert to double
        public static bool Op_le(Value a, int b)
        {
            return a.Op_le((double)b);
        }

        // convert to double
        public static bool Op_le(Value a, double b)
        {
            return a.Op_le(b);
        }

        // convert to number
        public static bool Op_le(string b, Value a)
        {
            // First argument stays the left operand: "5" against a Value whose number is 5 gives
            // true.
            return ToNumber(b) <= a.GetNumber();
        }

        public static bool Op_le(int b, Value a)
        {
            return b <= a.GetNumber();
        }

        // convert to double
        public static bool Op_le(double b, Value a)
        {
            return b <= a.GetNumber();
        }

        // convert to double
        public static bool Op_le(bool b, Value a)
        {
            return ToNumber(b) <= a.GetNumber();
        }

        // convert to double
        public static bool Op_le(Value a, Value b)
        {
            return a.Op_le(b.GetNumber());
        }

        /// <summary>
        /// Exactly twelve types count: the CLR integral types, float, double, char and bool;
        /// decimal is not among them, so ThrowInvalidProperty reports a decimal by its full name.
        /// </summary>
        public static bool IsNumeric(System.Type type)
        {
            return type == typeof(double) ||
                type == typeof(int) ||
                type == typeof(bool) ||
                type == typeof(long) ||
                type == typeof(float) ||
                type == typeof(ulong) ||
                type == typeof(short) ||
                type == typeof(byte) ||
                type == typeof(char) ||
                type == typeof(uint) ||
                type == typeof(sbyte) ||
                type == typeof(ushort);
        }
    }
}
