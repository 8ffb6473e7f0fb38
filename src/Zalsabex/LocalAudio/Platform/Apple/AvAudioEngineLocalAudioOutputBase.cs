using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using AudioToolbox;

using AudioUnit;

using AVFoundation;

using Foundation;

namespace Zalsabex.LocalAudio.Platform.Apple;

/// <summary>
/// Gapless looping over AVAudioEngine: the intro once, then the loop head to tail by itself.
/// </summary>
public abstract class AvAudioEngineLocalAudioOutputBase : ILocalAudioOutput, IDisposable
{
    // Every read and write of the state below happens under this lock, on the caller's thread, the notifications'
    // and the tap's.
    private readonly object _lock = new();

    private AVAudioEngine? _engine;
    private AVAudioPlayerNode? _node;
    private AVAudioMixerNode? _gain;
    private AUParameter? _gainVolume;

    // The block the mixer's output volume ramps through, fetched from the node once per engine.
    private AUScheduleParameterBlock? _gainRamp;
    private NSObject? _configObserver;

    // The format the buffers are built and scheduled in.
    private AVAudioFormat? _format;
    private AVAudioPcmBuffer? _intro;
    private AVAudioPcmBuffer? _loop;
    private long _framesBeforeRestart;
    private long _nodeFrames;
    private long _framesAtPause;

    // 1 until the tap has heard the first audio of the room, then 0.
    private int _awaitingAudio;
    private bool _tapped;
    private bool _paused;
    private bool _interrupted;
    private bool _background;
    private long _appStateSeqTaken;
    private System.Action<LocalAudioSuspension>? _suspended;
    private LocalAudioKeeping _keep;

    public bool IsSupported => true;

    private bool TakeAppState()
    {
        bool outbound = _background;
        _background = false;
        _appStateSeqTaken = 0;
        return outbound;
    }

    // 0.0–1.0; ramped while the engine runs, set directly otherwise.
    public float Volume
    {
        get { lock (_lock) { return _volume; } }
        set
        {
            lock (_lock)
            {
                float clamped = LocalAudioGain.Clamped(value);
                if (clamped == _volume) { return; }
                _volume = clamped;
                RampGain();
            }
        }
    }
    private float _volume = 1f;

    public event System.Action<string>? Failed;

    public event System.Action? FirstAudio;

    public event System.Action<LocalAudioSuspension>? Suspended
    {
        add { lock (_lock) { _suspended += value; } }
        remove { lock (_lock) { _suspended -= value; } }
    }

    public event System.Action<bool>? SuspensionEnded;

    // The frames heard of the current room; once nothing plays, what the keeper recorded at the last failure.
    public long PlayedFrames
    {
        get
        {
            lock (_lock)
            {
                // With no loop, the keeper's record of the last failure stands in for the
                // position.
                if (_loop is null) { return _keep.FailedFrames; }
                return _paused ? _framesAtPause : Heard();
            }
        }
    }

    public void Play(LocalAudioFormat format, float[]? introSamples, float[] loopSamples)
    {
        if (!LocalAudioFrames.CanLoop(format, loopSamples))
        {
            lock (_lock) { Drop(); _keep.Failed(0); }
            Failed?.Invoke("nothing to loop");
            return;
        }
        string? failure = null;
        LocalAudioSuspension? asked = null;
        lock (_lock)
        {
            // The decision is the keeper’s; this class only carries it out on the engine.
            LocalAudioClipStart started = _keep.Play(format);
            _keep.FocusHeld();

            // A fresh room starts with the background flag cleared.
            TakeAppState();

            // A running, unflagged engine is kept over a swap: the node is re-fed and the loop restarts at its head.
            // Otherwise the engine is torn down and built again.
            bool swap = started.Swap && _engine is not null && _node is not null && _engine.Running
                && !_interrupted && !_background;
            if (!swap)
            {
                TearDown();
                // The new format is needed before the buffers below are built; a swap keeps the
                // old one.
                _format = new AVAudioFormat((double)format.SampleRate, (uint)format.Channels);
            }
            // The interleaved samples are written once into planar buffers in the room's format.
            _intro = introSamples is { Length: > 0 } intro ? Planar(_format!, intro) : null;
            _loop = Planar(_format!, loopSamples);
            _framesBeforeRestart = 0;
            _paused = false;
            // Set until the tap hears the first audio.
            _awaitingAudio = 1;
            if (swap)
            {
                // The node is stopped before rescheduling so the old room's buffers do not play
                // ahead of the new ones.
                _node!.Stop();
                _nodeFrames = 0;
                Tap();
                Schedule(0);
                _node.Play();
            }
            else
            {
                failure = Start(0);
                if (failure is null) { _keep.Opened(format); }
                else { Drop(); }
            }

            // Started but held paused, backgrounded or interrupted: reported as a suspension.
            if (failure is null && _paused)
            {
                asked = new LocalAudioSuspension(_background ? LocalAudioSuspensionReason.Background : LocalAudioSuspensionReason.Interruption, false);
            }
        }

        // Raised outside the lock, since a listener may call back into this class.
        if (failure is not null) { Failed?.Invoke(failure); return; }
        if (asked is { } declared) { RaiseSuspended(declared); }
    }

