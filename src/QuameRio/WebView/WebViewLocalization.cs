using System;
using System.Collections.Generic;

namespace QuameRio.WebView;

/// <summary>One key/text pair, for shipping to a surface.</summary>
public sealed class WebViewLocalizedString
{
    public WebViewLocalizedString() { }
    /// <summary>
    /// Lower-case property names are kept as they stand: they are the names the serialiser writes
    /// for the page.
    /// </summary>
    public WebViewLocalizedString(string key, string text) { this.key = key; this.text = text; }
    public string key { get; set; }
    public string text { get; set; }
}

/// <summary>
/// A list of resolved strings a surface hands the page instead of the page translating itself.
/// </summary>
public sealed class WebViewLocalizedStrings
{
    public WebViewLocalizedStrings() { }
    public WebViewLocalizedStrings(List<WebViewLocalizedString> s) { strings = s; }
    public List<WebViewLocalizedString> strings { get; set; }
}

/// <summary>
/// The single place the surfaces' canned fallback strings are localised. With nothing registered,
/// <see cref="Resolve"/> returns the key itself, so English messages keep working unchanged.
/// </summary>
public static class WebViewStrings
{
    private static IWebViewStringSource _source;
    private static long                 _lastWarn;

    /// <summary>Install the lookup.</summary>
    public static void Register(IWebViewStringSource source) => _source = source;

    /// <summary>True when something is registered.</summary>
    public static bool HasSource => _source != null;

    /// <summary>Resolve one key, falling back to the key itself.
    ///
    /// <para>The key MAY carry a trailing <c>#version</c> suffix; it is stripped before the lookup
    /// and passed as the requested version.</para>
    /// </summary>
    public static string Resolve(string key)
    {
        // Null and empty come back unchanged, before any trimming.
        if (string.IsNullOrEmpty(key)) return key;

        // A #N suffix is a VERSION, not part of the identity.
        string plain = key.Trim();
        int    want  = 1;
        int    hash  = plain.LastIndexOf('#');
        // The suffix is taken as a version only when '#' is not the first character, is followed
        // by something, has no space just before it, and the rest parses as a positive integer;
        // "Close#2" asks for version 2 of "Close", while "Close #2", "#2" and "Close#0" stay as
        // plain keys.
        if (hash > 0 && hash < plain.Length - 1 && char.IsWhiteSpace(plain[hash - 1]) == false
            && int.TryParse(plain.Substring(hash + 1), out int v) && v > 0)
        {
            want  = v;
            plain = plain.Substring(0, hash).Trim();
        }

        // Read into a local once, so a Register on another thread cannot swap the source between
        // the null check and the lookup.
        IWebViewStringSource source = _source;
        if (source == null) return plain;

        try
        {
            string found = source.Lookup(plain, want);
            // A null or empty answer falls back to the key, so a missing translation shows English
            // instead of a blank.
            return string.IsNullOrEmpty(found) ? plain : found;
        }
        catch (Exception e)
        {
            // A broken table must not turn into a broken surface — and it must not go silent either.
            // Warned at most once a minute.
            WarnOnce(e);
            return plain;
        }
    }

    /// <summary>Resolve a whole list into the shipped shape. An untranslatable key rides as its
    /// own English; empty keys are skipped.</summary>
    public static List<WebViewLocalizedString> ResolveAll(IEnumerable<string> keys)
    {
        List<WebViewLocalizedString> resolved = new List<WebViewLocalizedString>();
        if (keys == null) return resolved;

        foreach (string key in keys)
        {
            if (string.IsNullOrEmpty(key)) continue;
            // The key keeps any #version suffix, while the text is the resolved string.
            resolved.Add(new WebViewLocalizedString(key, Resolve(key)));
        }
        return resolved;
    }

    private static void WarnOnce(Exception e)
    {
        long now = Stopwatch64.Now;
        // Zero means never warned; otherwise at most one warning every 60 seconds for the whole
        // process, since _lastWarn is static.
        if (_lastWarn != 0 && now - _lastWarn < 60) return;
        _lastWarn = now;

        Base.Log.WriteWarning("[WebView] the localisation source threw ({0}: {1}) — pages are being answered in English",
                              e.GetType().Name, e.Message);
    }

    // Test-only seam: the registered source is process-static.
    internal static void ResetForTests() { _source = null; _lastWarn = 0; }

    // Coarse seconds — only used to throttle a warning, where a clock step is harmless.
    private static class Stopwatch64
    {
        public static long Now => DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond;
    }
}
