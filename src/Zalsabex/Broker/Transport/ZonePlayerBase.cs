/*
 * Runs audio playback for a zone made of one or more endpoints. It opens tracks, prepares each
 * track's stream chain (rate conversion, MQA handling, DSD and float promotion, crossfade and
 * volume leveling), and feeds the output through a pull-based ZonePlayerStream whose reads land in
 * ReadImp. Public calls such as Play, Pause, Seek and Stop are posted onto a private context,
 * while signal-path updates go out on the transport calling thread. Because ReadImp runs ahead of
 * what is heard, its feedback, track advances and clipping reports are queued as pending events
 * stamped with a stream time, and OnStreamTime dispatches each one when the output reaches that
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Zalsabex.Audio;
using Zalsabex.Concurrency;
using Eldelin;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Media;
using Eldelin.Broker;
using PlayFeedback = Zalsabex.Audio.PlayFeedback;

namespace Zalsabex.Broker.Transport {
    /// <summary>
    /// Subclasses supply EndStream, PauseStream and UnpauseStream, and normally override Prepare
    /// and StartStream to attach the ZonePlayerStream to real devices. GetDefaultEndpointStream is
    /// available to help with that.
    /// </summary>
    public abstract class ZonePlayerBase : ZonePlayer, IDisposable {
        /// <summary>
        /// Private context where Play, Pause, Seek, Stop and pending-event dispatch run. It is
        /// started in the constructor and stopped in Dispose, and both Post overloads route work
        /// onto it.
        /// </summary>
        readonly ThreadPoolSynchronizationContext _cx=new ThreadPoolSynchronizationContext();

        abstract protected void EndStream();
        abstract protected void PauseStream();
        abstract protected void UnpauseStream();

        /// <summary>
        /// Each call evaluates LogTag, so every trace line carries the tags of all endpoints in the
        /// zone.
        /// </summary>
        void WriteTrace(string s) { Eldelin.Debug.WriteInfo("[" + LogTag + "] [zoneplayer] " + s); }
        void WriteTrace(string s, params object[] args) { Eldelin.Debug.WriteInfo("[" + LogTag + "] [zoneplayer] " + String.Format(s, args)); }

        internal string LogTag {
            get {
                try {
                    // Joining with " + " makes a grouped zone list every endpoint. Any exception
                    // while reading the tags yields a fixed marker instead, so logging itself
                    // cannot throw.
                    return String.Join(" + ", _endpoints.Select(x => x.LogTag));
                }
                catch {
                    return "ERROR_GETTING_TAG"; //note that this should never happen
                }
            }
        }

        /// <summary>
        /// Shared broker state, used in _Open to hand to new tracks and to push content formats to
        /// the library.
        /// </summary>
        internal readonly State _state;

        /// <summary>
        /// Taken from the first endpoint in the constructor and exposed as the zone's SignalPath;
        /// Pause and _EndStream clear clipping on it.
        /// </summary>
        protected readonly SignalPath _signalpath;
        
        //you'll notice that we don't kill threads for zones (usually) until we're completely
        //done with the zone. this means that all of these contexts see the same message pump.
        //it sounds counter-intuitive but is actually what we want for simplicity/performance
        //all INTERNAL events are processed from our _cx. we'll grab a _transportcx for any
        //external (mostly audiodevice?) events and kick them over to our _cx before processing. this
        //is to avoid blocking the external object (or worse deadlocking)

        //  _transportcx -- un-grouped devices will share the same thread, and we'll run external events from those devices on it
        //                  calls like Play/Pause/Seek are invoked on it.
        //  _cx          -- most internal handling (PendingEvent handling is located here)
        //                  most internal transitions callbacks, notifications etc
        
        protected readonly Zalsabex.CallingThread _transportcx=CallingThread.Current;
        /// <summary>
        /// Guards the track slots, the pending-event list, the stream and its env, and the fadeout
        /// fields. These are touched from _cx, the transport thread and the thread that pulls audio
        /// through ReadImp.
        /// </summary>
        protected object _lock=new object();
        /// <summary>
        /// Root env for this player. Each started stream gets its own sub-env, and the resampler
        /// and wrapper streams built in _EnsurePrepared are created on this root env.
        /// </summary>
        protected AudioEnv _env=new AudioEnv(null, "zoneplayer");
        /// <summary>
        /// Sub-env of the running stream. It is created in _StartStream and disposed in _EndStream
        /// after the stream itself.
        /// </summary>
        protected AudioEnv _stream_env; //protected by _lock
        protected bool _isdisposed;
        
        /// <summary>
        /// Zero disables crossfade. A non-zero value makes _EnsurePrepared promote tracks to float
        /// and apply leveling per track, and it enables the crossfade window in ReadImp.
        /// </summary>
        protected int _crossfade_ms;
        bool _volume_leveling;

        /// <summary>
        /// Incremented by every seek request; _ThrottleSeeks compares its captured value against
        /// this later to tell whether another seek arrived in between.
        /// </summary>
        int _lastseek;

        /// <summary>
        /// Generation counters. The async callbacks in _Play and _Queue compare their captured
        /// value with the current one to detect that a newer play, queue or clear superseded them.
        /// Starting at -1 makes the first increment yield 0.
        /// </summary>
        int _lastadd=-1;
        int _lastplay=-1;
        int _lastclearqueuedmedia=-1;

        /// <summary>
        /// Set when a pause arrives while nothing is playing, so that the next _Play starts paused
        /// instead of playing.
        /// </summary>
        bool _pause_pending;
        /// <summary>
        /// Set when the queued track is cleared or refused after read-ahead already moved past the
        /// playing track. OnPlayingAdvanced then ends the stream instead of switching tracks.
        /// </summary>
        bool _stop_on_next_track_transition;

        /// <summary>
        /// Seek position in ms requested while paused; Pause applies it through _SeekAndPlay on
        /// unpause and then clears it.
        /// </summary>
        long? _seek_on_unpause=null;
        bool _ispaused;
        ZonePlayerTrack _play_on_unpause_track; //this is non-null if we're not playing, and we got a request to play and pause

        ZonePlayerTrack _playing_track; //cache these because we need them "now" not when the pending event for advancing tracks gets dispatched
        ZonePlayerTrack _crossfade_out_track;
        ZonePlayerTrack _buffering_track;
        ZonePlayerTrack _next_track;

        /// <summary>
        /// Length of the current crossfade in samples of the buffering format, set in
        /// OnBufferingAdvanced. For example, 5000 ms at 44100 Hz gives 220500.
        /// </summary>
        int _crossfade_total_samples;
        /// <summary>
        /// Count of outgoing-track samples already mixed into the current crossfade; ReadImp uses
        /// it to compute the fade fraction and the samples remaining.
        /// </summary>
        int _crossfade_sample;

        /// <summary>
        /// While non-null, this element is appended after the playing track's elements in the
        /// source signal path; SetCrossFade replaces it only when its value changes.
        /// </summary>
        CrossFadeSignalPathElement _crossfade_element;

        /// <summary>
        /// Added to _stream_time when computing display time. At stream start it is the track's
        /// start position (so a seek shows the sought time); after a track advance it becomes
        /// -_stream_time, so display time restarts from zero.
        /// </summary>
        long _feedback_offset_frames; //initialized/updated whenever a new stream starts(play/seek)
        /// <summary>
        /// _last_time_feedback is the last display time emitted in ms;
        /// _last_time_feedback_stream_time is the _stream_time at which it was emitted.
        /// </summary>
        long _last_time_feedback;
        long _last_time_feedback_stream_time;
        
        readonly List<Endpoint> _endpoints;
        /// <summary>
        /// Events produced by reads ahead of the output, in insertion order; OnStreamTime
        /// dispatches those whose StreamFrame the output has reached, and stream start or end
        /// clears them.
        /// </summary>
        List<ZonePlayerPendingEvent> _pending_events=new List<ZonePlayerPendingEvent>();
        
        /// <summary>
        /// At most one stream exists at a time; _StartStream throws if one is already set, so
        /// callers end the old stream first.
        /// </summary>
        ZonePlayerStream _current_stream;
        
        /// <summary>
        /// Value of _lastplay when the timeout was last armed; ev_readtimeout ignores a timer left
        /// over from an earlier play.
        /// </summary>
        int _readtimeout_play=-1; //used to track vs reset
        int _readtimeout_delay=-1; //how long to allow until we trigger a timeout. -1 for no timeout
        /// <summary>
        /// Exists only when a timeout is configured; otherwise it stays null and _ResetReadTimeout
        /// does nothing.
        /// </summary>
        Timer _readtimeout_timer;
        
        void ev_readtimeout() {
            // Fires only when no read and no output progress re-armed the timer within the delay;
            // it then ends the track with StoppedError, unless the play has changed, the player is
            // disposed, or nothing is playing.
            if (_readtimeout_play!=_lastplay || _isdisposed || PlayingTrack==null)
                return;
            
            WriteTrace("Track timed out in Read");
            OnStreamEnded(PlayFeedbackType.StoppedError, null);          
        }

        /// <summary>
        /// Called before every buffering read and after every OnStreamTime dispatch. Disarming and
        /// then re-arming the one-shot timer restarts the full delay from now.
        /// </summary>
        void _ResetReadTimeout() {
            if (_readtimeout_timer!=null) {
                _readtimeout_play=_lastplay;
                _readtimeout_timer.Change(-1,-1);
                _readtimeout_timer.Change(_readtimeout_delay,-1);   
            }     
        }

        /// <summary>
        /// Shared across instances. The pre-increment gives the first player domain 1, so each
        /// instance caches under a distinct domain.
        /// </summary>
        static int __next_cache_domain = 0;
        int _next_cache_ordinal = 0;
        string _cache_domain;

        protected ZonePlayerBase(State state, IEnumerable<Endpoint> endpoints) {
            _state=state;
            _endpoints=endpoints.ToList();
            // Indexing the first element requires at least one endpoint; the zone's own signal
            // path is that endpoint's path.
            _signalpath=_endpoints[0].SignalPath;
            _cache_domain="zoneplayer:" + (++__next_cache_domain).ToString();

            // A missing config value yields -1, which leaves the timeout off and the timer
            // uncreated.
            _readtimeout_delay=Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.transport.read_timeout_ms").GetInt(-1);

            if (_readtimeout_delay!=-1) {
                // Created disarmed with infinite due time and period; _ResetReadTimeout arms it
                // for each read.
                _readtimeout_timer=new Timer(_=>ev_readtimeout(), null, Timeout.Infinite, Timeout.Infinite);
            }

            _cx.Start();
        }
        
        public SignalPath SignalPath { get { return _signalpath; } }

        /// <summary>
        /// Passing null as the speed is how the end of processing is reported to each endpoint's
        /// signal path.
        /// </summary>
        void NotifyProcessingSpeedEnded() {
            foreach(var ep in _endpoints)
                ep.SignalPath.NotifyProcessingSpeed(null);
        }

        void NotifyProcessingSpeedStarted() {
            foreach (var ep in _endpoints)
                ep.SignalPath.NotifyProcessingSpeedStarted();
        }

        void NotifyProcessingSpeedResumed() {
            foreach (var ep in _endpoints)
                ep.SignalPath.NotifyProcessingSpeedResumed();
        }
        
        /// <summary>
        /// Clipping and source-element events are exclusive and return early. The other kinds may
        /// combine, and they run in this order: feedback to the track, then the on-to-next advance,
        /// then a callback.
        /// </summary>
        void _DispatchPendingEvent(ZonePlayerPendingEvent ev) {
            if(ev.SamplesClipped!=null) {
                ev.Device.Endpoint.SignalPath.NotifySamplesClipped(ev.SamplesClipped.Value);

                return;
            }

            if (ev.SourceElements!=null) {
                _transportcx.Post(()=>{ foreach(var endpoint in _endpoints) endpoint.UpdateSignalPath(ev.SourceElements, null, null, null); }); //updates to signalpath must go on _transportcx for ordering reasons

                return;
            }

            if (ev.Feedback!=null) {
                ev.Signal.NotifyPlayFeedback(ev.Feedback);
            }
           
            if(ev.OnToNext) {
                OnPlayingAdvanced();
            }

            if (ev.Callback!=null) {
                ev.Callback();
            }
        }


        /// <summary>
        /// Every track slot uses the same setter pattern: assigning the same value does nothing,
        /// otherwise the old track is DecRef'd and the new one IncRef'd under _lock. A track held
        /// in several slots at once, such as PlayingTrack and BufferingTrack, carries one reference
        /// per slot.
        /// </summary>
        protected ZonePlayerTrack PlayOnUnpauseTrack {
            get {
                return _play_on_unpause_track;
            }
            private set {
                lock (_lock) {
                    if (_play_on_unpause_track==value)
                        return;

                    if (_play_on_unpause_track!=null)
                        _play_on_unpause_track.DecRef();

                    _play_on_unpause_track=value;

                    if (_play_on_unpause_track!=null)
                        _play_on_unpause_track.IncRef();
                }
            }
        }

        void ev_track_prebuffer_fill_percent(int percent) {
            foreach(var ep in _endpoints)
                TransportLogger.UpdatePrebuffer(ep.EndpointId, percent);
        }

        /// <summary>
        /// Besides the reference counting, this setter moves the signal-path and prebuffer
        /// subscriptions to the new track and requests an immediate source signal-path update.
        /// </summary>
        protected ZonePlayerTrack PlayingTrack {
            get {
                return _playing_track;
            }
            private set {
                lock (_lock) {
                    if (_playing_track==value)
                        return;

                    if (_playing_track!=null) {
                        _playing_track.DecRef();
                        _playing_track.SignalPathChanged-=ev_track_signalpath_changed;
                        _playing_track.PrebufferFillPercent-=ev_track_prebuffer_fill_percent;
                    }

                    _playing_track=value;
                    // The update is only posted here; it runs later on _transportcx and reads
                    // _playing_track under the lock, so it sees the value set here.
                    UpdateSourceSignalPath(true);

                    if (_playing_track != null) {
                        _playing_track.IncRef();
                        _playing_track.SignalPathChanged+=ev_track_signalpath_changed;
                        _playing_track.PrebufferFillPercent+=ev_track_prebuffer_fill_percent;
                    }
                }
            }
        }

        /// <summary>
        /// A change raised by the track itself goes through the deferred path, so it takes effect
        /// when the output reaches the audio read at the moment of the change.
        /// </summary>
        void ev_track_signalpath_changed(ZonePlayerTrack track) {
            UpdateSourceSignalPath();
        }
        

        protected ZonePlayerTrack CrossFadeOutTrack {
            get {
                return _crossfade_out_track;
            }
            private set {
                lock (_lock) {
                    if (_crossfade_out_track==value)
                        return;

                    if (_crossfade_out_track!=null)
                        _crossfade_out_track.DecRef();

                    _crossfade_out_track=value;

                    if (_crossfade_out_track != null)
                        _crossfade_out_track.IncRef();
                }
            }
        }

        /// <summary>
        /// The buffering track is the one ReadImp is currently reading ahead from, so after a
        /// read-ahead advance this can already be the next media while the old track is still
        /// audible.
        /// </summary>
        public IPlayable BufferingMedia
        {
            get {
                lock (_lock) {
                    if (BufferingTrack != null)
                        return BufferingTrack.Media;
                    
                    return null;
                }
            }
        }
        
        protected ZonePlayerTrack BufferingTrack {
            get {
                return _buffering_track;
            }
            private set {
                lock (_lock) {
                    if (_buffering_track==value)
                        return;

                    if (_buffering_track!=null)
                        _buffering_track.DecRef();

                    _buffering_track=value;

                    if (_buffering_track != null)
                        _buffering_track.IncRef();
                }
            }
        }

        protected ZonePlayerTrack NextTrack {
            get {
                return _next_track;
            }
            private set {
                lock (_lock) {
                    if (_next_track==value)
                        return;

                    if (_next_track!=null)
                        _next_track.DecRef();

                    _next_track=value;

                    if (_next_track != null)
                        _next_track.IncRef();
                }
            }
        }
        
        /// <summary>
        /// Ends the stream hard and stops _cx before touching the tracks, so no queued work runs
        /// against them. Each slot's track is disposed and nulled directly, and each disposal is
        /// wrapped in its own try/catch, so a failure in one does not stop the rest.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            _EndStream(true);
            _cx.Stop();

            if (_play_on_unpause_track!=null) {
                try {
                    _play_on_unpause_track.Dispose();
                    _play_on_unpause_track=null;
                }
                catch {}
            }

            if (_playing_track!=null) {
                try {
                    _playing_track.Dispose();
                    _playing_track=null;
                }
                catch {}
            }

            if (_next_track!=null) {
                try {
                    _next_track.Dispose();
                    _next_track=null;
                }
                catch {}
            }

            if (_crossfade_out_track!=null) {
                try {
                    _crossfade_out_track.Dispose();
                    _crossfade_out_track=null;
                }
                catch {}
            }

            if (_buffering_track!=null) {
                try {
                    _buffering_track.Dispose();
                    _buffering_track=null;
                }
                catch {}
            }
        }

        /// <summary>
        /// The three device overloads fill one position of UpdateSignalPath, whose argument order
        /// is source, pre-output, output, post-output; null leaves a position unchanged. Posting to
        /// _transportcx keeps these updates in order with the others.
        /// </summary>
        protected void UpdatePreOutputSignalPath(IAudioDevice device, IEnumerable<SignalPathElement> elements) {
            _transportcx.Post(()=>device.Endpoint.UpdateSignalPath(null, elements, null, null));  
        }

        protected void UpdatePostOutputSignalPath(IAudioDevice device, IEnumerable<SignalPathElement> elements) {
            _transportcx.Post(()=>device.Endpoint.UpdateSignalPath(null, null, null, elements));    
        }

        protected void UpdateOutputSignalPath(IAudioDevice device, IEnumerable<SignalPathElement> elements) {
            _transportcx.Post(()=>device.Endpoint.UpdateSignalPath(null, null, elements, null));    
        }

        protected void UpdateOutputSignalPath(IEnumerable<SignalPathElement> elements) {
            _transportcx.Post(()=>{
                foreach(var endpoint in _endpoints) endpoint.UpdateSignalPath(null, null, elements, null);
            });
        }

        /// <summary>
        /// Builds the source path from the playing track's elements plus the crossfade element. An
        /// empty list, or update_now, is applied to every endpoint at once; otherwise a pending
        /// event at the current _stream_time defers the change until the output plays that point.
        /// </summary>
        void UpdateSourceSignalPath(bool update_now=false) {
            _transportcx.Post(()=>{

                lock(_lock) {
                    var elements=new List<SignalPathElement>();

                    if(_playing_track!=null) {
                        elements.AddRange(_playing_track.SignalPathElements);

                        if (_crossfade_element!=null)
                            elements.Add(_crossfade_element);
                    }

                    if(elements.Count==0 || update_now) {
                        foreach(var ep in _endpoints)
                            ep.UpdateSignalPath(elements, null, null, null);
                    } else {
                        _pending_events.Add(new ZonePlayerPendingEvent(_stream_time, elements));
                    }
                }
            });
        }

        /// <summary>
        /// Under the lock it clears pending events, prepares the playing track, creates the sub-env
        /// and ZonePlayerStream, and resets the stream counters. Prepare and StartStream then run
        /// outside the lock.
        /// </summary>
        void _StartStream() { //must not call inside lock (_lock)
            AudioStream stream=null;
            AudioEnv env=null;
            lock (_lock) {
                if (PlayingTrack==null)
                    return;

                _pending_events.Clear();

                if (PlayingTrack!=null) {
                    _EnsurePrepared(PlayingTrack);
                
                    if (_current_stream!=null)
                        throw new InvalidOperationException();

                    // The new stream takes the playing track's prepared format, which fixes the
                    // format for every gapless continuation on this stream.
                    env=_stream_env=_env.CreateSubEnv("stream");
                    stream=_current_stream=new ZonePlayerStream(_stream_env, this, PlayingTrack.Stream.Format);

                    NotifyProcessingSpeedStarted();

                    _stream_time=0;
                    _last_time_feedback_stream_time=0;
                    // Starting the feedback offset at the track's current position makes the
                    // display begin where a seek or initial seek left the track.
                    _feedback_offset_frames=PlayingTrack.Stream.PositionSamples;

                    // For example, a position of 441000 samples at 44100 Hz reports 10000 ms as
                    // buffered.
                    OnDisplayTimeBuffered(_feedback_offset_frames*1000/PlayingTrack.Stream.Format.SampleRate);
                }
            }
            // Prepare and StartStream are subclass code that may block or call back, so they run
            // outside the lock; the generation check inside the callback is taken under the lock
            // instead.
            if (stream!=null) {
                try {
                    Prepare(delegate {
                        lock (_lock) {
                            if (stream!=_current_stream) {
                                //this happens if we have a LostDevice event announced during our Prepare call
                                return;
                            }
                        }

                        // When crossfade is on, _EnsurePrepared already inserts a per-track
                        // VolumeLevelingStream, so endpoint-level leveling is requested only with
                        // crossfade off.
                        StartStream(new StartStreamParameters{Env=env, Stream=stream, IsVolumeLevelingEnabled=_volume_leveling && _crossfade_ms==0 });
                    });
                }
                catch(Exception x){
                    // A failure while starting raises PlaybackStartError on the transport thread,
                    // then ends the track with StoppedError.
                    Eldelin.Debug.WriteWarning("[zoneplayer] failed to start stream " + x?.ToString());
                    _transportcx.Post(()=>{
                        var ev=PlaybackStartError;

                        if(ev!=null)
                            ev(this, new PlaybackFailure{Exception=x});
                    });

                    OnStreamEnded(PlayFeedbackType.StoppedError);
                }
            }
        }

        //indicates that clients can set our endpoint's volume control (Logical Endpoint routes only)
        public virtual bool SupportsEndpointVolumeNormalization { get { return false; } }

        public const int DefaultReleaseDelayMs = 5000;

        /// <summary>
        /// Subclasses may override this; by default it returns DefaultReleaseDelayMs (5000 ms).
        /// </summary>
        public virtual int PausedReleaseDelayMs { get { return DefaultReleaseDelayMs; } }

        public event Action<ZonePlayer, PlaybackFailure> PlaybackStartError;
        /// <summary>
        /// Runs the action on _cx.
        /// </summary>
        protected void Post(Action cb) { _cx.Post(delegate { cb(); }); }
        /// <summary>
        /// Captures the caller's CallingThread at post time, so the action running on _cx can post
        /// results back to that caller.
        /// </summary>
        protected void Post(Action<Zalsabex.CallingThread> cb) { var clientcx=Zalsabex.CallingThread.Current; _cx.Post(()=>cb(clientcx)); }
        /// <summary>
        /// The default calls cb_done synchronously; overrides may complete later, and _StartStream
        /// then rechecks that its stream is still current.
        /// </summary>
        protected virtual void Prepare(Action cb_done) { cb_done(); }
        protected virtual void StartStream(StartStreamParameters ps) { }   
        protected virtual void EndStreamHard() { EndStream(); }


        /// <summary>
        /// Helper for subclass StartStream. It routes env clipping and speed events to every
        /// device, builds a single-endpoint or shared-endpoint stream depending on the device
        /// count, and keeps each device's output signal path equal to the stream's elements plus
        /// that device's output element.
        /// </summary>
        protected AudioStream GetDefaultEndpointStream(StartStreamParameters ps, IList<IAudioDevice> devices, IEnumerable<SignalPathElement> output_elements) {
            ps.Env.SamplesClipped+=delegate(long position_ns, int nsamples) {
                foreach (var device in devices)
                    OnSamplesClipped(ps.Stream.Format.NsToSamples(position_ns), nsamples, device);
            };

            ps.Env.ProcessingSpeedChanged+=delegate(double speed) {
                foreach(var device in devices)
                    device.Endpoint.SignalPath.NotifyProcessingSpeed(speed);
            };

            AudioStream stream;

            if(devices.Count==1) {
                stream=new ZonePlayerSingleEndpointStream(ps.Env, ps.Stream, ps.IsVolumeLevelingEnabled, _crossfade_ms!=0, devices.First());
                TransportLogger.UpdatePlaybackFormat(devices[0].EndpointId, stream.Format);
            } else {
                stream=new ZonePlayerSharedEndpointStream(ps.Env, ps.Stream, ps.IsVolumeLevelingEnabled, _crossfade_ms!=0, devices);
                foreach (var device in devices)
                    TransportLogger.UpdatePlaybackFormat(device.EndpointId, stream.Format);
            }

            var epstream=(IZonePlayerEndpointStream)stream;

            var out_elements=output_elements.ToList();

            for(int i=0; i<devices.Count; ++i) {
                var device=devices[i];
                // Output elements pair with devices by index; devices beyond the list's end get no
                // output element.
                var output_element=(i < out_elements.Count) ? out_elements[i] : null;

                // device and output_element are declared inside the loop, so each closure rebuilds
                // the path for its own device when the stream raises SignalPathChanged.
                var update_signal_path=new Action(delegate {
                    var elements=new List<SignalPathElement>();

                    elements.AddRange(epstream.SignalPathElements);

                    if (output_element != null)
                        elements.Add(output_element);

                    UpdateOutputSignalPath(device, elements);
                });

                epstream.SignalPathChanged+=delegate {
                    update_signal_path();
                };

                // Called once immediately, so each device's output path is set before any change
                // event arrives.
                update_signal_path();
            }

            return stream;
        }

        /// <summary>
        /// Moves read-ahead onto the queued track. On a crossfade transition the old buffering
        /// track becomes the crossfade-out track and the counters restart; for example, 5000 ms at
        /// 44100 Hz gives 220500 samples. The new buffering track gets crossfade bounds applied.
        /// </summary>
        protected void OnBufferingAdvanced(bool is_crossfade_transition) {          
            lock(_lock) {
                if(is_crossfade_transition) {
                    CrossFadeOutTrack=BufferingTrack;
                    _crossfade_total_samples=(int)BufferingTrack.Stream.Format.MsToSamples(_crossfade_ms);
                    _crossfade_sample=0;
                }

                BufferingTrack=NextTrack;

                if (BufferingTrack != null)
                    BufferingTrack.SetBounds(_crossfade_ms, -1);
            }
        }

        /// <summary>
        /// A SeekError only notifies the playing track and leaves state intact. Any other end takes
        /// all pending events, dispatching them first only on a natural end so the final time and
        /// advance feedback still reach clients, then clears the playing and next tracks.
        /// </summary>
        protected void OnStreamEnded(PlayFeedbackType type, string reason=null) {            
            lock(_lock) {
                type=EndpointLostReason.Reclassify(type, reason);

                if(type==PlayFeedbackType.SeekError) {
                    if(PlayingTrack!=null) {
                        PlayingTrack.NotifyPlayFeedback(new PlayFeedback(type, null, null, reason));
                    }

                    return;
                }

                var pending_events=new List<ZonePlayerPendingEvent>(_pending_events);
                _pending_events.Clear();

                if(type==PlayFeedbackType.StoppedNaturally) {
                    //flush all these pending events. this is a natural track end
                    foreach(var ev in pending_events)
                        _DispatchPendingEvent(ev);
                }

                if (PlayingTrack!=null) {
                    var playing_track=PlayingTrack;
                    // The slot is cleared before feedback is sent, so handlers reacting to the
                    // stop see no playing track.
                    PlayingTrack=null;
                    playing_track.NotifyPlayFeedback(new PlayFeedback(type, null, null, reason));
                }

                if(NextTrack!=null) {
                    NextTrack=null;
                }
            }
        }

        /// <summary>
        /// With a track queued, the end counts as moving on rather than a natural stop.
        /// </summary>
        protected void OnStreamEnded() {
            OnStreamEnded(NextTrack==null ? PlayFeedbackType.StoppedNaturally : PlayFeedbackType.OnToNext);
        }

        /// <summary>
        /// Runs once per track, guarded by IsPrepared. It wraps the track stream in a chain and
        /// adds a signal-path element for each step: low-rate resampling, then MQA handling, then,
        /// only with crossfade on, DSD conversion, float promotion and leveling. The final stream
        /// is stored back into the track.
        /// </summary>
        void _EnsurePrepared(ZonePlayerTrack track) {
            if (track==null) return;
            if (track.IsPrepared) return;
            var stream=track.Stream;
            // Rates outside the valid set that this chain cannot handle throw ArgumentException,
            // which fails the caller.
            if(!TransportUtil.ValidSampleRates.Contains(stream.Format.SampleRate)) {
                // 8000 Hz is multiplied by six to 48000 Hz.
                if(stream.Format.SampleRate==8000) {
                    Eldelin.Debug.WriteTrace("[zoneplayer/signal] resampling low-quality audio from {0} to {1}", stream.Format.SampleRate, stream.Format.SampleRate*6);
                    //present at all lower sample rates supported by the device
                    track.SignalPathElements.Add(new SampleRateConversionSignalPathElement(stream.Format.SampleRate, 48000, SampleRateConversionAlgorithm.HighQuality));
                    // Reassigning stream makes every later step in this method see the resampled
                    // format, not the source rate.
                    stream=new Zalsabex.Audio.AutoPolyphaseResamplerStream(_env, stream, 48000, "minimum_phase");                    
                } else if(stream.Format.SampleRate==11025 || stream.Format.SampleRate==12000) {
                    Eldelin.Debug.WriteTrace("[zoneplayer/signal] resampling low-quality audio from {0} to {1}", stream.Format.SampleRate, stream.Format.SampleRate*4);
                    //present at 44100 and 48000-family lower sample rates
                    track.SignalPathElements.Add(new SampleRateConversionSignalPathElement(stream.Format.SampleRate, stream.Format.SampleRate*4, SampleRateConversionAlgorithm.HighQuality));
                    stream=new Zalsabex.Audio.AutoPolyphaseResamplerStream(_env, stream, stream.Format.SampleRate*4, "minimum_phase");
                } else if(stream.Format.SampleRate==22050 || stream.Format.SampleRate==24000) {
                    Eldelin.Debug.WriteTrace("[zoneplayer/signal] resampling low-quality audio from {0} to {1}", stream.Format.SampleRate, stream.Format.SampleRate*2);
                    //present at 88200 and 96000-family lower sample rates
                    track.SignalPathElements.Add(new SampleRateConversionSignalPathElement(stream.Format.SampleRate, stream.Format.SampleRate*2, SampleRateConversionAlgorithm.HighQuality));
                    stream=new Zalsabex.Audio.AutoPolyphaseResamplerStream(_env, stream, stream.Format.SampleRate*2, "minimum_phase");
                } else if(stream.Format.SampleRate==16000) {
                    Eldelin.Debug.WriteTrace("[zoneplayer/signal] resampling low-quality audio from {0} to {1}", stream.Format.SampleRate, stream.Format.SampleRate*3);
                    //present at 48000-family lower sample rates only
                    track.SignalPathElements.Add(new SampleRateConversionSignalPathElement(stream.Format.SampleRate, 48000, SampleRateConversionAlgorithm.HighQuality));
                    stream=new Zalsabex.Audio.AutoPolyphaseResamplerStream(_env, stream, 48000, "minimum_phase");
                } else if(stream.Format.SampleRate==32000) {
                    Eldelin.Debug.WriteTrace("[zoneplayer/signal] resampling low-quality audio from {0} to {1}", stream.Format.SampleRate, stream.Format.SampleRate*3/2);
                    //present at 96000-family lower sample rates only
                    track.SignalPathElements.Add(new SampleRateConversionSignalPathElement(stream.Format.SampleRate, 48000, SampleRateConversionAlgorithm.HighQuality));
                    stream=new Zalsabex.Audio.AutoPolyphaseResamplerStream(_env, stream, 48000, "minimum_phase");
                } else {
                    throw new ArgumentException();
                }
            }

            if(stream.Format.Subtype == StreamSubtype.MQA && DspConfig.MQACoreDecoderSupported) {
                // One SRC plan per endpoint. The flag asks for a plan that allows processing
                // whenever crossfade or leveling will alter samples.
                var plans=_endpoints.Select(x=>x.Device.CommonConfig.DspConfig.SampleRateConversion.GetSRCPlan(stream.Format, (_crossfade_ms!=0 || _volume_leveling))).ToList();

                if(plans.Any(x=>x.MQACoreDecode)) { //at least one device wants decode
                    
                    // A single endpoint takes the flag from its own plan; a group outputs raw MQB
                    // if any member is a renderer or a core decoder and renderer.
                    var output_mqa_mqb=(_endpoints.Count == 1) ?
                            plans.First().MQAOutputMQB : //use the flag from SRC plan so that rate changes can be reported atomically through signalpath
                            _endpoints.Any(x=>x.Device.CommonConfig.EffectiveMQACapabilities==MQACapabilities.Renderer || x.Device.CommonConfig.EffectiveMQACapabilities==MQACapabilities.CoreDecoderAndRenderer) //raw output for grouped endpoints
                        ;

                    var mqa_embed_mqb=plans.Any(plan=>plan.MQAEmbedMQB);

                    var stream2=new AudioFileStreamWrapper(_env, stream, output_mqa_mqb, mqa_embed_mqb, true, false);

                    stream=stream2;

                    var mqaelement=new MQASignalPathElement(SignalPathQuality.Lossless, "authentication", stream2.LightState, stream2.Provenance ?? stream2.OriginalSampleRate.ToString());
                    track.SignalPathElements.Add(mqaelement);

                    // Replaces the authentication element in place at its current index.
                    // Reassigning mqaelement lets the next change find the replacement. If the
                    // element is gone, listeners are still notified.
                    stream2.StateChanged+=delegate(string lightstate, int orfs, string provenance) {
                        var index=track.SignalPathElements.IndexOf(mqaelement);
                        if(index!=-1)
                            track.SignalPathElements[index]=mqaelement=new MQASignalPathElement(SignalPathQuality.Lossless, "authentication", lightstate, provenance ?? orfs.ToString());
                        track.OnSignalPathChanged();
                    };

                    track.SignalPathElements.Add(new MQASignalPathElement(SignalPathQuality.Lossless, "zalsabex_core_decoder", null, null, stream.Format.SampleRate, stream.Format.BitsPerSample, output_mqa_mqb));

                    if(mqa_embed_mqb)
                        track.SignalPathElements.Add(new MQBPreserveSignalPathElement());
                } else { //no devices require decode
                    // With no device decoding, stereo streams are still wrapped so their
                    // authentication state appears in the signal path; other channel counts pass
                    // through untouched.
                    if(stream.Format.Channels==2) {
                        var stream2=new AudioFileStreamWrapper(_env, stream, false, false, true, true);

                        stream=stream2;

                        var mqaelement=new MQASignalPathElement(SignalPathQuality.Lossless, "authentication", stream2.LightState, stream2.Provenance ?? stream2.OriginalSampleRate.ToString());
                        track.SignalPathElements.Add(mqaelement);
            
                        stream2.StateChanged+=delegate(string lightstate, int orfs, string provenance) {
                            var index=track.SignalPathElements.IndexOf(mqaelement);
                            if(index!=-1)
                                track.SignalPathElements[index]=mqaelement=new MQASignalPathElement(SignalPathQuality.Lossless, "authentication", lightstate, provenance ?? orfs.ToString());
                            track.OnSignalPathChanged();
                        };
                    }
                }
            }

            // ReadImp mixes crossfades on FloatBuffer, so with crossfade on every track is brought
            // to float here.
            if(_crossfade_ms!=0) {
                // 1-bit DSD stays DSD (as float) only if every endpoint's plan outputs at least
                // 2822400 Hz and allows DSD processing. Otherwise it becomes PCM using the first
                // endpoint's filter and gain settings.
                if(stream.Format.BitsPerSample==1) {
                    //DSD
                    bool use_float=true;

                    foreach (var device in _endpoints.Select(x => x.Device)) {
                        var plan=device.CommonConfig.DspConfig.SampleRateConversion.GetSRCPlan(stream.Format, true);
                        var cfg=device.CommonConfig.DspConfig;
                        use_float=use_float && plan.OutputFormat.SampleRate>=2822400 && cfg.SampleRateConversion.AllowDSDProcessing;
                    }

                    if (use_float) {
                        stream=AudioStreamUtil.ToFloatStream(stream);
                    } else {
                        int original_sample_rate=stream.Format.SampleRate;
                        var cfg=_endpoints[0].Device.CommonConfig.DspConfig;
                        stream=new DsdToDxdStream(_env, stream, cfg.SampleRateConversion.InternalDsdToPcmFilter, cfg.SampleRateConversion.InternalDsdToPcmGain);

                        track.SignalPathElements.Add(new DsdToPcmSignalPathElement(original_sample_rate, stream.Format.SampleRate, SignalPathQuality.HighQuality));
                    }
                }

                if(!stream.Format.IsFloat) {
                    //integer data is retained in the signal path to this point. this element represents the promotion to Float64
                    track.SignalPathElements.Add(new UpgradeBitDepthSignalPathElement(stream.Format.BitsPerSample, 64));
                    stream=AudioStreamUtil.ToFloatStream(stream);
                }

                // Leveling is applied per track here only on the crossfade path. Each gain change
                // replaces the element with its dB value, and the change is announced only while
                // the element is still in the list.
                if (_volume_leveling) {
                    var stream2=new Zalsabex.Audio.VolumeLevelingStream(_env, stream);
                    
                    var leveling_element=new VolumeNormalizationSignalPathElement(0);
                    stream=stream2;

                    track.SignalPathElements.Add(leveling_element);

                    stream2.GainChanged+=(linear_gain) => {
                        var index=track.SignalPathElements.IndexOf(leveling_element);

                        if(index!=-1) {
                            var dbgain=TransportUtil.LinearGainToDbGain(linear_gain);
                            track.SignalPathElements[index]=leveling_element=new VolumeNormalizationSignalPathElement(dbgain);
                            track.OnSignalPathChanged();
                        }
                    };
                }
            }

            track.IsPrepared=true;
            // Storing the wrapped stream back means every later read and seek on the track goes
            // through the whole chain.
            track.Stream=stream;
            track.OnSignalPathChanged();
        }

        /// <summary>
        /// Continuing gaplessly within one ZonePlayerStream needs identical formats; ReadImp
        /// returns 0 for a buffering track whose format differs from the current stream.
        /// </summary>
        public bool SupportsGaplessPlayback(StreamFormat a, StreamFormat b) {
            return Equals(a,b);
        }

        #region FadeOut
        void _ClearFadeOut() {
            lock (_lock) {
                _fadeout_pending=false;
                _fadeout_in_progress=false;
                _fadeout_waitforend=false;
                _fadeout_duration_seconds=0;
                _fadeout_start_sample=0;
                _fadeout_cb=null;
            }
        }

        /// <summary>
        /// Only arms the fade; ReadImp picks the start sample on its next read. With waitforend the
        /// fade starts once the remaining time drops below the duration; otherwise it starts at
        /// once if enough time remains. The callback runs after the fade completes.
        /// </summary>
        public void FadeOut(double duration_seconds, bool waitforend, Action cb) {
            lock (_lock) {
                _fadeout_duration_seconds=duration_seconds;
                _fadeout_waitforend=waitforend;
                _fadeout_in_progress=false;
                _fadeout_pending=true;
                _fadeout_start_sample=0;
                _fadeout_cb=cb;
            }
        }

        //Stream Time is the current position of the playing track in samples
        //Fadeout start sample is the position of the playing track where the fade begins
        unsafe bool _ProcessFadeOut(AudioBuffer buf, long position_samples, long fadeout_start_sample) {
            // For example, 2.5 s at 44100 Hz gives a fade of 110250 samples; frac is how many
            // samples have passed since the fade began.
            long nsamples=_buf.Format.MsToSamples(_fadeout_duration_seconds*1000.0);
            var frac = position_samples - fadeout_start_sample;

            // Only multi-bit PCM is altered; 1-bit buffers pass through unchanged, but completion
            // is still reported from frac.
            if (buf.Format.BitsPerSample > 1) {
                int nsamples_ = buf.SampleCount;

                // Integer buffers are unpacked into a temporary double array, faded, then packed
                // back with truncate dither; float buffers are faded in place.
                var dbuf = buf.Format.IsFloat ? buf.FloatBuffer : new double[buf.SampleCount * buf.Format.Channels];

                if (!buf.Format.IsFloat) {
                    fixed (byte* p_ = buf.ByteBuffer) {
                        fixed (double* dp_ = dbuf) {
                            AudioStreamNative.zalsabex_dsp_unpack_to_double(p_, dp_, buf.Format.BitsPerSample, buf.Format.Channels, buf.SampleCount);
                        }
                    }
                }

                // Progress fraction and per-sample step for the native fade. For example, frac
                // 55125 of 110250 gives 0.5, with a step of about 9.07e-6.
                double initial_gain_coeff = (double)frac / nsamples;
                var gain_decreasing_amount = 1.0 / nsamples;
                
                fixed (double* p_ = dbuf) {
                    // Past the end of the fade, the whole buffer is zeroed to silence.
                    if (frac > nsamples) {
                        Base.Utils.memset((IntPtr)p_, 0, (nuint)(dbuf.Length*sizeof(double)));
                    } else {
                        AudioStreamNative.zalsabex_dsp_fadeout(p_, p_, buf.Format.Channels, nsamples_, initial_gain_coeff, gain_decreasing_amount);
                    }
                    if(!buf.Format.IsFloat) {
                        fixed(byte* obuf_=buf.ByteBuffer) {
                            int rand_state;
                            AudioStreamNative.zalsabex_dsp_truncate_dither_double(p_, obuf_, buf.SampleCount, buf.Format.Channels, buf.Format.BitsPerSample, 0, out rand_state);
                        }
                    }
                }
            }
            
            return frac > nsamples; //if we've hit our duration, return true
        }

        /// <summary>
        /// Pulls nsamples for the stream. It prepares the buffering and next tracks, clamps the
        /// read at the crossfade point, decides when a fade starts, then reads, fades and mixes. A
        /// short read advances tracks and recurses for the remainder; a full read queues time
        /// feedback. Every returned sample adds to _stream_time.
        /// </summary>
        unsafe int ReadImp(AudioBuffer buf, int nsamples) {
            var bufferingtrack=BufferingTrack;

            _EnsurePrepared(bufferingtrack);

            if (bufferingtrack == null) {
                return 0;
            }
            
            // A buffering track whose format differs from the running stream yields no samples, so
            // the stream ends short instead of carrying mismatched audio.
            if (_current_stream != null && !SupportsGaplessPlayback(_current_stream.Format, bufferingtrack.Stream.Format)) {
                return 0;
            }
            
            // _buf is reused across reads and swapped out for a fresh buffer when a track boundary
            // is crossed.
            if (_buf == null) {
                _buf = new AudioBuffer(_env);
            }
            
            var buffering_format=bufferingtrack.Stream.Format;

            int read_this_track;

            //_crossfade_outro means when is the last time we're going to read from the currently playing track (and then read from two at once)
            //if this is non-zero and we reach _read_ts, we stop reading from the playing track for this read operation by clamping nsamples
            bool crossfade_outro=false;
            int nsamples_out=nsamples; //as we read into the current track, we decrement this. If it reaches 0, we stop reading this read
            
            var nexttrack=NextTrack;

            _EnsurePrepared(nexttrack);

            var sample_index=bufferingtrack.Stream.PositionSamples;

            //we can only crossfade if we can rely on this read fully completing in case we hit the end of the track.
            if (nexttrack!=null && SupportsGaplessPlayback(buffering_format, nexttrack.Stream.Format) && bufferingtrack.CanCrossFade(_crossfade_ms) && nexttrack.CanCrossFade(_crossfade_ms)) {
                // Crossfade starts this many ms before the track's end. For example, 441000
                // samples at 44100 Hz with 5000 ms gives 220500. At index 219000 a read of 4096
                // crosses it, so nsamples_out becomes 1500 and is aligned down to 1496.
                var crossfade_ts=bufferingtrack.Stream.DurationSamples.GetValueOrDefault()-buffering_format.MsToSamples(_crossfade_ms);

                if (sample_index+nsamples >= crossfade_ts) {
                    nsamples_out=(int)Math.Max(0, crossfade_ts-sample_index);
                    while (nsamples_out%8!=0) //align nsamples to 8 sample boundary so dither generation is done correctly
                        nsamples_out--;

                    crossfade_outro=true;
                }
            }

            // The fade start is decided under the lock because FadeOut writes these fields from
            // _cx.
            lock (_lock) {
                //if we want to fadeout and have not started it
                if (_fadeout_pending && !_fadeout_in_progress) {
                    //if the duration is unknown, start fading right away
                    if (!bufferingtrack.Stream.DurationSamples.HasValue) {
                        _fadeout_in_progress = true;
                        _fadeout_pending = false;
                        _fadeout_start_sample = sample_index;
                    }
                    //if not, get the remaining time in seconds
                    else {
                        // For example, 220500 remaining samples at 44100 Hz is 5.0 s. A 3 s fade
                        // without waitforend starts now; with waitforend it waits until less than
                        // 3 s remain.
                        var track_remaining_samples = bufferingtrack.Stream.DurationSamples.GetValueOrDefault() - sample_index;
                        var track_duration_seconds = (bufferingtrack.Stream.Format.SamplesToMs(track_remaining_samples)/1000.0);
                        //if we don't have to wait for the end and the duration is less than the track remaining
                        if (!_fadeout_waitforend && _fadeout_duration_seconds < track_duration_seconds) {
                            _fadeout_in_progress = true;
                            _fadeout_pending = false;
                            _fadeout_start_sample = sample_index;
                        }
                        //if we have to wait for the end, we start once the track's remaining duration drops below the desired duration for the fadeout
                        if (_fadeout_waitforend && _fadeout_duration_seconds > track_duration_seconds) {
                            _fadeout_in_progress = true;
                            _fadeout_pending = false;
                            _fadeout_start_sample = sample_index;
                        }
                    }
                }
            }

            try {
                // Arming just before the read makes a read that blocks past the delay trigger
                // ev_readtimeout.
                _ResetReadTimeout();
                read_this_track=bufferingtrack.Stream.Read(_buf, nsamples_out);

                //If we're in fadeout mode, we send the buffer to our method to fade out sample-by-sample
                if (_fadeout_in_progress && _ProcessFadeOut(_buf, sample_index, _fadeout_start_sample)) {
                    lock(_lock) {
                        var fo_cb=_fadeout_cb;

                        if(fo_cb!=null) {
                            _fadeout_cb=null;
                            Base.Log.WriteInfo("Add to pending events");
                            // The callback runs as a pending event at the current stream time, so
                            // it fires when the output has played up to here, and then the fade
                            // state is cleared.
                            _pending_events.Add(new ZonePlayerPendingEvent(_stream_time, ()=>{
                                fo_cb();
                                _ClearFadeOut();
                            }));
                        }
                    }
                }

                // During a crossfade the outgoing track is read into _cfbuf, limited to the
                // crossfade samples remaining, and mixed into _buf in place.
                var crossfadeout=CrossFadeOutTrack;

                if(crossfadeout!=null) {
                    var samples_remaining=_crossfade_total_samples-_crossfade_sample;
                    //we clamp the _cfbuf read to the samples remaining in the crossfade
                    int nsamples_for_cf_track=(int)Math.Max(0, Math.Min(samples_remaining, nsamples_out));
                    // Once no crossfade samples remain, the slot is cleared here; this pass still
                    // reads zero samples below, so nothing is mixed.
                    if(nsamples_for_cf_track==0) {
                        //this is necessary to allow exiting crossfade when the stream's finished
                        CrossFadeOutTrack=null;
                        _crossfade_total_samples=0;
                        _crossfade_sample=0;
                        WriteTrace("Crossfade finished");
                    }
                    
                    if(_cfbuf==null) {
                        _cfbuf=new AudioBuffer(_env);
                    }

                    // Both buffers hold the buffering format, which is float after _EnsurePrepared
                    // whenever crossfade is on.
                    _cfbuf.Init(buffering_format, nsamples_out, null);

                    int read_other_track = 0;
                    try {                        
                        read_other_track=crossfadeout.Stream.Read(_cfbuf, nsamples_for_cf_track);
                    }
                    catch(Exception x) {
                        Eldelin.Debug.WriteWarning("Error reading CF track "+x?.ToString());
                        read_other_track=0;
                    }

                    if(read_other_track>0) {
                        fixed(double* p_buf=_buf.FloatBuffer) {
                            fixed(double* p_cfbuf=_cfbuf.FloatBuffer) {

                                // Fraction of the crossfade already done, plus the per-sample
                                // step. For example, 1000 ms into a 5000 ms crossfade gives 0.2,
                                // with a step of 1/220500 at 44100 Hz.
                                double f = (double)buffering_format.SamplesToMs(_crossfade_sample) / (double)_crossfade_ms;
                                double f0_delta = 1.0 / buffering_format.MsToSamples(_crossfade_ms);

                                AudioStreamNative.zalsabex_dsp_crossfade(p_buf, p_cfbuf, p_buf, buffering_format.Channels, read_other_track, f, f0_delta);
                                _crossfade_sample+=read_other_track;
                            }
                        }
                    }
                }
            }
            catch (LoggedOutException) {
                WriteTrace("Track ended because we were logged out");
                OnStreamEnded(PlayFeedbackType.StoppedLoggedOut);
                read_this_track=0;
            }
            catch (CorruptMediaException x) {
                WriteTrace("Track ended due to corrupt media: {0}", x.Message);
                OnStreamEnded(PlayFeedbackType.StoppedCorruptMedia);
                read_this_track=0;
            }
            catch (BufferedReadException x) {
                if (x.InnerException is MissingCodecException) {
                    WriteTrace("Track ended unexpectedly: Missing Codecs");
                    OnStreamEnded(PlayFeedbackType.StoppedMissingCodec);
                    return 0;
                }

                WriteTrace("Track ended unexpectedly: "+x);
                OnStreamEnded(PlayFeedbackType.StoppedError);
                return 0;
            }
            catch (Exception x) {
                WriteTrace("Track ended unexpectedly: "+x);
                OnStreamEnded(PlayFeedbackType.StoppedError);
                return 0;
            }

            // A negative count from the track is treated as an error and then handled as an empty
            // short read.
            if(read_this_track<0) {
                WriteTrace("Track ended unexpectedly: rc={0}", read_this_track);
                OnStreamEnded(PlayFeedbackType.StoppedError);
                read_this_track=0;
            }

            // A short read means the buffering track ended or was clamped for crossfade. An
            // advance is queued if the next track is gapless; read-ahead moves to it, and the rest
            // of the request is filled recursively from it.
            if (read_this_track < nsamples) {
                var old_buffering_track=BufferingTrack;

                lock(_lock) {
                    if (NextTrack != null && SupportsGaplessPlayback(_current_stream.Format, NextTrack.Stream.Format)) { 
                        // Stamped before this read's samples are added to _stream_time; when the
                        // output reaches it, OnPlayingAdvanced promotes the next track.
                        _pending_events.Add(new ZonePlayerPendingEvent(_stream_time, true));
                    }
                }

                //Wait for the advance events
                if (NextTrack != null) {
                    bool same_track;
                    lock(_lock) {
                        same_track=BufferingTrack==NextTrack;
                    }

                    // Polls every 200 ms until another thread makes BufferingTrack and NextTrack
                    // differ.
                    while (same_track) {
                        Thread.Sleep(200);
                        lock(_lock) {
                            same_track=BufferingTrack==NextTrack;
                        }
                    }
                }
                
                lock(_lock) {
                    OnBufferingAdvanced(crossfade_outro);
                }

                //this PRE-SUBTRACTS the current stream time from the offset. This ends up being a display time (i.e. the client UI does +_stream_time)
                _feedback_offset_frames=-_stream_time;

                //if we didn't change BufferingTrack (because our NextTrack was null)
                if (old_buffering_track==BufferingTrack) {
                    WriteTrace("advance didn't change the track. returning short read");
                    // With no next track to move to, the short read is a natural end: the stream
                    // is ended and the samples already read are still returned.
                    OnStreamEnded(PlayFeedbackType.StoppedNaturally);
                    _stream_time+=read_this_track;
                    AudioBuffer.Copy(buf, _buf);
                    return read_this_track;
                }

                _stream_time+=read_this_track;

                //set aside the samples read from this track and leave a clean _buf for the next track
                var nextbuf=new AudioBuffer(_env);
                var longbuf=_buf;
                _buf=new AudioBuffer(_env);
                
                // tail-recursive call to self for the next track's remainder
                int read_next_track=ReadImp(nextbuf, nsamples-read_this_track);

                //if we don't get samples after advancing track
                if (read_next_track==0) {
                    // do our best to return as much as we have
                    AudioBuffer.Copy(buf, longbuf);
                    return read_this_track;
                }
                
                // copy next read into our return buffer after everything we read from this track
                AudioBuffer.Copy(buf, new[] { longbuf, nextbuf });

                return read_this_track+read_next_track;
            }

            if (read_this_track==nsamples) {
                // Display time in ms is stream time plus offset, converted with the buffering
                // format and clamped at zero.
                var last_time_feedback=Math.Max(0, bufferingtrack.Stream.Format.SamplesToMs(_stream_time+_feedback_offset_frames));

                if (Math.Abs(last_time_feedback-_last_time_feedback)>=200) { //check in ms every 200ms
                    _last_time_feedback=last_time_feedback;

                    lock(_lock) {
                        // Otherwise events are backfilled at 200 ms steps from the last emission
                        // up to now. For example, from 0 to 20000 samples at 44100 Hz this gives
                        // events at 0, 8820 and 17640.
                        if(_stream_time==_last_time_feedback_stream_time) { //no feedback was queued in Read
                            var final_ms=bufferingtrack.FeedbackOffsetMs+last_time_feedback;

                            OnDisplayTimeBuffered(final_ms);                            
                            _pending_events.Add(new ZonePlayerPendingEvent(_stream_time, bufferingtrack,
                                new PlayFeedback(PlayFeedbackType.Time, null, null, null, (int)(final_ms))
                            ));
                        } else {
                            //grab the feedback time from each frame linearly between the last feedback bound and now
                            var sample_interval=bufferingtrack.Stream.Format.MsToSamples(200); // 200ms

                            var stream_time=_last_time_feedback_stream_time;

                            while(stream_time<_stream_time) {
                                var _last_time_feedback=Math.Max(0, bufferingtrack.Stream.Format.SamplesToMs(stream_time+_feedback_offset_frames));

                                var final_ms=bufferingtrack.FeedbackOffsetMs+_last_time_feedback;

                                OnDisplayTimeBuffered(final_ms);                            
                                _pending_events.Add(new ZonePlayerPendingEvent(stream_time, bufferingtrack,
                                    new PlayFeedback(PlayFeedbackType.Time, null, null, null, (int)(final_ms))
                                ));

                                stream_time+=sample_interval;
                            }
                        }

                        _last_time_feedback_stream_time=_stream_time;
                    }
                }

                // Stream time advances after events are stamped, so they mark the start of this
                // block.
                _stream_time+=read_this_track;

                AudioBuffer.Copy(buf, _buf);

                return read_this_track;
            }

            // this should only happen with a sample torn apart at the point of next track, or in the case
            // of a rounding error somewhere
            throw new InvalidOperationException($"rc={read_this_track} nsamples={nsamples}");
        }

        /// <summary>
        /// Subclass hook that receives the read-ahead display time in ms, which runs ahead of what
        /// is being heard.
        /// </summary>
        protected virtual void OnDisplayTimeBuffered(long time_ms) { }

        protected void OnSamplesClipped(long stream_time, int nsamples, IAudioDevice device) {
            lock(_lock) {
                _pending_events.Add(new ZonePlayerPendingEvent(stream_time, nsamples, device));
            }
        }

        /// <summary>
        /// The output reports the stream time it has reached; handling runs on _cx. The parameter
        /// shadows the field of the same name, so comparisons use the reported time.
        /// </summary>
        protected void OnStreamTime(long _stream_time) {   
            Post(() => {
                lock (_lock) {
                    // Iterates a copy, because events are removed during the loop and dispatched
                    // callbacks can add new ones.
                    foreach(var ev in _pending_events.ToList()) {                        
                        if (ev.StreamFrame<=_stream_time) {
                            _DispatchPendingEvent(ev);                            
                            _pending_events.Remove(ev);
                        }
                    }

                    _ResetReadTimeout();
                }
            });
        }

        /// <summary>
        /// Runs from an on-to-next pending event. If a stop was queued, the playing track gets a
        /// natural stop and the stream ends; otherwise the next track becomes playing, the old one
        /// gets OnToNext and the new one Playing.
        /// </summary>
        protected void OnPlayingAdvanced() {
            bool stop_this_track=false;
        
            lock (_lock) {          

                // if our client has queued a stop after our current NextTrack
                if (_stop_on_next_track_transition) {
                    WriteTrace("Ending stream because of post-buffering queue");
                    stop_this_track=true;
                    PlayingTrack.NotifyPlayFeedback(new PlayFeedback(PlayFeedbackType.StoppedNaturally));

                } else {
                    var old_playing_track=PlayingTrack;
                    
                    // make sure the track we're leaving doesn't die out from under us
                    // in some callback before we clean up after ourselves
                    old_playing_track.IncRef();
                    try {
                        PlayingTrack=NextTrack;
                        NextTrack=null;
                        old_playing_track.NotifyPlayFeedback(new PlayFeedback(PlayFeedbackType.OnToNext));

                        if(PlayingTrack!=null)
                            PlayingTrack.NotifyPlayFeedback(new PlayFeedback(PlayFeedbackType.Playing));
                    }
                    finally {
                        old_playing_track.DecRef();
                    }
                }
            }

            if(stop_this_track) {
                // Called after the lock is released, because _EndStream must not run while _lock
                // is held.
                _EndStream(false);
            }
        }
        #endregion

        #region Seek and Pause
        /// <summary>
        /// Runs on _cx and reports status on the caller's thread. A request with nothing playing
        /// and nothing deferred becomes a pending pause; a redundant request only reports;
        /// otherwise the state flips. Unpausing starts a deferred track, applies a deferred seek,
        /// or resumes the stream.
        /// </summary>
        public void Pause(PauseMode how, Action<PauseStatus> pausestatus) {
            Post(delegate(Zalsabex.CallingThread clientcx) {                
                if (PlayingTrack==null) {
                    // Only an Unpause with a deferred track gets past this check while nothing is
                    // playing; any other request just records a pending pause.
                    if (PlayOnUnpauseTrack==null || how!=PauseMode.Unpause) {
                        
                        _pause_pending=true;
                        clientcx.Post(()=>pausestatus(PauseStatus.Pause));
                        return;
                    }
                }

                // Any mode other than a redundant Pause or Unpause falls through and flips the
                // current state.
                if (_ispaused && how==PauseMode.Pause || !_ispaused && how==PauseMode.Unpause) {
                    clientcx.Post(()=>pausestatus(_ispaused ? PauseStatus.Pause : PauseStatus.Unpause));
                    return;
                }

                if (_ispaused) {
                    _ispaused=false;
                    Eldelin.Debug.WriteTrace("[zoneplayer] unpaused");

                    if(PlayOnUnpauseTrack!=null) {
                        if(_seek_on_unpause!=null) {
                            // A deferred seek takes priority and starts the deferred track at that
                            // position.
                            _SeekAndPlay(PlayOnUnpauseTrack, (long)_seek_on_unpause);                                               
                            _seek_on_unpause=null;
                        } else {
                            PlayingTrack=BufferingTrack=PlayOnUnpauseTrack;//_transportcx must be stable across pendingtrack/playingtrack and this is the correct road for now
                            PlayingTrack.SetBounds(_crossfade_ms);

                            _StartStream();
                        
                            PlayOnUnpauseTrack.NotifyPlayFeedback(new PlayFeedback(PlayFeedbackType.Playing));
                        }
                        PlayOnUnpauseTrack=null;
                    } else if(_seek_on_unpause!=null) {
                        _SeekAndPlay(PlayingTrack, (long)_seek_on_unpause);
                        _seek_on_unpause=null;
                    } else {
                        UnpauseStream();
                        NotifyProcessingSpeedResumed();
                    }
                } else {
                    _ispaused=true;
                    Eldelin.Debug.WriteTrace("[zoneplayer] paused");

                    // Pausing keeps the stream alive: it is paused, speed reporting ends, and
                    // clipping is cleared.
                    PauseStream();
                    NotifyProcessingSpeedEnded();
                    SignalPath.ClearClipping();
                }
                
                clientcx.Post(()=>pausestatus(_ispaused ? PauseStatus.Pause : PauseStatus.Unpause));
            });
        }

        /// <summary>
        /// Under the lock it clears the crossfade, pending events, the stop flag and the playing
        /// track, and takes the stream and env. It disposes them outside the lock, then calls the
        /// subclass end hook. The buffering and next tracks are left as they are.
        /// </summary>
        void _EndStream(bool hard=false) { //you must NOT be holding _lock when you call this (must not be set as the current track)
            AudioStream stream=null;
            AudioEnv env=null;
            
            lock(_lock) {
                CrossFadeOutTrack=null;
                _crossfade_total_samples=0;
                _crossfade_sample=0;
                _pending_events.Clear();
                _stop_on_next_track_transition=false;
                PlayingTrack=null;            
                NotifyProcessingSpeedEnded();
                SignalPath.ClearClipping();

                env=_stream_env;
                stream=_current_stream;

                _stream_env=null;
                _current_stream=null;
            }

            // The stream is disposed before the env it was created in.
            if(stream!=null)
                stream.Dispose();

            if (env!=null)
                env.Dispose();

            if (hard) {
                EndStreamHard();                
            } else {
                EndStream();
            }
        }
        
        public void Stop(bool hard=false) { Post(delegate () { _Stop(hard); }); }
        /// <summary>
        /// Bumping _lastplay and _lastadd makes any open still in flight discard its result. It
        /// reports StoppedUser, clears the next, buffering and deferred slots, and then ends the
        /// stream.
        /// </summary>
        void _Stop(bool hard=false) {
            Eldelin.Debug.WriteTrace("[zoneplayer] stopped");
            
            lock(_lock) {
                _ClearFadeOut();
                _pause_pending=false;                
                _lastplay++;
                _lastadd++;

                if (PlayingTrack!=null)
                    PlayingTrack.NotifyPlayFeedback(new PlayFeedback(PlayFeedbackType.StoppedUser));

                NextTrack=null;
                BufferingTrack=null;
                _ispaused=false;
                PlayOnUnpauseTrack=null; //we must clear this aggressively or _StartStream won't play if nothing is selected (because it's counting on us to detect PlayOnUnpauseTrack)
            }

            _EndStream(hard);
        }
        
        /// <summary>
        /// Applies only after throttling succeeds and only to the playing track with a matching id;
        /// any other outcome reports false to the caller.
        /// </summary>
        public void Seek(string usertrackid, int seek_ms, Action<bool> cb_didseek) {
            Post(delegate(Zalsabex.CallingThread clientcx) {
                _ThrottleSeeks(delegate(bool success) {
                    if (success) {
                        if (PlayingTrack!=null && PlayingTrack.UserTrackId==usertrackid) {
                            _ClearFadeOut();
                            _SeekAndPlay(PlayingTrack, seek_ms);
                            clientcx.Post(()=>cb_didseek(true));
                        } else { //reject seeks of the wrong track as a no-op so we eventually converge according to our client
                            clientcx.Post(()=>cb_didseek(false));
                        }
                    } else {
                        Eldelin.Debug.WriteWarning("Client is seeking too fast--throttling seek to prevent thrashing");
                        clientcx.Post(()=>cb_didseek(false));
                    }
                });
            });    
        }

        void _ThrottleSeeks(Action<bool> p) {
            // queue a tick in the future for 40ms. if we don't see another seek
            // increment _lastseek before the tick expires, fire our callback

            int seek=++_lastseek;
            // For example, three seeks within 40 ms leave _lastseek at 3; the timers for seeks 1
            // and 2 report false and only the last seek runs.
            Zalsabex.CallingThread.Current.AddOneShotTimer(40, ()=>p(seek==_lastseek), null);
        }
        /// <summary>
        /// Clamps the position to between 0 and one ms before the end. For example, 441000 frames
        /// at 44100 Hz gives a maximum of 10000 ms, so 12000 becomes 9999. While paused it stores
        /// the seek and updates the display; otherwise it restarts the stream at the new position.
        /// </summary>
        void _SeekAndPlay(ZonePlayerTrack track, long seek_ms) {
            if (seek_ms<0)
                seek_ms=0;

            if(track.FrameCount!=null) {
                var maxms=track.BackingFormat.SamplesToMs(track.FrameCount.Value);

                if(seek_ms>maxms-1) {
                    seek_ms=maxms-1;
                }            
            }

            // _EndStream clears PlayingTrack, which DecRefs this track, so the extra reference
            // keeps it alive through the restart.
            track.IncRef();
            try {                
                if (_ispaused) {
                    _seek_on_unpause=seek_ms;

                    //if we're paused now, this must change our relative clock
                    //so update the display.
                    track.NotifyPlayFeedback(new PlayFeedback(PlayFeedbackType.Time, null, null, null, (int)seek_ms));
                } else {
                    //first, terminate the current stream
                    _EndStream();

                    //then execute the seek
                    if (seek_ms==0) {
                        //HACK: for 0 second seeks, we don't purge 
                        track.SetBounds(_crossfade_ms);
                        track.SeekMs(seek_ms);
                    } else {
                        track.SeekMs(seek_ms);
                    }

                    // Playing and buffering start on the same track, so reading resumes from the
                    // sought position.
                    PlayingTrack=BufferingTrack=track;
                
                    _StartStream();

                    track.NotifyPlayFeedback(new PlayFeedback(PlayFeedbackType.Playing));
                }
            }
            finally {
                track.DecRef();
            }
        }
        /// <summary>
        /// If read-ahead is already on the queued track, both slots are cleared and the next
        /// advance ends the stream. Both slots being null also counts as equal here. The counter
        /// bump makes an in-flight _Queue discard its result.
        /// </summary>
        public void ClearQueuedMedia() {
            Post(delegate () {
                if (NextTrack==BufferingTrack) {
                    WriteTrace("BufferingTrack == NextTrack during ClearQueuedMedia, setting _stop_on_next_track_transition");

                    //clear the queued track
                    NextTrack=BufferingTrack=null;

                    //tell the next track advance that we don't plan to play it, so end the stream
                    _stop_on_next_track_transition=true;
                } else {
                    NextTrack=null;
                }

                _lastclearqueuedmedia++;
            });
        }
        #endregion


        #region Play and Queue
        //cb_playfeedback is expected to follow IAudioDevice's "_cb" naming convention, i.e. always able to be invoked on the client's thread

        public void Play(PlayMode how, PlayParameters playparams, IPlayable p, string usertrackid, string url, Action<PlayFeedback> cb_playfeedback) {
            Post(delegate(Zalsabex.CallingThread clientcx) {
                if(how==PlayMode.Queue) {
                    _Queue(playparams, p, usertrackid, url, pf=>clientcx.Post(()=>cb_playfeedback(pf)));
                } else {
                    _Play(playparams, p, usertrackid, url, pf=>clientcx.Post(()=>cb_playfeedback(pf)));
                }
            });
        }

        /// <summary>
        /// Stops the current playback, takes a new generation and reports Loading, then opens the
        /// track asynchronously. In the callback it checks the generation, prepares the track,
        /// applies any initial seek, and either parks the track for unpause or starts the stream.
        /// </summary>
        void _Play(PlayParameters playparams, IPlayable p, string usertrackid, string url, Action<PlayFeedback> cb_playfeedback) {
            WriteTrace("Playing: " + Eldelin.Utils.UrlWithoutQueryForLog(url));
            
            _ClearFadeOut();
            _Stop(false);

            // _Stop has already bumped _lastplay, and this second increment gives the generation
            // this play captures.
            int play=++_lastplay;

            cb_playfeedback(new PlayFeedback(PlayFeedbackType.Loading)); //could be invoked on any thread

            _Open(url, playparams, p, usertrackid, cb_playfeedback, true, delegate(Result<ZonePlayerTrack> result) {
                WriteTrace("    Open Result (Playing):" + result);

                if (result.IsSuccess) {
                    // A newer play or stop makes this result stale, so the track is disposed and
                    // the caller gets StoppedUser.
                    if (_lastplay!=play) { //abort -- we queued something after this play and cancelled it
                        result.Value.Dispose();
                        WriteTrace("Aborting play because track changed");
                        cb_playfeedback(new PlayFeedback(PlayFeedbackType.StoppedUser));
                        return;
                    }

                    // Ends the stream again here, since another stream may have started while the
                    // open was pending.
                    _EndStream(false);
                    _EnsurePrepared(result.Value);

                    if(playparams.InitialSeekMs!=-1) {
                        WriteTrace("Performing initial seek to "+playparams.InitialSeekMs);
                        result.Value.SeekMs(playparams.InitialSeekMs);
                    }

                    if(_lastplay==play) { //which it _should_ always be, because we check in the outer loop, once to make sure it's not already bad, and once here to make sure it _still_ isn't
                        // Consumes any pending pause: the track goes to PlayOnUnpauseTrack and
                        // waits for Pause(Unpause).
                        if (playparams.StartPaused || _pause_pending) {
                            WriteTrace("Starting paused");

                            _pause_pending=false;

                            cb_playfeedback(new PlayFeedback(PlayFeedbackType.StartPaused));
                            _ispaused=true;

                            PlayOnUnpauseTrack = result.Value;
                        } else {
                            _pause_pending=false;
                        
                            _ispaused=false;

                            WriteTrace("Starting playback");

                            BufferingTrack=PlayingTrack=result.Value;
                            // Bounds include the initial seek, so crossfade limits fit the portion
                            // of the track actually played.
                            PlayingTrack.SetBounds(_crossfade_ms, playparams.InitialSeekMs);

                            _StartStream();

                            result.Value.NotifyPlayFeedback(new PlayFeedback(PlayFeedbackType.Playing));
                        }
                    }
                } else {
                    //something bad happened or we were cancelled
                    if (_lastplay!=play) { //we were cancelled
                        cb_playfeedback(new PlayFeedback(PlayFeedbackType.StoppedUser));
                        return;
                    }

                    //something bad happened. was it bad or was it really bad
                    _Stop();

                    if (result.Status==AudioSignalStatus.CorruptMedia) {
                        Eldelin.Debug.WriteWarning("[zoneplayer] couldn't play URL {0}: corrupt media", url);
                        cb_playfeedback(new PlayFeedback(PlayFeedbackType.StoppedCorruptMedia));
                        return;
                    }

                    Eldelin.Debug.WriteWarning("[zoneplayer] couldn't play URL {0}: other error", url);
                    cb_playfeedback(new PlayFeedback(PlayFeedbackType.StoppedOpenFailed));
                }
            });
        }

        /// <summary>
        /// Creates the audio signal through the factory with cache hints. On success it pushes the
        /// content format to the library on the media thread when an id is present, and wraps the
        /// signal in a ZonePlayerTrack. startbuffering is true for play and false for queue.
        /// </summary>
        void _Open(string url, PlayParameters playparams, IPlayable p, string usertrackid, Action<PlayFeedback> cb_playfeedback, bool startbuffering, ResultCallback<ZonePlayerTrack> cb_result) {
            var u=url;

            ResultCallback<AudioSignalCreateResult> cb=(Result<AudioSignalCreateResult> result) => {
                if (result.IsSuccess) {
                    if (playparams.Info.ContentSooid != null) {
                        SharedState<MediaThread>.Post(()=>
                            _state.Music.Library.Slurp.PushContentFormat(playparams.Info.ContentSooid.Value, result.Value.Format, result.Value.Signal.Format));
                    }

                    cb_result(new ZonePlayerTrack(LogTag, _env, _state, result.Value.Signal, result.Value.Format, playparams.BitRate, playparams, p, usertrackid, cb_playfeedback, result.Value.Subtitle, startbuffering));
                }
                else
                    cb_result(new Result<ZonePlayerTrack>(result));
            };

            // Each open gets the next ordinal within this player's cache domain.
            var hints = new Zalsabex.Media.CacheHints { Domain = _cache_domain, Ordinal = ++_next_cache_ordinal, LengthSeconds = (p as IPlayableTrack)?.LengthSeconds };
                                
            AudioSignalFactory.Create(u, cb, hints);
        }
        
        /// <summary>
        /// Holds only one queued track: an existing one gets StoppedUser and is replaced. The add
        /// and clear counters are captured before opening, so a later queue or clear makes this
        /// result stale.
        /// </summary>
        void _Queue(PlayParameters playparams, IPlayable p, string usertrackid, string url, Action<PlayFeedback> cb_playfeedback) {
            int add=++_lastadd;
            int clearqueuedmedia=_lastclearqueuedmedia;

            lock(_lock) {
                //NOTE: this is a MATE optimization. Since we don't currently support multiple queued tracks, there's no reason to ever give
                //the state2 code a chance to queue up a track while the previous NextTrack wasn't consumed. Could be a bad choice in the future.
                if (NextTrack != null) {
                    NextTrack.NotifyPlayFeedback(new PlayFeedback(PlayFeedbackType.StoppedUser));

                    NextTrack=null;
                }

                // Read-ahead has already moved past the playing track, so queueing is refused;
                // buffering is cleared and the stop flag makes the next advance end the stream.
                if (BufferingTrack!=PlayingTrack) {
                    WriteTrace("BufferingTrack != PlayingTrack during _Queue. Refusing to queue");
                    BufferingTrack=null;
                    _stop_on_next_track_transition=true;
                    return;
                }
            }

            WriteTrace("Queueing: " + Eldelin.Utils.UrlWithoutQueryForLog(url));

            _Open(url, playparams, p, usertrackid, cb_playfeedback, false, delegate(Result<ZonePlayerTrack> result) {
                WriteTrace("Open result (Queueing): "+result);

                if (result.IsSuccess) {
                    // A newer queue or clear since this open started makes the result stale, so it
                    // is dropped with StoppedUser.
                    if (_lastadd!=add || _lastclearqueuedmedia!=clearqueuedmedia) { //abort -- we queued something after this one or wiped it
                        cb_playfeedback(new PlayFeedback(PlayFeedbackType.StoppedUser));
                        result.Value.Dispose();
                    } else {
                        NextTrack=result.Value;
                    }
                } else {
                    if (_lastadd!=add || _lastclearqueuedmedia!=clearqueuedmedia) {
                        cb_playfeedback(new PlayFeedback(PlayFeedbackType.StoppedUser)); 
                    } else {
                        if (result.Status==AudioSignalStatus.CorruptMedia) {
                            Eldelin.Debug.WriteWarning("[zoneplayer] couldn't queue URL {0}: corrupt media", url);
                            cb_playfeedback(new PlayFeedback(PlayFeedbackType.StoppedCorruptMedia));
                        } else {
                            Eldelin.Debug.WriteWarning("[zoneplayer] couldn't queue URL {0}: other error", url);
                            cb_playfeedback(new PlayFeedback(PlayFeedbackType.StoppedError));
                        }
                    }
                }
            });
        }

        #endregion

        /// <summary>
        /// Applies the analysis data to every held slot whose user track id matches, whichever of
        /// next, playing or buffering holds it.
        /// </summary>
        public void UpdateAnalysisData(string trackid, double gain_db, double? peak_db, int basems, int noisestartms, int noiseendms, int lengthms) {
            Post(delegate(Zalsabex.CallingThread clientcx) {
                var playtracks=new List<ZonePlayerTrack>();

                if (NextTrack!=null) playtracks.Add(NextTrack);
                if (PlayingTrack!=null) playtracks.Add(PlayingTrack);
                if (BufferingTrack!=null) playtracks.Add(BufferingTrack);

                foreach (var playtrack in playtracks) {
                    if (playtrack.UserTrackId==trackid) {
                        playtrack.UpdatePlayParams(gain_db, peak_db, basems, noisestartms, noiseendms, lengthms);
                    }
                }
            });    
        }
        /// <summary>
        /// Tracks read _crossfade_ms when they are prepared, so the new value affects tracks
        /// prepared afterwards. The source path is updated only when the crossfade element actually
        /// changes.
        /// </summary>
        public void SetCrossFade(int fade_ms) {
            Post(delegate () {
                _crossfade_ms=fade_ms;

                if(_crossfade_ms!=0) {
                    var out_element=new CrossFadeSignalPathElement(_crossfade_ms);

                    if(!out_element.Equals(_crossfade_element)) {
                        _crossfade_element=out_element;
                        UpdateSourceSignalPath();
                    }
                } else {
                    if(_crossfade_element!=null) {
                        _crossfade_element=null;
                        UpdateSourceSignalPath();
                    }                    
                }
            });        
        }
        /// <summary>
        /// Takes effect for tracks prepared and streams started after this point; running streams
        /// keep their setting.
        /// </summary>
        public void SetVolumeLeveling(bool enabled) {
            Post(delegate () {
                _volume_leveling=enabled;
            });        
        }

        #region Transport
        public event Action<string> TransportControl;
        /// <summary>
        /// Listeners are invoked on the transport thread, never on the caller's thread.
        /// </summary>
        protected void OnTransportControl(string control) { _transportcx.Post(() => { if(TransportControl!=null) TransportControl(control); }); }
        #endregion
        
        /// <summary>
        /// The flag is set under the lock so Dispose(true) runs only once; ev_readtimeout also
        /// checks it to stop acting after disposal.
        /// </summary>
        public void Dispose() {
            lock (_lock) {
                if (_isdisposed)
                    return;

                _isdisposed = true;
            }

            Dispose(true);
        }

        /// <summary>
        /// Read once from config. When true, ZonePlayerStream zeroes each block after reading, so
        /// the whole pipeline runs but outputs silence.
        /// </summary>
        static readonly bool _force_silence=Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.transport.force_silence").GetBool(false);
        AudioBuffer _cfbuf;
        AudioBuffer _buf;        
        /// <summary>
        /// Samples returned by ReadImp since the stream started, reset in _StartStream; pending
        /// events are stamped with it.
        /// </summary>
        long _stream_time;
        
        #region FadeOut vars
        bool _fadeout_pending;
        bool _fadeout_in_progress;
        bool _fadeout_waitforend;
        double _fadeout_duration_seconds;
        long _fadeout_start_sample;
        Action _fadeout_cb;
        #endregion

        /// <summary>
        /// Adapts ZonePlayerBase.ReadImp to the AudioStream interface. Its format is fixed at
        /// creation from the first track, which is why later tracks must match it for gapless
        /// playback.
        /// </summary>
        public class ZonePlayerStream : AudioStream {
            private readonly ZonePlayerBase _zp;
            private readonly StreamFormat _format;
            public ZonePlayerStream(AudioEnv env, ZonePlayerBase zp, StreamFormat format) : base(env) {
                _zp=zp;
                _format=format;
            }

            override protected int ReadImp(AudioBuffer buf, int nsamples) {
                nsamples=_zp.ReadImp(buf, nsamples);

                // The clear covers only the samples actually returned, sized for float or byte
                // buffers as appropriate.
                if(_force_silence && nsamples>0) {
                    if(buf.IsFloat) {
                        Array.Clear(buf.FloatBuffer, 0, AudioStreamUtil.ComputeFloatBufferSize(buf.Format, nsamples));
                    } else {
                        Array.Clear(buf.ByteBuffer, 0, AudioStreamUtil.ComputeByteBufferSize(buf.Format, nsamples));
                    }
                }

                return nsamples;
            }
            override public bool CanRead { get { return true; } }
            override public StreamFormat Format { get { return _format; } }
            override public long? DurationSamples { get { return null; } } //this field is just passed straight back always
            override public string Description { get { return "ZonePlayerStream"; } }
        } 
    }    
}
