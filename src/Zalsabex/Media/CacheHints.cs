namespace Zalsabex.Media;

/// <summary>
/// Hints about caching behavior for extraction
/// </summary>
public sealed class CacheHints
{
    /// <summary>
    /// The caching domain
    /// </summary>
    public string? Domain { get; set; }

    /// <summary>
    /// The ordinal of the track in the domain
    /// </summary>
    public int? Ordinal { get; set; }

    /// <summary>
    /// The length of the track in seconds
    /// </summary>
    public int? LengthSeconds { get; set; }

    /// <summary>
    /// The default set of cache hints
    /// </summary>
    public static readonly CacheHints Default = new();
}
