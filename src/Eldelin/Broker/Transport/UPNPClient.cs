/*
 * Wraps one UPnP renderer's AVTransport, RenderingControl and optional ZoneManager services. It
 * turns their actions into awaitable calls and their event subscriptions into .NET events.
 * Blocking actions are posted through SendRequest onto a dedicated synchronization context, while
 * timers are registered on the CallingThread captured at construction. Successful actions and
 * incoming events refresh _last_activity, which a periodic watchdog compares with a
 * device-specific window before raising Timeout. Position, volume and mute are polled by one-shot
 * timers that re-enter their On* method with each new result, and StopTimers and Dispose end that
 * polling.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

using Zalsabex.Audio.UPnP;

namespace Eldelin.Broker.Transport
{
    public class UPNPClient : IDisposable
    {
        private readonly UPNPDevice _device;
        private readonly Service _avtransport;
        private readonly Service _renderingcontrol;
        private readonly Service _zonemanager;
        private readonly object _lock = new object();
        /// <summary>
        /// Captured from CallingThread.Current in the constructor; every one-shot and periodic
        /// timer in this class is registered on it.
        /// </summary>
        private readonly CallingThread _cx;
        private readonly UPNPQuirks _quirks;

        /// <summary>
        /// 0/1 flags set with Interlocked.Exchange, so a second Start call made while the flag is
        /// already 1 returns early. StopTimers sets them back to 0, and pending callbacks check
        /// them before doing any work.
        /// </summary>
        private int _timer_active;
        private int _watchdog_active;
        /// <summary>
        /// Bumped by each Subscribe call and by Dispose; a delayed subscribe callback acts only if
        /// the number it captured is still the current one.
        /// </summary>
        private int _sub_seq;
        /// <summary>
        /// Milliseconds. _sub_delay is the debounce delay for Subscribe and the start delay for
        /// both timer kinds; the other three are the pause between one poll result and the next
        /// request of that kind.
        /// </summary>
        private const long _sub_delay = 500;
        private const long _pos_interval = 300;
        private const long _vol_interval = 1000;
        private const long _mute_interval = 2000;
        /// <summary>
        /// Set to 1 while a poll of that kind awaits its response. A tick that finds it already 1
        /// returns without polling or rescheduling, which ends that tick's chain.
        /// </summary>
        private int _pos_req_pending;
        private int _vol_req_pending;
        private int _mute_req_pending;
        /// <summary>
        /// _req_timeout (3000 ms) is the watchdog period and the age after which the watchdog
        /// forces a position poll. _disc_timeout is the silence allowed before Timeout fires: 12000
        /// ms under the Galvelin quirk and 5000 ms otherwise.
        /// </summary>
        private long _req_timeout;
        private long _disc_timeout;

        private const long _http_interval = 1000;
        /// <summary>
        /// Started in the constructor and stopped in Dispose; SendRequest posts the blocking device
        /// calls here so callers only await.
        /// </summary>
        private readonly ThreadPoolSynchronizationContext _http_thread = new ThreadPoolSynchronizationContext();

        /// <summary>
        /// Refreshed by every incoming event and every successful action; the watchdog measures
        /// silence from this value.
        /// </summary>
        private DateTime _last_activity;
        /// <summary>
        /// Starts at DateTime's default value, so the first watchdog check always sees it as stale
        /// and forces a position poll.
        /// </summary>
        private DateTime _last_pos;
        private DateTime _last_vol;
        private DateTime _last_mute;
        private bool _disposed;

        private string _flavor_tag;
        private Logger _logger;

        /// <summary>
        /// Null until Subscribe or TryRenewAsync fills them; Dispose disposes and clears them.
        /// </summary>
        private EventSubscription _av_sub;
        private EventSubscription _render_sub;
        private EventSubscription _zone_sub;

        public string DeviceId { get { return _device.DeviceId; } }

        public event Action<List<KeyValuePair<string, string>>, string> AvStatus;
        /// <summary>
        /// Raised from the AV subscription's property updates. The handler is copied to a local
        /// first, so an unsubscribe between the null check and the call cannot leave a null
        /// delegate being invoked. The device id is passed along so one handler can serve several
        /// clients.
        /// </summary>
        private void OnAvStatus(List<KeyValuePair<string, string>> keyvals)
        {
            _logger.WriteTrace("av_status");
            _last_activity = DateTime.UtcNow;
            var h = AvStatus;
            if (h != null)
                h(keyvals, _device.DeviceId);
        }


        /// <summary>
        /// Follows the same copy-then-invoke pattern as AvStatus but without the device id.
        /// </summary>
        public event Action<List<KeyValuePair<string, string>>> RenderStatus;
        private void OnRenderStatus(List<KeyValuePair<string, string>> keyvals)
        {
            _last_activity = DateTime.UtcNow;
            var h = RenderStatus;
            if (h != null)
                h(keyvals);
        }

        /// <summary>
        /// The constructor always attaches ev_zoneupdate here, so zone events reach the device
        /// manager even with no outside handler.
        /// </summary>
        public event Action<List<KeyValuePair<string, string>>> ZoneStatus;
        private void OnZoneStatus(List<KeyValuePair<string, string>> keyvals)
        {
            _last_activity = DateTime.UtcNow;
            var h = ZoneStatus;
            if (h != null)
                h(keyvals);
        }

        public Service AvTransport    { get { return _avtransport; } }
        public Service RenderingControl { get { return _renderingcontrol; } }
        public Service ZoneManager { get { return _zonemanager; } }

        public event Func<UPNPClient, ActionResult, bool> PositionUpdate;
        /// <summary>
        /// Schedules the next position poll _pos_interval (300 ms) later, then hands the current
        /// result to PositionUpdate. Returns the handler's answer, or false when no handler is
        /// attached.
        /// </summary>
        private bool OnPosition(ActionResult posinfo)
        {
            _last_activity  = DateTime.UtcNow;
            // The poll re-enters OnPosition with its result. One call therefore keeps a chain
            // running about every 300 ms plus request time, until StopTimers or Dispose makes a
            // tick return early.
            _cx.AddOneShotTimer(_pos_interval, async void () =>
            {
                if (_timer_active == 0 || _disposed)
                    return;

                // Exchange sets and tests the flag in one step, so two ticks firing together
                // cannot both send a request.
                if (Interlocked.Exchange(ref _pos_req_pending, 1) == 1)
                    return;

                var pos = await PositionInfoAsync();
                // Set only here, so the watchdog's stale check reflects when a chained poll last
                // completed.
                _last_pos = DateTime.UtcNow;
                Interlocked.Exchange(ref _pos_req_pending, 0);
                OnPosition(pos);
            });
            var h = PositionUpdate;
            return h != null && h(this, posinfo);
        }

        public event Func<UPNPClient, ActionResult, bool> VolumeUpdate;
        private bool OnVolume(ActionResult volinfo)
        {
            _last_activity = DateTime.UtcNow;
            // Same self-rescheduling chain as position, but every 1000 ms, guarded by its own
            // pending flag.
            _cx.AddOneShotTimer(_vol_interval, async void () =>
            {
                if (_timer_active == 0 || _disposed)
                    return;

                if (Interlocked.Exchange(ref _vol_req_pending, 1) == 1)
                    return;

                var info = await VolumeInfoAsync();
                _last_vol = DateTime.UtcNow;
                Interlocked.Exchange(ref _vol_req_pending, 0);
                OnVolume(info);
            });
            var h = VolumeUpdate;
            return h != null && h(this, volinfo);
        }

        public event Func<UPNPClient, ActionResult, bool> MuteUpdate;
        private bool OnMute(ActionResult muteinfo)
        {
            _last_activity = DateTime.UtcNow;
            // Under the Galvelin quirk no follow-up mute poll is scheduled, so OnMute only
            // forwards the given result to MuteUpdate.
            if (_quirks != UPNPQuirks.Galvelin)
            {
                _cx.AddOneShotTimer(_mute_interval, async void () =>
                {
                    if (_timer_active == 0 || _disposed)
                        return;

                    if (Interlocked.Exchange(ref _mute_req_pending, 1) == 1)
                        return;

                    var info = await MuteInfoAsync();
                    _last_mute = DateTime.UtcNow;
                    Interlocked.Exchange(ref _mute_req_pending, 0);
                    OnMute(info);
                });
            }
            var h = MuteUpdate;
            return h != null && h(this, muteinfo);
        }


        public event Func<UPNPDevice, bool> Timeout;
        /// <summary>
        /// The handler receives the device rather than the client, and its bool becomes the
        /// watchdog callback's return value.
        /// </summary>
        private bool OnTimeout()
        {
            var h = Timeout;
            return h != null && h(_device);
        }

        /// <summary>
        /// The zone manager may be null; Subscribe and TryRenewAllAsync skip zone work in that
        /// case.
        /// </summary>
        public UPNPClient(UPNPDevice device, Service avtransport, Service renderingcontrol, Service zonemanager, UPNPQuirks quirks, string tag)
        {
            _device               = device;
            _quirks               = quirks;
            _avtransport          = avtransport;
            _renderingcontrol     = renderingcontrol;
            _zonemanager          = zonemanager;
            ZoneStatus           += ev_zoneupdate;
            _cx                   = CallingThread.Current;
            _http_thread.Start();

            _flavor_tag           = tag;
            _logger              = new Logger("client/" + _flavor_tag, _flavor_tag + "debug", "zalsabex.broker.transport." + _flavor_tag + "_debug");
            _req_timeout          = 3000;
            _disc_timeout         = _quirks == UPNPQuirks.Galvelin ? 12000 : 5000;
            // Starting the clock here gives the watchdog a full disconnect window before any
            // device response.
            _last_activity        = DateTime.UtcNow;
            _logger.WriteWarning("Client created for id: {0}", _device.DeviceId);
        }

        /// <summary>
        /// Debounced. Each call takes a new sequence number and waits _sub_delay: calls at 0 and
        /// 200 ms get 1 and 2, so the 500 ms tick sees 1 ≠ 2 and does nothing, and only the 700 ms
        /// tick subscribes. Services that already have a subscription are skipped, so repeated
        /// calls have no further effect.
        /// </summary>
        public void Subscribe()
        {
            try
            {
                var cur_seq = Interlocked.Increment(ref _sub_seq);
                _cx.AddOneShotTimer(_sub_delay, async void () =>
                {
                    _logger.WriteDebug("subscribe timer, cur_seq: {0}, _sub_seq: {1}", cur_seq, _sub_seq);
                    if (cur_seq == _sub_seq)
                    {
                        if (_av_sub == null)
                        {
                            // Each subscribe runs through SendRequest and is awaited in turn, so
                            // AV, rendering and zone are subscribed in that order.
                            var sub = await SendRequest(()=>AvTransport.Subscribe());
                            _av_sub = sub;
                            _av_sub.PropertyValuesUpdated += OnAvStatus;
                        }
                        if (_render_sub == null)
                        {
                            var sub = await SendRequest(()=>RenderingControl.Subscribe());
                            _render_sub = sub;
                            _render_sub.PropertyValuesUpdated += OnRenderStatus;
                        }
                        if (ZoneManager != null && _zone_sub == null)
                        {
                            var sub = await SendRequest(()=>ZoneManager.Subscribe());
                            _zone_sub = sub;
                            _zone_sub.PropertyValuesUpdated += OnZoneStatus;
                        }
                    }
                } );
            }
            catch (Exception e)
            {
                _logger.WriteWarning("exception occured in subscribe: " + e);
            }
        }

        /// <summary>
        /// Renews AV, then rendering, then zone when present, stopping at the first failed step and
        /// returning that step's result wrapped. Success is reported as ActionResult(false, null),
        /// matching TryRenewAsync's use of the first argument as the failure flag.
        /// </summary>
        public async Task<ActionResult> TryRenewAllAsync()
        {
            _logger.WriteDebug("try renew start");
            var avRenew = await TryRenewAVAsync();
            if (avRenew.Failed)
                return new ActionResult(avRenew);
            var renderRenew = await TryRenewRenderAsync();
            if (renderRenew.Failed)
                return new ActionResult(renderRenew);
            if (ZoneManager != null)
            {
                var zoneRenew = await TryRenewZoneAsync();
                if (zoneRenew.Failed)
                    return new ActionResult(zoneRenew);
            }
            _logger.WriteDebug("try renew end");
            return new ActionResult(false, null);
        }

        /// <summary>
        /// First tries a plain renew on the request thread, and returns that result if it worked or
        /// if resub is false. Otherwise, or when there was no subscription, it drops the old
        /// subscription and makes a fresh one. It stores the new one in the field matching svc and
        /// waits for its first status change.
        /// </summary>
        public async Task<ActionResult> TryRenewAsync(Service svc, EventSubscription sub, EventPropertyValueDelegate ev, bool resub = true)
        {
            _logger.WriteTrace("try renew start: {0}", svc.ServiceId);
            if(sub!=null)
            {
                var thisRenew = await SendRequest(()=>sub.TryRenew());
                _logger.WriteInfo("try renew after renew: {0}, failed: {1}, code: {2}", svc.ServiceId, thisRenew.Failed, thisRenew.FailureMessage);
                if (!thisRenew.Failed || !resub)
                    return new ActionResult(thisRenew);
            }
            // Completed by the first SubscriptionStatusChanged report; r is true when subscribed,
            // so the returned failure flag is its negation.
            var tcs = new TaskCompletionSource<bool>();
            SubscriptionStatusDelegate cb = _ => tcs.SetResult(_);
            // Both calls are wrapped so that a null or dead subscription does not stop the
            // resubscribe.
            try { sub.PropertyValuesUpdated -= ev; } catch { }
            try { sub.Cancel(); } catch { }
            var newsub = await SendRequest(()=>svc.Subscribe());
            // sub is only a copy of the caller's field, so the field itself is set below by
            // matching svc against the three services.
            sub = newsub;
            if (svc == _avtransport)
                _av_sub = newsub;
            else if (svc == _renderingcontrol)
                _render_sub = newsub;
            else if (svc == _zonemanager)
                _zone_sub = newsub;
            // The property handler moves to the new subscription, so events keep reaching the same
            // On* method.
            sub.PropertyValuesUpdated += ev;
            sub.SubscriptionStatusChanged += cb;
            var r = await tcs.Task;
            // Detached after the first status so later changes are not routed to the completed
            // source.
            sub.SubscriptionStatusChanged -= cb;
            _logger.WriteInfo("try renew end, service reset: {0}, subscribed: {1}", svc.ServiceId, r);
            return new ActionResult(!r, null);
        }

        public async Task<ActionResult> TryRenewAVAsync(bool resub = true)
        {
            return await TryRenewAsync(_avtransport, _av_sub, OnAvStatus, resub);
        }
        public async Task<ActionResult> TryRenewRenderAsync(bool resub = true)
        {
            return await TryRenewAsync(_renderingcontrol, _render_sub, OnRenderStatus, resub);
        }

        public async Task<ActionResult> TryRenewZoneAsync(bool resub = true)
        {
            return await TryRenewAsync(_zonemanager, _zone_sub, OnZoneStatus, resub);
        }

        /// <summary>
        /// Forwards only ZoneGroupState values to the device manager and ignores other zone
        /// properties; each matching entry in a batch is forwarded.
        /// </summary>
        private void ev_zoneupdate(List<KeyValuePair<string, string>> keyvals)
        {
            foreach (var kvp in keyvals)
            {
                if (kvp.Key == "ZoneGroupState")
                {
                    _logger.WriteDebug("ev_zoneupdate, zonestate: " + kvp.Value);
                    _device.Manager.OnZoneUpdate(kvp.Value);
                }
            }
        }

        /// <summary>
        /// Only the first call after a stop proceeds. After _sub_delay it runs one position request
        /// on the thread pool and passes the result to OnPosition, which starts the
        /// self-rescheduling position chain.
        /// </summary>
        public void StartTimers()
        {
            _logger.WriteDebug("start timers, active: {0}", _timer_active);
            if (Interlocked.Exchange(ref _timer_active, 1) == 1)
                return;

            _cx.AddOneShotTimer(_sub_delay, () =>
            {
                if (_timer_active == 1)
                {
                    // This first request calls PositionInfo directly on a pool thread rather than
                    // through SendRequest.
                    Task.Run(() => OnPosition(PositionInfo()));
                    _last_activity = DateTime.UtcNow;
                }
            });
        }

        /// <summary>
        /// Uses the same one-shot guard as StartTimers; after 500 ms it registers a periodic check
        /// every _req_timeout (3000 ms).
        /// </summary>
        public void StartWatchdogTimer()
        {
            _logger.WriteDebug("start watchdog, active: {0}", _watchdog_active);
            if (Interlocked.Exchange(ref _watchdog_active, 1) == 1)
                return;

            _cx.AddOneShotTimer(_sub_delay, () =>
            {
                if (_watchdog_active == 1)
                {
                    _cx.AddPeriodicTimer(_req_timeout,()=>
                    {
                        _logger.WriteDebug("watchdog, cur time: {0} last: {1}, active: {2}", DateTime.UtcNow, _last_activity, _watchdog_active);
                        if (_watchdog_active == 0 || _disposed)
                        {
                            _logger.WriteDebug("watchdog, timers not active");
                            return true;
                        }

                        // Example with the 5000 ms window: activity last seen 6 s ago triggers
                        // Timeout. Because checks run every 3 s, silence is noticed between 5 and
                        // about 8 s after it began.
                        if (DateTime.UtcNow.Subtract(_last_activity) > TimeSpan.FromMilliseconds(_disc_timeout))
                        {
                            _logger.WriteTrace("watchdog, timeout triggered");
                            return OnTimeout();
                        }

                        _logger.WriteDebug("watchdog, timeout not triggered");
                        // If no chained poll has finished in the last 3 s, a position request is
                        // sent. A successful answer refreshes _last_activity before the disconnect
                        // window runs out.
                        if (DateTime.UtcNow.Subtract(_last_pos) > TimeSpan.FromMilliseconds(_req_timeout))
                        {
                            Task.Run(() => OnPosition(PositionInfo()));
                        }
                        // An ordinary tick returns false. It returns true when the watchdog has
                        // been stopped, and Timeout's answer when the device went quiet.
                        return false;
                    });
                    _last_activity = DateTime.UtcNow;
                }
            });
        }

        /// <summary>
        /// Only clears the flags. Callbacks already scheduled still run but return early, and the
        /// periodic watchdog returns true on its next tick.
        /// </summary>
        public void StopTimers()
        {
            _logger.WriteTrace("timers stopped");
            _timer_active     = 0;
            _watchdog_active  = 0;
        }


        /// <summary>
        /// Runs func on _http_thread and completes the task with its result or its exception, so
        /// awaiting callers see device exceptions rethrown.
        /// </summary>
        private Task<ActionResult> SendRequest(Func<ActionResult> func)
        {
            var tcs = new TaskCompletionSource<ActionResult>();
            _http_thread.Post(() => { try { tcs.SetResult(func()); } catch (Exception e) { tcs.SetException(e); } });
            return tcs.Task;
        }

        /// <summary>
        /// Same as the overload above, for subscription objects.
        /// </summary>
        private Task<EventSubscription> SendRequest(Func<EventSubscription> func)
        {
            var tcs = new TaskCompletionSource<EventSubscription>();
            _http_thread.Post(() => { try { tcs.SetResult(func()); } catch (Exception e) { tcs.SetException(e); } });
            return tcs.Task;
        }

        public async Task<ActionResult> PlaylistClearAsync()
        {
            return await SendRequest(()=>PlaylistClear());
        }
        private ActionResult PlaylistClear()
        {
            _logger.WriteTrace("playlist clear request");
            // InstanceID 0 is passed on every AVTransport and RenderingControl action in this
            // class.
            var res = _avtransport.DoAction("RemoveAllTracksFromQueue", "InstanceID", "0");
            if (!res.Failed)
                _last_activity = DateTime.UtcNow;
            _logger.WriteTrace("playlist clear response");
            return res;
        }

        public async Task<ActionResult> SetURIAsync(string uri, string meta_uri)
        {
            // Activity is stamped before the request, as well as after a successful response
            // inside SetURI.
            _last_activity = DateTime.UtcNow;
            _logger.WriteTrace("seturiasync start, device: {0}, uri: {1}", DeviceId, uri);
            return await SendRequest(() => SetURI(uri, meta_uri));
        }

        private ActionResult SetURI(string uri, string meta_uri)
        {
            _logger.WriteTrace("seturi request, uri: {0}", uri);
            var res = _avtransport.DoAction("SetAVTransportURI", "InstanceID", "0", "CurrentURI", uri, "CurrentURIMetaData", meta_uri);
            if (!res.Failed)
                _last_activity = DateTime.UtcNow;
            if (res.Failed)
                _logger.WriteTrace("setURI failed, message: {0}", res.FailureMessage);
            _logger.WriteTrace("seturi response, uri: {0}", uri);
            return res;
        }

        public async Task<ActionResult> SetNextURIAsync(string uri, string meta_uri)
        {
            return await SendRequest(() => SetNextURI(uri, meta_uri));
        }
        private ActionResult SetNextURI(string uri, string meta_uri)
        {
            _logger.WriteTrace("next uri request");
            var res = _avtransport.DoAction("SetNextAVTransportURI", "InstanceID", "0", "NextURI", uri, "NextURIMetaData", meta_uri);
            _logger.WriteTrace("next uri response");
            if (!res.Failed)
                _last_activity = DateTime.UtcNow;
            return res;
        }

        public async Task<ActionResult> PlayAsync()
        {
            return await SendRequest(()=>Play());
        }
        private ActionResult Play()
        {
            _logger.WriteTrace("play request");
            // Speed "1" requests normal playback speed.
            var res = _avtransport.DoAction("Play", "InstanceID", "0", "Speed", "1");
            _logger.WriteTrace("play response");
            if (!res.Failed)
                _last_activity = DateTime.UtcNow;
            return res;
        }

        public async Task<ActionResult> NextAsync()
        {
            return await SendRequest(()=>Next());
        }
        private ActionResult Next()
        {
            _logger.WriteTrace("next request");
            var res = _avtransport.DoAction("Next", "InstanceID", "0");
            if (!res.Failed)
                _last_activity = DateTime.UtcNow;
            _logger.WriteTrace("next response");
            return res;
        }

        public async Task<ActionResult> PauseAsync()
        {
            return await SendRequest(()=>Pause());
        }
        private ActionResult Pause()
        {
            _logger.WriteTrace("pause request");
            var res = _avtransport.DoAction("Pause", "InstanceID", "0");
            if (!res.Failed)
                _last_activity = DateTime.UtcNow;
            _logger.WriteTrace("pause response");
            return res;
        }

        public async Task<ActionResult> StopAsync()
        {
            _logger.WriteTrace("stop async start");
            return await SendRequest(()=>Stop());
        }

        private ActionResult Stop()
        {
            _logger.WriteTrace("stop request, device: {0}", DeviceId);
            var res = _avtransport.DoAction("Stop", "InstanceID", "0");
            if (!res.Failed)
                _last_activity = DateTime.UtcNow;
            _logger.WriteTrace("stop response");
            return res;
        }

        public async Task<ActionResult> SetVolumeAsync(ushort volume)
        {
            return await SendRequest(()=>SetVolume(volume));
        }
        private ActionResult SetVolume(ushort volume)
        {
            _logger.WriteTrace("set vol request, val: {0}", volume);
            // ushort keeps the value non-negative; for example, 25 is sent as "25" on the Master
            // channel.
            var res = _renderingcontrol.DoAction("SetVolume", "InstanceID", "0", "Channel", "Master", "DesiredVolume", volume.ToString());
            if (!res.Failed)
                _last_activity = DateTime.UtcNow;
            _logger.WriteTrace("set vol response");
            return res;
        }

        public async Task<ActionResult> SetMuteAsync(bool mute)
        {
            return await SendRequest(()=>SetMute(mute));
        }
        private ActionResult SetMute(bool mute)
        {
            _logger.WriteTrace("set mute request, val: {0}", mute);
            // The flag is sent as "1" for muted and "0" otherwise.
            var muteString = mute ? "1" : "0";
            var res = _renderingcontrol.DoAction("SetMute", "InstanceID", "0", "Channel", "Master", "DesiredMute", muteString);
            if (!res.Failed)
                _last_activity = DateTime.UtcNow;
            _logger.WriteTrace("set mute response");
            return res;
        }


        public async Task<ActionResult> TransportInfoAsync()
        {
            return await SendRequest(()=>TransportInfo());
        }
        private ActionResult TransportInfo()
        {
            _logger.WriteDebug("trans info request, time: " + DateTime.UtcNow.ToString());
            var res = _avtransport.DoAction("GetTransportInfo", "InstanceID", "0");
            if (!res.Failed)
                _last_activity = DateTime.UtcNow;
            _logger.WriteDebug("trans info response, time: " + _last_activity.ToString());
            return res;
        }

        public async Task<ActionResult> PositionInfoAsync()
        {
            return await SendRequest(()=>PositionInfo());
        }
        private ActionResult PositionInfo()
        {
            _logger.WriteDebug("pos info request, time: " + DateTime.UtcNow.ToString());
            var res = _avtransport.DoAction("GetPositionInfo", "InstanceID", "0");
            if (!res.Failed)
                _last_activity = DateTime.UtcNow;
            _logger.WriteDebug("pos info response, time: " + _last_activity.ToString());
            return res;
        }

        public async Task<ActionResult> VolumeInfoAsync()
        {
            return await SendRequest(()=>VolumeInfo());
        }
        private ActionResult VolumeInfo()
        {
            _logger.WriteTrace("vol info request");
            var res = _renderingcontrol.DoAction("GetVolume", "InstanceID", "0", "Channel", "Master");
            if (!res.Failed)
                _last_activity = DateTime.UtcNow;
            _logger.WriteDebug("vol info, time: " + _last_activity.ToString());
            _logger.WriteTrace("vol info response");
            return res;
        }

        public async Task<ActionResult> MuteInfoAsync()
        {
            return await SendRequest(()=>MuteInfo());
        }
        private ActionResult MuteInfo()
        {
            var res = _renderingcontrol.DoAction("GetMute", "InstanceID", "0", "Channel", "Master");
            if (!res.Failed)
                _last_activity = DateTime.UtcNow;
            _logger.WriteDebug("mute info, time: " + _last_activity.ToString());
            return res;
        }

        public async Task<ActionResult> GetOutputFixedAsync()
        {
            return await SendRequest(()=>GetOutputFixed());
        }
        private ActionResult GetOutputFixed()
        {
            var res = _renderingcontrol.DoAction("GetOutputFixed", "InstanceID", "0");
            if (!res.Failed)
                _last_activity = DateTime.UtcNow;
            _logger.WriteDebug("output fixed result");
            // The result is enumerated as key/value pairs, and each output argument is logged.
            foreach (var kvp in res)
                _logger.WriteDebug("key: {0}, val: {1}", kvp.Key, kvp.Value);
            return res;
        }

        public async Task<ActionResult> BecomeStandaloneAsync()
        {
            return await SendRequest(()=>BecomeStandalone());
        }
        private ActionResult BecomeStandalone()
        {
            var res = _avtransport.DoAction("BecomeCoordinatorOfStandaloneGroup", "InstanceID", "0");
            if (!res.Failed)
                _last_activity = DateTime.UtcNow;
            return res;
        }


        /// <summary>
        /// Synchronous: calls PositionInfo on the caller's thread instead of through SendRequest,
        /// so it blocks until the device answers.
        /// </summary>
        public ActionResult CheckAlive()
        {
            var posinfo = PositionInfo();
            if(!posinfo.Failed)
                _last_activity = DateTime.UtcNow;
            return posinfo;
        }

        /// <summary>
        /// Guarded by _disposed, so a second call only logs. Each subscription dispose is wrapped
        /// because any of them may still be null.
        /// </summary>
        public void Dispose()
        {
            _logger.WriteTrace("disposing, id: {0}", DeviceId);
            if (_disposed)
                return;
            _disposed = true;
            try { _av_sub.Dispose(); } catch { }
            _av_sub = null;
            try { _render_sub.Dispose(); } catch { }
            _render_sub = null;
            try { _zone_sub.Dispose(); } catch { }
            _zone_sub = null;
            // Clearing the flags makes scheduled poll and watchdog callbacks return on their next
            // run.
            StopTimers();
            _http_thread.Stop();
            // A Subscribe tick still pending now sees a stale sequence number and does nothing.
            Interlocked.Increment(ref _sub_seq);
        }
    }
}
