/*
 * Reads typed values out of decoded JSON trees, where objects are JDictionary and arrays are
 * JList. Decode turns text into a root dictionary; the Opt getters return null when the container
 * is null, is not a dictionary, lacks the key or holds null, and otherwise convert strings and
 * numbers to the wanted type. Most required getters wrap an Opt getter and throw "missing required
 * field" on null, while GetDateTime and GetObject<T> index the dictionary directly. GetList and
 * the object getters pass each value to a caller-supplied transform, so nested records are built
 * by composing these helpers.
 */
namespace Eldelin.Songkick;

using Base;
using System;
using System.Collections.Generic;

public static class SongkickUtils
{
	public static JDictionary Decode(string json)
	{
		// The cast throws unless the decoded root is a JDictionary, so a top-level array or number
		// fails here.
		return (JDictionary)Base.JSON.JsonDecode(json);
	}

	public static string GetOptString(object o, string key)
	{
		if (o == null) // no value means no string
			return null;
		JDictionary dict = o as JDictionary;
		if (dict == null) // not a dictionary means no fields
			return null;
		object fo;
		if (!dict.TryGetValue(key, out fo))
			return null;
		return fo as string;
	}

	public static DateTime? GetOptDateTime(object o, string key)
	{
		if (o == null) // no value means no datetime
			return null;
		JDictionary dict = o as JDictionary;
		if (dict == null) // not a dictionary means no fields
			return null;
		object fo;
		if (!dict.TryGetValue(key, out fo))
			return null;
		if (fo == null)
			return null;
		if (fo is string)
			return DateTimeOffset.Parse((string)fo).DateTime;
		// Numeric values count as milliseconds after the Unix epoch in UTC; a double is truncated
		// first, so 1500.7 gives 1500 ms, 1.5 seconds after the epoch.
		var utcZero = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		if (fo is double)
			return utcZero.AddMilliseconds((long)(double)fo);
		if (fo is long)
			return utcZero.AddMilliseconds((long)fo);
		if (fo is int)
			return utcZero.AddMilliseconds((int)fo);
		return null;
	}

	public static DateTime GetDateTime(object o, string key)
	{
		// Unlike GetOptDateTime, a null or non-dictionary o throws from this cast instead of
		// yielding null.
		object fo = ((JDictionary)o)[key];
		if (fo == null)
			throw new Exception("missing required field: " + key);
		if (fo is string)
			return DateTimeOffset.Parse((string)fo).DateTime;
		var utcZero = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		if (fo is double)
			return utcZero.AddMilliseconds((long)(double)fo);
		if (fo is long)
			return utcZero.AddMilliseconds((long)fo);
		if (fo is int)
			return utcZero.AddMilliseconds((int)fo);
		throw new Exception("missing required field: " + key);
	}

	public static int? GetOptInt(object o, string key)
	{
		if (o == null) // no value means no int
			return null;
		JDictionary dict = o as JDictionary;
		if (dict == null) // not a dictionary means no fields
			return null;
		object fo;
		if (!dict.TryGetValue(key, out fo))
			return null;
		if (fo == null)
			return null;
		if (fo is string)
			return int.Parse((string)fo);
		if (fo is int)
			return (int)fo;
		if (fo is long)
			return (int)(long)fo;
		// The cast truncates toward zero, so 3.9 gives 3 and -3.9 gives -3.
		if (fo is double)
			return (int)(double)fo;
		return null;
	}

	public static long? GetOptLong(object o, string key)
	{
		if (o == null) // no value means no long
			return null;
		JDictionary dict = o as JDictionary;
		if (dict == null) // not a dictionary means no fields
			return null;
		object fo;
		if (!dict.TryGetValue(key, out fo))
			return null;
		if (fo == null)
			return null;
		if (fo is string)
			return long.Parse((string)fo);
		if (fo is int)
			return (long)(int)fo;
		if (fo is long)
			return (long)fo;
		if (fo is double)
			return (long)(double)fo;
		return null;
	}

