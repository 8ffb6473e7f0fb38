using System.Collections.Generic;

namespace Base;

/// <summary>
/// A JSON array; its elements are JSON values as in JDictionary.
/// </summary>
public class JList : List<object>
{
    public JList() { }

    public JList(IEnumerable<object> items) : base(items) { }

    public JList Clone()
    {
        var ret = new JList();
        foreach (var v in this)
            ret.Add(JSON.CloneValue(v));
        return ret;
    }

    public string ToOneLine() => JSON.JsonEncode(this, false);

    public override string ToString() => JSON.JsonEncode(this, true);
}
