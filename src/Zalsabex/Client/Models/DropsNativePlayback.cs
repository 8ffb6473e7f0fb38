using System;
using System.Collections.Generic;
using QuameRio.WebView;
using QuameRio.WebView.Integrations.DropsPlayer;
using Zalsabex.Broker.Api;
using Base;
using Zendazo;

namespace Zalsabex.Client.Models
{
  //
  // The native player: `DropsPlaybackState` decides; this object performs. It owns the
  // clip player, the heard-time ledger and the licensing sinks. Time comes in through
  // `TakeHeardMs`, facts through the `player`'s callbacks.
  //
  public sealed class DropsNativePlayback : IDisposable
  {
    public event Action Changed;

    readonly DropClipPlayer _player;
    // What happens to each clip becomes a licensing and engagement report. Injected
    // when given; otherwise the default sinks are used.
    readonly IDropsPlaybackSink[] _sinks;
    readonly IDropsZalsabexHere _zalsabexHere;
    bool _zalsabexWasPlayingHere;
    // What the system's output is doing, wherever a reader for it is present.
    readonly ISystemOutputReader _systemOutput;
    SystemOutputStatus? _systemOutputStatus;
    readonly Action<Action<bool>> _refetch;
    readonly CallingThread _cx;
    List<DropEssential> _drops = new List<DropEssential>();
    DateTime? _urlsExpire;
    /// <summary>
    /// Open, Next and Previous each reread the system output first, so a transition decides on the
    /// current reading and a changed reading repaints even when the state stays put.
    /// </summary>
    DropsPlaybackState _state;
    DropsPlay _started;

    public DropsPlaybackState State { get { return _state; } }
    public SystemOutputStatus SystemOutput { get { return _systemOutputStatus.GetValueOrDefault(); } }
    public bool SurfaceShown { get; set; } = true;
    public IReadOnlyList<DropEssential> Drops { get { return _drops; } }
    public DropEssential Current
    {
      get { return _state.Index >= 0 && _state.Index < _drops.Count ? _drops[_state.Index] : null; }
    }
    public long PositionMs { get { return _player.ClipPositionMs; } }
    public long LengthMs { get { return _player.ClipLengthMs; } }

    // The system took the output off the player.
    void OnSuspended(LocalAudioSuspension s)
    {
      var held = TakeHeard().Suspend(s);
      Log.WriteInfo("[Drops][player] the system took the output ({0}, auto-resume {1}): {2} -> {3}",
        s.Reason, s.AutoResume, _state.Phase, held.Phase);
      Hold(held);
    }

    // Zalsabex starting to play on this device holds the drop, the way the system
    // taking the output does; stopping never starts anything.
    void OnZalsabexHereChanged()
    {
      var here = _zalsabexHere.ZalsabexPlayingHere;
      // The drop reacts only to the edge where Zalsabex goes from not playing to playing; the
      // previous flag is updated first so the next change compares against the right value.
      bool rose = DropsPlaybackState.ZalsabexStarted(_zalsabexWasPlayingHere, here);
      _zalsabexWasPlayingHere = here;
      if (!rose) return;
      var held = TakeHeard().ZalsabexStartedHere();
      // When Zalsabex starts while the drop is already held, the state does not change, so nothing
      // is logged and nothing repaints.
      if (held == _state) return;
      Log.WriteInfo("[Drops][player] Zalsabex started playing on this device: the drop pauses ({0})", _state.Phase);
      Hold(held);
    }

    // A drop that starts while Zalsabex plays on this device pauses Zalsabex.
    void TakeOutput(DropsPlaybackState before)
    {
      if (!DropsPlaybackState.PausesZalsabexHere(before, _state, _zalsabexHere.ZalsabexPlayingHere)) return;
      Log.WriteInfo("[Drops][player] the drop starts while Zalsabex plays on this device: Zalsabex pauses");
      _zalsabexHere.PauseZalsabexHere();
    }

    // The system holds the audio: the player pauses where the machine says so.
    void Hold(DropsPlaybackState held)
    {
      if (held == _state) return;
      _state = held;
      if (held.Phase == DropsPlaybackPhase.Suspended || held.Phase == DropsPlaybackPhase.Loading) _player.Pause();
      Changed?.Invoke();
    }

