using Base;
using Eldelin.Broker.Api;
using Eldelin.Broker.Music;

namespace Eldelin.Broker.Transport
{
    /// <summary>
    ///     decides whether a play of a track should be recorded
    /// </summary>
    public static class PlayRecording
    {
        /// <summary>
        /// A positive testing threshold replaces the 30 second minimum.
        /// </summary>
        public static bool ShouldRecordPlay(int lengthSeconds, int secondsPlayed)
        {
            int testing_threshold_seconds = Bits.Get("zalsabex.broker.plays.testing_threshold_seconds").GetInt(0);

            int min_play_seconds = testing_threshold_seconds > 0 ? testing_threshold_seconds : 30;

            // record once more than min_play_seconds or more than 1/3rd of the duration has been played
            if (secondsPlayed > min_play_seconds)
            {
                return true;
            }

            // The length guard keeps zero or negative lengths out of the one-third rule; e.g. a 60
            // second track is recorded after 21 seconds.
            if (lengthSeconds > 0 && secondsPlayed > lengthSeconds / 3)
            {
                return true;
            }

            return false;
        }

    }
}
