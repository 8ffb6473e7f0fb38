using System;

namespace Zalsabex;

/// <summary>
/// Percent-encoding of URL parts: Encode escapes every character but the unreserved ones
/// (letters, digits, '-', '.', '_', '~'), UTF-8 first, so the result is safe in a path segment or
/// in a query name or value. Decode undoes it.
/// </summary>
public static class UrlEncoding
{
    public static string Encode(string s) => s == null ? null : Uri.EscapeDataString(s);

    public static string Decode(string s) => s == null ? null : Uri.UnescapeDataString(s);
}
