using System.Globalization;
using Base;

namespace QuameRio.WebView;

/// <summary>
/// What the shell concluded about a webview that failed: a plain record of the fault and every
/// fact needed to describe it, handed up rather than anything that draws itself.
/// </summary>
public sealed class WebViewBridgeFailure
{
    /// <summary>Which fault this is. The decision input, not the message.</summary>
    public WebViewBridgeFault Fault { get; set; }

    /// <summary>The integration that failed.</summary>
    public string Integration { get; set; }

    /// <summary>The bridge contract version THIS shell speaks ("3.1"), for the diagnostic.</summary>
    public string ShellContract { get; set; }

    /// <summary>What the page declared it requires, verbatim ("^3.1"). Null when it never said.</summary>
    public string PageRange { get; set; }

    /// <summary>The build the page claims, diagnostic only.</summary>
    public string PageBuild { get; set; }

    /// <summary>The URL that was navigated.</summary>
    public string Url { get; set; }

    /// <summary>Seconds between navigation and giving up.</summary>
    public double ElapsedSeconds { get; set; }

    /// <summary>The page's own reason, for PageReportedFailure only.</summary>
    public string PageReason { get; set; }

    /// <summary>The transport status the shell observed, when it observed one.</summary>
    public string FetchStatus { get; set; }

    /// <summary>True when the document itself failed to load.</summary>
    public bool DocumentFailed { get; set; }

    /// <summary>
    /// These are computed on every read from the current field values, so changing Fault changes
    /// all of them.
    /// </summary>
    public string Headline => WebViewHandshake.Headline(this);
    public string Detail => WebViewHandshake.Detail(this);
    public string Display => WebViewHandshake.Display(this);
    public bool IsSurfaceFatal => WebViewHandshake.IsSurfaceFatal(this);
    public bool IsRetryable => WebViewHandshake.IsRetryable(this);
}

/// <summary>
/// The handshake rule, extracted as a pure decision so tests can exercise the real logic.
/// Logging is the only side effect, and it lives in <see cref="Report"/>.
/// </summary>
public static class WebViewHandshake
{
    // ── The base copy, in English. Resolved through WebViewStrings by the Localized* properties.

    /// <summary>The catch-all failure line, resolved at the call site.</summary>
    public const string PageMessageText = "This feature is not currently available. Please try again later.";

    /// <summary>The page's retry button label, resolved at the call site.</summary>
    public const string PageRetryLabel = "Try again";

    /// <summary>The page's close button label, resolved at the call site.</summary>
    public const string PageCloseLabel = "Close";

    /// <summary>
    /// When on, the displayed and page messages carry the full <see cref="Detail"/> text below
    /// the short line. Off by default.
    /// </summary>
    public static bool Verbose { get; set; }

    /// <summary>
    /// Whether a page's declared contract range accepts the shell's contract version.
    /// </summary>
    /// <param name="shellVersion">What the SHELL speaks.</param>
    /// <param name="pageRange">What the page declared. Null or blank → accepted (a page that
    /// says nothing is unverifiable, not failed).</param>
    /// <param name="reason">Why, when rejected.</param>
    public static bool Accepts(string shellVersion, string pageRange, out string reason)
    {
        reason = null;
        // The shell version is checked before the page range, so a blank range is only reported as
        // accepted once the shell version parses; an unparseable shell version accepts any range.
        if (WebViewContractVersion.TryParse(shellVersion, out WebViewContractVersion shell) == false)
            return true;    // an unreadable SHELL contract can prove nothing

        if (string.IsNullOrWhiteSpace(pageRange))
            return true;

        if (WebViewContractRange.TryParse(pageRange, out WebViewContractRange range) == false)
        {
            // The suggested range is built from the shell's own major.minor, e.g. a shell at 3.1
            // suggests '^3.1'.
            reason = "the page declared the contract range '" + pageRange + "', which is not a range " +
                     "this shell can read (expected something like '^" + shell.Major + "." + shell.Minor + "')";
            return false;
        }

        if (range.Matches(shell))
            return true;

        reason = "the page requires bridge contract '" + pageRange + "' and this shell speaks " + shell;
        return false;
    }

    // ─── Composition ─────────────────────────────────────────────────────────────────────

    /// <summary>The category line — what the person SEES.</summary>
    public static string Headline(WebViewBridgeFailure f)
    {
        // f?.Fault is null when f is null, so a null failure falls through to the generic line.
        switch (f?.Fault)
        {
            case WebViewBridgeFault.IncompatibleContract: return "This part of Zalsabex needs a newer version of the app. Update Zalsabex, then try again.";
            // Both share one line because the shared advice for them is to check the connection.
            case WebViewBridgeFault.NoHandshake:
            case WebViewBridgeFault.ContentUnavailable: return "This part of Zalsabex didn't load. Check your internet connection, then try again.";
            case WebViewBridgeFault.PageReportedFailure:
            case WebViewBridgeFault.NoContentReady: return "This part of Zalsabex didn't load. Try again in a moment.";
            default: return "This part of Zalsabex didn't load.";
        }
    }

