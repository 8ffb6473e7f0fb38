/*
 * Stores string values as small text files laid out as root/product/key, with Double, Int, Long
 * and Bool views that parse and format through the String property. Reads take a command-line
 * value for the key first, then this instance's cached last write, then the file, then an empty
 * string. Writes trim the value, write it to a uniquely named temp file, hand that to
 * Base.IO.AtomicFile.Publish, and then sweep stale temp files of the same key. Static helpers
 * list, dump and delete whole product directories under a root, which defaults to a
 * Database/Registry directory under local application data.
 */
namespace Eldelin;

using Base;

using Zalsabex;

using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

public class EldelinRegistry
{
    /// <summary>
    /// Null until DefaultRoot is first read or assigned; the two-argument constructor and the
    /// root-less static helpers read it.
    /// </summary>
    private static string? __defaultroot;
    public static string DefaultRoot {
        get {
            if (__defaultroot == null)
            {
                // Assigning through the setter, not the field, makes the directory exist before
                // the path is returned.
                DefaultRoot = Path.Combine(Path.Combine(Zalsabex.AppEnvironment.GetLocalApplicationDataDirectory(), "Database"), "Registry");
            }
            return __defaultroot!;
        }
        set {
            __defaultroot = value;
            Directory.CreateDirectory(__defaultroot);
        }
    }

    public string Product { get; private set; }  // the product using this registry
    public string Key { get; private set; }      // the key for our own use...

    // local state
    private string _root;
    private string? _value;

    private EldelinRegistry()
    {
    }

    // If your product is managed by a server as well as the local machine, use
    // a root that is common to both server & local instances.  In this case,
    // your product name could be like:  "product/common"
    public EldelinRegistry(string root, string product, string key) : this()
    {
        // An empty key is rejected because the key's file path would then be the product directory
        // itself.
        if (root == null || product == null || key == null || key == "")
        {
            throw new ArgumentException();
        }
        _root = root;
        Directory.CreateDirectory(_root);
        Product = product;
        Key = key;
    }

    // constuctor for default root
    public EldelinRegistry(string product, string key) : this()
    {
        if (product == null)
        {
            throw new ArgumentException("product");
        }
        if (key == null)
        {
            throw new ArgumentException("key");
        }
        if (key == "")
        {
            throw new ArgumentException("key (empty)");
        }
        // DefaultRoot's getter already created this directory; a later change of DefaultRoot does
        // not move this instance.
        _root = DefaultRoot;
        Product = product;
        Key = key;
    }
    public static EldelinRegistry Get(string product, string key)
    {
        return new EldelinRegistry(product, key);
    }


    public static string[] GetProducts()
    {
        return GetProducts(DefaultRoot);
    }
    /// <summary>
    /// Returns only the names of root's immediate subdirectories, or an empty array when root is
    /// missing.
    /// </summary>
    public static string[] GetProducts(string root)
    {
        var list = new List<string>();
        if (Directory.Exists(root))
        {
            foreach (var dir in Directory.GetDirectories(root))
            {
                list.Add(Path.GetFileName(dir));
            }
        }
        return list.ToArray();
    }

    public static string[] GetProperties(string product)
    {
        return GetProperties(DefaultRoot, product);
    }
    /// <summary>
    /// Returns the key names, meaning the files directly in root/product, without reading them.
    /// </summary>
    public static string[] GetProperties(string root, string product)
    {
        var path = Path.Combine(root, product);
        var list = new List<string>();
        if (Directory.Exists(path))
        {
            foreach (var file in Directory.GetFiles(path))
            {
                list.Add(Path.GetFileName(file));
            }
        }
        return list.ToArray();
    }

    public static string ListProduct(string product)
    {
        return ListProduct(DefaultRoot, product);
    }
    public static string ListProduct(string root, string product)
    {
        var buf = new StringBuilder();
        // Both separator styles become the platform one and one leading separator is dropped, so
        // Path.Combine does not treat product as rooted; "/app\\sub" becomes "app/sub" on Unix.
        product = product.Replace("/", Path.DirectorySeparatorChar.ToString());
        product = product.Replace("\\", Path.DirectorySeparatorChar.ToString());
        if (product[0] == Path.DirectorySeparatorChar)
        {
            product = product.Substring(1);
        }
        var path = Path.Combine(root, product);
        if (!Directory.Exists(path))
        {
            return "";
        }
        // Cutting off root's length shows paths relative to root: root "/r" and path "/r/app"
        // print "Listing /app".
        buf.AppendFormat("Listing {0}\n", path.Substring(root.Length));
        foreach (var dir in Directory.GetDirectories(path))
        {
            var key = dir.Substring(root.Length);
            buf.AppendFormat("    + {0}{1}\n", key, Path.DirectorySeparatorChar);
        }
        foreach (var file in Directory.GetFiles(path))
        {
            using (var rdr = new StreamReader(File.OpenRead(file)))
            {
                // Only each value's first line is shown beside its key name.
                buf.AppendFormat("    {0} :: {1}\n", Path.GetFileName(file), rdr.ReadLine());
            }
        }
        return buf.ToString();
    }


