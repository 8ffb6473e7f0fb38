namespace QuameRio.WebView.Integrations.DropsPlayer
{
    /// <summary>
    /// Access to the local play counter.
    /// </summary>
    public interface IDropsEngagementStore
    {
        /// <summary>
        /// Adds one play to the local counter; it takes no track, so every play counts the same.
        /// </summary>
        void AddPlay();
    }
}
