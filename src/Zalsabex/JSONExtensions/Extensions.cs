using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Base;

namespace Zalsabex.JSONExtensions;

/// <summary>
/// Serializing C# objects to and from JSON turns out to not be all
/// that it's advertised to be.  Writing your own serializers/deseriazlers
/// However is not a great option unless your system lives for ever.  C# objects
/// change all the time during prototyping and you don't want to be constantly
/// recompiling your serializers.
/// This fills a gap by providing simple tools to perform run time JSON to C#
/// object transformations.
/// </summary>
public static class Extensions
{
    /// <summary>
    /// All epoch conversions use this UTC base, which keeps their results in Kind Utc.
    /// </summary>
    private static readonly DateTime Epoch = new(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// ToString() with exception protect for when the string can't be formed,
    /// when the value is null, etc.
    /// </summary>
    /// <param name="o"></param>
    /// <returns></returns>
    static string DebugPrint(object o)
    {
        // Error messages call this on arbitrary values, so null and a ToString that throws both
        // still yield text.
        if (o is null)
        {
            return "'null'";
        }

        try
        {
            // String concatenation calls o.ToString(), which may throw; the catch keeps building
            // the error message from failing.
            return "'" + o + "'";
        }
        catch
        {
            return "'ToString() threw'";
        }
    }

    static int InvariantParseInt(string s)
    {
        // NumberStyles.Number allows thousands separators and surrounding whitespace, so " 1,234 "
        // parses to 1234. A fractional part throws OverflowException instead of rounding.
        return int.Parse(s, NumberStyles.Number, CultureInfo.InvariantCulture);
    }

    static long InvariantParseLong(string s)
    {
        return long.Parse(s, NumberStyles.Number, CultureInfo.InvariantCulture);
    }

    static double InvariantParseDouble(string s)
    {
        // NumberStyles.Float allows exponents but not thousands separators. The invariant culture
        // makes '.' the decimal point whatever the machine's locale.
        return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Decodes the string into a JDictionary
    /// </summary>
    /// <param name="json"></param>
    /// <returns></returns>
    public static JDictionary Decode(string json)
    {
        // The cast throws InvalidCastException when the top-level JSON is not an object, for
        // example an array.
        return (JDictionary) JSON.JsonDecode(json);
    }

    #region get optional scalars

    /// <summary>
    /// Optionally returns a string from a JSON dictionary.  If the value is
    /// not present, returns null.  If the value is present but not a string,
    /// will return a string representation of it.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public static string GetOptString(this object o, string key)
    {
        // A key that is present but holds null is treated the same as a missing key.
        if (o is JDictionary dict
            && dict.TryGetValue(key, out object v)
            && v != null)
        {
            return v is string s
                ? s
                : v.ToString();
        }

        return null;
    }

    /// <summary>
    /// Optionally returns a DateTime that has been encoded as seconds since the epoch (1/1/1970 00:00:00 UTC).
    /// JSON for this sort of thing looks like: {"t":1345342869}.  If the dictionary does not have the key,
    /// returns null.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key">key to look up. This represents a reference to another JSON object</param>
    /// <returns></returns>
    public static DateTime? GetOptEpochSecondsDateTime(this object o, string key)
    {
        var eg = o.GetOptLong(key);
        // The seconds are added to the UTC Epoch, so the result has Kind Utc. Values far outside
        // the DateTime range make AddSeconds throw.
        return eg is null ? null : Epoch.AddSeconds(eg.Value);
    }

    /// <summary>
    /// Returns a DateTime that has been encoded as seconds since the epoch (1/1/1970 00:00:00 UTC).
    /// JSON for this sort of thing looks like: {"t":1345342869}.
    /// Throws if the field is missing.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key">key to look up. This represents a reference to another JSON object</param>
    /// <returns></returns>
    public static DateTime GetEpochSecondsDateTime(this object o, string key)
    {
        var dt = o.GetOptEpochSecondsDateTime(key);
        return dt ?? throw new JSONException("JSON: missing required epoch seconds datetime field: " + key);
    }

    /// <summary>
    /// Optionally returns a DateTime that has been encoded as milliseconds since the epoch (1/1/1970 00:00:00 UTC).
    /// JSON for this sort of thing looks like: {"t":1345342869000}.  If the dictionary does not have the key,
    /// returns null.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key">key to look up. This represents a reference to another JSON object</param>
    /// <returns></returns>
    public static DateTime? GetOptEpochMillisecondsDateTime(this object o, string key)
    {
        var eg = o.GetOptLong(key);
        // For example, 1345342869000 ms is the same instant as 1345342869 s. Out-of-range values
        // make AddMilliseconds throw.
        return eg is null ? null : Epoch.AddMilliseconds(eg.Value);
    }

    /// <summary>
    /// Returns a DateTime that has been encoded as milliseconds since the epoch (1/1/1970 00:00:00 UTC).
    /// JSON for this sort of thing looks like: {"t":1345342869000}.
    /// Throws if the field is missing.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key">key to look up. This represents a reference to another JSON object</param>
    /// <returns></returns>
    public static DateTime GetEpochMillisecondsDateTime(this object o, string key)
    {
        var dt = o.GetOptEpochMillisecondsDateTime(key);
        return dt ?? throw new JSONException("JSON: missing required epoch milliseconds field: " + key);
    }

    /// <summary>
    /// Returns a DateTime that has been encoded specifically in the way that
    /// Zuora accounts webservices return it.  If the values don't exist in the orders JSON,
    /// returns null.
    ///
    /// Example: `2012-08-02T10:40:04-07:00`, and returns JSON DateTime.Kind = Utc.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key">key to look up. This represents a reference to another JSON object</param>
    /// <returns></returns>
    public static DateTime? GetOptDateTimeForAccounts(this object o, string key)
    {
        var eg = o.GetOptString(key);
        if (eg is null)
        {
            return null;
        }

        DateTime value;
        // The current culture is tried first. Any failure falls back to the invariant culture, and
        // if that parse also fails its exception reaches the caller.
        try
        {
            value = DateTime.Parse(eg, CultureInfo.CurrentCulture, DateTimeStyles.AdjustToUniversal);
            return value;
        }
        catch
        {
            value = DateTime.Parse(eg, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
            return value;
        }
    }

    /// <summary>
    /// Returns a DateTime that has been encoded specifically in the way that
    /// Zuora accounts webservices return it.  If the values don't exist in the orders JSON, throws.
    ///
    /// Example: `2012-08-02T10:40:04-07:00`, and returns JSON DateTime.Kind = Utc.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key">key to look up. This represents a reference to another JSON object</param>
    /// <returns></returns>
    public static DateTime GetDateTimeForAccounts(this object o, string key)
    {
        var dt = o.GetOptDateTimeForAccounts(key);
        return dt ?? throw new JSONException("JSON: missing required datetime field: " + key);
    }

    /// <summary>
    /// Returns a DateTime that has been encoded in the *SQL* datetime converted to JSON style. If the
    /// part after the 'T' holds only the hour, ":00" is appended before parsing. Returns null if missing.
    ///
    /// Example: `2012-08-02T10:40:04`, and returns JSON DateTime.Kind = Utc.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key">key to look up. This represents a reference to another JSON object</param>
    /// <returns></returns>
    public static DateTime? GetOptDateTime(this object o, string key)
    {
        var eg = o.GetOptString(key);
        if (eg is null)
        {
            return null;
        }

        var n = eg.IndexOf('T');
        // Only the hour follows the 'T' when two characters come after it, e.g. "2012-08-02T10"
        // has n = 10 and length 13, so it becomes "2012-08-02T10:00". A 'T' at index 0 is skipped
        // because n must be greater than 0.
        if (n > 0 && eg.Length - n == 3)
        {
            eg = eg + ":00";
        }

        // AdjustToUniversal converts a string carrying an offset to UTC. A malformed string throws
        // FormatException here rather than returning null.
        var value = DateTime.Parse(eg, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
        return value;
    }

    /// <summary>
    /// Returns a DateTime that has been encoded in the *SQL* datetime converted to JSON style. If the
    /// part after the 'T' holds only the hour, ":00" is appended before parsing. Throws if missing.
    ///
    /// Example: `2012-08-02T10:40:04`, and returns JSON DateTime.Kind = Utc.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key">key to look up. This represents a reference to another JSON object</param>
    /// <returns></returns>
    public static DateTime GetDateTime(this object o, string key)
    {
        var dt = o.GetOptDateTime(key);
        return dt ?? throw new JSONException("JSON: missing required datetime field: " + key);
    }

    /// <summary>
    /// Returns a DateTime that has been encoded as 20120531 type yyyymmdd data.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public static DateTime? GetOptYYYYMMDDDateTime(this object o, string key)
    {
        var eg = o.GetOptInt(key);
        if (eg is null)
        {
            return null;
        }

        // This splits digits arithmetically, e.g. 20120531 gives day 31, then month 5, then year
        // 2012. An impossible month or day, or a year of 0, makes the DateTime constructor throw.
        var egt = eg.Value;
        var day = egt % 100;
        egt /= 100;
        var month = egt % 100;
        egt /= 100;
        var year = egt;

        // The Kind here is Unspecified, unlike the parsed overloads, which adjust to UTC.
        return new DateTime(year, month, day);
    }

    /// <summary>
    /// Returns a DateTime that has been encoded as 20120531 type yyyymmdd data.
    /// If the field is missing, throws.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public static DateTime GetYYYYMMDDDateTime(this object o, string key)
    {
        var dt = o.GetOptYYYYMMDDDateTime(key);
        return dt ?? throw new JSONException("JSON: missing required yyyymmdd datetime field: " + key);
    }

    /// <summary>
    /// Returns the int field or null if it doesn't exist.  May include
    /// attempts to parse strings, convert longs, convert doubles into ints, etc.
    /// If the value is missing or can't be converted, returns no value.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key">key to look up. This represents a reference to another JSON object</param>
    /// <returns></returns>
    public static int? GetOptInt(this object o, string key)
    {
        if (o is not JDictionary dict)
        {
            return null;
        }

        var got = dict.ContainsKey(key) ? dict[key] : null;
        try
        {
            switch (got)
            {
                case string:
                    // An empty string counts as missing. A non-numeric string throws
                    // FormatException, which is caught below and turns into null.
                    return string.IsNullOrEmpty((string) got)
                        ? null
                        : InvariantParseInt((string) got);
                case int:
                    return (int) got;
                case long:
                    // checked makes a long outside int range throw OverflowException, which the
                    // catch turns into null, so 4294967297 comes back as null.
                    return checked((int) (long) got);
                case double:
                    // checked makes an out-of-range double throw OverflowException, which the
                    // catch turns into null; the cast truncates toward zero, so 3.9 gives 3 and
                    // -3.9 gives -3.
                    return checked((int) (double) got);
                // Bools, lists, dictionaries and missing keys all give null rather than an error.
                default:
                    return null;
            }
        }
        catch (OverflowException)
        {
            return null;
        }
        catch (FormatException)
        {
            return null;
        }
    }

    /// <summary>
    /// value shows up in an unknown format object.  If its a scalar,
    /// coerces it to a double.  Throws on failure.
    /// </summary>
    /// <param name="v"></param>
    /// <returns></returns>
    public static double CoerceToDouble(this object v)
    {
        switch (v)
        {
            case string:
                // Unlike GetOptDouble, a parse failure propagates, and non-finite strings such as
                // "NaN" pass through.
                return InvariantParseDouble((string) v);
            case int:
                return (int) v;
            case long:
                return (long) v;
            case double:
                return (double) v;
            default:
                throw new JSONException("JSON: expected something that could be coerced to double, got " + DebugPrint(v));
        }
    }

    /// <summary>
    /// value shows up in an unknown format object.  If its a scalar,
    /// coerces it to an int.  Throws on failure.
    /// </summary>
    /// <param name="v"></param>
    /// <returns></returns>
    public static int CoerceToInt(this object v)
    {
        switch (v)
        {
            case string:
                return InvariantParseInt((string) v);
            case int:
                return (int) v;
            case long:
                // checked makes an out-of-range long throw OverflowException. The double cast is
                // unchecked, so an out-of-range double gives an unspecified value instead of throwing.
                return checked((int) (long) v);
            case double:
                return (int) (double) v;
            default:
                throw new JSONException("JSON: expected something that could be coerced to int, got " + DebugPrint(v));
        }
    }


    /// <summary>
    /// value shows up in an unknown format object.  If its a scalar,
    /// coerces it to a long.  Throws on failure.
    /// </summary>
    /// <param name="v"></param>
    /// <returns></returns>
    public static long CoerceToLong(this object v)
    {
        switch (v)
        {
            case string:
                return InvariantParseLong((string) v);
            case int:
                return (int) v;
            case long:
                return (long) v;
            case double:
                // The double is truncated toward zero, and there is no overflow check in this
                // conversion.
                return (long) (double) v;
            default:
                throw new JSONException("JSON: expected something that could be coerced to long, got " + DebugPrint(v));
        }
    }

    /// <summary>
    /// value shows up in an unknown format object.  If its a scalar,
    /// coerces it to a bool.  Throws on failure.
    /// </summary>
    /// <param name="v"></param>
    /// <returns></returns>
    public static bool CoerceToBool(this object v)
    {
        switch (v)
        {
            case bool:
                return (bool) v;
            case int:
                return (int) v != 0;
            case double:
                return (double) v != 0;
            case long:
                return (long) v != 0;
            // Any string other than "1", "true" or "yes", compared case-insensitively after
            // trimming, is false. It never throws, so "maybe" gives false.
            case string s:
            {
                var lc = s.ToLowerInvariant().Trim();
                return lc == "1" || lc == "true" || lc == "yes";
            }

            default:
                throw new JSONException("JSON: expected something that could be coerced to bool, got " + DebugPrint(v));
        }
    }

    /// <summary>
    /// value shows up in an unknown format object.  If it's a scalar,
    /// coerces it to a string. Mostly useful for converting a dynamically
    /// typed value to a static thing.
    /// </summary>
    /// <param name="v"></param>
    /// <returns></returns>
    public static string CoerceToString(this object v)
    {
        // A null element throws NullReferenceException here, so a string list containing a JSON
        // null fails.
        return v.ToString();
    }


    /// <summary>
    /// Field may be a double, an int, a long or a string. Returns null if the value is missing,
    /// is of another type, or can't be parsed to a finite number.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key">key to look up. This represents a reference to another JSON object</param>
    /// <returns></returns>
    public static double? GetOptDouble(this object o, string key)
    {
        if (o is not JDictionary dict)
        {
            return null;
        }

        var got = dict.ContainsKey(key) ? dict[key] : null;
        try
        {
            switch (got)
            {
                case string:
                {
                    if (string.IsNullOrEmpty((string) got))
                    {
                        return null;
                    }

                    var parsed = InvariantParseDouble((string) got);
                    // Strings such as "NaN" or "Infinity" parse to non-finite values, and these
                    // become null. A double that is already stored is returned as is, even when it
                    // is not finite.
                    return double.IsFinite(parsed) ? parsed : null;
                }
                case int:
                    return (int) got;
                case long:
                    return (long) got;
                case double:
                    return (double) got;
                default:
                    return null;
            }
        }
        catch (FormatException)
        {
            return null;
        }
        catch (OverflowException)
        {
            return null;
        }
    }

    /// <summary>
    /// Field may be a long, an int, a double or a string. Returns null if the value is missing,
    /// is of another type, or can't be converted.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key">key to look up. This represents a reference to another JSON object</param>
    /// <returns></returns>
    public static long? GetOptLong(this object o, string key)
    {
        if (o is not JDictionary dict)
        {
            return null;
        }

        var got = dict.ContainsKey(key) ? dict[key] : null;
        try
        {
            switch (got)
            {
                case string:
                    return string.IsNullOrEmpty((string) got)
                        ? null
                        : InvariantParseLong((string) got);
                case int:
                    return (int) got;
                case long:
                    return (long) got;
                case double:
                    // checked makes a double outside the long range throw, which the catch turns
                    // into null; fractions truncate toward zero, so 1.5 gives 1.
                    return checked((long) (double) got);
                default:
                    return null;
            }
        }
        catch (FormatException)
        {
            return null;
        }
        catch (OverflowException)
        {
            return null;
        }
    }

    /// <summary>
    /// Field may be either a boolean, an int, a double, or a stringified variation.
    /// For the integral values, 0 is false and anything else is true.
    /// String values are only true if they contain "1", "true", or "yes".
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key">key to look up. This represents a reference to another JSON object</param>
    /// <returns></returns>
    public static bool? GetOptBool(this object o, string key)
    {
        if (o is not JDictionary dict)
        {
            return null;
        }

        var got = dict.ContainsKey(key) ? dict[key] : null;
        switch (got)
        {
            case bool:
                return (bool) got;
            case int:
                return (int) got != 0;
            case double:
                return (double) got != 0;
            case long:
                return (long) got != 0;
            case string:
                // Here too an unrecognised string gives false, not null, so GetBool never throws
                // for a present string.
                var lc = ((string) got).ToLowerInvariant().Trim();
                return lc == "1" || lc == "true" || lc == "yes";
            default:
                return null;
        }
    }

    #endregion

    #region get required scalars

    /// <summary>
    /// Returns a string from a JSON dictionary.  If the value is
    /// not present, throws.  If the value is present but not a string,
    /// will return a string representation of it.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public static string GetString(this object o, string key)
    {
        var eg = o.GetOptString(key);
        return eg ?? throw new JSONException("JSON: missing required string field: " + key);
    }

    /// <summary>
    /// Gets a optional guid. Value is expected to be in one of the two most common
    /// guid formats (or what ends up in Microsoft's System.GUID type). If its
    /// present and can't be parsed, throws.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public static Guid? GetOptGuid(this object o, string key)
    {
        var eg = o.GetOptString(key);
        if (eg is null)
        {
            return null;
        }

        // A value that is present but malformed throws rather than returning null, even though the
        // method is the optional variant.
        return !UID.TryDecodeGUID(eg, out var res)
            ? throw new JSONException("JSON: missing required guid field does not parse: " + key + " = " + eg)
            : res;
    }

    /// <summary>
    /// Gets a required guid. Value is expected to be in one of the two most common
    /// guid formats (or what ends up in Microsoft's System.GUID type). If its
    /// present and can't be parsed, throws.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public static Guid GetGuid(this object o, string key)
    {
        // GetString throws first when the key is missing, so the error below is only reached for
        // values that do not parse.
        var eg = o.GetString(key);

        return !UID.TryDecodeGUID(eg, out var res)
            ? throw new JSONException("JSON: missing required guid field does not parse: " + key + " = " + eg)
            : res;
    }

    /// <summary>
    /// Value may be either a double or a string. Throws if the value is missing.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key">key to look up. This represents a reference to another JSON object</param>
    /// <returns></returns>
    public static double GetDouble(this object o, string key)
    {
        var eg = o.GetOptDouble(key);
        return eg ?? throw new JSONException("JSON: missing required int field: " + key);
    }

    /// <summary>
    /// Gets an int, given a JSON dict. Throws if the value is missing.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public static int GetInt(this object o, string key)
    {
        var eg = o.GetOptInt(key);
        return eg ?? throw new JSONException("JSON: missing required int field: " + key);
    }

    /// <summary>
    /// Field may be either a long int or a string. Throws if the value is missing.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key">key to look up. This represents a reference to another JSON object</param>
    /// <returns></returns>
    public static long GetLong(this object o, string key)
    {
        var eg = o.GetOptLong(key);
        return eg ?? throw new JSONException("JSON: missing required long field: " + key);
    }

    /// <summary>
    /// Field may be either a boolean, an int, a double, or a stringified variation.
    /// For the integral values, 0 is false and anything else is true.
    /// String values are only true if they contain "1", "true", or "yes".
    /// Throws if the value is missing.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key">key to look up. This represents a reference to another JSON object</param>
    /// <returns></returns>
    public static bool GetBool(this object o, string key)
    {
        var eg = o.GetOptBool(key);
        return eg ?? throw new JSONException("JSON: missing required boolean field: " + key);
    }

    #endregion

    #region get required objects

    /// <summary>
    /// Given a JSON dict, returns an object transformed from the data in the
    /// child dictionary.  This is part of the main JSON->C# transformational
    /// code.
    /// <para/>
    /// If the value is missing, throws.
    /// <para/>
    /// If the value is present and is an object, passes it to the supplied
    /// transform method which should construct and return a new object of
    /// the specified type.
    /// <para/>
    /// If the value is present and is not an object, will pass it to the transform
    /// method which should provide suitable transformations from primitive types
    /// like strings, ints, etc.
    /// </summary>
    /// <typeparam name="T">desired object type</typeparam>
    /// <param name="o">given JSON dictionary</param>
    /// <param name="key">key to look up</param>
    /// <param name="transform">transform function which will create and populate the T from a JSON dictionary</param>
    /// <returns></returns>
    public static T GetObject<T>(this object o, string key, Func<object, T> transform)
        where T : class
    {
        // The indexer is used directly, so a missing key throws from the dictionary itself, and a
        // non-dictionary o throws InvalidCastException. The JSONException is raised only when the
        // key holds null.
        var child = ((JDictionary) o)[key];
        return child is null
            ? throw new JSONException("JSON: missing required object field: " + key)
            : transform(child);
    }

    #endregion

    #region get optional objects

    /// <summary>
    /// Given a JSON dict, returns an object transformed from the data in the
    /// child dictionary.  This is part of the main JSON->C# transformational
    /// code.
    /// <para/>
    /// If the value is missing, returns null.
    /// <para/>
    /// If the value is present and is an object, passes it to the supplied
    /// transform method which should construct and return a new object of
    /// the specified type.
    /// <para/>
    /// If the value is present and is not an object, will pass it to the transform
    /// method which should provide suitable transformations from primitive types
    /// like strings, ints, etc.
    /// </summary>
    /// <typeparam name="T">desired object type</typeparam>
    /// <param name="o">given JSON dictionary</param>
    /// <param name="key">key to look up</param>
    /// <param name="transform">transform function which will create and populate the T from a JSON dictionary</param>
    /// <returns></returns>
    public static T GetOptObject<T>(this object o, string key, Func<object, T> transform)
        where T : class
    {
        // A missing key and a null value both give null. A non-dictionary o throws
        // InvalidCastException.
        if (!((JDictionary) o).ContainsKey(key))
        {
            return null;
        }

        var child = ((JDictionary) o)[key];
        return child is null
            ? null
            : transform(child);
    }

    #endregion

    #region get or create child dictionary

    /// <summary>
    /// Ensure that the child JDictionary exists; returns it.
    /// If the child member exists but is not a JDictionary, throws.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public static JDictionary EnsureJDictionary(this object o, string key)
    {
        if (o is not JDictionary dict)
        {
            throw new JSONException("EnsureJDictionary got a non-dictionary object");
        }

        // The lookup result is ignored, because a missing key and a null value both leave iv null
        // and lead to creation.
        dict.TryGetValue(key, out var iv);
        if (iv is JDictionary jDictionary)
        {
            return jDictionary;
        }

        if (iv is not null)
        {
            throw new JSONException("EnsureJDictionary got a non-dictionary object for '" + key + "'");
        }

        // The new child is stored in the parent, so later calls return the same instance and
        // writes to it show up in the parent.
        var jDict = new JDictionary();
        dict[key] = jDict;
        return jDict;
    }

    #endregion

    #region get optional and required objects with either object member or scalar member,

    /// <summary>
    /// Retrieves an optional object from a JSON dictionary, returning null if its missing.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public static object GetOptObject(this object o, string key)
    {
        if (o is not JDictionary dict)
        {
            return null;
        }

        dict.TryGetValue(key, out var iv);
        return iv;
    }

    /// <summary>
    /// Retrieves a required object from a JSON dictionary, throwing if its missing.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public static object GetObject(this object o, string key)
    {
        var eg = o.GetOptObject(key);
        return eg ?? throw new JSONException("JSON: missing required field: " + key);
    }

    #endregion

    #region get lists of things

    public static JList GetOptList(this object o, string key)
    {
        // A present value that is not a JList gives null, the same as a missing key.
        return o.GetOptObject(key) as JList;
    }

    public static JList GetList(this object o, string key)
    {
        // A present value of the wrong type throws with the same "missing" message as an absent
        // key.
        return o.GetOptObject(key) as JList ?? throw new JSONException("JSON: missing required list field: " + key);
    }

    /// <summary>
    /// Given a JSON list, returns a List with the list transformed. Returns an empty list
    /// if the list argument is empty or null.
    /// </summary>
    /// <typeparam name="T">desired type of returned items</typeparam>
    /// <param name="o">the list in question</param>
    /// <param name="transform">function that transforms one JSON item into a T </param>
    public static IList<T> GetList<T>(this object o, Func<object, T> transform)
    {
        // A non-list argument, including null or a dictionary, gives an empty list, not an error.
        // The ToList call runs the transform at once, so coercion errors are thrown here.
        return o is not JList list
            ? new List<T>()
            : list.Select(x => transform(x)).ToList();
    }

    /// <summary>
    /// Given a JSON dict containing a list, returns a List of the things in the list. Returns an empty
    /// list when the argument or key is not present.
    /// </summary>
    /// <typeparam name="T">desired type of returned items</typeparam>
    /// <param name="o">a dictionary mapping key to list</param>
    /// <param name="key">retrieve child list that exists at this key.</param>
    /// <param name="transform">function that transforms one JSON item into a T</param>
    public static IList<T> GetList<T>(this object o, string key, Func<object, T> transform)
    {
        // A key that is present but holds a non-list value also gives an empty list, through the
        // overload above.
        return o is not JDictionary dict || !dict.ContainsKey(key)
            ? new List<T>()
            : GetList(dict[key], transform);
    }

    /// <summary>
    /// Given a JSON dict containing a key whose value is a list
    /// of strings, returns the values.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public static IList<string> GetStringList(this object o, string key)
    {
        return GetList(o, key, CoerceToString);
    }

    /// <summary>
    /// Given a JSON dict containing a key whose value is a list
    /// of bools[ish], returns the values.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public static IList<bool> GetBoolList(this object o, string key)
    {
        return GetList(o, key, CoerceToBool);
    }

    /// <summary>
    /// Given a JSON dict containing a key whose value is a list
    /// of doubles[ish], returns the values.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public static IList<double> GetDoubleList(this object o, string key)
    {
        return GetList(o, key, CoerceToDouble);
    }

    /// <summary>
    /// Given a JSON dict containing a key whose value is a list
    /// of longs[ish], returns the values.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public static IList<long> GetLongList(this object o, string key)
    {
        return GetList(o, key, CoerceToLong);
    }

    /// <summary>
    /// Given a JSON dict containing a key whose value is a list
    /// of ints[ish], returns the values.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public static IList<int> GetIntList(this object o, string key)
    {
        return GetList(o, key, CoerceToInt);
    }

    /// <summary>
    /// Given a JSON list containing strings, returns the values.
    /// </summary>
    /// <param name="o"></param>
    /// <returns></returns>
    public static IList<string> CoerceToStringList(this object o)
    {
        return GetList(o, CoerceToString);
    }

    /// <summary>
    /// Given a JSON list, returns its values coerced to int.
    /// </summary>
    public static IList<int> CoerceToIntList(this object o)
    {
        return GetList(o, CoerceToInt);
    }

    /// <summary>
    /// Given a JSON list containing doubles[ish], returns the values.
    /// </summary>
    /// <param name="o"></param>
    /// <returns></returns>
    public static IList<double> CoerceToDoubleList(this object o)
    {
        return GetList(o, CoerceToDouble);
    }

    /// <summary>
    /// Given a JSON list containing longs[ish], returns the values.
    /// </summary>
    /// <param name="o"></param>
    /// <returns></returns>
    public static IList<long> CoerceToLongList(this object o)
    {
        return GetList(o, CoerceToLong);
    }
    #endregion

    #region convert to JArray or JDictionary

    /// <summary>
    /// Given an object known to be of type JList, return it as a JList.
    /// </summary>
    /// <param name="o"></param>
    /// <returns></returns>
    public static JList ToJList(this object o)
    {
        return (JList) o;
    }

    /// <summary>
    /// Given an object known to be of type JDictionary, returns it as a JDictionary.
    /// </summary>
    /// <param name="o"></param>
    /// <returns></returns>
    public static JDictionary ToJDictionary(this object o)
    {
        return (JDictionary) o;
    }
    #endregion

    #region convert to JList

    /// <summary>
    /// Given a list that might not be named JList, but covers the IList interface,
    /// returns a JList version of it.
    /// </summary>
    /// <typeparam name="T">original list item type</typeparam>
    /// <param name="o">presumably some kind of List</param>
    /// <returns></returns>
    public static JList AsJList<T>(this IEnumerable<T> o)
    {
        // The elements are boxed into a new JList, so later changes to the source are not
        // reflected.
        return new JList(o.Select(x => (object) x));
    }
    #endregion
}