    public void Pause()
    {
        lock (_lock) { PauseNode(); }
    }

    public void Resume()
    {
        string? failure = null;

        // Set when the engine cannot start again because an interruption still holds it.
        bool interrupted = false;

        // Set when the app went to the background since the pause; declared to the listener below, never inside the
        // lock.
        bool outbound = false;
        lock (_lock)
        {
            // Nothing to resume without a graph or without a pause.
            if (_node is null || !_paused) { return; }
            // A background entered since the pause keeps the engine stopped; the flag is cleared
            // as it is taken.
            if (TakeAppState())
            {
                // Backgrounded: the engine stays stopped and the listener is told.
                _engine?.Stop();
                outbound = true;
            }
            else
            {
                // The engine has to be running before the node is played.
                if (!_engine!.Running)
                {
                    _engine.Prepare();
                    if (_engine.StartAndReturnError(out NSError? error)) { _interrupted = false; }
                    else
                    {
                        failure = "the audio engine did not start again: " + error?.LocalizedDescription;
                        interrupted = _interrupted;
                    }
                }
                if (failure is null) { _node.Play(); _paused = false; }
                else if (!interrupted) { Drop(); }
            }
        }

        // Listeners never run under the lock.
        if (outbound) { RaiseSuspended(new LocalAudioSuspension(LocalAudioSuspensionReason.Background, false)); return; }
        if (interrupted) { RaiseSuspended(new LocalAudioSuspension(LocalAudioSuspensionReason.Interruption, true)); return; }
        if (failure is not null) { Failed?.Invoke(failure); }
    }

    public void Stop()
    {
        int generation;
        lock (_lock)
        {
            Untap();
            _node?.Stop();
            _nodeFrames = 0;
            _intro = null;
            _loop = null;
            _framesBeforeRestart = 0;
            _awaitingAudio = 0;
            _paused = false;
            generation = _keep.Stop();
        }

        // Released after a grace of two seconds rather than at once, unless the keeper has moved on.
        Task.Delay(2000).ContinueWith(_ => { lock (_lock) { if (!_keep.Idle(generation)) { return; } Release(); _keep.FocusLost(); } });
    }

    // Ends playback on a failure: hands the heard position to the keeper and releases at once, without Stop's grace.
    private void Drop()
    {
        // The heard position is read before Release clears the loop and the node.
        long heard = _loop is null ? 0 : (_paused ? _framesAtPause : Heard());
        _awaitingAudio = 0;

        _keep.LetGo();
        _keep.Failed(heard);
        Release();
        _keep.FocusLost();
    }

    // Tears the engine down and forgets the room. Runs under the lock.
    private void Release()
    {
        _keep.Closed();
        TearDown();
        _intro = null;
        _loop = null;
        _format = null;
        _framesBeforeRestart = 0;
        _paused = false;
    }

    private void InterruptionBegan(bool wasSuspended)
    {
        lock (_lock)
        {
            _interrupted = true;
            PauseNode();
            _engine?.Stop();
            // Without a loop there is no playback to report as suspended.
            if (_loop is null) { return; }
        }
        RaiseSuspended(new LocalAudioSuspension(LocalAudioSuspensionReason.Interruption, !wasSuspended));
    }

