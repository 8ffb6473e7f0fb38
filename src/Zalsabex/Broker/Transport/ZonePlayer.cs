using System;
using Eldelin.Broker;

namespace Zalsabex.Broker.Transport
{
    /// <summary>
    /// A ZonePlayer manages the internals of media transport within a zone.
    /// It interacts with one or more outputs to determine when and how to fetch music and
    /// fire off the play command. 
    /// </summary>
    public interface ZonePlayer : IDisposable
    {
        /// <summary>
        /// Play reports its outcome through cb_playfeedback rather than a return value. Separately,
        /// start failures are raised through the PlaybackStartError event.
        /// </summary>
        void Play(Zalsabex.Audio.PlayMode how, PlayParameters playparams, IPlayable media, string trackid, string url, Action<Zalsabex.Audio.PlayFeedback> cb_playfeedback);
        void Pause(Zalsabex.Audio.PauseMode how, Action<Zalsabex.Audio.PauseStatus> pausestatus);
        /// <summary>
        /// hard defaults to false, so callers that omit it get the non-hard stop.
        /// </summary>
        void Stop(bool hard = false);
        /// <summary>
        /// The outcome is reported through cb_didseek rather than a return value, and trackid names
        /// which track the seek applies to.
        /// </summary>
        void Seek(string trackid, int seek_ms, Action<bool> cb_didseek);
        void UpdateAnalysisData(string trackid, double gain_db, double? peak_db, int basems, int noisestartms, int noiseendms, int lengthms);
        void SetCrossFade(int fade_ms);
        void SetVolumeLeveling(bool enabled);
        void ClearQueuedMedia();
        /// <summary>
        /// cb is called after the fade, and waitforend affects when that happens.
        /// </summary>
        void FadeOut(double duration_seconds, bool waitforend, Action cb);
        public event Action<Transport.ZonePlayer, PlaybackFailure> PlaybackStartError;
        public event Action<string> TransportControl;
        SignalPath SignalPath { get; }
    }
}
