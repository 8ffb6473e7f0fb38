/*
 * Static helpers for copying and draining streams, hashing and hex conversion, file and directory
 * work, text parsing and formatting, and a few size and network checks. Most methods stand alone.
 * The shared state is the one Random instance and the pooled ByteBuffer blocks, which several
 * stream loops get with ByteBuffer.Get and hand back with Release. The hashing helpers feed
 * ConvertToBase16, whose lowercase hex is the form ConvertFromBase16 parses back. Cached file
 * hashes and single-line files are written to a ".atomic_tmp" sibling first and then passed to
 * AtomicFile.Publish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Base;
using Base.IO;
using static Zalsabex.AppEnvironmentAccess;

namespace Eldelin;

public static class Utils
{
    /// <summary>
    /// Split separators for GetUrlQueryParameters: '&amp;' between terms, '=' inside a term.
    /// </summary>
    private static readonly char[] _querydelimiter = new char[] { '&' };
    private static readonly char[] _equalsdelimiter = new char[] { '=' };
    private static readonly char[] _englishnumberdelimiters = new char[] { ' ', '-', ',' }; // Strings that separate words in English numbers

    /// <summary>
    /// Shared generator exposed through the Random property, seeded from the clock's ticks
    /// truncated to an int.
    /// </summary>
    private static Random _r = new Random((int)DateTime.Now.Ticks);

    /// <summary>
    /// Copies until end of stream or until abortflag is seen true. The flag is tested after each
    /// read, so when it is set, the chunk just read is dropped rather than written.
    /// </summary>
    public static void CopyStream(Stream from, Stream to, ref bool abortflag)
    {
        var b = ByteBuffer.Get(32768);
        while (true)
        {
            var size = from.Read(b.Data, 0, b.Length);
            if (size <= 0 || abortflag) break;
            to.Write(b.Data, 0, size);
        }

        b.Release();
    }

    /// <summary>
    /// Copies exactly nbytes and never asks for more than what remains, so bytes past the limit
    /// stay unread. Example: 70000 bytes arrive as reads of 32768, 32768 and 4464. If the source
    /// ends early, the loop stops and an IOException is thrown after the buffer is released.
    /// </summary>
    public static void CopyStream(Stream from, Stream to, long nbytes)
    {
        long readTotal = nbytes;
        var b = ByteBuffer.Get(32768);
        while (readTotal > 0)
        {
            // Math.Min keeps the int cast in range: readTotal may exceed int.MaxValue, but the
            // result is never larger than the buffer length.
            var readMax = (int)Math.Min(b.Length, readTotal);
            var size = from.Read(b.Data, 0, readMax);
            if (size <= 0) break;
            to.Write(b.Data, 0, size);
            readTotal -= size;
        }

        b.Release();
        if (readTotal > 0) throw new IOException("failed to write all of the bytes");
    }

    /// <summary>
    /// Copies s into t on a pool thread and returns at once. The copy ends at end of stream, any
    /// exception from either stream ends it silently, and nothing signals completion to the caller.
    /// </summary>
    public static void DumpProcessStream(Stream s, Stream t)
    {
        ThreadUtil.QueueUserWorkItem(delegate
        {
            try
            {
                var b = ByteBuffer.Get(4096);
                while (true)
                {
                    var size = s.Read(b.Data, 0, b.Length);
                    if (size <= 0) break;
                    t.Write(b.Data, 0, size);
                }

                b.Release();
            }
            catch { }
        });
    }

    /// <summary>
    /// Synchronous drain that reads s to its end and ignores any exception; ConsumeStream does the
    /// same but lets exceptions through.
    /// </summary>
    public static void DiscardStream(Stream s)
    {
        try
        {
            var b = ByteBuffer.Get(4096);
            while (s.Read(b.Data, 0, b.Length) > 0)
            { }

            b.Release();
        }
        catch
        { }
    }

    /// <summary>
    /// Like DiscardStream, but the reading happens on a pool thread, so the caller does not wait.
    /// </summary>
    public static void DumpProcessStream(Stream s)
    {
        ThreadUtil.QueueUserWorkItem(delegate
        {
            try
            {
                var b = ByteBuffer.Get(4096);
                while (s.Read(b.Data, 0, b.Length) > 0)
                { }

                b.Release();
            }
            catch { }
        });
    }

    public static void DumpProcessStream(TextReader s)
    {
        // Reads and drops lines on a pool thread until ReadLine returns null or throws.
        ThreadUtil.QueueUserWorkItem(delegate { try { while (s.ReadLine() != null) { } } catch { } });
    }

    /// <summary>
    /// Same line loop as the pool-thread overload below, but on its own background thread, so a
    /// long-lived stream does not hold a pool thread or keep the process alive. Each line reaches
    /// printer with "\n" appended, because ReadLine strips the line ending. Disposing the reader
    /// also disposes s.
    /// </summary>
    public static void DumpProcessStreamLongRunning(Stream s, Callback<string> printer)
    {
        new Thread(delegate ()
        {
            try
            {
                using (StreamReader sr = new StreamReader(s))
                {
                    while (true)
                    {
                        string ln = sr.ReadLine();
                        if (ln == null) { break; }
                        printer(ln + "\n");
                    }
                }
            }
            catch { }
        }) { IsBackground = true }.Start();
    }

    /// <summary>
    /// Each line read from s on a pool thread goes to printer followed by "\n". The reader, and
    /// with it s, is disposed at end of stream, and an exception from reading or from printer ends
    /// the loop silently.
    /// </summary>
    public static void DumpProcessStream(Stream s, Callback<string> printer)
    {
        ThreadUtil.QueueUserWorkItem(delegate
        {
            try
            {

                using (StreamReader sr = new StreamReader(s))
                {
                    while (true)
                    {
                        string ln = sr.ReadLine();
                        if (ln == null) { break; }
                        printer(ln + "\n");
                    }
                }
            }
            catch { }
        });
    }

    /// <summary>
    /// Reads s to its end synchronously; unlike DiscardStream, read exceptions propagate to the
    /// caller.
    /// </summary>
    public static void ConsumeStream(Stream s)
    {
        ByteBuffer b = ByteBuffer.Get(32768);
        while (s.Read(b.Data, 0, b.Length) > 0) { }
        b.Release();
    }

    public static unsafe void NativeAllocAndLeak(int n)
    {
        void* p = Marshal.AllocHGlobal(n).ToPointer();
        NativeMemory.Fill(p, (nuint)n, 0x88);
    }

    /// <summary>
    /// Casts lazily: an element of the wrong type throws InvalidCastException only when enumeration
    /// reaches it.
    /// </summary>
    public static IEnumerable<T> Shim<T>(IEnumerable enumerable)
    {
        foreach (var o in enumerable)
            yield return (T)o;
    }

    public static Random Random { get { return _r; } }

    public static string UrlWithoutQueryForLog(string s)
    {
        return LogRedaction.UrlForLog(s);
    }

    /// <summary>
    /// Splits a count of seconds into fields, and hours appear only when nonzero. Example: 3725
    /// gives secs 5, mins 2, hours 1, so "1:02:05"; 125 gives "2:05".
    /// </summary>
    public static string FormatMMSS(int time)
    {
        int secs = time % 60;
        time /= 60;
        int mins = time % 60;
        time /= 60;
        int hours = time;
        return hours == 0 ? string.Format("{0}:{1:00}", mins, secs) : string.Format("{0}:{1:00}:{2:00}", hours, mins, secs);
    }

    /// <summary>
    /// Runs t and logs its wall-clock duration in milliseconds; if t throws, nothing is logged and
    /// the exception propagates.
    /// </summary>
    public static void Time(string s, Thunk t)
    {
        DateTime b4 = DateTime.Now;
        t();
        DateTime af = DateTime.Now;
        Debug.WriteInfo("Time for " + s + " was " + af.Subtract(b4).TotalMilliseconds + "ms");
    }

    public static bool IsValidIPInfo(IPAddress ip, IPAddress netmask, IPAddress gateway)
    {
        byte[] ip_bytes = ip.GetAddressBytes();
        byte[] netmask_bytes = netmask.GetAddressBytes();
        byte[] gateway_bytes = gateway.GetAddressBytes();
        int int_ip = ip_bytes[0] << 24 | ip_bytes[1] << 16 | ip_bytes[2] << 8 | ip_bytes[3];
        int int_netmask = netmask_bytes[0] << 24 | netmask_bytes[1] << 16 | netmask_bytes[2] << 8 | netmask_bytes[3];
        int int_gateway = gateway_bytes[0] << 24 | gateway_bytes[1] << 16 | gateway_bytes[2] << 8 | gateway_bytes[3];
        return (int_ip & int_netmask) == (int_gateway & int_netmask);
    }

    /// <summary>
    /// Whole seconds between d and the local DateTime.Now, truncated toward zero; a d in the future
    /// gives a negative value. DateTimeFromSecondsAgo reverses it.
    /// </summary>
    public static int SecondsAgoFromDateTime(DateTime d)
    {
        return (int)DateTime.Now.Subtract(d).TotalSeconds;
    }

    public static DateTime DateTimeFromSecondsAgo(int secondsago)
    {
        return DateTime.Now.Subtract(new TimeSpan(0, 0, secondsago));
    }

    //FitResolution .. is not some resolution spec from VESA but rather asking for the highest resolution with the same AR that will fit within the given resolution
    public static void FitResolution(int sw, int sh, int within_w, int within_h, out int w, out int h)
    {
        // Keeps the source ratio and lets the limiting side match the bounds, which can enlarge as
        // well as shrink. Example: 1920x1080 in 1000x1000 has ratio 1.78 against 1.0, so w=1000
        // and h=(int)(1000/1.78)=562; 1080x1920 in the same box gives w=562, h=1000. The casts
        // truncate, so a side can come out a pixel short.
        var source_ar = (double)sw / sh;
        var window_ar = (double)within_w / within_h;

        if (source_ar < window_ar)// source is narrower than window
        {
            w = (int)(source_ar * within_h);
            h = within_h;
        }
        else //source is wider or equal to window
        {
            w = within_w;
            h = (int)(within_w / source_ar);
        }
    }

    public static void FitResolutionSmaller(int sw, int sh, int within_w, int within_h, out int w, out int h)
    {
        // Unlike FitResolution, a source that already fits comes back unchanged, so this never
        // enlarges; otherwise the same ratio-keeping fit applies. Example: 640x480 in 1280x720
        // stays 640x480.
        if (sw <= within_w && sh <= within_h)
        {
            w = sw;
            h = sh;
        }
        else
        {
            var source_ar = (double)sw / sh;
            var window_ar = (double)within_w / within_h;

            if (source_ar < window_ar)// source is narrower than window
            {
                w = (int)(source_ar * within_h);
                h = within_h;
            }
            else //source is wider or equal to window
            {
                w = within_w;
                h = (int)(within_w / source_ar);
            }
        }
    }

    public static string MakeRipDirSafe(string d)
    {
        // Keeps only ASCII letters and digits, then lowercases. Example: "My Album!" becomes
        // "myalbum".
        d = Regex.Replace(d, "[^a-zA-Z0-9]", "");
        // When nothing is left, the value of Zalsabex.UID.GetUID() is used instead, filtered the
        // same way.
        if (d.Length == 0)
            d = MakeRipDirSafe(Zalsabex.UID.GetUID());
        return d.ToLower();
    }

    /// <summary>
    /// Splits on spaces, tabs and newlines. A token that starts with ", ' or ` runs up to the same
    /// closing character. Inside quotes a backslash skips the next character but stays in the
    /// token, and a quote in the middle of an unquoted token is ordinary text. Example: a "b c"
    /// 'x\'y' yields the tokens a, b c and x\'y.
    /// </summary>
    public static string[] SmartSplit(string inp)
    {
        string s = inp;
        List<string> nList = new List<string>();
        int index = 0;

        bool quote = false;
        char quotechar = '"';
        int startIndex = -1;

        while (index < s.Length)
        {
            if (!quote)
            {
                if (startIndex == -1)
                {
                    if (s[index] == ' ' ||
                        s[index] == '\t' ||
                        s[index] == '\n')
                    {
                        index++;
                    }
                    else if (s[index] == '"' ||
                              s[index] == '\'' ||
                              s[index] == '`')
                    {
                        quotechar = s[index];
                        // The token starts after the opening quote, so the quote characters are
                        // not part of the result; "" yields an empty token.
                        startIndex = ++index;
                        quote = true;
                    }
                    else
                    {
                        startIndex = index++;
                    }
                }
                else
                {
                    if (s[index] == ' ' ||
                        s[index] == '\t' ||
                        s[index] == '\n')
                    {
                        nList.Add(s.Substring(startIndex, index - startIndex));
                        startIndex = -1;
                        index++;
                    }
                    else
                    {
                        index++;
                    }
                }
            }
            else
            {
                if (s[index] == '\\')
                {
                    // Clamping stops a trailing backslash from moving index past the end, where
                    // the final Substring would fail.
                    index = Math.Min(index + 2, s.Length);
                }
                else
                {
                    if (s[index] == quotechar)
                    {
                        nList.Add(s.Substring(startIndex, index - startIndex));
                        startIndex = -1;
                        quote = false;
                    }

                    index++;
                }
            }
        }

        // An unquoted token that runs to the end, or a quote that is never closed, is still added
        // with everything up to the end of the input.
        if (startIndex != -1)
        {
            nList.Add(s.Substring(startIndex, index - startIndex));
        }

        return nList.ToArray();
    }

    // count represents the number of columns in the output
    // width represents the width of the source render area to be represented in a single output column
    public static IList<int> ComputeWaveform(int count, int width, byte[] waveform)
    {
        List<int> rc = new List<int>();
        // A null waveform gives an empty list.
        if (waveform == null)
            return rc;
        int current_max = 0;
        int sliceend = 0;
        // Each sample adds width to a running position. Whenever the position reaches count, a
        // column is emitted with the largest sample since the last column, and the remainder
        // carries over. Example: count 3, width 2: after sample 1 the position is 4, so
        // max(samples 0–1) is emitted and 1 carries; after sample 2 it is 3, so sample 2 alone is
        // emitted and 0 remains.
        for (int i = 0; i < waveform.Length; i++)
        {
            current_max = Math.Max(current_max, waveform[i]);
            sliceend += width;
            if (sliceend >= count)
            {
                sliceend %= count;
                rc.Add(current_max); ;
                current_max = 0;
            }
        }

        return rc;
    }

    public static IDictionary<string, string> GetUrlQueryParameters(string url)
    {
        // Everything after the first '?' is split on '&' and then '=', with no URL decoding. A
        // term without exactly one '=', such as "flag" or "a=b=c", is logged and skipped, and a
        // repeated key keeps its last value. A URL without '?' gives an empty dictionary.
        int idx = url.IndexOf('?');
        if (idx == -1)
            return new Dictionary<string, string>();
        string[] terms = url.Substring(idx + 1).Split(_querydelimiter);

        Dictionary<string, string> rc = new Dictionary<string, string>();
        foreach (var t in terms)
        {
            string[] p = t.Split(_equalsdelimiter);
            if (p.Length != 2)
                Debug.WriteWarning("Invalid URL query parameter: {0}", t);
            else
                rc[p[0]] = p[1];
        }

        return rc;
    }

    public static string Base64MD5(string str)
    {
        // MD5 of the UTF-8 bytes, returned as Base64 rather than the hex the other hash helpers
        // return.
        using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(str))) return Convert.ToBase64String(System.Security.Cryptography.MD5.HashData(ms));
    }

    public static string StringSHA256(string str)
    {
        // Lowercase hex SHA-256 of the UTF-8 bytes, always 64 characters.
        return ConvertToBase16(SHA256.HashData(Encoding.UTF8.GetBytes(str)));
    }

    public static int ComputeStableHash(string input)
    {
        // Unlike string.GetHashCode, which .NET randomizes per process, this gives the same value
        // for the same text in every run. It takes the first four SHA-256 bytes, read as an int in
        // the machine's byte order.
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(input));
        return BitConverter.ToInt32(hash, 0);
    }

    public static string GetMD5CacheName(string filename)
    {
        // The cache sits in the file's own directory, named ".md5cache_" plus the file name.
        return Path.Combine(Path.GetDirectoryName(filename), ".md5cache_" + Path.GetFileName(filename));
    }

    // As an alternative to hashing the file every time (takes time, and uses power), we now store 
    // a copy of the MD5 in a cache file next to the original file. The cache file'll be named
    // '.md5cache_' + filename i.e. hidden so other machines under other OSes won't see it, and 
    // cannot screw it up
    public static string FileMD5Cached(string filename)
    {
        // The cache is used only when it was written strictly after the file's last change. An
        // equal or older timestamp, or a missing cache, means a fresh FileMD5 and a rewritten
        // cache.
        var cacheFileName = GetMD5CacheName(filename);

        if (File.Exists(cacheFileName) && new FileInfo(cacheFileName).LastWriteTime > new FileInfo(filename).LastWriteTime)
        {
            using (var srd = new StreamReader(File.Open(cacheFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
            {
                // Trim drops any newline or whitespace around the stored hex.
                return srd.ReadToEnd().Trim();
            }
        }
        else
        {
            var cmpd5 = FileMD5(filename);
            // The hex goes to a ".atomic_tmp" sibling first, and AtomicFile.Publish is then given
            // that file and the cache name.
            using (var sw = new StreamWriter(cacheFileName + ".atomic_tmp"))
            {
                sw.Write(cmpd5);
            }
            AtomicFile.Publish(cacheFileName + ".atomic_tmp", cacheFileName);

            return cmpd5;
        }
    }

    /// <summary>
    /// Hashes from the stream's current position to its end and returns lowercase hex; the stream
    /// is left at its end.
    /// </summary>
    public static string StreamSHA256(Stream stream)
    {
        // SHA256.HashData damn sure knows how to do this efficiently.
        var hash = SHA256.HashData(stream);
        return ConvertToBase16(hash);
    }

    public static string FileMD5(string filename)
    {
        byte[] hash;
        // Sharing ReadWrite and Delete lets the hash run while other handles hold the file open
        // for writing or deletion.
        using (var s = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)) hash = System.Security.Cryptography.MD5.HashData(s);
        return ConvertToBase16(hash);
    }

    /// <summary>
    /// Same as StreamSHA256 but with MD5, from the current position to the end.
    /// </summary>
    public static string MD5(Stream md5ms)
    {
        return ConvertToBase16(System.Security.Cryptography.MD5.HashData(md5ms));
    }

    /// <summary>
    /// Raw 16-byte digest, the same value FileMD5 renders as hex.
    /// </summary>
    public static byte[] FileMD5Bytes(string filename)
    {
        using (var s = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            return System.Security.Cryptography.MD5.HashData(s);
    }

    /// <summary>
    /// Returns true only when the asset opened and Version.Deserialize succeeded. A missing asset
    /// or any exception is logged and leaves vers at Version(0, "0", "").
    /// </summary>
    public static bool GetVersionFromAsset(string assetName, out Version vers)
    {
        try
        {
            // A using declaration accepts null, so a missing asset falls through to the warning
            // below.
            using var assetStream = OpenAssetStream(assetName);
            if (assetStream != null)
            {
                var sr = new StreamReader(assetStream);
                vers = Version.Deserialize(sr.ReadToEnd());
                return true;
            }

            Debug.WriteWarning("VERSION asset is missing: {0}", assetName);
        }
        catch (Exception ex)
        {
            Debug.WriteWarning(ex.ToString());
        }

        vers = new Version(0, "0", "");
        return false;
    }

    /// <summary>
    /// The 16-byte MD5 digest becomes the Guid's bytes, so equal byte ranges always map to the same
    /// Guid.
    /// </summary>
    public static Guid BytesToGuid(byte[] bytes, int off, int count)
    {
        return new Guid(System.Security.Cryptography.MD5.HashData(bytes.AsSpan(off, count)));
    }

    public static Guid BytesToGuid(byte[] bytes)
    {
        return new Guid(System.Security.Cryptography.MD5.HashData(bytes));
    }

    /// <summary>
    /// Returns the first line trimmed, or null on any failure. An empty file also yields null,
    /// because ReadLine returns null there and the Trim call throws into the catch.
    /// </summary>
    public static string? GetLineFromFile(string path)
    {
        try
        {
            using (var sr = new StreamReader(path, Encoding.UTF8))
            {
                return sr.ReadLine().Trim();
            }
        }
        catch
        {
            return null;
        }
    }

    public static void PutLineToFile(string path, string line)
    {
        var tmp = path + ".atomic_tmp";
        // "\n" is added only when missing, and GetLineFromFile trims it off again, so the two
        // round-trip a single line.
        File.WriteAllText(tmp, line.EndsWith('\n') ? line : line + "\n");
        AtomicFile.Publish(tmp, path);
    }

    /// <summary>
    /// Only FormatException from bad hex becomes false. Invalid UTF-8 in the decoded bytes does not
    /// throw; Encoding.UTF8 substitutes replacement characters.
    /// </summary>
    public static bool TryConvertToStringFromBase16(string s, out string ret)
    {
        try
        {
            ret = ConvertToStringFromBase16(s);
            return true;
        }
        catch (FormatException)
        {
            ret = null;
            return false;
        }
    }

    public static bool TryConvertFromBase16(string s, out byte[] ret)
    {
        try
        {
            ret = ConvertFromBase16(s);
            return true;
        }
        catch (FormatException)
        {
            ret = null;
            return false;
        }
    }

    public static string ConvertToStringFromBase16(string s)
    {
        return Encoding.UTF8.GetString(ConvertFromBase16(s));
    }

    public static byte[] ConvertFromBase16(string s)
    {
        // Each byte needs two digits, so odd lengths are rejected before any parsing; an empty
        // string gives an empty array.
        if (s.Length % 2 != 0)
            throw new FormatException();

        byte[] ret = new byte[s.Length / 2];
        for (int i = 0; i < s.Length; i += 2)
        {
            byte c;
            // The first digit sets the high nibble (value times 16), and the second ORs in the low
            // nibble. Only '0'–'9' and lowercase 'a'–'f' are accepted. Example: "a7" gives 160 | 7
            // = 167, while "A7" throws FormatException.
            switch (s[i])
            {
                case '0': c = 0; break;
                case '1': c = 16; break;
                case '2': c = 32; break;
                case '3': c = 48; break;
                case '4': c = 64; break;
                case '5': c = 80; break;
                case '6': c = 96; break;
                case '7': c = 112; break;
                case '8': c = 128; break;
                case '9': c = 144; break;
                case 'a': c = 160; break;
                case 'b': c = 176; break;
                case 'c': c = 192; break;
                case 'd': c = 208; break;
                case 'e': c = 224; break;
                case 'f': c = 240; break;
                default: throw new FormatException();
            }

            switch (s[i + 1])
            {
                case '0': break;
                case '1': c |= 1; break;
                case '2': c |= 2; break;
                case '3': c |= 3; break;
                case '4': c |= 4; break;
                case '5': c |= 5; break;
                case '6': c |= 6; break;
                case '7': c |= 7; break;
                case '8': c |= 8; break;
                case '9': c |= 9; break;
                case 'a': c |= 10; break;
                case 'b': c |= 11; break;
                case 'c': c |= 12; break;
                case 'd': c |= 13; break;
                case 'e': c |= 14; break;
                case 'f': c |= 15; break;
                default: throw new FormatException();
            }

            ret[i / 2] = c;
        }

        return ret;
    }

    public static string ConvertToBase16(string p)
    {
        return ConvertToBase16(Encoding.UTF8.GetBytes(p));
    }

    public static string ConvertToBase16(byte[] p, int off, int count)
    {
        // A zero or negative count returns "" before Convert is called, so off is not checked in
        // that case.
        if (count <= 0)
            return "";
        return Convert.ToHexStringLower(p, off, count);
    }

    /// <summary>
    /// Emits lowercase hex, which ConvertFromBase16 can parse back; uppercase would be rejected
    /// there.
    /// </summary>
    public static string ConvertToBase16(byte[] p)
    {
        return Convert.ToHexStringLower(p);
    }

    private static string zpadhex(int x, int width)
    {
        // Left-pads with '0' up to width and keeps a wider value whole. Example: zpadhex(10, 4)
        // gives "000a".
        var ret = x.ToString("x");
        while (ret.Length < width)
            ret = "0" + ret;
        return ret;
    }

    private static bool isprint(char c)
    {
        // char.IsLetterOrDigit and IsPunctuation accept non-ASCII characters too, so the dump code
        // also tests the byte against 127 to keep the text column ASCII.
        return char.IsLetterOrDigit(c) || c == ' ' || char.IsPunctuation(c) || c == '=';
    }

    public static string ToXxd(this byte[] b)
    {
        return ToXxd(b, 0, b.Length);
    }

    public static string ToXxd(ByteBuffer bb)
    {
        return ToXxd(bb.Data, 0, bb.Length);
    }

    /// <summary>
    /// Renders count bytes starting at b + offset. Each line has an 8-digit hex position counted
    /// from offset, then 16 bytes as hex with a space after every second byte, then a text column
    /// where bytes that are not printable ASCII show as '.'. The pointer is not bounds-checked, so
    /// offset + count must lie inside the caller's memory.
    /// </summary>
    public static unsafe string ToXxd(byte* b, int offset, int count)
    {
        StringBuilder sb = new StringBuilder();
        StringBuilder line = new StringBuilder(20);

        var i = 0;
        for (; i < count; i++)
        {
            if (i % 16 == 0)
                sb.Append(zpadhex(i, 8) + ": ");

            sb.Append(zpadhex(b[i + offset], 2));
            if (i % 2 == 1)
                sb.Append(' ');

            var c = (char)b[i + offset];
            if (!isprint(c) || b[i + offset] > 127)
                line.Append('.');
            else
                line.Append(c);

            // A full 16-byte row ends with its text column and a newline, then the text buffer
            // restarts.
            if (i % 16 == 15)
            {
                sb.Append(line);
                sb.Append('\n');
                line = new StringBuilder(20);
            }
        }
        // A last line with fewer than 16 bytes gets blank padding, its text column and a newline;
        // a count that is a multiple of 16 adds nothing here.
        if (i % 16 != 0)
        {
            while (i % 16 < 15)
            {
                i++;
                sb.Append("  ");
                if (i % 2 == 1)
                    sb.Append(' ');
            }
            sb.Append(line);
            sb.Append('\n');
        }
        return sb.ToString();
    }

    /// <summary>
    /// Array form of the pointer overload with the same layout. Here indexing is checked, so a
    /// range past the array's end throws IndexOutOfRangeException partway through. Example: count
    /// 20 gives two lines, at positions 00000000 and 00000010.
    /// </summary>
    public static string ToXxd(this byte[] b, int offset, int count)
    {
        StringBuilder sb = new StringBuilder();
        StringBuilder line = new StringBuilder(20);

        var i = 0;
        for (; i < count; i++)
        {
            if (i % 16 == 0)
                sb.Append(zpadhex(i, 8) + ": ");

            sb.Append(zpadhex(b[i + offset], 2));
            if (i % 2 == 1)
                sb.Append(' ');

            var c = (char)b[i + offset];
            if (!isprint(c) || b[i + offset] > 127)
                line.Append('.');
            else
                line.Append(c);

            if (i % 16 == 15)
            {
                sb.Append(line);
                sb.Append('\n');
                line = new StringBuilder(20);
            }
        }
        if (i % 16 != 0)
        {
            while (i % 16 < 15)
            {
                i++;
                sb.Append("  ");
                if (i % 2 == 1)
                    sb.Append(' ');
            }
            sb.Append(line);
            sb.Append('\n');
        }
        return sb.ToString();
    }

    /// <summary>
    /// Compares lengths first, then bytes in order, returning at the first difference.
    /// </summary>
    public static bool ByteArrayEquals(byte[] x, byte[] y)
    {
        if (x.Length != y.Length)
            return false;
        for (int i = 0; i < x.Length; i++)
        {
            if (x[i] != y[i])
                return false;
        }
        return true;
    }

    /// <summary>
    /// Appends spaces until the result is len characters; a string already at or past len comes
    /// back unchanged, never cut. Example: RPad("ab", 5) gives "ab   ".
    /// </summary>
    public static string RPad(string p, int len)
    {
        var rc = new StringBuilder(p);
        while (len - p.Length > 0)
        {
            rc.Append(' ');
            len--;
        }

        return rc.ToString();
    }

    /// <summary>
    /// Same rule with the spaces in front: LPad("ab", 5) gives "   ab".
    /// </summary>
    public static string LPad(string p, int len)
    {
        var rc = new StringBuilder();
        while (len - p.Length > 0)
        {
            rc.Append(' ');
            len--;
        }

        rc.Append(p);
        return rc.ToString();
    }

    /// <summary>
    /// Passes through to AppEnvironment; GetVersionFromAsset checks the result for null.
    /// </summary>
    public static Stream OpenAssetStream(string assetName)
    {
        return AppEnvironment.OpenAssetStream(assetName);
    }

    public static void EnsureDirectoryExists(string p)
    {
        if (!Directory.Exists(p))
            Directory.CreateDirectory(p);
    }

    /// <summary>
    /// Sums file lengths under dir, recursing into every subdirectory. A file whose length cannot
    /// be read is skipped, but a failure to list a directory propagates out of GetDirectorySize.
    /// </summary>
    public static long GetDirectorySize(string dir)
    {
        long rc = 0;
        _GetDirectorySize(dir, ref rc);
        return rc;
    }

    private static void _GetDirectorySize(string dir, ref long size)
    {
        foreach (var f in Directory.GetFiles(dir))
        {
            try { size += new FileInfo(f).Length; }
            catch { }
        }

        foreach (var d in Directory.GetDirectories(dir))
        {
            _GetDirectorySize(d, ref size);
        }
    }

    // Wraps a file path in quotes in the correct way for arguments into System.Diagnostics.Process.Start() call
    public static string EscapeProcessArgument(string a)
    {
        // Wraps in double quotes when the argument has none, in single quotes when it has double
        // quotes but no single ones, and returns it unwrapped with a warning when it has both.
        // Nothing inside is escaped. Example: He said "hi" becomes 'He said "hi"'.
        if (!a.Contains('"'))
            a = '\"' + a + '\"'; // Prefer double quotes
        else if (!a.Contains('\''))
            a = '\'' + a + '\'';
        else // If it contains both types of quotes, nothing can be done I'm afraid
            Debug.WriteWarning("Unescapable path: " + a);
        return a;
    }

    /// <summary>
    /// Returns true only for a rooted path that is, or after creation becomes, a directory; a
    /// relative path returns false before the disk is checked.
    /// </summary>
    public static bool DirExists(string path, bool trycreate)
    {
        // If it's a file, it ain't a dir....
        if (!Path.IsPathRooted(path))
            return false;

        if (File.Exists(path))
            return false;

        if (Directory.Exists(path))
            return true;

        if (!trycreate)
            return false;

        // A failed create returns false instead of throwing, and the final Directory.Exists
        // confirms that the create took effect.
        try
        {
            Directory.CreateDirectory(path);
        }
        catch
        {
            return false;
        }

        return Directory.Exists(path);
    }

    public static string ToTitleCase(string t)
    {
        // Uses the current culture's rules; TextInfo.ToTitleCase leaves all-capital words as they
        // are, so "NASA rocket" becomes "NASA Rocket".
        return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(t);
    }

    /// <summary>
    /// asc only decides where nulls go: true puts a null after every string, false before. Two
    /// nulls are equal, and two strings compare ordinally.
    /// </summary>
    public static int CompareNullableStrings(string x, string y, bool asc)
    {
        if (x == null && y != null)
            return asc ? 1 : -1;
        if (x != null && y == null)
            return asc ? -1 : 1;
        if (x == null && y == null)
            return 0;
        return string.Compare(x, y, StringComparison.Ordinal);
    }

    /// <summary>
    /// Reads English number words and returns null for any word it does not know. A scale word
    /// multiplies the pending scale, and the next non-scale word moves chunk × scale into overall.
    /// Example: in "two hundred and five", "two" sets chunk 2, "hundred" sets scale 100, "and"
    /// flushes 200 into overall and "five" adds 5, giving 205. An empty string gives 0.
    /// </summary>
    public static int? ParseEnglishNumber(string number)
    {
        try
        {
            // Splitting on space, '-' and ',' lets "twenty-one" parse as "twenty" and "one",
            // giving 21.
            string[] words = number.ToLower().Split(_englishnumberdelimiters, StringSplitOptions.RemoveEmptyEntries);
            string[] ones = new string[] { "one", "two", "three", "four", "five", "six", "seven", "eight", "nine" };
            string[] teens = new string[] { "eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen", "seventeen", "eighteen", "nineteen" };
            string[] tens = new string[] { "ten", "twenty", "thirty", "forty", "fifty", "sixty", "seventy", "eighty", "ninety" };
            Dictionary<string, int> scales = new Dictionary<string, int>()
                                            {
                                                { "billion", 1000000000 },
                                                { "million", 1000000 },
                                                { "thousand", 1000 },
                                                { "hundred", 100 }
                                            };
            if (number == "eleventy billion")
                return int.MaxValue;
            int overall = 0;
            int chunk = 0;
            int scale = 1;

            foreach (string word in words)
            {
                int v;
                if (scales.TryGetValue(word, out v))
                {
                    scale *= v;
                }
                else
                {
                    // Example: "one thousand two hundred" flushes 1000 when "two" arrives and ends
                    // with 1000 + 2 × 100 = 1200.
                    if (scale > 1)
                    {
                        overall += chunk * scale;
                        scale = 1;
                        chunk = 0;
                    }

                    if ((v = Array.IndexOf(ones, word) + 1) > 0)
                        chunk += v;
                    else if ((v = Array.IndexOf(teens, word) + 1) > 0)
                        chunk += v + 10;
                    else if ((v = Array.IndexOf(tens, word) + 1) > 0)
                        chunk += v * 10;
                    else if (word != "and")
                        throw new ApplicationException("Unrecognized word: " + word);
                }
            }

            return overall + chunk * scale;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Rewrites each space-separated Roman numeral word as its number: "PT. II" gives "PT. 2".
    /// Words listed in keep are left as they are.
    /// </summary>
    public static string ReplaceRomanWithOrdinalNumerals(string s, ICollection<string>? keep)
    {
        string[] words = s.Split(' ');
        for (int i = 0; i < words.Length; i++)
        {
            // keep is matched against the whole word, using the collection's own equality, before
            // any conversion.
            if (keep != null && keep.Contains(words[i]))
                continue;
            int? n = Base.Utils.RomanToNumber(words[i]);
            if (n.HasValue)
                words[i] = n.Value.ToString();
        }
        return string.Join(" ", words);
    }

    /// <summary>
    /// Builds all 2^n subsets in an order where bit k of the index says whether seq[k] is included,
    /// with elements kept in input order. Each pass copies every subset built so far, appends the
    /// current item, and stores the copies in the upper half. Example: [a, b] gives [], [a], [b],
    /// [a, b]. The result doubles in size with each element.
    /// </summary>
    public static T[][] FastPowerSet<T>(T[] seq)
    {
        var count = 1 << seq.Length;
        var rc = new T[count][];

        rc[0] = Array.Empty<T>();

        for (int s = 0; s < seq.Length; s++)
        {
            var item = seq[s];
            var cachedCount = 1 << s;
            for (int i = 0; i < cachedCount; i++)
            {
                var prev = rc[i];
                var next = rc[cachedCount + i] = new T[prev.Length + 1];    // list of elements not including current one, plus the current one
                for (int j = 0; j < prev.Length; j++)
                    next[j] = prev[j];
                next[prev.Length] = item;
            }
        }
        return rc;
    }

    /// <summary>
    /// Parses xml and writes it back indented, and malformed input throws XmlException from
    /// LoadXml. The using block must end before the StringWriter is read, so that everything the
    /// XmlTextWriter buffered has reached it.
    /// </summary>
    public static string PrettifyXml(string xml)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(xml);

        var writer = new StringWriter();
        using (var xmlWriter = new XmlTextWriter(writer) { Formatting = Formatting.Indented })
        {
            doc.WriteContentTo(xmlWriter);
        }
        return writer.GetStringBuilder().ToString();
    }

    public static string ThreadInfo { get { return Zalsabex.ThreadInfo.Description; } }

    /// <summary>
    /// Reads every file directly in dirpath (not subdirectories) to its end and discards the bytes,
    /// then logs the time taken. Any error, including one on a single file, skips the remaining
    /// files and is logged as a warning rather than thrown.
    /// </summary>
    public static void PageWarmDirectory(string dirpath)
    {
        try
        {
            if (Directory.Exists(dirpath))
            {
                var sw = Stopwatch.StartNew();
                var files = Directory.GetFiles(dirpath);
                foreach (var file in files)
                {
                    using var fs = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                    ByteBuffer b = ByteBuffer.Get(131072);
                    while (true)
                    {
                        var size = fs.Read(b.Data, 0, b.Length);
                        if (size <= 0)
                            break;
                    }
                    b.Release();
                }
                Debug.WriteDebug("Pagewarmed '{0}' in {1}ms", dirpath, sw.ElapsedMilliseconds);
            }
        }
        catch (Exception e)
        {
            Debug.WriteWarning("Pagewarming '{0}' failed: {1}", dirpath, e);
        }
    }

    /// <summary>
    /// Same whole-file read for one path with a smaller buffer; a missing or unreadable file is
    /// logged as a warning, not thrown.
    /// </summary>
    public static void PageWarmFile(string path)
    {
        try
        {
            var sw = new Stopwatch();
            sw.Start();
            using var fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            ByteBuffer b = ByteBuffer.Get(32768);
            while (true)
            {
                var size = fs.Read(b.Data, 0, b.Length);
                if (size <= 0)
                    break;
            }
            b.Release();
            sw.Stop();
            Debug.WriteDebug("Pagewarmed '{0}' in {1}ms", path, sw.ElapsedMilliseconds);
        }
        catch (Exception e)
        {
            Debug.WriteWarning("Pagewarming '{0}' failed: {1}", path, e);
        }
    }
}