    // The system's hold ended: a drop that was playing may play again.
    void OnSuspensionEnded(bool shouldResume)
    {
      var (next, effect) = _state.SuspensionEnded(shouldResume, SurfaceShown);
      if (next == _state) return;
      var wasState = _state;
      _state = next;
      if (effect.Kind == DropsPlaybackEffectKind.ResumeOutput) _player.Resume();
      TakeOutput(wasState);
      Changed?.Invoke();
    }

    // Changes of the system output are read again on the calling thread.
    void OnSystemOutputChanged()
    {
      // Change notifications may come from another thread, so the read and the state change it
      // causes run on the calling thread.
      _cx.Post(() => { if (ReadSystemOutput()) Changed?.Invoke(); });
    }

    // Whether a fresh read replaced the one held.
    bool Reread()
    {
      // Without a reader, false is returned and the status stays unset, so SystemOutput reports
      // the default status.
      return _systemOutput != null && ReadSystemOutput();
    }

    internal void RefreshSystemOutput()
    {
      if (Reread()) Changed?.Invoke();
    }

    bool ReadSystemOutput()
    {
      var status = SystemOutputRule.StatusOf(_systemOutput.Read());
      if (status == _systemOutputStatus) return false;
      _systemOutputStatus = status;
      Log.WriteInfo("[Drops] the system output is {0}", status);
      // Takes in heard time first, like every other external fact.
      var before = TakeHeard();
      var (next, effect) = before.SystemOutput(status, SurfaceShown);
      if (next == _state) return true;
      var wasState = _state;
      _state = next;
      Log.WriteInfo("[Drops][player] the system output is {0}: {1} -> {2}", status, wasState.Phase, next.Phase);
      // A pause and a resume can both be checked in one pass; which one applies depends on the
      // phase and effect the machine returns.
      if (next.Phase == DropsPlaybackPhase.Suspended || next.Phase == DropsPlaybackPhase.Loading) _player.Pause();
      if (effect.Kind == DropsPlaybackEffectKind.ResumeOutput) _player.Resume();
      TakeOutput(wasState);
      return true;
    }

    // Going to sleep pauses the drop, posted to the calling thread.
    void OnWillSleep()
    {
      _cx.Post(Pause);
    }

    // Foregrounding the surface resumes a paused drop.
    public void Resume()
    {
      var rediscovered = Reread();
      var next = _state.Resume();
      if (next == _state)
      {
        // No state edge, but a fresh system output reading still repaints.
        if (rediscovered) Changed?.Invoke();
        return;
      }
      var wasState = _state;
      _state = next;
      if (next.Phase == DropsPlaybackPhase.Playing)
      {
        _player.Resume();
        TakeOutput(wasState);
      }
      Changed?.Invoke();
    }

    /// <summary>
    /// Stop runs before the unsubscribing, so the finished report for the current play still
    /// reaches the sinks.
    /// </summary>
    public void Dispose()
    {
      Stop();
      _player.Loaded -= OnLoaded;
      _player.FirstAudio -= OnFirstAudio;
      _player.Failed -= OnFailed;
      _player.Suspended -= OnSuspended;
      _player.SuspensionEnded -= OnSuspensionEnded;
      SystemNotification.Instance.WillSleep -= OnWillSleep;
      _zalsabexHere.Changed -= OnZalsabexHereChanged;
      if (_systemOutput != null) _systemOutput.Changed -= OnSystemOutputChanged;
    }