	public static bool? GetOptBool(object o, string key)
	{
		if (o == null) // no value means no bool
			return null;

		JDictionary dict = o as JDictionary;
		if (dict == null) // not a dictionary means no fields
			return null;

		object fo;
		if (!dict.TryGetValue(key, out fo))
			return null;

		if (fo == null)
			return null;

		if (fo is bool)
			return (bool)fo;
		if (fo is string)
		{
			string s = (string)fo;
			// Case and surrounding spaces are ignored, so " Yes " becomes "yes" and gives true;
			// any other string, including "no" or "", gives false, not null.
			s = s.ToLowerInvariant().Trim();
			return s == "1" || s == "true" || s == "yes";
		}
		return null;
	}

	public static string GetString(object o, string key)
	{
		// An empty string passes, but a number or other non-string value counts as missing.
		string v = GetOptString(o, key);
		if (v == null)
			throw new Exception("missing required field: " + key);
		return v;
	}

	public static int GetInt(object o, string key)
	{
		int? v = GetOptInt(o, key);
		if (!v.HasValue)
			throw new Exception("missing required field: " + key);
		return v.Value;
	}

	public static long GetLong(object o, string key)
	{
		long? v = GetOptLong(o, key);
		if (!v.HasValue)
			throw new Exception("missing required field: " + key);
		return v.Value;
	}

	public static bool GetBool(object o, string key)
	{
		bool? v = GetOptBool(o, key);
		if (!v.HasValue)
			throw new Exception("missing required field: " + key);
		return v.Value;
	}

	public static T GetObject<T>(object o, string key, Func<object, T> transform) where T : class
	{
		// Like GetDateTime, this needs o to be a JDictionary and throws from the cast otherwise.
		object fo = ((JDictionary)o)[key];
		if (fo == null)
			throw new Exception("missing required field: " + key);
		return transform(fo);
	}

	public static T GetOptObject<T>(object o, string key, Func<object, T> transform) where T : class
	{
		if (o == null) // no value means no object
			return null;
		JDictionary dict = o as JDictionary;
		if (dict == null) // not a dictionary means no fields
			return null;
		object fo;
		if (!dict.TryGetValue(key, out fo))
			return null;
		if (fo == null)
			return null;
		return transform(fo);
	}

	public static object GetObject(object o, string key)
	{
		if (o == null) // no value means no object
			return null;
		JDictionary dict = o as JDictionary;
		if (dict == null) // not a dictionary means no fields
			return null;
		object fo;
		if (!dict.TryGetValue(key, out fo))
			return null;
		if (fo == null)
			return null;
		return fo;
	}

	public static List<T> GetList<T>(object o, Func<object, T> transform)
	{
		// Anything that is not a JList, null included, yields an empty list.
		JList list = o as JList;
		var l = new List<T>();
		if (list != null)
			foreach (object fo in list)
				l.Add(transform(fo));
		return l;
	}

	public static List<T> GetList<T>(object o, string key, Func<object, T> transform)
	{
		if (o == null) // no value means no list
			return new List<T>();
		JDictionary dict = o as JDictionary;
		if (dict == null) // not a dictionary means no fields
			return new List<T>();
		object fo;
		if (!dict.TryGetValue(key, out fo))
			return new List<T>();
		if (fo == null)
			return new List<T>();
		JList list = fo as JList;

		// if its a paginated result then there will be a "data" array
		if (list == null && fo is JDictionary)
		{
			if (!((JDictionary)fo).TryGetValue("data", out fo))
				return new List<T>();
			if (fo == null)
				return new List<T>();
			list = fo as JList;
		}

		var l = new List<T>();
		if (list != null)
			foreach (object jo in list)
				l.Add(transform(jo));
		return l;
	}

	public static double? GetOptDouble(object o, string key)
	{
		if (o == null) // no value means no double
			return null;
		JDictionary dict = o as JDictionary;
		if (dict == null) // not a dictionary means no fields
			return null;
		object fo;
		if (!dict.TryGetValue(key, out fo))
			return null;
		// There is no separate null check: a null value matches none of the type tests and falls
		// through to null.
		if (fo is string)
			return double.Parse((string)fo);
		if (fo is int)
			return (double)(int)fo;
		if (fo is long)
			return (double)(long)fo;
		if (fo is double)
			return (double)fo;
		return null;
	}

	public static double GetDouble(object o, string key)
	{
		double? v = GetOptDouble(o, key);
		if (!v.HasValue)
			throw new Exception("missing required field: " + key);
		return v.Value;
	}
}