    private void InterruptionEnded(bool shouldResume)
    {
        lock (_lock)
        {
            _interrupted = false;
            if (_loop is null) { return; }
        }
        SuspensionEnded?.Invoke(shouldResume);
    }

    // The output route went away under the engine: the graph is rebuilt paused at the heard frame.
    private void RouteLost()
    {
        string? failure = null;
        lock (_lock)
        {
            if (_loop is null) { return; }
            // Only a graph that was playing is rebuilt; one already paused keeps its state.
            if (PauseNode()) { failure = Rebuild(); }
            if (failure is not null) { Drop(); }
        }
        if (failure is not null) { Failed?.Invoke(failure); }
        else { RaiseSuspended(new LocalAudioSuspension(LocalAudioSuspensionReason.Route, false)); }
    }

    // The platform services under us were reset: the resources the engine held are gone – rebuilt here while the room
    // is ours, or the playback ended.
    private void ServicesReset()
    {
        string? failure = null;
        lock (_lock)
        {
            if (_loop is null) { return; }
            PauseNode();
            failure = Rebuild();
            if (failure is not null) { Drop(); }
        }
        if (failure is not null) { Failed?.Invoke(failure); }
        else { RaiseSuspended(new LocalAudioSuspension(LocalAudioSuspensionReason.ServicesReset, false)); }
    }

    private void EnteredForeground(long seq)
    {
        // Only notices later than the last taken state count, so one that arrives after a new room
        // started does not change the flag.
        lock (_lock) { if (seq > _appStateSeqTaken) { _background = false; } }
    }

    private void EnteredBackground(long seq)
    {
        lock (_lock)
        {
            // Older notices are ignored, as in EnteredForeground.
            if (seq <= _appStateSeqTaken) { return; }
            _background = true;
            PauseNode();
            _engine?.Stop();
            if (_loop is null) { return; }
        }
        RaiseSuspended(new LocalAudioSuspension(LocalAudioSuspensionReason.Background, false));
    }

    private void OutputClaimed()
    {
        lock (_lock) { if (_loop is null) { return; } }
        RaiseSuspended(new LocalAudioSuspension(LocalAudioSuspensionReason.Terminated, false));
    }

    private void RaiseSuspended(LocalAudioSuspension s)
    {
        System.Action<LocalAudioSuspension>? raise;
        lock (_lock) { raise = _suspended; }
        raise?.Invoke(s);
    }

    private bool PauseNode()
    {
        if (_node is null || _paused) { return false; }
        _framesAtPause = Heard();
        _node.Pause();
        _paused = true;
        return true;
    }

    // Builds the engine and graph, schedules from the given frame and starts.
    // Returns the failure rather than raising it: the caller raises it outside the lock.
    private string? Start(long fromFrame)
    {
        _engine = new AVAudioEngine();
        _node = new AVAudioPlayerNode();
        _gain = new AVAudioMixerNode();
        _nodeFrames = 0;
        _engine.AttachNode(_node);
        _engine.AttachNode(_gain);
        _engine.Connect(_node, _gain, _format);
        _engine.Connect(_gain, _engine.MainMixerNode, _format);

        // The level is set on this mixer; its volume parameter and schedule block serve the ramp.
        _gain.OutputVolume = _volume;
        _gainVolume = _gain.AUAudioUnit?.ParameterTree?.GetParameter(0, (uint)AudioUnitScopeType.Output, 0);
        _gainRamp = _gain.AUAudioUnit?.ScheduleParameterBlock;
        // The tap goes on only while the first audio is still awaited.
        if (_awaitingAudio == 1) { Tap(); }
        Schedule(fromFrame);
        _engine.Prepare();

        // Backgrounded: the engine is left unstarted and held paused.
        if (_background) { HoldUnstarted(); }
        else if (_engine.StartAndReturnError(out NSError? error)) { _interrupted = false; }
        else if (_interrupted)
        {
            // Still interrupted: held paused rather than failed.
            HoldUnstarted();
        }
        else
        {
            // A start that fails outright is torn down here; the caller drops the room.
            TearDown();
            return "the audio engine did not start: " + error?.LocalizedDescription;
        }
        _configObserver = NSNotificationCenter.DefaultCenter.AddObserver(AVAudioEngine.ConfigurationChangeNotification,
            _ => Restart(), _engine);
        // A held engine leaves the node unplayed until Resume.
        if (!_paused) { _node.Play(); }
        return null;
    }