    public DropsNativePlayback(DropClipPlayer player, Action<Action<bool>> refetch = null,
                              IDropsPlaybackSink licensing = null, IDropsZalsabexHere zalsabexHere = null,
                              ISystemOutputReader systemOutput = null)
    {
      _player = player;
      _refetch = refetch;
      // An injected sink replaces the default recording licensing sink and engagement sink.
      _sinks = licensing != null
        ? new[] { licensing }
        : new IDropsPlaybackSink[]
    {
      new RecordingLicensingSink(new DropsLicensingSink(new brooexposure_BROKERLibrary.DropsLicensingReporter())),
      new DropsEngagementSink(new brooexposure_BROKERLibrary.DropsEngagementStore()),
    };

      player.Loaded += OnLoaded;
      player.FirstAudio += OnFirstAudio;
      player.Failed += OnFailed;
      player.Suspended += OnSuspended;
      player.SuspensionEnded += OnSuspensionEnded;
      SystemNotification.Instance.WillSleep += OnWillSleep;
      _zalsabexHere = zalsabexHere ?? DropsZalsabexHere.ThisDevice;
      // The starting flag is captured before subscribing, so the first rising edge is measured
      // against what was true when the player was built.
      _zalsabexWasPlayingHere = _zalsabexHere.ZalsabexPlayingHere;
      _zalsabexHere.Changed += OnZalsabexHereChanged;
      // The device's own output, unless one was injected. Subscribed before the
      // first read, so a change in between is not lost.
      _systemOutput = systemOutput ?? LocalAudioAccess.SystemOutput;
      if (_systemOutput != null)
      {
        _systemOutput.Changed += OnSystemOutputChanged;
        ReadSystemOutput();
      }
    }

    // A new feed: playback stops and the list starts over closed.
    public void SetDrops(IEnumerable<DropEssential> drops, DateTime? urlsExpire)
    {
      Stop();
      _drops = drops == null ? new List<DropEssential>() : new List<DropEssential>(drops);
      _urlsExpire = urlsExpire;
      // Generation and Silent carry over from the previous state; keeping Generation means a load
      // still in flight from the old feed cannot match the new one.
      _state = DropsPlaybackState.Closed(_drops.Count) with { Generation = _state.Generation, Silent = _state.Silent };
      Changed?.Invoke();
    }

    // An already-open feed gets a new list; the state machine decides what the
    // current item keeps.
    public void Repopulate(IReadOnlyList<DropEssential> drops, DateTime? urlsExpire,
                           Func<DropEssential, string> key)
    {
      var (state, items) = _state.Repopulated(_drops, drops ?? Array.Empty<DropEssential>(), key);
      _drops = items;
      _urlsExpire = urlsExpire;
      _state = state;
      Changed?.Invoke();
    }

    // Heard time up to this instant belongs to the item being left, then the
    // machine's verdict decides what plays.
    public void Open(int index) { var reread = Reread(); Apply(TakeHeard().Open(index), "ended", reread: reread); }
    public void Next() { var reread = Reread(); Apply(TakeHeard().Next(), "ended", reread: reread); }
    public void Previous() { var reread = Reread(); Apply(TakeHeard().Previous(), "ended", reread: reread); }
    public void Stop() { Apply(TakeHeard().Stop(), "ended"); }

    public void Pause()
    {
      var next = TakeHeard().Pause();
      if (next == _state) return;
      _state = next;
      _player.Pause();
      Changed?.Invoke();
    }

    DropsPlaybackState TakeHeard()
    {
      // Heard time is drained from the player and folded into the state on every call, so each
      // milliseconds interval is counted once and goes to whichever item was current when it was
      // drained.
      return _state = _state.Heard(_player.TakeHeardMs());
    }

    // The file is loaded; whether it plays is the machine's verdict. `generation`
    // keeps a load that lost a race from reaching a clip that has moved on.
    void OnLoaded(int generation)
    {
      var next = _state.Loaded(generation);
      if (next == _state) return;
      _state = next;
      if (next.Phase == DropsPlaybackPhase.Suspended || next.Phase == DropsPlaybackPhase.Loading)
      {
        _player.Pause();
        // Nothing was heard yet: the time gathered so far is dropped.
        TakeHeard();
      }
      Changed?.Invoke();
    }

    void OnFirstAudio(int generation)
    {
      var (next, effect) = _state.FirstAudio(generation);
      if (next == _state) return;
      _state = next;
      Run(effect, null);
      Changed?.Invoke();
    }

