/*
 * Turns arbitrary boxed host values into the four Broo primitive shapes: int, double, bool and
 * string. Each public method handles null and Value first, then switches on Type.GetTypeCode, so
 * dispatch follows the runtime type code and not the static type. Strings are read numerically
 * through Helpers.StringToNumber, bools count as 1 and 0, and the double and string cases lean on
 * Helpers for truncation and formatting. ToInteger, ToNumber and ToBoolean throw
 * InvalidCastException for type codes with no case, such as Decimal, DateTime or DBNull, while
 * ToString sends those to Helpers.ToString(object) instead.
 */
using System;
using System.Globalization;

namespace Zendazo.Runtime
{
    /// <summary>
    /// Coercion helpers for arbitrary host CLR objects: anything numeric is
    /// treated like a number, booleans follow .NET <see cref="bool"/>
    /// semantics, and other objects stringify to their
    /// <see cref="object.ToString()"/> value.
    /// </summary>
    public static class Coerce
    {
        /// <summary>
        /// Saturates instead of wrapping: 5,000,000,000 becomes int.MaxValue and -5,000,000,000
        /// becomes int.MinValue, whereas a bare (int) cast would keep only the low 32 bits.
        /// </summary>
        private static int ClampToInt32(long value)
        {
            if (value > int.MaxValue) return int.MaxValue;
            if (value < int.MinValue) return int.MinValue;
            return (int)value;
        }

        /// <summary>
        /// Unsigned input can't be below int.MinValue, so only the upper bound is checked;
        /// 3,000,000,000 yields int.MaxValue.
        /// </summary>
        private static int ClampToInt32(ulong value)
        {
            if (value > int.MaxValue) return int.MaxValue;
            return (int)value;
        }

        private static int ClampToInt32(uint value)
        {
            if (value > int.MaxValue) return int.MaxValue;
            return (int)value;
        }

        /// <summary>
        /// int.MaxValue is converted to float for the comparison, which rounds it to 2147483648, so
        /// 3e9f saturates to int.MaxValue, while in-range values truncate toward zero, e.g. -7.9f
        /// gives -7.
        /// </summary>
        private static int ClampToInt32(float value)
        {
            if (value > int.MaxValue) return int.MaxValue;
            if (value < int.MinValue) return int.MinValue;
            return (int)value;
        }

        /// <summary>
        /// Convert an arbitrary object to a Broo integer (truncating any
        /// fractional part).
        /// </summary>
        public static int ToInteger(object o)
        {
            // A null host value reads as 0, in line with ToNumber returning 0 and ToBoolean
            // returning false.
            if (o == null) return 0;
            // The double from GetNumber is truncated by the cast, so a number of 2.9 yields 2.
            if (o is Value v) return (int)v.GetNumber();

            switch (Type.GetTypeCode(o.GetType()))
            {
                case TypeCode.Int32: return (int)o;
                // Double goes through Helpers.ToInteger, a plain truncating cast, and not through
                // ClampToInt32.
                case TypeCode.Double: return Helpers.ToInteger((double)o);
                case TypeCode.Boolean: return ((bool)o) ? 1 : 0;
                // Strings are parsed as a double first, so "3.9" yields 3 and text that does not
                // parse yields 0.
                case TypeCode.String: return (int)Helpers.StringToNumber((string)o);
                case TypeCode.Byte: return (byte)o;
                case TypeCode.SByte: return (sbyte)o;
                case TypeCode.Int16: return (short)o;
                case TypeCode.UInt16: return (ushort)o;
                case TypeCode.Int64: return ClampToInt32((long)o);
                case TypeCode.UInt64: return ClampToInt32((ulong)o);
                case TypeCode.UInt32: return ClampToInt32((uint)o);
                case TypeCode.Char: return (char)o;
                case TypeCode.Single: return ClampToInt32((float)o);
                // Null was already handled above, so every object with this type code yields 1.
                case TypeCode.Object:
                    return o != null ? 1 : 0;
                // Type codes without a case, such as Decimal, DateTime and DBNull, end here.
                default:
                    throw new InvalidCastException(
                        "Cannot coerce " + o.GetType().FullName +
                        " to int. Convert host values to a Broo primitive (or use Value.UndefinedValue for null) before passing them to scripts.");
            }
        }