    public static void DeleteProduct(string product)
    {
        DeleteProduct(DefaultRoot, product);
    }
    /// <summary>
    /// Deletes the product directory recursively; a missing directory counts as done, and other
    /// failures are logged, not thrown.
    /// </summary>
    public static void DeleteProduct(string root, string product)
    {
        try
        {
            Directory.Delete(Path.Combine(root, product), true);
        }
        catch (DirectoryNotFoundException)
        {
            // don't care
        }
        catch (Exception e)
        {
            Log.WriteError("could not delete product: " + product + " -- " + e);
        }
    }

    public string MultiLineString {
        get {
            return GetMultiLineString();
        }
    }

    public string String {
        get {
            return GetString();
        }
        set {
            SetString(value);
        }
    }

    /// <summary>
    /// A failed TryParse leaves val at 0, so "" or "abc" reads as 0; Int and Long behave the same
    /// way.
    /// </summary>
    public double Double {
        get {
            var val = 0.0;
            double.TryParse(String, out val);
            return val;
        }
        set {
            String = value.ToString();
        }
    }

    public int Int {
        get {
            var val = 0;
            int.TryParse(String, out val);
            return val;
        }
        set {
            String = value.ToString();
        }
    }

    public long Long {
        get {
            var val = 0L;
            long.TryParse(String, out val);
            return val;
        }
        set {
            String = value.ToString();
        }
    }

    /// <summary>
    /// "true" in any case, or any nonzero integer such as "2" or "-1", reads as true; "0", "yes"
    /// and "" read as false.
    /// </summary>
    public bool Bool {
        get {
            var str = String;
            if (str.ToLower() == "true")
            {
                return true;
            }
            int i;
            return (int.TryParse(str, out i) && i != 0);
        }
        set {
            String = value ? "1" : "0";
        }
    }

    /// <summary>
    /// A command-line value for Key counts as existing even when no file was ever written.
    /// </summary>
    public bool Exists {
        get {
            if (CommandLine.Get(Key) != null)
            {
                return true;
            }
            return File.Exists(Path.Combine(Path.Combine(_root, Product), Key));
        }
    }

    public void Delete()
    {
        TryDelete(out _);
    }

    /// <summary>
    /// The cache is cleared first, so later reads go to the command line or the file. A missing
    /// product directory counts as already deleted; other failures are logged and returned in
    /// error.
    /// </summary>
    public bool TryDelete(out Exception? error)
    {
        error = null;
        _value = null;
        try
        {
            File.Delete(Path.Combine(Path.Combine(_root, Product), Key));
            return true;
        }
        catch (DirectoryNotFoundException)
        {
            return true; // no key means no value: already deleted
        }
        catch (Exception e)
        {
            error = e;
            Log.WriteError("could not delete key: " + Key + " -- " + e);
            return false;
        }
    }

    private static string FirstLine(string v)
    {
        // Keeps the text up to the first newline and then trims it, so "abc\r\ndef" gives "abc".
        var end = v.IndexOf('\n');
        return (end < 0 ? v : v.Substring(0, end)).Trim();
    }

    /// <summary>
    /// If the file is empty, ReadLine returns null and the Trim call throws; the catch turns that,
    /// and any read failure, into "".
    /// </summary>
    private string GetString()
    {
        var val = CommandLine.Get(Key);
        if (val != null)
        {
            return val;
        }
        // The cache belongs to this instance, so a value that another instance or process writes
        // after this instance's own write is not seen here.
        if (_value != null)
        {
            return FirstLine(_value);
        }
        var path = Path.Combine(Path.Combine(_root, Product), Key);
        if (File.Exists(path))
        {
            try
            {
                using (var rdr = new StreamReader(path))
                {
                    return rdr.ReadLine()!.Trim();
                }
            }
            catch
            {
            }
        }
        return "";
    }

    public string? ReadStored()
    {
        // The stored value as written, without the command-line override that GetString applies.
        if (_value != null)
        {
            return _value;
        }
        string path = Path.Combine(Path.Combine(_root, Product), Key);
        // Returns null when there is no file, while the string getters return ""; read errors
        // propagate here.
        return File.Exists(path) ? File.ReadAllText(path) : null;
    }

    /// <summary>
    /// Uses the same lookup order as GetString but returns the whole text rather than its first
    /// line.
    /// </summary>
    private string GetMultiLineString()
    {
        var val = CommandLine.Get(Key);
        if (val != null)
        {
            return val;
        }
        if (_value != null)
        {
            return _value;
        }
        var path = Path.Combine(Path.Combine(_root, Product), Key);
        if (File.Exists(path))
        {
            try
            {
                using (var rdr = new StreamReader(path))
                {
                    return rdr.ReadToEnd();
                }
            }
            catch
            {
            }
        }
        return "";
    }

