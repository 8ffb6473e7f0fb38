/*
 * Lets a dev environment load a WebView integration's page from a URL given on the command line.
 * Configure parses "-webviewurl:<name>=<url>" arguments into a map by name, and "-" + BaseArg +
 * "=<url>" into a base URL. For maps a sentinel URL's authority to one of these, reading the
 * process arguments on first use if Configure has not run. Nothing is honoured unless
 * IsDevEnvironmentSource reports a dev environment; outside one, the parsers only log a warning.
 * URLs rejected by IsAcceptable are logged and dropped.
 */
using System;
using System.Collections.Generic;
using Base;

namespace QuameRio.WebView;

public static class WebViewDevUrlOverride
{
    public const string ArgPrefix = "webviewurl:";

    public const string BaseArg = "roonwebui";

    /// <summary>
    /// Set only by Configure and cleared by Reset; _parsed stops For from reading the process
    /// arguments again once it is set.
    /// </summary>
    private static Dictionary<string, string> _byName;
    private static string _base;
    private static bool _parsed;

    /// <summary>
    /// Consulted on every check; if it is unset or throws, the environment counts as not dev.
    /// </summary>
    public static Func<bool> IsDevEnvironmentSource;

    public static void Configure(IEnumerable<string> args)
    {
        // The arguments are copied once into an array so that both parsers walk the same snapshot.
        var argv = args == null
            ? Array.Empty<string>()
            : new List<string>(args).ToArray();
        _byName = Parse(argv);
        _base = ParseBase(argv);
        _parsed = true;
    }

    /// <summary>
    /// Clears the parsed state, so the next For call parses the process arguments again.
    /// </summary>
    public static void Reset()
    {
        _byName = null;
        _base = null;
        _parsed = false;
    }

    public static string For(string sentinelUrl) => For(sentinelUrl, null);

    /// <summary>
    /// Order matters: a sentinel URL that does not parse, or a non-dev environment, returns null
    /// before any parsing. A per-name override wins over the base; with only a base, the URL comes
    /// from WebViewContractRoute.Compose using the name and contractVersion. null means there is no
    /// override.
    /// </summary>
    public static string For(string sentinelUrl, string contractVersion)
    {
        var name = NameOf(sentinelUrl);
        if (name == null)
            return null;
        if (!IsDev())
            return null;
        if (!_parsed)
            Configure(ProcessArgs());
        if (_byName != null && _byName.TryGetValue(name, out var devUrl))
            return devUrl;
        if (_base != null)
            return WebViewContractRoute.Compose(_base, name, contractVersion);
        return null;
    }

    public static string ParseBase(IEnumerable<string> args)
    {
        if (args == null)
            return null;
        if (!IsDev())
        {
            WarnIfAsked(args);
            return null;
        }
        // Each accepted base argument replaces the previous one, so the last acceptable value
        // wins. The key compares case-insensitively, and the value is trimmed and stored without
        // trailing "/" characters.
        string found = null;
        foreach (var arg in args)
        {
            if (string.IsNullOrEmpty(arg))
                continue;
            string core;
            // Both the single-dash and double-dash forms are accepted; an argument that starts
            // with neither is skipped.
            if (arg.StartsWith("--", StringComparison.Ordinal))
                core = arg.Substring(2);
            else if (arg.StartsWith("-", StringComparison.Ordinal))
                core = arg.Substring(1);
            else
                continue;
            int eq = core.IndexOf('=');
            if (eq < 0 || !string.Equals(core.Substring(0, eq), BaseArg, StringComparison.OrdinalIgnoreCase))
                continue;
            var url = core.Substring(eq + 1).Trim().TrimEnd('/');
            if (!IsAcceptable(url))
            {
                Log.WriteWarning(
                    "[WebView] ignoring -{0}='{1}': only an http(s) LOOPBACK base is accepted, because that is the only origin the bridge already trusts",
                    new object[] { BaseArg, url });
                continue;
            }
            found = url;
        }
        return found;
    }

    private static string NameOf(string sentinelUrl)
    {
        // The integration name is the authority part that TryParse reports for the sentinel URL.
        if (!OriginTrustPolicy.TryParse(sentinelUrl, out _, out string authority, out _))
            return null;
        return authority;
    }