    // Schedules the rest of the intro or of the loop from the given frame, then the loop repeating by itself.
    private void Schedule(long fromFrame)
    {
        int pre = _intro is null ? 0 : (int)_intro.FrameLength;
        // Splits the start frame into a position in the intro or in the loop, so playback resumes
        // where it was heard.
        LocalAudioLoop.Position(fromFrame, pre, (int)_loop!.FrameLength, out bool inIntro, out int offset);

        // The rest of the intro, or the rest of the loop's current pass, plays once before the
        // whole loop repeats.
        if (inIntro) { _node!.ScheduleBuffer(From(_intro!, offset), null, default, null); }
        else if (offset > 0) { _node!.ScheduleBuffer(From(_loop!, offset), null, default, null); }
        _node!.ScheduleBuffer(_loop!, null, AVAudioPlayerNodeBufferOptions.Loops, null);
    }

    // An engine left unstarted counts as paused at the frame it would have started from.
    private void HoldUnstarted()
    {
        // Only the frame is set here; a pause already in place keeps its own frame.
        if (!_paused) { _framesAtPause = _framesBeforeRestart; }
        _paused = true;
    }

    // On the engine's configuration change: rebuilds the graph from the heard frame; a failure ends the playback.
    private void Restart()
    {
        string? failure;
        LocalAudioSuspension? asked = null;
        lock (_lock)
        {
            if (_engine is null || _loop is null) { return; }
            bool wasPlaying = !_paused;
            failure = Rebuild();
            if (failure is not null) { Drop(); }
            else if (wasPlaying && _paused)
            {
                // Playing before, held paused now: reported as a suspension.
                asked = new LocalAudioSuspension(_background ? LocalAudioSuspensionReason.Background : LocalAudioSuspensionReason.Interruption, false);
            }
        }
        if (failure is not null) { Failed?.Invoke(failure); }
        else if (asked is { } declared) { RaiseSuspended(declared); }
    }

    // Rebuilds the engine and graph from the frame heard so far.
    private string? Rebuild()
    {
        // The heard frame is banked before TearDown sets the node's count to zero.
        _framesBeforeRestart = _paused ? _framesAtPause : Heard();
        TearDown();
        // A rebuild clears the background flag, so the new engine tries to start.
        TakeAppState();
        return Start(_framesBeforeRestart);
    }

    // The frames heard over every engine and graph of this room: each one after the first resumes at the frame the
    // previous one stopped.
    private long Heard()
    {
        long nodeFrames = NodeFrames();
        return _framesBeforeRestart + nodeFrames;
    }

    private long NodeFrames()
    {
        var node = _node;
        var rendered = node?.LastRenderTime;
        if (node is null || rendered is null || !rendered.SampleTimeValid) { return _nodeFrames; }
        var played = node.GetPlayerTimeFromNodeTime(rendered);
        if (played is null) { return _nodeFrames; }
        long fresh = Math.Max(played.SampleTime, 0);

        // The player's sample time went back: what it had counted so far is banked first.
        if (fresh < _nodeFrames) { _framesBeforeRestart += _nodeFrames; }
        return _nodeFrames = fresh;
    }

    // Installed once per engine: the first audio heard through the mixer raises FirstAudio.
    private void Tap()
    {
        if (_tapped || _gain is null) { return; }
        var gain = _gain;
        gain.InstallTapOnBus(0, 1024, null, (_, _) => Tapped(gain));
        _tapped = true;
    }

    private void Untap()
    {
        if (!_tapped) { return; }
        _gain?.RemoveTapOnBus(0);
        _tapped = false;
    }

