namespace QuameRio;

/// <summary>
/// The renderer's shared-relayout trigger: a global relayout fires once the size has been quiet
/// for <see cref="SettleMs"/> milliseconds.
/// </summary>
public static class GlobalRelayout
{
    /// <summary>
    /// With 250, a change at 1000 settles on a frame at 1250 or later.
    /// </summary>
    public const int SettleMs = 250;

    /// <param name="nowMs">The frame being laid out.</param>
    /// <param name="resizedAtMs">The time of the last size change.</param>
    public static bool Settled(long nowMs, long resizedAtMs) => nowMs - resizedAtMs >= SettleMs;
}
