namespace Zalsabex.Audio.Mdns;

using System;
using System.Collections.Concurrent;
using System.Text;

/// <summary>
/// Parses the length-prefixed entries of a DNS TXT record into
/// key/value pairs.
///
/// <para>
/// The first '=' separates key from value; any further '=' belongs to the
/// value. A backquote is dropped and makes every following '=' in the
/// entry literal. Keys compare case-insensitively and the first
/// occurrence of a key wins.
/// </para>
/// </summary>
public static class MdnsTxtParser
{
    /// <summary>Parse TXT record RDATA. Records without a '=' are
    /// boolean attributes and key to the empty string; empty records
    /// and empty keys are skipped.</summary>
    public static ConcurrentDictionary<String, String> Parse(Byte[]? txt)
    {
        ConcurrentDictionary<String, String> dict = new ConcurrentDictionary<String, String>(StringComparer.OrdinalIgnoreCase);
        if (txt == null)
        {
            return dict;
        }
        Int32 pos = 0;
        while (pos < txt.Length)
        {
            // Each entry is a single length byte (0 to 255) followed by that many bytes.
            Int32 len = txt[pos++];
            // A length running past the end means truncated data; parsing stops and keeps the
            // entries read so far.
            if (len > txt.Length - pos)
            {
                break;
            }
            // The length byte has already been consumed, so skipping here moves on to the next
            // entry.
            if (len == 0)
            {
                continue;
            }
            // Bytes that are not valid UTF-8 decode to replacement characters rather than
            // throwing.
            String entry = Encoding.UTF8.GetString(txt, pos, len);
            pos += len;
            Boolean sawSeparator = false;
            Boolean escaped = false;
            StringBuilder keyBuf = new StringBuilder();
            StringBuilder valBuf = new StringBuilder();
            foreach (Char c in entry)
            {
                // The backquote is never copied. It stays in effect for the rest of the entry, so
                // in "a`=b=c" the key becomes "a=b=c" with an empty value.
                if (c == '`')
                {
                    escaped = true;
                    continue;
                }
                if (c == '=' && !escaped && !sawSeparator)
                {
                    sawSeparator = true;
                    continue;
                }
                if (sawSeparator)
                {
                    valBuf.Append(c);
                }
                else
                {
                    keyBuf.Append(c);
                }
            }
            String key = keyBuf.ToString();
            if (key.Length != 0)
            {
                // TryAdd keeps the first value under the case-insensitive comparer, so a later
                // "KEY=x" after "key=y" is ignored.
                dict.TryAdd(key, valBuf.ToString());
            }
        }
        return dict;
    }
}
