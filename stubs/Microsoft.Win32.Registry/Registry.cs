// Stand-in for the Windows registry: Registry's root keys and the RegistryKey members the
// project calls. Each hive is a JSON file under the user's local data folder
// (~/.local/share/WindowsRegistry/<hive>.json), read at every call and written whole (through a
// temporary file and a rename) at every change, under a lock file, so several processes see one
// registry and what is written is there at the next start. A new store holds the keys every
// Windows user has (Software, Software\Classes, Software\Microsoft\Windows\CurrentVersion\Run).
// ClassesRoot is the current user's Software\Classes, where Windows writes a user's classes.
// Names are matched ignoring case, as Windows does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace Microsoft.Win32
{
    public static class Registry
    {
        public static readonly RegistryKey CurrentUser = new RegistryKey("HKEY_CURRENT_USER", "");
        public static readonly RegistryKey ClassesRoot = new RegistryKey("HKEY_CURRENT_USER", @"Software\Classes");
    }

    public sealed class RegistryKey
    {
        readonly string _hive;
        readonly string _path;

        internal RegistryKey(string hive, string path)
        {
            _hive = hive;
            _path = path;
        }

        public RegistryKey OpenSubKey(string name) => OpenSubKey(name, false);

        /// <summary>
        /// The writable flag is ignored in this stub: every key it returns accepts changes, unlike
        /// .NET, where a key opened with writable false throws UnauthorizedAccessException on
        /// SetValue or DeleteValue.
        /// </summary>
        public RegistryKey OpenSubKey(string name, bool writable)
        {
            // A null name joins to this key's own path here, so the key itself is returned, unlike
            // .NET, which throws ArgumentNullException for a null name.
            string path = _Join(name);
            return HiveStore.Find(HiveStore.Load(_hive), path) == null ? null : new RegistryKey(_hive, path);
        }

        public RegistryKey CreateSubKey(string name)
        {
            string path = _Join(name);
            HiveStore.Change(_hive, root => HiveStore.Find(root, path, create: true));
            return new RegistryKey(_hive, path);
        }

        public object GetValue(string name) => GetValue(name, null);

        public object GetValue(string name, object defaultValue)
        {
            var values = HiveStore.Find(HiveStore.Load(_hive), _path)?["values"]?.AsObject();
            var entry = values == null ? null : HiveStore.Entry(values, name ?? "");
            return entry == null ? defaultValue : HiveStore.FromJson(entry.Value.Value);
        }

        public void SetValue(string name, object value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            // A long keeps its own kind here and is stored as a qword. .NET stores a long, like
            // any type other than int, byte[] and string[], as REG_SZ text, and it throws for
            // arrays of other element types, which this stub stores as their ToString text.
            var json = HiveStore.ToJson(value);
            HiveStore.Change(_hive, root =>
            {
                var values = _Values(root);
                var old = HiveStore.Entry(values, name ?? "");
                if (old != null)
                    values.Remove(old.Value.Key);
                values[name ?? ""] = json;
            });
        }

        public void DeleteValue(string name, bool throwOnMissingValue)
        {
            HiveStore.Change(_hive, root =>
            {
                var values = _Values(root);
                var old = HiveStore.Entry(values, name ?? "");
                if (old != null)
                    values.Remove(old.Value.Key);
                else if (throwOnMissingValue)
                    throw new ArgumentException("No value exists with that name.", nameof(name));
            });
        }

        public void DeleteSubKeyTree(string subkey, bool throwOnMissingSubKey)
        {
            string path = _Join(subkey);
            HiveStore.Change(_hive, root =>
            {
                int cut = path.LastIndexOf('\\');
                var parent = HiveStore.Find(root, cut < 0 ? "" : path.Substring(0, cut));
                var keys = parent?["keys"]?.AsObject();
                var old = keys == null ? null : HiveStore.Entry(keys, path.Substring(cut + 1));
                if (old != null)
                    keys.Remove(old.Value.Key);
                else if (throwOnMissingSubKey)
                    throw new ArgumentException("Cannot delete a subkey tree because the subkey does not exist.", nameof(subkey));
            });
        }

        /// <summary>
        /// Close does nothing in this stub, so a key can still be used afterwards, unlike .NET,
        /// where a closed key throws ObjectDisposedException on later use.
        /// </summary>
        public void Close() { }

        JsonObject _Values(JsonObject root)
        {
            var key = HiveStore.Find(root, _path)
                ?? throw new IOException("Illegal operation attempted on a registry key that has been marked for deletion.");
            return key["values"].AsObject();
        }

        string _Join(string name)
        {
            var parts = (_path + "\\" + name).Split('\\', StringSplitOptions.RemoveEmptyEntries);
            return string.Join("\\", parts);
        }
    }

    static class HiveStore
    {
        static readonly string[] _userKeys = { @"Software\Classes", @"Software\Microsoft\Windows\CurrentVersion\Run" };

        static string _File(string hive)
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "WindowsRegistry");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, hive + ".json");
        }

        internal static JsonObject Load(string hive)
        {
            string file = _File(hive);
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    if (File.Exists(file))
                        return JsonNode.Parse(File.ReadAllText(file)).AsObject();
                    var root = _NewKey();
                    foreach (var path in _userKeys)
                        Find(root, path, create: true);
                    return root;
                }
                catch (IOException) when (attempt < 50)
                {
                    Thread.Sleep(20);
                }
            }
        }

        // Applies a change to the hive's current content and writes it back, holding the lock
        // file, so changes from other processes are not lost.
        internal static void Change(string hive, Action<JsonObject> change)
        {
            string file = _File(hive);
            using (_Lock(file + ".lock"))
            {
                var root = Load(hive);
                change(root);
                string tmp = file + "." + Environment.ProcessId + ".tmp";
                File.WriteAllText(tmp, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
                File.Move(tmp, file, overwrite: true);
            }
        }

        static FileStream _Lock(string lockfile)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return new FileStream(lockfile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException) when (attempt < 500)
                {
                    Thread.Sleep(10);
                }
            }
        }

        static JsonObject _NewKey() => new JsonObject { ["keys"] = new JsonObject(), ["values"] = new JsonObject() };

        internal static KeyValuePair<string, JsonNode>? Entry(JsonObject obj, string name)
        {
            foreach (var kv in obj)
                if (string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase))
                    return kv;
            return null;
        }

        internal static JsonObject Find(JsonObject root, string path, bool create = false)
        {
            var key = root;
            foreach (var part in path.Split('\\', StringSplitOptions.RemoveEmptyEntries))
            {
                var keys = key["keys"].AsObject();
                var sub = Entry(keys, part);
                if (sub != null)
                {
                    key = sub.Value.Value.AsObject();
                }
                else if (create)
                {
                    var made = _NewKey();
                    keys[part] = made;
                    key = made;
                }
                else
                {
                    return null;
                }
            }
            return key;
        }

        // A value is kept with its kind, as the registry keeps REG_SZ, REG_DWORD, REG_QWORD,
        // REG_BINARY and REG_MULTI_SZ apart.
        internal static JsonNode ToJson(object value)
        {
            switch (value)
            {
                case int i: return new JsonObject { ["dword"] = i };
                case long l: return new JsonObject { ["qword"] = l };
                case byte[] b: return new JsonObject { ["binary"] = Convert.ToBase64String(b) };
                case string[] m: return new JsonObject { ["multi"] = new JsonArray(m.Select(s => (JsonNode)s).ToArray()) };
                default: return new JsonObject { ["sz"] = value.ToString() };
            }
        }

        internal static object FromJson(JsonNode node)
        {
            var obj = node.AsObject();
            if (obj["dword"] != null) return obj["dword"].GetValue<int>();
            if (obj["qword"] != null) return obj["qword"].GetValue<long>();
            if (obj["binary"] != null) return Convert.FromBase64String(obj["binary"].GetValue<string>());
            if (obj["multi"] != null) return obj["multi"].AsArray().Select(n => n.GetValue<string>()).ToArray();
            return obj["sz"].GetValue<string>();
        }
    }
}
