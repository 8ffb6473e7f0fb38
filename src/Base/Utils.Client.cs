using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Base;

public static partial class Utils
{
    /// <summary>
    /// Compares names the way the language sorts them, ignoring case; a tag .NET doesn't know
    /// (or none) sorts by the current culture.
    /// </summary>
    public static StringComparer GetLocalizedStringComparer(string languageTag)
    {
        CultureInfo culture;
        try
        {
            culture = CultureInfo.GetCultureInfo(languageTag);
        }
        catch (Exception e)
        {
            Log.WriteException($"Exception getting culture info for language \"{languageTag}\"", e);
            culture = CultureInfo.CurrentCulture;
        }
        return StringComparer.Create(culture, true);
    }

    /// <summary>Allocates bytes of native memory and never frees them; for testing memory reporting.</summary>
    public static void NativeAllocAndLeak(int bytes)
    {
        var p = Marshal.AllocHGlobal(bytes);
        // Every byte is written so the pages are actually committed.
        for (int i = 0; i < bytes; i++)
            Marshal.WriteByte(p, i, (byte)'f');
    }
}
