namespace QuameRio.WebView.Integrations.DropsPlayer
{
    /// <summary>
    /// Reports license-relevant playback.
    /// </summary>
    public interface IDropsLicensingReporter
    {
        /// <summary>
        /// collectionStated tells whether the collection was stated rather than inferred for this
        /// start.
        /// </summary>
        void PlaybackStarted(string collection, string mediaTrackId, string zalsabexTrackId, bool collectionStated);

        /// <summary>
        /// Ending matches only by Zalsabex track id, and time is whole accounting seconds, not
        /// milliseconds.
        /// </summary>
        void PlaybackEnded(string zalsabexTrackId, long accountingSeconds);
    }
}
