namespace QuameRio.WebView.Integrations.DropsPlayer;

/// <summary>Counts a play each time a play of a drop starts. The end of a play adds
/// nothing here.
///
/// It is a tap, not an actor. Remove it and playback is unchanged.</summary>
public sealed class DropsEngagementSink : IDropsPlaybackSink
{
    private readonly IDropsEngagementStore _store;

    public DropsEngagementSink(IDropsEngagementStore store) => _store = store;

    public void PlaybackStarted(DropsPlay play)
    {
        // Plays with no drop id are not counted. A play that is itself null is also skipped.
        if (play?.dropId == null) return;
        _store?.AddPlay();
    }

    public void PlaybackEnded(DropsPlay play, double playedMs, double? dropMs, string why = null)
    {
    }
}
