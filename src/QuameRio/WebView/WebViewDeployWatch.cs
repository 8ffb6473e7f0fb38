using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Base;

namespace QuameRio.WebView;

/// <summary>
/// Which of several running instances of one source prefix has an old
/// deployment behind it. It observes the stamp a source posts about itself and
/// speaks only about the source it was built for.
/// </summary>
public sealed class WebViewDeployWatch
{
    private readonly object _lock = new();
    private string? _loaded;
    private string? _url;
    private bool _changed;

    /// <summary>
    /// Forgets the baseline and change flag; the next observed stamp becomes the new baseline. The
    /// URL is what IsStale compares against.
    /// </summary>
    public void Rearm(string? url = null)
    {
        lock (_lock)
        {
            _loaded = null;
            _url = url;
            _changed = false;
        }
    }

    public bool Observe(string stamp)
    {
        // Null or empty stamps are ignored so a failed probe can neither set the baseline nor
        // clear a pending change.
        if (string.IsNullOrEmpty(stamp))
            return false;

        lock (_lock)
        {
            // The first non-empty stamp after construction or Rearm becomes the baseline; it never
            // reports a change by itself.
            if (_loaded is null)
            {
                _loaded = stamp;
                _changed = false;
                return false;
            }

            // A differing stamp raises the edge only once; later differing stamps return false
            // until a matching stamp clears the flag, so a caller relaunches once per drift, not
            // per poll.
            var changedNow = !string.Equals(_loaded, stamp, StringComparison.Ordinal);
            var edge       = changedNow && !_changed;
            _changed       = changedNow;
            return edge;
        }
    }

    public bool Changed
    {
        get { lock (_lock) return _changed; }
    }

    /// <summary>
    /// Stale either because the stamp drifted or because the view now points at a different source
    /// than the one the baseline came from.
    /// </summary>
    public bool IsStale(string? currentUrl)
    {
        lock (_lock)
            return _changed || WebViewDeployStamp.PointedElsewhere(_url, currentUrl);
    }

    /// <summary>The running stamp this instance recorded. Read when stating the deployment state.</summary>
    public string? LoadedStamp { get { lock (_lock) return _loaded; } }

    /// <summary>The URL whose deployment <see cref="LoadedStamp"/> began at.</summary>
    public string? LoadedUrl { get { lock (_lock) return _url; } }
}

/// <summary>
/// Wires the deployment stamp's on-demand identity request to the plain-HTTP
/// client. It lives in the engine — the only tier that owns the client — so the
/// shared runtime names no HTTP surface.
/// </summary>
internal static class WebViewDeployProbe
{
    private const int ProbeTimeoutMs = 6000;

    /// <summary>
    /// Runs when the module loads, so the stamp has a probe before any view can ask for one.
    /// </summary>
    [ModuleInitializer]
    internal static void Install()
    {
        WebViewDeployStamp.Probe = Fetch;
    }

    /// <summary>
    /// async void because the stamp's probe signature is a callback; every failure is caught here
    /// so none escapes onto the caller's context.
    /// </summary>
    private static async void Fetch(string url, string? known, Action<string?> answer)
    {
        if (answer is null)
            return;

        // No question to put: there is no origin to ask. Refusing is the answer,
        // not an omission — a null drives no relaunch.
        if (string.IsNullOrWhiteSpace(url))
        {
            answer(null);
            return;
        }

        // Stays null on any failure, and a null answer drives no relaunch.
        string? stamp = null;
        try
        {
            stamp = await Ask(url, known);
        }
        catch (Exception ex)
        {
            Log.WriteDebug("[WebView] deployment probe for '{0}' failed with {1}: {2}",
                url, ex.GetType().Name, ex.Message);
        }

        // Answered on the caller's context: the view cannot be read anywhere else.
        try
        {
            answer(stamp);
        }
        catch (Exception ex)
        {
            Log.WriteWarning("[WebView] recording a deployment probe for '{0}' threw: {1}",
                url, ex.Message);
        }
    }

    private static async Task<string?> Ask(string url, string? known)
    {
        using var result = await EasyHttp.QueryAsync(
            HttpMethod.Head, Params(url, known)).ConfigureAwait(false);
        switch (WebViewDeployStamp.ReadHead(
            result.StatusCode, result.Headers?["ETag"], out var value))
        {
            case WebViewDeployStamp.DeployProbeReading.Validator:
                return value;
            // A 304 means the running bundle still matches, so the known stamp is answered back
            // unchanged.
            case WebViewDeployStamp.DeployProbeReading.Unchanged:
                return known;
            default:
                Log.WriteDebug(
                    "[WebView] deployment probe for '{0}' answered {1} with no usable validator; "
                    + "leaving the surface as it is",
                    url, result.StatusCode);
                return null;
        }
    }

    private static EasyHttp.Params Params(string url, string? ifNoneMatch)
    {
        var p = new EasyHttp.Params
        {
            Url         = url,
            TimeOut     = TimeSpan.FromMilliseconds(ProbeTimeoutMs),
            CachePolicy = new System.Net.Cache.RequestCachePolicy(
                System.Net.Cache.RequestCacheLevel.NoCacheNoStore),
            Trace       = false,
        };

        // EasyHttp has no conditional-GET verb, but a Params is a plain header bag
        // the client copies onto the wire — so the request can ask whether that
        // exact bundle is already what is running.
        if (!string.IsNullOrEmpty(ifNoneMatch))
            p.Headers = new Dictionary<string, string> { { "If-None-Match", ifNoneMatch } };

        return p;
    }
}