        /// <summary>
        /// Convert an arbitrary object to a Broo double/number.
        /// </summary>
        public static double ToNumber(object o)
        {
            if (o == null) return 0;
            if (o is Value v) return v.GetNumber();

            switch (Type.GetTypeCode(o.GetType()))
            {
                case TypeCode.Double: return (double)o;
                case TypeCode.Int32: return (int)o;
                case TypeCode.Boolean: return ((bool)o) ? 1.0 : 0.0;
                case TypeCode.String: return Helpers.StringToNumber((string)o);
                case TypeCode.Byte: return (byte)o;
                case TypeCode.SByte: return (sbyte)o;
                case TypeCode.Int16: return (short)o;
                case TypeCode.UInt16: return (ushort)o;
                // Int64 and UInt64 widen to double without clamping; magnitudes above 2^53 can
                // lose their low digits.
                case TypeCode.Int64: return (long)o;
                case TypeCode.UInt64: return (ulong)o;
                case TypeCode.UInt32: return (uint)o;
                // A char becomes its UTF-16 code unit, so 'A' gives 65.
                case TypeCode.Char: return (char)o;
                case TypeCode.Single: return (float)o;
                case TypeCode.Object:
                    return o != null ? 1.0 : 0.0;
                default:
                    throw new InvalidCastException(
                        "Cannot coerce " + o.GetType().FullName +
                        " to double. Convert host values to a Broo primitive (or use Value.UndefinedValue for null) before passing them to scripts.");
            }
        }

        /// <summary>
        /// Convert an arbitrary object to a Broo boolean. Numeric zero,
        /// strings that read as zero and <see langword="null"/> are <see
        /// langword="false"/>.
        /// </summary>
        public static bool ToBoolean(object o)
        {
            if (o == null) return false;
            if (o is Value v) return v.GetBoolean();

            switch (Type.GetTypeCode(o.GetType()))
            {
                case TypeCode.Boolean: return (bool)o;
                // NaN is not equal to zero, so a NaN double counts as true.
                case TypeCode.Double: return !((double)o == 0);
                case TypeCode.Int32: return (int)o != 0;
                // A string is true only when it parses to a nonzero number: "2" is true, while
                // "0.0", "" and non-numeric text are all false.
                case TypeCode.String: return !(Helpers.StringToNumber((string)o) == 0);
                case TypeCode.Byte: return (byte)o != 0;
                case TypeCode.SByte: return (sbyte)o != 0;
                case TypeCode.Int16: return (short)o != 0;
                case TypeCode.UInt16: return (ushort)o != 0;
                case TypeCode.Int64: return (long)o != 0;
                case TypeCode.UInt64: return (ulong)o != 0;
                case TypeCode.UInt32: return (uint)o != 0;
                case TypeCode.Char: return (char)o != 0;
                case TypeCode.Single: return !((float)o == 0);
                case TypeCode.Object:
                    return o != null;
                default:
                    throw new InvalidCastException(
                        "Cannot coerce " + o.GetType().FullName +
                        " to bool. Convert host values to a Broo primitive (or use Value.UndefinedValue for null) before passing them to scripts.");
            }
        }

        /// <summary>
        /// Convert an arbitrary object to a Broo string. Falls back to
        /// <see cref="Helpers.ToString(object)"/> for any CLR object that isn't
        /// a primitive.
        /// </summary>
        public static string ToString(object o)
        {
            if (o == null) return "";
            if (o is string s) return s;
            if (o is Value v) return v.GetString();
            // Enums are caught before the switch because Type.GetTypeCode reports their underlying
            // integral code; handling them here prints the member name rather than the number.
            if (o is Enum) return o.ToString();

            switch (Type.GetTypeCode(o.GetType()))
            {
                case TypeCode.String: return (string)o;
                // Booleans print as "1" and "0", the same form Helpers.ToString(bool) produces.
                case TypeCode.Boolean: return ((bool)o) ? "1" : "0";
                case TypeCode.Double: return Helpers.ToString((double)o);
                case TypeCode.Int32: return Helpers.ToString((int)o);
                case TypeCode.Byte: return ((byte)o).ToString(CultureInfo.InvariantCulture);
                case TypeCode.SByte: return ((sbyte)o).ToString(CultureInfo.InvariantCulture);
                case TypeCode.Int16: return ((short)o).ToString(CultureInfo.InvariantCulture);
                case TypeCode.UInt16: return ((ushort)o).ToString(CultureInfo.InvariantCulture);
                case TypeCode.Int64: return ((long)o).ToString(CultureInfo.InvariantCulture);
                case TypeCode.UInt64: return ((ulong)o).ToString(CultureInfo.InvariantCulture);
                case TypeCode.UInt32: return ((uint)o).ToString(CultureInfo.InvariantCulture);
                case TypeCode.Char: return ((char)o).ToString(CultureInfo.InvariantCulture);
                // Single is widened to double and formatted by Helpers.ToString(double), so whole
                // values print without a decimal point.
                case TypeCode.Single: return Helpers.ToString((double)(float)o);
                default:
                    // Anything else, including Decimal and DateTime, falls to
                    // Helpers.ToString(object), which ends in the object's own ToString.
                    return Helpers.ToString(o);
            }
        }
    }
}
