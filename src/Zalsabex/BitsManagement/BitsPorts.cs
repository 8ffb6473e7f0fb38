namespace Zalsabex.BitsManagement;

/// <summary>
/// Everything <see cref="BitsRuntime"/> needs from a host, bundled into one object.
/// </summary>
public sealed class BitsPorts
{
    /// <summary>
    /// Where overrides are remembered between runs. <c>null</c> remembers nothing.
    /// </summary>
    public IBitStore? Store { get; set; }

    /// <summary>
    /// The remote service's transport. <c>null</c> means no remote state at all.
    /// </summary>
    public IBitFetch? Fetch { get; set; }

    /// <summary>How remote callbacks are scheduled.</summary>
    public IBitDispatcher? Dispatcher { get; set; }

    /// <summary>
    /// Values given on the command line. <c>null</c> or empty contributes nothing.
    /// </summary>
    public System.Collections.Generic.IReadOnlyDictionary<string, string>? CommandLine { get; set; }

    /// <summary>
    /// Whether tracing is enabled.
    /// </summary>
    public bool Trace { get; set; }

    /// <summary>
    /// The remote backend's polling period in milliseconds. Null keeps the default.
    /// </summary>
    public int? PollIntervalMs { get; set; }
}