    // The phase is the machine's; the reason is ours.
    void OnFailed(int generation, string why)
    {
      var (next, effect) = TakeHeard().Failed(generation);
      if (next == _state) return;
      _state = next;
      Run(effect, "failed: " + why);
      Changed?.Invoke();
    }

    void Apply((DropsPlaybackState State, DropsPlaybackEffect Play, DropsPlaybackEffect Stop) t, string why, bool reread = false)
    {
      if (t.State == _state)
      {
        // No state edge, but a fresh system output reading still repaints.
        if (reread) Changed?.Invoke();
        return;
      }
      var was = _state;
      // Leaving yields the index of an item to drop from the list, or a negative value when none
      // goes; the removal happens before the new state is stored.
      int removed = _state.Leaving(t.State);
      if (removed >= 0) _drops.RemoveAt(removed);
      _state = t.State;
      // The play effect runs before the stop effect, so a finished report sent during a switch
      // still sees the previous _started until ReportFinished clears it.
      Run(t.Play, why);
      Run(t.Stop, why);
      // TakeOutput compares against the state held before this edge, so Zalsabex is paused only on
      // the step where the drop starts, not again on later updates.
      TakeOutput(was);
      Changed?.Invoke();
    }

    // An effect is one call, one act.
    void Run(DropsPlaybackEffect effect, string why)
    {
      switch (effect.Kind)
      {
        case DropsPlaybackEffectKind.ReportStarted:
          // _started holds the play so its end report can pair with it; Play logs a drop that has
          // no variant but still starts it.
          _started = Play(_drops[effect.Index]);
          foreach (var s in _sinks) s.PlaybackStarted(_started);
          break;
        case DropsPlaybackEffectKind.ReportEnded:
          // `why` says why the play ended; the played milliseconds and the clip length travel too.
          foreach (var s in _sinks) s.PlaybackEnded(_started, effect.PlayedMs, _player.ClipLengthMs, why);
          // One end per started play.
          _started = null;
          break;
        case DropsPlaybackEffectKind.Load:
          Load(effect.Generation);
          break;
        case DropsPlaybackEffectKind.StopOutput:
          _player.Stop();
          break;
      }
    }

    void Load(int generation)
    {
      _player.Stop();
      var drop = _drops[_state.Index];
      // When the clip URLs have expired, the feed is fetched again first. The
      // delegate carries whether the refetch landed.
      if (_refetch != null && DropsClipSource.NeedsRefresh(drop.ClipM4aUrl, _urlsExpire, DateTime.UtcNow))
      {
        _refetch(landed =>
        {
          // The refetch answers asynchronously; if the generation changed in the meantime (another
          // clip opened, or the feed closed), the answer is dropped rather than loading a clip
          // that has moved on.
          if (generation != _state.Generation) return; // moved on, or closed
          if (!landed) { OnFailed(generation, "the clip URLs expired and could not be fetched again"); return; }
          LoadNow(generation);
        });
        return;
      }
      LoadNow(generation);
    }

    void LoadNow(int generation)
    {
      var drop = _drops[_state.Index];
      // Pick returns null when the device can play none of the clip's sources, and that outcome is
      // turned into a failure for the same generation.
      var src = DropsClipSource.Pick(drop.ClipM4aUrl, _player.CanPlay);
      if (src == null)
      {
        Log.WriteInfo("[Drops][player] {0} has no clip this device plays", drop.DropId);
        OnFailed(generation, "no clip this device plays");
        return;
      }
      _player.Load(generation, src);
    }

    // The play a drop starts, with its playback variant; a drop without one is
    // logged as not reportable.
    static DropsPlay Play(DropEssential e)
    {
      var entry = new DropsFeedEntry(e.DropId, e.Collection, e.DropTrackId, e.ZalsabexTrackId, e.CollectionStated);
      var variant = DropsPlaybackVariants.Resolve(new EquatableArray<DropsFeedEntry>(new[] { entry }), e.DropId);
      if (variant == null) Log.WriteWarning("[Drops][player] {0} not reportable: it has no playback variant", e.DropId);
      return new DropsPlay(e.DropId, e.ZalsabexTrackId, variant);
    }
  }
}
