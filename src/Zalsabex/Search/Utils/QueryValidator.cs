namespace Zalsabex.Search.Utils;

public static class QueryValidator
{

    public static bool IsValidQuery(string query)
    {
        // Counts non-whitespace characters, so " a " is invalid but "ab" is valid.
        if (query == null) return false;

        // valid queries are non-trivial strings.
        if (query.Count(c => !char.IsWhiteSpace(c)) >= 2)
        {
            return true;
        }

        // "" : Invalid
        // "a": Invalid
        // "a" is the most common case - Q in Artist or in Field for example.

        if (query.Length == 1)
        {
            // Basic Multilingual Plane (BMP)
            char c = query[0];
            // https://en.wikipedia.org/wiki/CJK_Unified_Ideographs
            if (c >= '\u4E00' && c <= '\u9FFF')
            {
                return true;
            }
            // https://en.wikipedia.org/wiki/Japanese_script
            if (c >= '\u3040' && c <= '\u309F' ||
                c >= '\u30A0' && c <= '\u30FF')
            {
                return true;
            }
            // Korean
            // https://en.wikipedia.org/wiki/Hangul_Syllables
            if (c >= '\uAC00' && c <= '\uD7AF')
            {
                return true;
            }
        }

        return false;
    }
}
