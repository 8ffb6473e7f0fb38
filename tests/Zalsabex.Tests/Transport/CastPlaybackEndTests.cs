using Zalsabex.Audio;
using Zalsabex.Audio.Cast;
using Zalsabex.Broker.Transport;
using Xunit;

namespace Zalsabex.Tests.Transport
{
    public class CastPlaybackEndTests
    {
        /// <summary>
        /// A Cast receiver's end reason becomes the zone's stream end: played to its end is a
        /// natural stop, stopped on the receiver is a user stop (which the zone handles as a
        /// stop), and the ambiguous reasons give no feedback.
        /// </summary>
        [Fact]
        public void ReceiverEndReason_MapsToTheZoneStreamEnd()
        {
            Assert.Equal(PlayFeedbackType.StoppedNaturally, CastPlaybackEnd.StreamEndFor(CastCalriRiolicationChannel.PlaybackEndedReason.End_Of_Stream));
            Assert.Equal(PlayFeedbackType.StoppedUser, CastPlaybackEnd.StreamEndFor(CastCalriRiolicationChannel.PlaybackEndedReason.Stopped));
            Assert.Null(CastPlaybackEnd.StreamEndFor(CastCalriRiolicationChannel.PlaybackEndedReason.Error));
            Assert.Null(CastPlaybackEnd.StreamEndFor(CastCalriRiolicationChannel.PlaybackEndedReason.Interrupted));
        }
    }
}