    public static Dictionary<string, string> Parse(IEnumerable<string> args)
    {
        // Names compare case-insensitively, and a later argument for the same name replaces an
        // earlier one. The name is the trimmed key text after the prefix, so --webviewurl:Foo=...
        // is stored under Foo.
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (args == null)
            return result;
        if (!IsDev())
        {
            WarnIfAsked(args);
            return result;
        }
        foreach (var arg in args)
        {
            if (string.IsNullOrEmpty(arg))
                continue;
            string core;
            if (arg.StartsWith("--", StringComparison.Ordinal))
                core = arg.Substring(2);
            else if (arg.StartsWith("-", StringComparison.Ordinal))
                core = arg.Substring(1);
            else
                continue;
            int eq = core.IndexOf('=');
            if (eq < 0)
                continue;
            var key = core.Substring(0, eq);
            if (!key.StartsWith(ArgPrefix, StringComparison.OrdinalIgnoreCase))
                continue;
            var name = key.Substring(ArgPrefix.Length).Trim();
            var url = core.Substring(eq + 1).Trim();
            // An argument whose name is empty after trimming is logged as a warning and skipped.
            if (name.Length == 0)
            {
                Log.WriteWarning(
                    "[WebView] ignoring '-{0}...': no integration name before '='",
                    new object[] { ArgPrefix });
                continue;
            }
            if (!IsAcceptable(url))
            {
                Log.WriteWarning(
                    "[WebView] ignoring -{0}{1}='{2}': only an http(s) LOOPBACK base is accepted, because that is the only origin the bridge already trusts",
                    new object[] { ArgPrefix, name, url });
                continue;
            }
            result[name] = url;
            Log.WriteInfo(
                "[WebView] DEV: integration '{0}' will be loaded from '{1}' instead of the deployed web project",
                new object[] { name, url });
        }
        return result;
    }

    /// <summary>
    /// Accepts only the http and https schemes, compared exactly as TryParse returns them, and only
    /// an authority that OriginTrustPolicy.IsBaseline accepts for that scheme.
    /// </summary>
    private static bool IsAcceptable(string url)
    {
        if (!OriginTrustPolicy.TryParse(url, out var scheme, out var authority, out _))
            return false;
        if (scheme != "http" && scheme != "https")
            return false;
        return OriginTrustPolicy.IsBaseline(scheme, authority);
    }

    private static bool IsDev()
    {
        try
        {
            return IsDevEnvironmentSource?.Invoke() ?? false;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Logs at most one warning, for the first dash-prefixed argument that begins with BaseArg or
    /// the prefix, whatever follows it.
    /// </summary>
    private static void WarnIfAsked(IEnumerable<string> args)
    {
        foreach (var arg in args)
        {
            if (string.IsNullOrEmpty(arg))
                continue;
            string core = arg.StartsWith("--", StringComparison.Ordinal) ? arg.Substring(2)
                        : arg.StartsWith("-", StringComparison.Ordinal) ? arg.Substring(1)
                        : null;
            if (core == null)
                continue;
            if (core.StartsWith(BaseArg, StringComparison.OrdinalIgnoreCase) ||
                core.StartsWith(ArgPrefix, StringComparison.OrdinalIgnoreCase))
            {
                Log.WriteWarning(
                    "[WebView] ignoring '{0}': the page-source override is a DEV-ONLY tool and this is not a dev environment. Relaunch with -dev if that is what you meant",
                    new object[] { arg });
                return;
            }
        }
    }

    /// <summary>
    /// Drops the first element of Environment.GetCommandLineArgs, which is the program itself, and
    /// falls back to no arguments if the call throws.
    /// </summary>
    private static string[] ProcessArgs()
    {
        try
        {
            var all = Environment.GetCommandLineArgs();
            if (all == null || all.Length <= 1)
                return Array.Empty<string>();
            var rest = new string[all.Length - 1];
            Array.Copy(all, 1, rest, 0, rest.Length);
            return rest;
        }
        catch
        {
            return Array.Empty<string>();
        }
    }
}
