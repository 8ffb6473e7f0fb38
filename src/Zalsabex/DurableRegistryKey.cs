namespace Zalsabex;

using Eldelin;
using System;

// One registry key whose value is something we could not live without, read back AND warned about
// when the write does not happen.
public sealed class DurableRegistryKey
{
    private readonly EldelinRegistry _reg;
    private readonly string _lostWriteWarning;
    private readonly Action<string> _warn;

    public DurableRegistryKey(string product, string key, string lostWriteWarning, Action<string> warn)
        : this(new EldelinRegistry(product, key), lostWriteWarning, warn)
    {
    }
    internal DurableRegistryKey(string root, string product, string key, string lostWriteWarning, Action<string> warn)
        : this(new EldelinRegistry(root, product, key), lostWriteWarning, warn)
    {
    }
    private DurableRegistryKey(EldelinRegistry reg, string lostWriteWarning, Action<string> warn)
    {
        if (string.IsNullOrEmpty(lostWriteWarning))
        {
            // Throw rather than default: the whole point of the type is that the message exists.
            throw new ArgumentException("say what a lost write costs", nameof(lostWriteWarning));
        }
        // Checked here, not at call time, so a write failure can never end in a null callback.
        _warn = warn ?? throw new ArgumentNullException(nameof(warn));
        _lostWriteWarning = lostWriteWarning;
        _reg = reg;
    }

    public bool Exists => _reg.Exists;

    public string String => _reg.String;
    public string MultiLineString => _reg.MultiLineString;

    public int Int => _reg.Int;

    public void Write(string v)
    {
        if (!_reg.TrySetString(v, out var error))
        {
            // error is set whenever TrySetString returns false, so the null-forgiving operator
            // holds.
            _warn(_lostWriteWarning + ": " + error!.Message);
        }
    }

    public void Write(int v)
    {
        if (!_reg.TrySetInt(v, out var error))
        {
            // The value is named in the warning so the lost number can be recovered by hand.
            _warn(_lostWriteWarning + " (writing " + v + "): " + error!.Message);
        }
    }
}
