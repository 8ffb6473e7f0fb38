namespace Zalsabex.Client.Models
{
    /// <summary>
    /// Picks the source of a now-playing clip and decides when its signed URL needs refreshing.
    /// </summary>
    public static class DropsClipSource
    {
        /// <summary>
        /// The clip's URL when it can be played, otherwise null.
        /// </summary>
        public static string Pick(string m4aUrl, bool canPlay)
        {
            return canPlay && !string.IsNullOrEmpty(m4aUrl) ? m4aUrl : null;
        }

        public static bool NeedsRefresh(string m4aUrl, System.DateTime? urlsExpire, System.DateTime nowUtc)
        {
            // No URL always needs refreshing; no expiry means the URL is kept. Expiry 12:00:30
            // refreshes from 12:00:00.
            return string.IsNullOrEmpty(m4aUrl) ? true : (urlsExpire is { } x && nowUtc >= x - ExpiryMargin);
        }

        /// <summary>
        /// How long before their expiry the signed URLs are refreshed.
        /// </summary>
        public static readonly System.TimeSpan ExpiryMargin = System.TimeSpan.FromSeconds(30);
    }

    public readonly record struct DropsClipPlan(long ClipFrames, int FadeFrames)
    {
        /// <summary>
        /// One round of the loop: the clip less one fade, as the tail is folded onto the start.
        /// </summary>
        public long LoopFrames { get { return ClipFrames - FadeFrames; } }
    }
}