    // Off the engine’s tap: it runs during render, so it never waits for the lock, and the notification and the
    // tap's removal are queued off the render thread.
    private void Tapped(AVAudioMixerNode gain)
    {
        // The render thread never blocks: if the lock is busy it tries again on the next buffer.
        if (Volatile.Read(ref _awaitingAudio) == 0 || !Monitor.TryEnter(_lock)) { return; }
        AVAudioPcmBuffer? loop;
        bool heardAudio;
        try
        {
            loop = _loop;
            // Heard above zero means frames actually reached the mixer, not just a running engine.
            heardAudio = _awaitingAudio == 1 && loop is not null && !_paused && Heard() > 0;
            if (heardAudio) { _awaitingAudio = 0; }
        }
        finally { Monitor.Exit(_lock); }
        if (!heardAudio) { return; }
        ThreadPool.QueueUserWorkItem(_ =>
        {
            bool still;
            lock (_lock)
            {
                // Only the tap of this same graph is removed.
                if (ReferenceEquals(_gain, gain) && _awaitingAudio == 0) { Untap(); }
                // FirstAudio fires only if the same room is still loaded; a swap since the tap
                // stops it.
                still = ReferenceEquals(_loop, loop);
            }
            if (still) { FirstAudio?.Invoke(); }
        });
    }

    // Stops the engine and disposes of the graph.
    private void TearDown()
    {
        if (_configObserver is not null)
        {
            NSNotificationCenter.DefaultCenter.RemoveObserver(_configObserver);
            _configObserver = null;
        }
        // The tap comes off before the mixer it sits on is disposed.
        Untap();
        _node?.Stop();
        _engine?.Stop();
        // The node stops before the engine and both stop before disposal.
        _node?.Dispose();
        _gain?.Dispose();
        _engine?.Dispose();
        _node = null;
        _gain = null;
        _gainVolume = null;
        _gainRamp = null;
        _engine = null;
        _nodeFrames = 0;
    }

    // Ramps the mixer's volume while the engine runs; sets it directly otherwise.
    private void RampGain()
    {
        if (_gain is null) { return; }
        // A ramp needs a running engine; stopped, the level is set directly and taken up by the
        // next start.
        if (_engine!.Running && _gainRamp is not null && _gainVolume is not null && _format is not null)
        {
            var ramp = _gainRamp;
            var address = _gainVolume.Address;
            // RampFrames is derived from the sample rate, so the ramp takes the same time at any
            // rate.
            LocalAudioRamp.Schedule((long)AUEventSampleTime.Immediate, LocalAudioRamp.RampFrames((int)_format.SampleRate), _volume,
                (time, frames, value) => ramp((AUEventSampleTime)time, frames, address, value));
        }
        else { _gain.OutputVolume = _volume; }
    }

    public void Dispose()
    {
        lock (_lock) { Drop(); }
    }

    // A copy with the first offset frames skipped, or the buffer itself where nothing is cut.
    private static AVAudioPcmBuffer From(AVAudioPcmBuffer buffer, int offset)
    {
        if (offset == 0) { return buffer; }
        int channels = (int)buffer.Format.ChannelCount;
        int rest = (int)buffer.FrameLength - offset;
        // A fresh buffer of the remaining frames: offset 100 of 1000 copies 900 per channel.
        var view = new AVAudioPcmBuffer(buffer.Format, (uint)rest) { FrameLength = (uint)rest };
        var frame = new float[rest];
        for (int channel = 0; channel < channels; channel++)
        {
            Marshal.Copy(Marshal.ReadIntPtr(buffer.FloatChannelData, channel * IntPtr.Size) + offset * sizeof(float), frame, 0, rest);
            Marshal.Copy(frame, 0, Marshal.ReadIntPtr(view.FloatChannelData, channel * IntPtr.Size), rest);
        }
        return view;
    }

    // One planar buffer with the interleaved samples written once per channel.
    private static AVAudioPcmBuffer Planar(AVAudioFormat format, float[] interleaved)
    {
        int channels = (int)format.ChannelCount;
        // A trailing partial frame is dropped: 7 stereo samples make 3 frames.
        int frames = interleaved.Length / channels;
        var buffer = new AVAudioPcmBuffer(format, (uint)frames) { FrameLength = (uint)frames };
        var frame = new float[frames];
        nint data = buffer.FloatChannelData;
        for (int channel = 0; channel < channels; channel++)
        {
            for (int index = 0; index < frames; index++)
            { frame[index] = interleaved[index * channels + channel]; }
            Marshal.Copy(frame, 0, Marshal.ReadIntPtr(data, channel * IntPtr.Size), frames);
        }
        return buffer;
    }
}
