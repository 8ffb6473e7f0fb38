/*
 * Generates GUID identifiers and converts them between Guid values and text: a 22-character base64
 * short form and the 32-hex-digit form. Decoding accepts both, plus padded and hyphenated
 * variants.
 */
using System;
using Base;

namespace Zalsabex;

// UID-encoding functions: unique-ID derivation and GUID encoding/decoding,
// including the short base64 identifier form.
public static class UID
{
    public static string GetUID() => EncodeGUID(Guid.NewGuid());

    /// <summary>
    /// The 16 GUID bytes base64-encode to 24 characters ending in "=="; removing the padding leaves
    /// 22, and '/' becomes '-' while '+' stays.
    /// </summary>
    public static string EncodeGUID(Guid g)
        => Convert.ToBase64String(g.ToByteArray())
                  .Replace("/", "-").Replace("=", "");

    public static string EncodeGUIDLong(Guid g) => g.ToString("N");

    /// <summary>
    /// Runs the non-throwing decode and, only on failure, throws an Exception whose message depends
    /// on the length of id.
    /// </summary>
    public static Guid DecodeGUID(string id) {
        if(!TryDecodeGUID(id, out var ret))
            switch(id.Length) {
                case 22:
                    throw new Exception("UID {" + id + "} is not a base64 encoded GUID");
                case 23:
                    throw new Exception("UID {" + id + "} is not a base64 encoded GUID");
                case 24:
                    throw new Exception("UID {" + id + "} is not a base64 encoded GUID");
                case 32:
                    throw new Exception("UID {" + id + "} is not a GUID (but is 32 chars)");
                case 36:
                    throw new Exception("UID {" + id + "} is not a GUID (but is 36 chars)");
                default:
                    throw new Exception("UID {" + id + "} is not a GUID (len is " + id.Length + ")");
            }

        return ret;
    }

    // avoids throwing exceptions, hopefully faster!

    public static bool TryDecodeGUID(string id, out Guid g) {
        // Trimming first means surrounding whitespace changes neither the length switch nor the
        // result.
        id = id.Trim();

        try {
            switch(id.Length) {
                // Restores the padding EncodeGUID removed and recurses into the 24-character case.
                case 22:
                    return TryDecodeGUID(id + "==", out g);
                case 23:
                    return TryDecodeGUID(id + "=", out g);
                case 24:
                    g = new Guid(Convert.FromBase64String(id.Replace("-", "/")));
                    return true;
                case 32:
                    g = new Guid(id);
                    return true;
                case 36:
                    g = new Guid(id);
                    return true;
                default:
                    g = Guid.Empty;
                    return false;
            }
        }
        catch { }

        g = Guid.Empty;

        return false;
    }
}
