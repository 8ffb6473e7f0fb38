/*
 * Declares the broker's API contracts for playback zones and for the displays attached to them,
 * both marked ByRef from the remoting namespace. Zone exposes read-only playback state, permission
 * flags and settings, each setting paired with a Set method, plus transport commands and a Changed
 * event that passes the zone itself. ZoneDisplay keeps a list of automatic zones and one active
 * zone chosen through Activate and Deactivate. Its optional features sit behind Supports flags,
 * and it has its own Changed event. Many setters on both interfaces report their outcome through a
 * ResultCallback instead of a return value.
 */
using System;
using Base;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    public enum ZoneMode
    {
        Track,
        Channel,
        AudioInputTrack,
        AudioInputChannel
    }

    public enum ZoneState
    {
        Playing,
        Loading,
        Paused,
        Stopped
    }

    [ByRef]
    public interface Zone
    {
        // properties
        Sooid ZoneId { get; }
        SignalPath SignalPath { get; }
        DataList<Endpoint> Endpoints { get; }
        ZoneMode Mode { get; }
        ZoneState State { get; }
        int? SeekPosition { get; }
        DataList<int> WaveformData { get; }
        AudioInputMedia AudioInput { get; }
        ChannelMedia Channel { get; }
        TransportItem NowPlaying { get; }
        Queue Queue { get; }
        Swim Swim { get; }

        /// <summary>
        /// Each flag matches by name one of the transport methods Next, Skip, Previous, Pause, Play
        /// and Seek declared below.
        /// </summary>
        bool IsNextAllowed { get; }
        bool IsSkipAllowed { get; }
        bool IsPreviousAllowed { get; }
        bool IsPauseAllowed { get; }
        bool IsPlayAllowed { get; }
        bool IsSeekAllowed { get; }

        bool AutoSwim { get; }
        void SetAutoSwim(bool autoswim);

        /// <summary>
        /// Pairs with AutoSwimNow on the next line, apart from the AutoSwim setting.
        /// </summary>
        bool CanAutoSwimNow { get; }
        void AutoSwimNow();

        LoopMode Loop { get; }
        void SetLoop(LoopMode loop);
        void SetShuffle(bool shuffle);

        bool Shuffle { get; }

        int CrossFade { get; }

        VolumeLeveling VolumeLeveling { get; }
        double VolumeLevelingDefaultAdjustment { get; }
        double VolumeLevelingTargetLevel { get; }

        Guid? PrivateToMachineId { get; }
        string Name { get; }
        void SetName(string name);

        void SetCrossFade(int crossfade);
        void SetVolumeLeveling(VolumeLeveling volumeleveling);

        /// <summary>
        /// The Supports flags here and below match the setter that follows each one; nothing in the
        /// interface itself ties the two together.
        /// </summary>
        bool SupportsVolumeLevelingDefaultAdjustment { get; }
        void SetVolumeLevelingDefaultAdjustment(double adj);

        bool SupportsVolumeLevelingTargetLevel { get; }
        void SetVolumeLevelingTargetLevel(double adj);

        bool IsSleepTimerEnabled { get; }
        int SleepTimerDurationMinutes { get; }
        DateTime? SleepTimerExpiration { get; }
        bool SleepTimerPendingAtTrackEnd { get; }
        /// <summary>
        /// Both settings are nullable, so a caller can pass null for either one, and the outcome
        /// comes back through cb_result.
        /// </summary>
        void SetSleepTimer(bool? is_enabled, int? duration_minutes, ResultCallback cb_result);

        string IconKey { get; }
        void SetIconKey(string icon_key, ResultCallback cb_result);

        // methods
        void RemoveAll();
        void Clear(string mode);
        void Play();
        void PlayPause();
        void Pause();
        void Unpause();
        void Suspend();
        void Stop();
        void Next();
        void Skip();
        void Previous();
        /// <summary>
        /// Both seek methods take whole seconds, and because cb_done defaults to null a caller may
        /// leave it out.
        /// </summary>
        void Seek(int seconds, ResultCallback cb_done = null);
        void SeekRelative(int seconds, ResultCallback cb_done = null);

        bool CanUndo { get; }
        void Undo();

        // events
        event Action<Zone> Changed;
    }

    [ByRef]
    public interface ZoneDisplay
    {
        string Type { get; }
        string Name { get; }
        void SetName(string name, ResultCallback cb_result);

        DataList<Zone> AutomaticZones { get; }
        void AddAutomaticZone(Zone zone, ResultCallback cb_result);
        void RemoveAutomaticZone(Zone zone, ResultCallback cb_result);

        /// <summary>
        /// Set through Activate and cleared through Deactivate below.
        /// </summary>
        Zone ActiveZone { get; }

        bool SupportsIsEnabled { get; }
        bool IsEnabled { get; }
        void SetIsEnabled(bool val, ResultCallback cb_result);

        bool SupportsEnableLyrics { get; }
        bool EnableLyrics { get; }
        void SetEnableLyrics(bool val, ResultCallback cb_result);

        // methods
        void Activate(Zone zone, ResultCallback cb_result);
        void Deactivate(ResultCallback cb_result);
        Product Product { get; }

        // events
        event Action<ZoneDisplay> Changed;
    }
}