    private void SetString(string v)
    {
        TrySetString(v, out _);
    }

    // Temp files newer than now minus this are presumed to be another writer about to publish them,
    // so we don't sweep fresh ones.
    internal static readonly TimeSpan TempSweepMinAge = TimeSpan.FromMinutes(1);

    /// <summary>
    /// 12 lies within the 8 to 32 range that IsTempOfThisKey accepts, so later sweeps recognise
    /// this writer's own leftovers.
    /// </summary>
    private const int TempTokenLength = 12;
    private const int TempTokenMinLength = 8;
    private const int TempTokenMaxLength = 32;  // Guid "N" = 32

    /// <summary>
    /// Matches Key + ".tmp", or Key + "." + 8 to 32 hex digits + ".tmp". For Key "port",
    /// "port.a1b2c3d4e5f6.tmp" gives start 5 and len 21-5-4 = 12, so it matches; "port.old.tmp"
    /// gives len 3 and does not, and "port2.tmp" fails the prefix check.
    /// </summary>
    private bool IsTempOfThisKey(string name)
    {
        if (name == Key + ".tmp")               // fixed temp name without a token
        {
            return true;
        }
        if (!name.StartsWith(Key + ".", StringComparison.Ordinal))
        {
            return false;
        }
        if (!name.EndsWith(".tmp", StringComparison.Ordinal))
        {
            return false;
        }
        var start = Key.Length + 1;
        var len = name.Length - start - ".tmp".Length;
        if (len < TempTokenMinLength || len > TempTokenMaxLength)
        {
            return false;
        }
        for (var i = start; i < start + len; i++)
        {
            if (!Uri.IsHexDigit(name[i]))
            {
                return false;
            }
        }
        return true;
    }

    public bool TrySetString(string v, out Exception? error)
    {
        // could be a sanitizing issue in some cases, but much more often, it's good hygiene, so we are doing it here.
        error = null;
        string? tmp = null;
        try
        {
            // The trimmed text is what gets stored and cached, so surrounding spaces or newlines
            // are not kept.
            v = v.Trim();
            var product = Path.Combine(_root, Product);
            Directory.CreateDirectory(product);        // ensure root exists,
            var path = Path.Combine(product, Key);

            // Unique token, so this writer does not share a temp file with any other.
            tmp = path + "." + Guid.NewGuid().ToString("N").Substring(0, TempTokenLength) + ".tmp";
            File.WriteAllText(tmp, v);

            // Readers never see anything but one version of it or the other, and a crash leaves one intact.
            Base.IO.AtomicFile.Publish(tmp, path);
            // The cache changes only after a successful publish, so it never holds a value that
            // was not stored.
            _value = v;

            // Sweep leftovers from crashed earlier writers (the fixed-name one, or other tokens),
            // so a key's directory does not grow forever.
            // IsTempOfThisKey ensures that only temp files of this specific key are getting deleted.
            var cutoff = DateTime.UtcNow - TempSweepMinAge;
            try
            {
                // The wildcard also matches names like "port.xtmp", so each name is checked again;
                // sweep failures never change the true result because the value is already
                // published.
                foreach (var stale in Directory.GetFiles(product, Key + ".*tmp"))
                {
                    if (!IsTempOfThisKey(Path.GetFileName(stale)))
                    {
                        continue;
                    }
                    try
                    {
                        if (File.GetLastWriteTimeUtc(stale) < cutoff)
                        {
                            File.Delete(stale);
                        }
                    }
                    catch
                    {
                        // Another writer beat us at it, or it was never ours to delete.
                    }
                }
            }
            catch
            {
                // The directory listing is housekeeping too.
            }
            return true;
        }
        catch (Exception ex)
        {
            // Clearing the cache makes reads fall back to the file, and the temp file is removed
            // if it was created before the failure.
            error = ex;
            _value = null;
            Log.WriteError($"could not write key: {Key} -- {ex}");
            if (tmp != null)
            {
                try
                {
                    File.Delete(tmp);               // a crashed create, ours to tidy
                }
                catch
                {
                    // Nothing there to clean up.
                }
            }
            return false;
        }
    }

    /// <summary>
    /// The typed setters format their value and pass it to TrySetString, so they share its
    /// trimming, publishing and error handling; bool is stored as "1" or "0", matching the Bool
    /// setter.
    /// </summary>
    public bool TrySetInt(int v, out Exception? error)
    {
        return TrySetString("" + v, out error);
    }
    public bool TrySetLong(long v, out Exception? error)
    {
        return TrySetString("" + v, out error);
    }
    public bool TrySetDouble(double v, out Exception? error)
    {
        return TrySetString("" + v, out error);
    }
    public bool TrySetBool(bool v, out Exception? error)
    {
        return TrySetString(v ? "1" : "0", out error);
    }

}
