/*
 * Decides whether a play counts as recorded: the listener must have played more than the minimum
 * time or more than a third of a known length.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.Broker.Transport
{
    public static class PlayRecording
    {
        public static bool ShouldRecordPlay(int lengthSeconds, int secondsPlayed)
        {
            int testing_threshold = Bits.Get("zalsabex.broker.plays.testing_threshold_seconds").GetInt(0);
            int min_listen_time = testing_threshold > 0 ? testing_threshold : 30;
            if (secondsPlayed > min_listen_time)
                return true;
            // A zero length skips this check. For a 60-second track, 21 seconds passes because 21
            // > 20.
            if (lengthSeconds > 0 && secondsPlayed > lengthSeconds / 3)
                return true;
            return false;
        }
    }
}
