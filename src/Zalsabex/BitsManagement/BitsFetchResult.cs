using Base;

namespace Zalsabex.BitsManagement;

/// <summary>
/// What a fetch from the remote Bits service returned: the values, and the
/// revision stamp that came with them.
/// </summary>
public sealed class BitsFetchResult
{
    /// <summary>
    /// Both arguments are stored as given, with no null check.
    /// </summary>
    public BitsFetchResult(JDictionary values, string revisions)
    {
        Values = values;
        Revisions = revisions;
    }

    public JDictionary Values { get; }

    public string Revisions { get; }
}
