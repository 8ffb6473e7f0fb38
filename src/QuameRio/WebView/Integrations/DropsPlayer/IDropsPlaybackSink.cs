namespace QuameRio.WebView.Integrations.DropsPlayer
{
    /// <summary>
    /// Receives the start and the end of each play.
    /// </summary>
    public interface IDropsPlaybackSink
    {
        /// <summary>
        /// Each start is paired with an end for the same DropsPlay.
        /// </summary>
        void PlaybackStarted(DropsPlay play);
        /// <summary>
        /// Durations are milliseconds; dropDurationMs is null when the drop length is unknown, and
        /// why is optional.
        /// </summary>
        void PlaybackEnded(DropsPlay play, double playedDurationMs, double? dropDurationMs, string why = null);
    }
}
