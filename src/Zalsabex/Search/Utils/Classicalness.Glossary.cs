using Zalsabex.JSONExtensions;

namespace Zalsabex.Search.Utils;

public partial class Classicalness
{
    /// <summary>
    /// A glossary entry is a JSON list: its values read as strings, and anything else as an empty
    /// list.
    /// </summary>
    private static List<string> ToStringList(object entry) => new(entry.CoerceToStringList());
}
