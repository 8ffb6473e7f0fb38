using System;
using System.Text;

namespace Base;

public static partial class Utils
{
    /// <summary>
    /// Lower-case hex, two digits a byte.
    /// </summary>
    public static string ConvertToBase16(byte[] p)
    {
        return Convert.ToHexStringLower(p);
    }

    /// <summary>
    /// MD5 of the UTF-8 bytes of s, as lower-case hex.
    /// </summary>
    public static string StringMD5(string s)
    {
        return ConvertToBase16(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(s)));
    }
}