    /// <summary>The full diagnostic text. The log is written from this.</summary>
    public static string Detail(WebViewBridgeFailure f)
    {
        if (f == null) return "";

        string id = f.Integration ?? "(unknown integration)";
        string url = f.Url ?? "(no url)";
        string speaks = f.ShellContract ?? "(unversioned)";
        // Invariant culture keeps the decimal point the same in the log whatever the user's
        // locale, e.g. 12.345 gives "12.3".
        string secs = f.ElapsedSeconds.ToString("F1", CultureInfo.InvariantCulture);
        // Empty when the page gave no build, so the sentences below read the same either way.
        string build = string.IsNullOrEmpty(f.PageBuild) ? "" : " (page build '" + f.PageBuild + "')";

        switch (f.Fault)
        {
            case WebViewBridgeFault.NoHandshake:
                return "webview '" + id + "' never handshook: nothing called zalsabex.ready() within " + secs + "s of loading '" + url + "'. " +
                       "No page code reported anything, so the likely causes are in that order: the URL does not serve a page " +
                       "(wrong contract major -> 404), the network or CDN is unreachable, or the bundle threw before first paint. " +
                       "This shell speaks bridge contract " + speaks + ".";
            case WebViewBridgeFault.IncompatibleContract:
                return "webview '" + id + "' handshook but is INCOMPATIBLE: the page requires bridge contract " +
                       "'" + (f.PageRange ?? "(none)") + "' and this shell speaks " + speaks + build + ". Loaded from '" + url + "'. " +
                       "The shell does not adapt to an older page — the version in the URL path is the pin, and this " +
                       "means the pin is wrong: either the wrong major is being served at that path, or the page was " +
                       "built against a contract this Zalsabex does not have.";
            case WebViewBridgeFault.ContentUnavailable:
                return "webview '" + id + "' could not be fetched: '" + url + "' answered " + (f.FetchStatus ?? "(no status)") + " after " + secs + "s. " +
                       "The pages are deployed separately from Zalsabex and there is deliberately NO bundled copy and no " +
                       "fallback to one, so an unreachable deployment is a dead surface rather than a stale page. Check " +
                       "that the base URL is right (bit zalsabex.client.webui_base_url), that this contract major is actually " +
                       "deployed at that path, and that the client can reach it. This shell speaks bridge contract " + speaks + ".";
            // ElapsedSeconds here is measured from the navigation, not from the handshake.
            case WebViewBridgeFault.NoContentReady:
                // The document was fetched and the bridge is live, but the content-ready report
                // never came. The elapsed time is the whole wait, starting at the navigation.
                return "webview '" + id + "' handshook but never reported its surface ready: " + secs + "s passed " +
                       "between the surface being opened and the integration's content-ready report, on " +
                       "'" + url + "'. THAT NUMBER IS THE LISTENER'S WHOLE WAIT — the clock starts at the " +
                       "navigation, so it already includes the document fetch, the bundle and the page's " +
                       "mount, not just the part after the handshake. The document IS running and the bridge " +
                       "IS live — this is not a load failure — so the thing that did not arrive is whatever " +
                       "that surface exists to show: its content-ready report never came. Turn the " +
                       "page's console on (bit zalsabex.zendazo.webview_console) to see why. This shell speaks bridge " +
                       "contract " + speaks + ".";
            case WebViewBridgeFault.PageReportedFailure:
                return "webview '" + id + "' reported its own failure: " + (f.PageReason ?? "(no reason given)") + ". " +
                       "Loaded from '" + url + "'" + build + "; this shell speaks bridge contract " + speaks + ".";
            default:
                return "webview '" + id + "' failed at '" + url + "'; this shell speaks bridge contract " + speaks + ".";
        }
    }

    /// <summary>The text the window shows: the headline, plus the detail when verbose.</summary>
    public static string Display(WebViewBridgeFailure f)
    {
        // Display uses the English headline; only PageMessage goes through WebViewStrings.
        if (Verbose == false) return Headline(f);
        return Headline(f) + "\n\n" + Detail(f);
    }

    public static string LocalizedPageMessageText => WebViewStrings.Resolve(PageMessageText);
    public static string LocalizedPageRetryLabel => WebViewStrings.Resolve(PageRetryLabel);
    public static string LocalizedPageCloseLabel => WebViewStrings.Resolve(PageCloseLabel);

    public static string PageMessage(WebViewBridgeFailure f)
    {
        // The base copy is resolved through WebViewStrings rather than being the English constant.
        string text = LocalizedPageMessageText;
        // Verbose only adds the detail below the localised line; the detail itself is always
        // English.
        if (Verbose == false || f == null) return text;
        return text + "\n\n" + Detail(f);
    }

    /// <summary>True when re-pointing the surface at the page can plausibly cure it.</summary>
    public static bool IsRetryable(WebViewBridgeFailure f)
        => f?.Fault == WebViewBridgeFault.NoHandshake ||
           f?.Fault == WebViewBridgeFault.ContentUnavailable;

    /// <summary>
    /// Should the SURFACE be closed because of this failure? No handshake, an incompatible
    /// contract, a page-reported failure and missing content-ready are fatal; an unavailable
    /// document only when the document itself failed.
    /// </summary>
    public static bool IsSurfaceFatal(WebViewBridgeFailure f)
    {
        switch (f?.Fault)
        {
            case WebViewBridgeFault.NoHandshake:
            case WebViewBridgeFault.IncompatibleContract:
            case WebViewBridgeFault.PageReportedFailure:
                return true;
            case WebViewBridgeFault.NoContentReady:
                // A surface that handshook and never reported its content ready is a dead surface.
                return true;
            case WebViewBridgeFault.ContentUnavailable:
                // ContentUnavailable closes the surface only when the document itself failed to
                // load.
                return f.DocumentFailed;
            default:
                return false;
        }
    }

    // ─── Side effects ─────────────────────────────────────────────────────────────────────

    internal static void Report(WebViewBridgeFailure f)
    {
        if (f == null) return;

        // The log always gets the full Detail, whether or not Verbose is on.
        Log.WriteError("[WebView] " + Detail(f));
    }

}
