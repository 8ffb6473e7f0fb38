/*
 * Drives one UPnP renderer through its AV transport, rendering control and optional zone manager
 * services: it sends transport and volume actions, keeps event subscriptions alive, polls
 * position, volume and mute, and watches for silence. SendRequest posts each blocking DoAction
 * call to the _http_thread context and returns a task that CompleteFromResult settles. Successful
 * replies and incoming events stamp _last_activity, and the watchdog compares that stamp with
 * _disc_timeout. The poll loops are one-shot timers on the captured CallingThread, and each On*
 * handler re-arms its own. The loops are gated by _timer_active, _disposed and a pending flag per
 * flavour. Callers start things with Subscribe, StartTimers and StartWatchdogTimer, and shut them
 * down with StopTimers and Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Zalsabex.Audio.UPnP;
using Zalsabex.Logging;
using Action = System.Action;

namespace Zalsabex.Broker.Transport
{
  public class UPNPClient : IDisposable
  {
    public              string DeviceId => _device.DeviceId;

    private readonly    UPNPDevice _device;
    private readonly    Service _avtransport;
    private readonly    Service _renderingcontrol;
    /// <summary>
    /// May be null. The constructor then creates no zone link, and TryRenewAllAsync skips the zone
    /// renewal.
    /// </summary>
    private readonly    Service _zonemanager;

    /// <summary>
    /// Unlike RenderStatus and ZoneStatus, this event also passes the device id with the key/value
    /// pairs.
    /// </summary>
    public              event Action<List<KeyValuePair<string, string>>, string>? AvStatus;
    /// <summary>
    /// Called through _av_link for each evented property batch. Every event counts as activity, so
    /// a device that only sends events still keeps the watchdog quiet.
    /// </summary>
    private             void OnAvStatus( List<KeyValuePair<string, string>> keyvals )
    {
      _logger.WriteTrace( "av_status" );
      _last_activity = DateTime.UtcNow;

      // Copying the delegate to a local first means an unsubscribe on another thread, between the
      // null check and the call, cannot turn the invoked delegate into null.
      var cb = AvStatus;
      cb?.Invoke( keyvals, _device.DeviceId );
    }

    public              event Action<List<KeyValuePair<string, string>>>? RenderStatus;
    private             void OnRenderStatus( List<KeyValuePair<string, string>> keyvals )
    {
      _last_activity = DateTime.UtcNow;

      var cb = RenderStatus;
      cb?.Invoke( keyvals );
    }

    public              event Action<List<KeyValuePair<string, string>>>? ZoneStatus;
    private             void OnZoneStatus( List<KeyValuePair<string, string>> keyvals )
    {
      _last_activity = DateTime.UtcNow;

      var cb = ZoneStatus;
      cb?.Invoke( keyvals );
    }

    public              Service AvTransport => _avtransport;
    public              Service RenderingControl => _renderingcontrol;
    public              Service ZoneManager => _zonemanager;

    /// <summary>
    /// The handler's bool becomes OnPosition's return value. With several handlers attached, C#
    /// returns the value of the last one.
    /// </summary>
    public              event Func< UPNPClient, ActionResult, bool>? PositionUpdate;
    /// <summary>
    /// Delivers one position reply, then schedules the next poll _pos_interval (300 ms) later. The
    /// timer callback calls OnPosition again with the new reply, so the loop keeps itself going
    /// whether the reply failed or not. It ends only when the callback sees _timer_active at 0 or
    /// _disposed set. The method returns false when no one is subscribed.
    /// </summary>
    private             bool OnPosition( ActionResult posinfo )
    {
      _last_activity = DateTime.UtcNow;
      _cx.AddOneShotTimer(
        _pos_interval,
        async () =>
        {
          // One arm of the poll loop per device. A request can outlive
          // _pos_interval and several callers re-arm us, so without this guard
          // the requests would overlap.
          if( _timer_active == 0 || _disposed ) return;
          // Exchange returns the old value, so 1 means a request is still outstanding. This arm
          // then returns without re-arming, and the outstanding request's own OnPosition call
          // carries the loop on.
          if( Interlocked.Exchange( ref _pos_req_pending, 1 ) == 1 ) return;

          // _last_pos is stamped only when PositionInfoAsync returns without throwing, even if it
          // returns a failed result. Cleanup clears the pending flag on every exit, so the next
          // arm is never blocked for good.
          ActionResult again = await PollRequestAsync(
            async () => { var r = await PositionInfoAsync(); _last_pos = DateTime.UtcNow; return r; },
            () => Interlocked.Exchange( ref _pos_req_pending, 0 ),
            e => _logger.WriteWarning( "position request threw, re-arming poll: " + e ) );
          OnPosition( again );
        },
        null );

      return PositionUpdate != null && PositionUpdate( this, posinfo );
    }

    public              event Func< UPNPClient, ActionResult, bool>? VolumeUpdate;
    /// <summary>
    /// Same loop as OnPosition for GetVolume, with a 1000 ms interval, its own pending flag, and
    /// _last_vol as its timestamp.
    /// </summary>
    private             bool OnVolume( ActionResult volinfo )
    {
      _last_activity = DateTime.UtcNow;
      _cx.AddOneShotTimer(
        _vol_interval,
        async () =>
        {
          if( _timer_active == 0 || _disposed ) return;
          if( Interlocked.Exchange( ref _vol_req_pending, 1 ) == 1 ) return;

          ActionResult again = await PollRequestAsync(
            async () => { var r = await VolumeInfoAsync(); _last_vol = DateTime.UtcNow; return r; },
            () => Interlocked.Exchange( ref _vol_req_pending, 0 ),
            e => _logger.WriteWarning( "volume request threw, re-arming poll: " + e ) );
          OnVolume( again );
        },
        null );

      return VolumeUpdate != null && VolumeUpdate( this, volinfo );
    }

    public              event Func< UPNPClient, ActionResult, bool>? MuteUpdate;
    /// <summary>
    /// Same loop shape for GetMute with a 2000 ms interval, except that the Galvelin quirk
    /// suppresses re-arming.
    /// </summary>
    private             bool OnMute( ActionResult muteinfo )
    {
      _last_activity = DateTime.UtcNow;

      // Galvelin devices get no periodic mute poll; the initial OnMute result is still delivered, but
      // nothing re-arms it.
      if( _quirks != UPNPQuirks.Galvelin )
      {
        _cx.AddOneShotTimer(
          _mute_interval,
          async () =>
          {
            if( _timer_active == 0 || _disposed ) return;
            if( Interlocked.Exchange( ref _mute_req_pending, 1 ) == 1 ) return;

            ActionResult again = await PollRequestAsync(
              async () => { var r = await MuteInfoAsync(); _last_mute = DateTime.UtcNow; return r; },
              () => Interlocked.Exchange( ref _mute_req_pending, 0 ),
              e => _logger.WriteWarning( "mute request threw, re-arming poll: " + e ) );
            OnMute( again );
          },
          null );
      }

      return MuteUpdate != null && MuteUpdate( this, muteinfo );
    }

    /// <summary>
    /// Raised by the watchdog tick. The handler's verdict becomes that tick's return value, and the
    /// tick also returns true when the watchdog is inactive.
    /// </summary>
    public              event Func< UPNPDevice, bool>? Timeout;
    private             bool OnTimeout()
    {
      return Timeout != null && Timeout( _device );
    }

    /// <summary>
    /// Must be constructed on the thread whose CallingThread should run the timers, because _cx
    /// captures CallingThread.Current here. Every poll, subscribe and watchdog timer later goes
    /// through it.
    /// </summary>
    public UPNPClient( UPNPDevice device, Service avtransport, Service renderingcontrol, Service zonemanager, UPNPQuirks quirks, string tag )
    {
      _device             = device;
      _quirks             = quirks;
      _avtransport        = avtransport;
      _renderingcontrol   = renderingcontrol;
      _zonemanager        = zonemanager;
      // The zone handler is attached before the service links exist, so the links are never the
      // first to raise ZoneStatus with no handler attached.
      ZoneStatus         += ev_zoneupdate;

      _cx = CallingThread.Current;

      // Started before any SendRequest can post work to it. SendRequest and both subscribe paths
      // depend on it running.
      _http_thread.Start();

      _flavor_tag = tag;
      _logger = new Logger( "client/" + _flavor_tag, _flavor_tag + "debug", Zalsabex.BitsManagement.Bits.Gate( "zalsabex.broker.transport." + _flavor_tag + "_debug" ) );

      // Each link routes its service's evented property values to the matching On*Status method,
      // which fires the public event.
      _av_link = new UpnpServiceLink( _avtransport, new EventPropertyValueDelegate( OnAvStatus ) );
      _render_link = new UpnpServiceLink( _renderingcontrol, new EventPropertyValueDelegate( OnRenderStatus ) );
      if( _zonemanager != null )
        _zone_link = new UpnpServiceLink( _zonemanager, new EventPropertyValueDelegate( OnZoneStatus ) );

      // 3000 ms serves two purposes: it is the watchdog tick period, and it is the age after which
      // a stale position reply makes the watchdog force an extra position request.
      _req_timeout = 3000;

      // Galvelin devices get a longer silence allowance: 12000 ms against 5000 ms before the watchdog
      // reports a timeout.
      _disc_timeout = _quirks == UPNPQuirks.Galvelin ? 12000 : 5000;

      // Seeds the activity clock. Without it the field would hold default(DateTime), and the first
      // watchdog tick would measure a huge gap and report a timeout at once.
      _last_activity = DateTime.UtcNow;

      _logger.WriteWarning( "Client created for id: {0}", _device.DeviceId );
    }

    private readonly object               _lock = new object();

    readonly Eldelin.ThreadPoolSynchronizationContext _http_thread = new Eldelin.ThreadPoolSynchronizationContext();

    /// <summary>
    /// Defers the actual subscribe by _sub_delay (500 ms). Example: two calls inside that window
    /// take sequence numbers 1 and 2. The first timer then sees 1 != 2 and does nothing, so only
    /// the second call subscribes.
    /// </summary>
    public void Subscribe()
    {
      try
      {
        int cur_seq = Interlocked.Increment( ref _sub_seq );
        _cx.AddOneShotTimer(
          _sub_delay,
          async () => await RunGuardedAsync(
            async () =>
            {
              _logger.WriteDebug( "subscribe timer, cur_seq: {0}, _sub_seq: {1}", cur_seq, _sub_seq );
              if( cur_seq == _sub_seq )
              {
                // Subscribes AV first, then render, then zone, one after another. An exception
                // stops the later ones and is logged through RunGuardedAsync instead of escaping
                // the timer.
                await _av_link!.SubscribeAsync( SendSubscribeRequest );
                await _render_link!.SubscribeAsync( SendSubscribeRequest );
                if( _zone_link != null )
                  await _zone_link.SubscribeAsync( SendSubscribeRequest );
              }
            },
            e => _logger.WriteWarning( "subscribe timer threw: " + e ) ),
          null );
      }
      catch( Exception e )
      {
        // Only failures while scheduling arrive here. Failures inside the deferred body are
        // handled by RunGuardedAsync.
        _logger.WriteWarning( "exception occured in subscribe: " + e );
      }
    }

    /// <summary>
    /// Renews AV, then render, then zone, and stops at the first failed result, returning it
    /// wrapped in a new ActionResult. The success value is ActionResult(false, null); the false
    /// matches the flag that failure paths such as PollRequestAsync set to true.
    /// </summary>
    public async Task<ActionResult> TryRenewAllAsync()
    {
      _logger.WriteDebug( "try renew start" );

      ActionResult res = await TryRenewAVAsync();
      if( res.Failed )
        return new ActionResult( res );

      res = await TryRenewRenderAsync();
      if( res.Failed )
        return new ActionResult( res );

      if( ZoneManager != null )
      {
        res = await TryRenewZoneAsync();
        if( res.Failed )
          return new ActionResult( res );
      }

      _logger.WriteDebug( "try renew end" );
      return new ActionResult( false, null );
    }

    /// <summary>
    /// Adapts a typed try_store to the untyped callback that SubscriptionRenewal.RenewAsync takes,
    /// by casting both arguments to EventSubscription. The subscribe call itself runs on
    /// _http_thread through SendRequest.
    /// </summary>
    public async Task<ActionResult> TryRenewAsync(
      Service svc,
      EventSubscription sub,
      EventPropertyValueDelegate ev,
      Func<EventSubscription, EventSubscription, bool> try_store,
      bool resub = true )
    {
      _logger.WriteTrace( "try renew start: {0}", svc.ServiceId );
      return await SubscriptionRenewal.RenewAsync(
        svc, sub, ev,
        ( expected, fresh ) => try_store( (EventSubscription )expected, ( EventSubscription )fresh ),
        SendRequest,
        async () => await SendRequest( () => svc.Subscribe() ),
        resub,
        m => _logger.WriteInfo( m ) );
    }

    public Task<ActionResult> TryRenewAVAsync( bool resub = true )
    {
      return RenewLink( _av_link, resub );
    }

    public Task<ActionResult> TryRenewRenderAsync( bool resub = true )
    {
      return RenewLink( _render_link, resub );
    }

    public Task<ActionResult> TryRenewZoneAsync( bool resub = true )
    {
      return RenewLink( _zone_link, resub );
    }

    /// <summary>
    /// A null link, as when there is no zone manager, counts as a successful renewal, so
    /// TryRenewAllAsync and other callers carry on.
    /// </summary>
    private Task<ActionResult> RenewLink(
      UpnpServiceLink? link,
      bool resub )
    {
      if( link == null )
        return Task.FromResult( new ActionResult( false, null ) );

      _logger.WriteTrace( "try renew start: {0}", link.ServiceId );
      return link.TryRenewAsync(
        SendRequest,
        SendSubscribeRequest,
        resub,
        m => _logger.WriteInfo( m ) );
    }

    /// <summary>
    /// Adapts the link's subscribe delegate to the EventSubscription overload of SendRequest. A
    /// delegate that returns some other IUpnpSubscription fails the cast inside CompleteFromResult,
    /// so the returned task ends with an InvalidCastException.
    /// </summary>
    private async Task<IUpnpSubscription> SendSubscribeRequest( Func<IUpnpSubscription> subscribe )
    {
      return await SendRequest( () => (EventSubscription )subscribe() );
    }

    /// <summary>
    /// Forwards every ZoneGroupState value in the batch to the device manager, duplicates included,
    /// and ignores every other key.
    /// </summary>
    private void ev_zoneupdate( List<KeyValuePair<string, string>> keyvals )
    {
      foreach( var kv in keyvals )
      {
        if( kv.Key == "ZoneGroupState" )
        {
          _logger.WriteDebug( "ev_zoneupdate, zonestate: "+ kv.Value );
          _device.Manager.OnZoneUpdate( kv.Value );
        }
      }
    }

    /// <summary>
    /// Exchange makes this idempotent: a second call while the loops are active returns at once.
    /// After _sub_delay it starts the position, volume and mute loops, each with one synchronous
    /// request.
    /// </summary>
    public void StartTimers()
    {
      _logger.WriteDebug( "start timers, active: {0}", _timer_active );
      if( Interlocked.Exchange( ref _timer_active, 1 ) == 1 ) return;

      _cx.AddOneShotTimer(
        _sub_delay,
        () =>
        {
          // Checked again because StopTimers may have cleared the flag during the 500 ms delay. In
          // that case no loop starts.
          if( _timer_active == 1 )
          {
            // PositionInfo is sync HTTP. RunGuardedRequest catches any exception
            // and synthesises a failure result, which OnPosition handles like
            // any other reply.
            //
            // Run the request + OnPosition inside one Task so the timer callback
            // doesn't sit blocked on the HTTP round-trip. OnPosition re-schedules
            // its own poll via AddOneShotTimer.
            Task.Run(() => OnPosition( RunGuardedRequest( PositionInfo, _LogDeviceRequestException ) ));
            // Volume and mute start their own loops the same way.
            Task.Run(() => OnVolume( RunGuardedRequest( VolumeInfo, _LogDeviceRequestException ) ));
            Task.Run(() => OnMute( RunGuardedRequest( MuteInfo, _LogDeviceRequestException ) ));

            _last_activity = DateTime.UtcNow;
          }
        },
        null );
    }

    /// <summary>
    /// Also idempotent through Exchange. After _sub_delay it installs a periodic tick every
    /// _req_timeout ms under _watchdogTimer, so that StopTimers and Dispose can cancel it.
    /// </summary>
    public void StartWatchdogTimer()
    {
      _logger.WriteDebug( "start watchdog, active: {0}", _watchdog_active );
      if( Interlocked.Exchange( ref _watchdog_active, 1 ) == 1 ) return;

      _cx.AddOneShotTimer(
        _sub_delay,
        () =>
        {
          if( _watchdog_active == 1 )
          {
            _watchdogTimer.TrySetTimer( () => _cx.AddPeriodicTimer(
              _req_timeout,
              () =>
              {
                _logger.WriteDebug( "watchdog, cur time: {0} last: {1}, active: {2}", DateTime.UtcNow, _last_activity, _watchdog_active );

                if( _watchdog_active == 0 || _disposed )
                {
                  _logger.WriteDebug( "watchdog, timers not active" );
                  return true;
                }

                // Example: a non-Galvelin device last heard 5100 ms ago exceeds the 5000 ms limit and
                // is reported.
                if( DateTime.UtcNow.Subtract( _last_activity ) > TimeSpan.FromMilliseconds( _disc_timeout ) )
                {
                  _logger.WriteTrace( "watchdog, timeout triggered" );
                  return OnTimeout();
                }

                _logger.WriteDebug( "watchdog, timeout not triggered" );

                // Example: a position reply last stamped 3200 ms ago is older than the 3000 ms
                // limit, so one extra request runs. It calls PositionInfo directly without taking
                // _pos_req_pending, and it does not stamp _last_pos; only the poll loop stamps it.
                // Its OnPosition call also arms another poll timer.
                if( DateTime.UtcNow.Subtract( _last_pos ) > TimeSpan.FromMilliseconds( _req_timeout ) )
                  // Same rationale as the StartTimers site above: run the
                  // sync HTTP off the timer's context, and feed the result (or
                  // synthesised failure on exception — see RunGuardedRequest)
                  // into OnPosition.
                  Task.Run(() => OnPosition( RunGuardedRequest( PositionInfo, _LogDeviceRequestException ) ));

                return false;
              },
              null ) );

            _last_activity = DateTime.UtcNow;
          }
        },
        null );
    }

    /// <summary>
    /// Clearing the flags makes every queued poll callback return at its next check without
    /// re-arming, which ends the loops. The watchdog timer is cancelled outright.
    /// </summary>
    public void StopTimers()
    {
      _logger.WriteTrace( "timers stopped" );
      _timer_active = 0;
      _watchdog_active = 0;
      _watchdogTimer.Cancel();
    }

    /// <summary>
    /// Runs func on the current thread and moves its result or its exception into tcs, so the
    /// awaiting caller sees the exception at its await.
    /// </summary>
    public static void CompleteFromResult<T>( TaskCompletionSource<T> tcs, Func<T> func )
    {
      try
      {
        tcs.SetResult( func() );
      }
      catch( Exception e )
      {
        tcs.SetException( e );
      }
    }

    // One arm of the periodic position/volume/mute poll loop. `request` runs the
    // UPnP get and records the time. An exception becomes a failure result, so
    // the caller always gets a verdict and re-arms its timer. `cleanup` runs on
    // every exit, exception or not, so the pending flag is never left set.
    public static async Task<ActionResult> PollRequestAsync(
      Func<Task<ActionResult>> request,
      Action cleanup,
      Action<Exception>? on_exception = null )
    {
      try
      {
        var res = await request();
        return res;
      }
      catch( Exception ex )
      {
        Report( on_exception, ex );
        return new ActionResult( true, ex.Message );
      }
      finally
      {
        // Exceptions from cleanup are reported and swallowed, so they cannot replace the result or
        // failure that the method is already returning.
        try { cleanup(); }
        catch( Exception ex ) { Report( on_exception, ex ); }
      }
    }

    /// <summary>
    /// Awaits body and reports any exception instead of rethrowing it, so a faulting timer body
    /// cannot escape into the timer machinery.
    /// </summary>
    public static async Task RunGuardedAsync( Func<Task> body, Action<Exception> on_exception )
    {
      try
      {
        await body();
      }
      catch( Exception ex )
      {
        Report( on_exception, ex );
      }
    }

    /// <summary>
    /// Synchronous counterpart of PollRequestAsync without cleanup. A throwing request becomes a
    /// failed ActionResult that carries the exception message.
    /// </summary>
    public static ActionResult RunGuardedRequest( Func<ActionResult> request, Action<Exception> on_exception )
    {
      try
      {
        return request();
      }
      catch( Exception ex )
      {
        Report( on_exception, ex );
        return new ActionResult( true, ex.Message );
      }
    }

    /// <summary>
    /// Exceptions thrown by the handler itself are swallowed, so a failing logger cannot escape
    /// from the callers' catch blocks.
    /// </summary>
    private static void Report( Action<Exception>? on_exception, Exception e )
    {
      try { if( on_exception != null ) on_exception( e ); }
      catch { }
    }

    private void _LogDeviceRequestException( Exception e )
    {
      _logger.WriteWarning( "device request failed, synthesising a failure result: {0}", e );
    }

    /// <summary>
    /// Queues func on _http_thread and returns straight away. The task completes on that thread
    /// once DoAction returns or throws.
    /// </summary>
    Task<ActionResult> SendRequest( Func<ActionResult> func )
    {
      var tcs = new TaskCompletionSource<ActionResult>();
      _http_thread.Post( () => CompleteFromResult( tcs, func ) );
      return tcs.Task;
    }

    private Task<EventSubscription> SendRequest( Func<EventSubscription> func )
    {
      var tcs = new TaskCompletionSource<EventSubscription>();
      _http_thread.Post( () => CompleteFromResult( tcs, func ) );
      return tcs.Task;
    }

    public async Task<ActionResult> PlaylistClearAsync()
    {
      return await SendRequest( () => PlaylistClear() );
    }

    /// <summary>
    /// Every AV transport and rendering control action here addresses InstanceID "0". As elsewhere,
    /// only a non-failed reply counts as activity.
    /// </summary>
    private ActionResult PlaylistClear()
    {
      _logger.WriteTrace( "playlist clear request" );
      var res = _avtransport.DoAction(
        "RemoveAllTracksFromQueue",
        "InstanceID", "0" );

      if( !res.Failed )
        _last_activity = DateTime.UtcNow;

      _logger.WriteTrace( "playlist clear response" );
      return res;
    }

    /// <summary>
    /// Stamps activity before the request is queued, so calling this refreshes the watchdog even
    /// when the device later fails the action.
    /// </summary>
    public async Task<ActionResult> SetURIAsync( string uri, string meta_uri )
    {
      _last_activity = DateTime.UtcNow;
      _logger.WriteTrace( "seturiasync start, device: {0}, uri: {1}", DeviceId, uri );
      return await SendRequest( () => SetURI( uri, meta_uri ) );
    }

    /// <summary>
    /// meta_uri is sent unchanged as CurrentURIMetaData. A failure is logged with the device's
    /// message before the result is returned.
    /// </summary>
    private ActionResult SetURI( string uri, string meta_uri )
    {
      _logger.WriteTrace( "seturi request, uri: {0}", uri );
      var res = _avtransport.DoAction(
        "SetAVTransportURI",
        "InstanceID", "0",
        "CurrentURI", uri,
        "CurrentURIMetaData", meta_uri );

      if( !res.Failed )
        _last_activity = DateTime.UtcNow;

      if( res.Failed )
        _logger.WriteTrace( "setURI failed, message: {0}", res.FailureMessage );

      _logger.WriteTrace( "seturi response, uri: {0}", uri );
      return res;
    }

    public async Task<ActionResult> SetNextURIAsync( string uri, string meta_uri )
    {
      return await SendRequest( () => SetNextURI( uri, meta_uri ) );
    }

    /// <summary>
    /// Queues the URI that the device should play after the current one, using the same metadata
    /// pairing as SetURI.
    /// </summary>
    private ActionResult SetNextURI( string uri, string meta_uri )
    {
      _logger.WriteTrace( "next uri request" );
      var res = _avtransport.DoAction(
        "SetNextAVTransportURI",
        "InstanceID", "0",
        "NextURI", uri,
        "NextURIMetaData", meta_uri );

      _logger.WriteTrace( "next uri response" );

      if( !res.Failed )
        _last_activity = DateTime.UtcNow;

      return res;
    }

    public async Task<ActionResult> PlayAsync()
    {
      return await SendRequest( () => Play() );
    }

    /// <summary>
    /// Speed "1" asks for normal playback.
    /// </summary>
    private ActionResult Play()
    {
      _logger.WriteTrace( "play request" );
      var res = _avtransport.DoAction(
        "Play",
        "InstanceID", "0",
        "Speed", "1" );

      _logger.WriteTrace( "play response" );

      if( !res.Failed )
        _last_activity = DateTime.UtcNow;

      return res;
    }

    public async Task<ActionResult> NextAsync()
    {
      return await SendRequest( () => Next() );
    }

    private ActionResult Next()
    {
      _logger.WriteTrace( "next request" );
      var res = _avtransport.DoAction(
        "Next",
        "InstanceID", "0" );

      if( !res.Failed )
        _last_activity = DateTime.UtcNow;

      _logger.WriteTrace( "next response" );
      return res;
    }

    public async Task<ActionResult> PauseAsync()
    {
      return await SendRequest( () => Pause() );
    }

    private ActionResult Pause()
    {
      _logger.WriteTrace( "pause request" );
      var res = _avtransport.DoAction(
        "Pause",
        "InstanceID", "0" );

      if( !res.Failed )
        _last_activity = DateTime.UtcNow;

      _logger.WriteTrace( "pause response" );
      return res;
    }

    public async Task<ActionResult> StopAsync()
    {
      _logger.WriteTrace( "stop async start" );
      return await SendRequest( () => Stop() );
    }

    private ActionResult Stop()
    {
      _logger.WriteTrace( "stop request, device: {0}", DeviceId );

      var res = _avtransport.DoAction(
        "Stop",
        "InstanceID", "0" );

      if( !res.Failed )
        _last_activity = DateTime.UtcNow;

      _logger.WriteTrace( "stop response" );
      return res;
    }

    public async Task<ActionResult> SetVolumeAsync( UInt16 volume )
    {
      return await SendRequest( () => SetVolume( volume ) );
    }

    /// <summary>
    /// The full UInt16 range, 0 to 65535, is passed on without clamping; for example 35 is sent as
    /// "35". Only the Master channel is set.
    /// </summary>
    private ActionResult SetVolume( UInt16 volume )
    {
      _logger.WriteTrace( "set vol request, val: {0}", volume );
      var res = _renderingcontrol.DoAction(
        "SetVolume",
        "InstanceID", "0",
        "Channel", "Master",
        "DesiredVolume", volume.ToString( CultureInfo.InvariantCulture ) );

      if( !res.Failed )
        _last_activity = DateTime.UtcNow;

      _logger.WriteTrace( "set vol response" );
      return res;
    }

    public async Task<ActionResult> SetMuteAsync( bool mute )
    {
      return await SendRequest( () => SetMute( mute ) );
    }

    /// <summary>
    /// Maps true to "1" and false to "0" for DesiredMute on the Master channel.
    /// </summary>
    private ActionResult SetMute( bool mute )
    {
      _logger.WriteTrace( "set mute request, val: {0}", mute );
      var mute_str = mute ? "1" : "0";
      var res = _renderingcontrol.DoAction(
        "SetMute",
        "InstanceID", "0",
        "Channel", "Master",
        "DesiredMute", mute_str );

      if( !res.Failed )
        _last_activity = DateTime.UtcNow;

      _logger.WriteTrace( "set mute response" );
      return res;
    }

    public async Task<ActionResult> TransportInfoAsync()
    {
      return await SendRequest( () => TransportInfo() );
    }

    private ActionResult TransportInfo()
    {
      _logger.WriteDebug( "trans info request, time: " + DateTime.UtcNow.ToString() );
      var res = _avtransport.DoAction(
        "GetTransportInfo",
        "InstanceID", "0" );

      if( !res.Failed )
        _last_activity = DateTime.UtcNow;

      _logger.WriteDebug( "trans info response, time: " + _last_activity.ToString() );
      return res;
    }

    public async Task<ActionResult> PositionInfoAsync()
    {
      return await SendRequest( () => PositionInfo() );
    }

    /// <summary>
    /// A synchronous call that runs on whichever thread invokes it: on _http_thread through
    /// PositionInfoAsync, or on a pool thread from StartTimers, the watchdog and CheckAlive.
    /// </summary>
    private ActionResult PositionInfo()
    {
      _logger.WriteDebug( "pos info request, time: " + DateTime.UtcNow.ToString() );
      var res = _avtransport.DoAction(
        "GetPositionInfo",
        "InstanceID", "0" );

      if( !res.Failed )
        _last_activity = DateTime.UtcNow;

      _logger.WriteDebug( "pos info response, time: " + _last_activity.ToString() );
      return res;
    }

    public async Task<ActionResult> VolumeInfoAsync()
    {
      return await SendRequest( () => VolumeInfo() );
    }

    private ActionResult VolumeInfo()
    {
      _logger.WriteTrace( "vol info request" );
      var res = _renderingcontrol.DoAction(
        "GetVolume",
        "InstanceID", "0",
        "Channel", "Master" );

      if( !res.Failed )
        _last_activity = DateTime.UtcNow;

      _logger.WriteDebug( "vol info, time: " + _last_activity.ToString() );
      _logger.WriteTrace( "vol info response" );
      return res;
    }

    public async Task<ActionResult> MuteInfoAsync()
    {
      return await SendRequest( () => MuteInfo() );
    }

    private ActionResult MuteInfo()
    {
      var res = _renderingcontrol.DoAction(
        "GetMute",
        "InstanceID", "0",
        "Channel", "Master" );

      if( !res.Failed )
        _last_activity = DateTime.UtcNow;

      _logger.WriteDebug( "mute info, time: " + _last_activity.ToString() );
      return res;
    }

    public async Task<ActionResult> GetOutputFixedAsync()
    {
      return await SendRequest( () => GetOutputFixed() );
    }

    /// <summary>
    /// Logs every key/value pair of the reply, which shows that ActionResult enumerates as pairs.
    /// </summary>
    private ActionResult GetOutputFixed()
    {
      var res = _renderingcontrol.DoAction(
        "GetOutputFixed",
        "InstanceID", "0" );

      if( !res.Failed )
        _last_activity = DateTime.UtcNow;

      _logger.WriteDebug( "output fixed result" );
      foreach( var kv in res )
      {
        _logger.WriteDebug( "key: {0}, val: {1}", kv.Key, kv.Value );
      }

      return res;
    }

    public async Task<ActionResult> BecomeStandaloneAsync()
    {
      return await SendRequest( () => BecomeStandalone() );
    }

    /// <summary>
    /// Asks the device to leave any group and coordinate a group of its own through the AV
    /// transport service.
    /// </summary>
    private ActionResult BecomeStandalone()
    {
      var res = _avtransport.DoAction(
        "BecomeCoordinatorOfStandaloneGroup",
        "InstanceID", "0" );

      if( !res.Failed )
        _last_activity = DateTime.UtcNow;

      return res;
    }

    /// <summary>
    /// Runs PositionInfo synchronously on the caller's thread rather than on _http_thread. An
    /// exception becomes a failed result instead of being thrown.
    /// </summary>
    public ActionResult CheckAlive()
    {
      var res = RunGuardedRequest( PositionInfo, _LogDeviceRequestException );

      if( !res.Failed )
        _last_activity = DateTime.UtcNow;

      return res;
    }

    /// <summary>
    /// The _disposed check makes a repeat call only log and then return. Links are disposed first,
    /// then the timers are stopped and the HTTP context is stopped. Finally _sub_seq is bumped, so
    /// a deferred subscribe that is still waiting finds its number stale and does nothing.
    /// </summary>
    public void Dispose()
    {
      _logger.WriteTrace( "disposing, id: {0}", DeviceId );
      if( _disposed )
        return;

      _disposed = true;

      _av_link?.Dispose();
      _render_link?.Dispose();
      _zone_link?.Dispose();

      StopTimers();
      _watchdogTimer.DisposeAndCancel();

      _http_thread.Stop();
      Interlocked.Increment( ref _sub_seq );
    }

    private readonly UPNPQuirks _quirks;

    readonly CallingThread _cx;

    /// <summary>
    /// Holds the watchdog's periodic timer, so that StopTimers can cancel it and Dispose can tear
    /// it down.
    /// </summary>
    private readonly CallingThread.TimerOwner _watchdogTimer = new CallingThread.TimerOwner();
    /// <summary>
    /// A 0/1 flag, stored as an int so that Interlocked.Exchange can test and set it in one step.
    /// </summary>
    int _timer_active;
    int _watchdog_active;

    // Guards Subscribe()'s deferred subscribe against teardown and against a
    // newer Subscribe. Each Subscribe takes a sequence number and Dispose bumps
    // it; a deferred subscribe whose number has gone stale drops silently.
    int _sub_seq;
    /// <summary>
    /// The shared 500 ms delay before a deferred subscribe, the start of the poll loops and the
    /// first watchdog arming.
    /// </summary>
    const long _sub_delay = 500;

    // Re-armed after every pass of its loop (see the On* poll methods), not
    // just by the success path, so a failing request can't take the loop down.
    const long _pos_interval = 300;

    // Fixed-interval, skip-when-outstanding poll per flavour. The pending flags
    // are per-client state, so position, volume and mute poll independently
    // without waiting on each other's replies.
    const long _vol_interval = 1000;
    const long _mute_interval = 2000;

    // One in-flight poll per flavour, so overlapping fires can't stack requests
    // against a device. Cleared once the outstanding request settles.
    int    _pos_req_pending;
    int    _vol_req_pending;
    int    _mute_req_pending;

    /// <summary>
    /// Set once in the constructor to 3000 ms and used as both the watchdog period and the position
    /// staleness limit.
    /// </summary>
    long              _req_timeout;
    /// <summary>
    /// The silence allowance in ms before the watchdog raises Timeout.
    /// </summary>
    long              _disc_timeout;

    const long _http_interval = 1000;
    /// <summary>
    /// Stamped by every successful action reply, every incoming event and each start of the timers;
    /// the watchdog compares it against _disc_timeout.
    /// </summary>
    DateTime          _last_activity;
    /// <summary>
    /// Stamped only by the position poll loop and read by the watchdog to decide whether to force a
    /// position request.
    /// </summary>
    DateTime          _last_pos;
    DateTime          _last_vol;
    DateTime          _last_mute;

    private           bool          _disposed;

    private           string        _flavor_tag;
    private           Logger        _logger;

    /// <summary>
    /// Null only before the constructor runs. _zone_link stays null when there is no zone manager,
    /// and every use checks for that.
    /// </summary>
    UpnpServiceLink?  _av_link;
    UpnpServiceLink?  _render_link;
    UpnpServiceLink? _zone_link;
  }
}
