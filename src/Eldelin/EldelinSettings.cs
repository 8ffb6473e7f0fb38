/*
 * Keeps settings keys directly under their own root by passing an empty product to
 * EldelinRegistry, so each key is one file in that root. This DefaultRoot is separate from the
 * registry's, and it is created the first time it is read.
 */
namespace Eldelin;

using System.IO;

using Base;

public sealed class EldelinSettings : EldelinRegistry
{
    private static string? __defaultroot;

    public static string DefaultRoot {
        get {
            if (__defaultroot == null)
            {
                DefaultRoot = Path.Combine(Zalsabex.AppEnvironment.GetLocalApplicationDataDirectory(), "Settings");
            }
            return __defaultroot!;
        }
        set {
            __defaultroot = value;
            Directory.CreateDirectory(__defaultroot);
        }
    }

    /// <summary>
    /// A null root falls back to the settings DefaultRoot.
    /// </summary>
    public EldelinSettings(string? root, string key) : base(root ?? DefaultRoot, "", key)
    {
    }

    public EldelinSettings(string key) : base(DefaultRoot, "", key)
    {
    }

    public static EldelinSettings Get(string key)
    {
        return new EldelinSettings(key);
    }
}
