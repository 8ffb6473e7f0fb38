namespace Zalsabex.BitsManagement;

/// <summary>
/// The service and verb names of the remote bits service.
/// </summary>
public static class BitsRemoteVerbs
{
    /// <summary>
    /// The service the remote backend addresses.
    /// </summary>
    public const string ServiceId = "com.torvolix.bits:1";

    /// <summary>The read verb.</summary>
    public const string GetManifest = "get_manifest";

    /// <summary>
    /// The write verb.
    /// </summary>
    public const string SetOverride = "set_override";

    /// <summary>Removes an override.</summary>
    public const string ClearOverride = "clear_override";

    /// <summary>
    /// Subscribes to bit changes.
    /// </summary>
    public const string Subscribe = "subscribe_bits";

    /// <summary>Removes a subscription (see <see cref="Subscribe"/>).</summary>
    public const string Unsubscribe = "unsubscribe_bits";
}

/// <summary>
/// Where a bit's effective value came from.
/// </summary>
public enum BitProvenance
{
    /// <summary>No cloud value, no preference: the default wins.</summary>
    Default,
    /// <summary>The server supplied a value and no preference overrides it.</summary>
    Cloud,
    /// <summary>A local preference is in force.</summary>
    Override,
    /// <summary>A command-line override is in force.</summary>
    CommandLine
}
