using System.Collections.Generic;

namespace Base;

/// <summary>
/// A JSON object: keys (strings, typed object as in the JSON values they sit among), values that are null, string, bool, double (or any other number
/// the code puts in), JList or JDictionary. JSON.JsonDecode builds these; JSON.JsonEncode writes them.
/// Keys keep the order they were added in.
/// </summary>
public class JDictionary : Dictionary<object, object>
{
    public JDictionary() { }

    public JDictionary(IDictionary<object, object> d) : base(d) { }

    /// <summary>
    /// Alternating keys and values: new JDictionary("name", name, "role", "client").
    /// </summary>
    public JDictionary(params object[] keysandvalues)
    {
        for (int i = 0; i + 1 < keysandvalues.Length; i += 2)
            Add(keysandvalues[i], keysandvalues[i + 1]);
    }

    /// <summary>
    /// Sets the key, replacing a value that is already there.
    /// </summary>
    public void AddValue(string key, object value)
    {
        this[key] = value;
    }

    /// <summary>
    /// Sets the key only when cond holds.
    /// </summary>
    public void AddValueIf(bool cond, string key, object value)
    {
        if (cond)
            this[key] = value;
    }

    /// <summary>
    /// Sets the key only when value is not null.
    /// </summary>
    public void AddValueIfNotNull(string key, object value)
    {
        if (value != null)
            this[key] = value;
    }

    /// <summary>
    /// A copy that shares nothing with this one: nested JDictionary and JList values are copied too.
    /// </summary>
    public JDictionary Clone()
    {
        var ret = new JDictionary();
        foreach (var kv in this)
            ret.Add(kv.Key, JSON.CloneValue(kv.Value));
        return ret;
    }

    public string JsonEncode() => JSON.JsonEncode(this, false);

    public string ToOneLine() => JSON.JsonEncode(this, false);

    public override string ToString() => JSON.JsonEncode(this, true);
}
