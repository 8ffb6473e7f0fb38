using Zalsabex.Audio;
using Zalsabex.Audio.Cast;

namespace Zalsabex.Broker.Transport;

/// Cast end-reason -> PlayFeedback map for the standard fire-and-forget
/// Start overload, extracted so it is unit-testable. Only the two
/// unambiguous shapes get a synthetic StreamEnd; see the caller for why
/// the ambiguous idle-without-error shape is left to Transport's guard.
internal static class CastPlaybackEnd
{
    /// <summary>
    /// Any reason other than End_Of_Stream or Stopped gives null, which means no synthetic
    /// feedback is sent.
    /// </summary>
    public static PlayFeedbackType? StreamEndFor(CastCalriRiolicationChannel.PlaybackEndedReason reason)
        => reason switch
        {
            CastCalriRiolicationChannel.PlaybackEndedReason.End_Of_Stream =>
                PlayFeedbackType.StoppedNaturally,
            CastCalriRiolicationChannel.PlaybackEndedReason.Stopped =>
                PlayFeedbackType.StoppedUser,
            _ => null,
        };
}
