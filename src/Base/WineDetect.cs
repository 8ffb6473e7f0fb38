using System;
using System.Runtime.InteropServices;

namespace Base;

/// <summary>
/// Whether this Windows process runs under Wine: Wine's ntdll exports wine_get_version, which
/// Windows' own does not. Anywhere but Windows the answer is false.
/// </summary>
public static class WineDetect
{
    static readonly Lazy<bool> _iswine = new Lazy<bool>(() =>
        OperatingSystem.IsWindows()
        && NativeLibrary.TryLoad("ntdll.dll", out var ntdll)
        && NativeLibrary.TryGetExport(ntdll, "wine_get_version", out _));

    public static bool IsWine => _iswine.Value;
}
