/*
 * Wraps broker API objects for Zendazo in extension classes whose property_get_, property_set_ and
 * method_ statics read or call the wrapped object, and keeps track of the client's current zone.
 * Zones follows the root's broker: on each connect it loads that broker's remembered zone and
 * single-endpoint ids from settings, then _RefreshZones picks a zone, and the CurrentZone setter
 * moves the Changed subscriptions onto the new zone and its endpoints. Each change to the current
 * zone is mirrored to the platform now-playing display. Commands from the platform are replayed on
 * the current zone with retries. A disconnect resets the display after 15 seconds unless the
 * broker returns first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zendazo;
using QuameRio;
using Eldelin;
using Base;
using Meltelio;
using Zalsabex.Broker.Api;
using Base;
using QuameRio;

namespace Eldelin.Client.Models
{
    //---
    //--- Broker.Image
    //---
    [Zendazo.ExtensionAttribute(typeof(Zalsabex.Broker.Api.Image))]
    public static class brooexposure_BROKERImage
    {
        /// <summary>
        /// Throws NotSupportedException on every call, so a spec for a broker image can only be
        /// obtained through method_get_spec or method_get_spec_aspect with explicit dimensions.
        /// </summary>
        public static ImageSpec property_get_image( Zalsabex.Broker.Api.Image o )
        {
            throw new NotSupportedException( "this shouldn't be used anymore. Use get_spec or get_spec_aspect instead" );
        }

        /// <summary>
        /// Returns null after a warning when either dimension is exactly zero or when the image has
        /// a default aspect, so images with an aspect are only served by method_get_spec_aspect.
        /// Otherwise the image helper builds the spec from the size and scale factor.
        /// </summary>
        public static ImageSpec method_get_spec( Zalsabex.Broker.Api.Image o, float width, float height, float scaleFactor )
        {
            if ( width == 0 || height == 0 )
            {
                Log.WriteWarning( $"get_spec called with zero width or height: ({width}x{height}), scaleFactor: {scaleFactor}" );
                return null;
            }

            if ( o.DefaultAspect != null )
            {
                Log.WriteWarning( $"{o} requires an aspect ratio, default aspect is {o.DefaultAspect}" );
                return null;
            }

            return RootBase.Instance.ImageHelper.GetImageSpec( o, width, height, scaleFactor );
        }


        /// <summary>
        /// Unlike method_get_spec, this accepts images with a default aspect. The aspect argument
        /// is forwarded only when the image has a default aspect and is replaced by null otherwise,
        /// so for an image without one this call behaves like method_get_spec and ignores the
        /// aspect.
        /// </summary>
        public static ImageSpec method_get_spec_aspect( Zalsabex.Broker.Api.Image o, string aspect, float width, float height, float scaleFactor )
        {
            if ( width == 0 || height == 0 )
            {
                Log.WriteWarning( $"get_spec_aspect called with zero width or height: ({width}x{height}), aspect: {aspect}, scaleFactor: {scaleFactor}" );
                return null;
            }

            return RootBase.Instance.ImageHelper.GetImageSpec( o, width, height, scaleFactor, o.DefaultAspect != null ? aspect : null );
        }

        /// <summary>
        /// A null image yields null instead of throwing. The height and image id getters below
        /// follow the same pattern.
        /// </summary>
        public static int? property_get_width( Zalsabex.Broker.Api.Image o )
        {
            return o?.OriginalWidth;
        }

        public static int? property_get_height( Zalsabex.Broker.Api.Image o )
        {
            return o?.OriginalHeight;
        }

        /// <summary>
        /// Divides in double arithmetic, so an original size of 1920 by 1080 gives about 1.778
        /// rather than the integer 1. Returns null when the image or either original dimension is
        /// missing.
        /// </summary>
        public static double? property_get_aspect_ratio( Zalsabex.Broker.Api.Image o )
        {
            if ( o != null && o.OriginalWidth.HasValue && o.OriginalHeight.HasValue )
                return (double)o.OriginalWidth.Value / (double)o.OriginalHeight.Value;

            return null;
        }

        public static object property_get_image_id( Zalsabex.Broker.Api.Image o )
        {
            return o?.ImageId;
        }

        public static string property_get_default_aspect( Zalsabex.Broker.Api.Image o )
        {
            return o.DefaultAspect;
        }

        /// <summary>
        /// An image supports aspect ratios exactly when it has a default aspect, which is the same
        /// condition that makes method_get_spec refuse it.
        /// </summary>
        public static bool property_get_supports_aspect_ratio( Zalsabex.Broker.Api.Image o )                                    { return o.DefaultAspect != null; }
        public static bool property_get_is_generic           ( Zalsabex.Broker.Api.Image o )                                    { return false; }
        /// <summary>
        /// OriginalFormat is nullable. Its ToString text is returned when present, and null is
        /// returned when the image or the format is missing.
        /// </summary>
        public static string property_get_format( Zalsabex.Broker.Api.Image o )                                                 { return o == null || o.OriginalFormat == null ? null : o.OriginalFormat.Value.ToString(); }
        public static ImageFeatures property_get_features( Zalsabex.Broker.Api.Image o )                                        { Eldelin.Debug.WriteInfo( "GET FEATURES!!!!! " + (o.OriginalFeatures)?.ToString() ); return o.OriginalFeatures; }
    }

    /// <summary>
    /// Gives fixed answers for a generic image. Every spec request returns the image's own spec
    /// whatever size, aspect or scale is asked for, and any non-null instance reports itself as a
    /// 512 by 512 Jpeg.
    /// </summary>
    [Zendazo.ExtensionAttribute(typeof(GenericImage))]
    public static class brooexposure_GenericImage
    {
        public static ImageSpec property_get_image( GenericImage o ) 
        { 
            return o.GetImageSpec();
        }

        public static ImageSpec method_get_spec( GenericImage o, float width, float height, float scaleFactor )
        {
            return o.GetImageSpec();
        }

        public static ImageSpec method_get_spec_aspect( GenericImage o, string aspect, float width, float height, float scaleFactor )
        {
            return o.GetImageSpec();
        }

        /// <summary>
        /// Both dimensions are the constant 512, which is consistent with the aspect ratio of 1.0
        /// returned below.
        /// </summary>
        public static int? property_get_width( GenericImage o )  { return o != null ? 512 : null; }
        public static int? property_get_height( GenericImage o ) { return o != null ? 512 : null; }
        public static double? property_get_aspect_ratio( GenericImage o ) { return o != null ? 1.0d : null; }

        public static bool property_get_is_generic( GenericImage o )  { return true; } 
        public static string property_get_format( GenericImage o )    { return o == null ? null : "Jpeg"; }
    }

    //---
    //--- Zone
    //---
    public static class BROKERZoneExtensions
    {
        /// <summary>
        /// Returns null in Source mode or when nothing is playing. Otherwise returns the track of
        /// the first now-playing entry flagged current, or null if no entry is flagged.
        /// </summary>
        public static TrackLite GetTrack( this Zone z )
        {
            if (z.Mode == ZoneMode.Source || z.NowPlaying == null) return null;
            foreach ( var t in z.NowPlaying.Tracks )
                if ( t.IsCurrent ) return t.Track;
            return null;
        }
    }

    //---
    //--- Zones
    //---
    public class Zones
    {
        /// <summary>
        /// Raised from the CurrentZone setter only when the zone reference actually changes, before
        /// RootBase is notified.
        /// </summary>
        public event Action<Zones>  CurrentZoneChanged;

        private readonly RootBase _root;
        private Zalsabex.Broker.Api.Zone    _currentzone;

        private EldelinSettings         _prop_selected_zone;            // zone that was used to control something from this endpoint. might be stale, use HasUserSelectedZone check for that
        private EldelinSettings         _prop_selected_single_endpoint; // endpoint that is not part of a multi endpoint selection. might be stale, use HasUserSelectedZone check for that
        private Sooid?                  _selected_zoneid;               // _not_ guaranteed to point to an existing zone
        private Sooid?                  _selected_single_endpointid;    // _not_ guaranteed to point to an existing endpoint

        private readonly List<Action<string>>    _system_volume_changed_handlers = new List<Action<string>>();
        /// <summary>
        /// Holds the endpoints of the current zone whose Changed event is hooked. Keeping them lets
        /// the handlers be removed when an endpoint leaves the zone or the current zone is
        /// replaced.
        /// </summary>
        private readonly List<Zalsabex.Broker.Api.Endpoint>     _subscribed_endpoints  = new List<Zalsabex.Broker.Api.Endpoint>();

        /// <summary>
        /// Stores the last values pushed to the platform now-playing display.
        /// UpdatePlatformNowPlaying compares against them so each platform call is made only when
        /// its own part has changed.
        /// </summary>
        private string                  _platformnowplaying_last_line1;
        private string                  _platformnowplaying_last_line2;
        private string                  _platformnowplaying_last_line3;
        private int                     _platformnowplaying_last_length   = 0;
        private bool                    _platformnowplaying_last_is_live  = false;
        private int?                    _platformnowplaying_last_seekpos  = null;
        private ImageSpec               _platformnowplaying_last_image    = null;
        private int                     _broker_change_seq                = 0; // incremented on each broker (dis/re)connect; used to detect whether a reconnect happened between a disconnect event and a delayed revert of platform state

        /// <summary>
        /// The order of these steps matters. Subscribing first and then calling ev_broker_changed
        /// by hand with a null old broker loads the remembered selection for the broker that is
        /// already connected. If no broker is connected yet, that call also starts the 15 second
        /// reset timer. The following _RefreshZones returns early when the zone chosen there is
        /// still listed.
        /// </summary>
        public Zones( RootBase root, IntPtr nativeHandle )
        {
            _root = root;
            _root.BrokerChanged += ev_broker_changed;
            ev_broker_changed( null, _root.Broker );

            _RefreshZones();
            InitPlatformNowPlaying( nativeHandle );
        }

        public void method_register_system_volume_changed_handler( Action<string> cb )
        {
            _system_volume_changed_handlers.Add( cb );
        }

        /// <summary>
        /// Any change to the broker's zone list re-runs the full zone selection in _RefreshZones.
        /// </summary>
        private void ev_zones_changed( System.IDataSource datasource )
        {
            _RefreshZones();
        }

        //---
        //--- Platform now playing
        //---
        private void InitPlatformNowPlaying( IntPtr nativeHandle )
        {
            // Each command from the platform media controls starts an asynchronous retry loop. The
            // callback returns true at once, before the command has actually run.
            PlatformNowPlaying.Instance.Init( nativeHandle, ( cmd, seekpos ) =>
            {
                // Makes up to five attempts, waiting 50, 250, 500, 1000 and 2000 ms before each
                // one. The last attempt therefore starts about 3.8 seconds after the command
                // arrives, which gives a broker that is still connecting time to appear. A warning
                // is logged only when all five attempts fail.
                async void waterm3lon()
                {
                    await Task.Delay( 50 );
                    if (await trydoit()) return;
                    await Task.Delay( 250 );
                    if (await trydoit()) return;
                    await Task.Delay( 500 );
                    if (await trydoit()) return;
                    await Task.Delay( 1000 );
                    if (await trydoit()) return;
                    await Task.Delay( 2000 );
                    if (await trydoit()) return;

                    Log.WriteWarning( $"couldn't execute cmd {cmd} @ {seekpos} after 5 attempts" );
                }

                // Returns false, which asks for another attempt, when there is no broker or
                // current zone, when the ping reports failure, or when the ping does not answer
                // within one second. A known command returns true as soon as it has been issued to
                // the current zone.
                async Task<bool> trydoit()
                {
                    if ( _root.Broker == null || CurrentZone == null )
                    {
                        Log.WriteInfo( $"Got cmd {cmd} @ {seekpos} but CurrentZone was null" );
                        return false;
                    }

                    var tcs = new TaskCompletionSource<bool>();
                    // When the timeout fires it cancels the completion source, so the await below
                    // throws OperationCanceledException instead of waiting indefinitely. Because
                    // both sides use TrySet calls, a ping reply that arrives after the timeout is
                    // simply ignored.
                    using var timeout = new CancellationTokenSource( TimeSpan.FromSeconds( 1 ) );
                    using var timeoutRegistration = timeout.Token.Register( () => tcs.TrySetCanceled() );
                    _root.Broker.NetworkPing( res => { if ( res.IsSuccess ) tcs.TrySetResult(true); else tcs.TrySetResult(false); } );

                    try
                    {
                        if ( ! await tcs.Task ) 
                        {
                            Log.WriteInfo( $"Got cmd {cmd} @ {seekpos} but network ping failed with non-timeout" );
                            return false;
                        }
                    }
                    catch ( OperationCanceledException )
                    {
                        Log.WriteInfo( $"Got cmd {cmd} @ {seekpos} but timed out checking the broker :(" );
                        return false;
                    }

                    Log.WriteInfo( $"Got cmd {cmd} @ {seekpos} and CurrentZone was NOT null" );

                    // An unknown command returns false as well, so it goes through the remaining
                    // retry delays before the final warning is logged.
                    switch ( cmd )
                    {
                        case "pause"       : CurrentZone.Pause();                              return true;
                        case "play"        : CurrentZone.Play();                               return true;
                        case "playpause"   : CurrentZone.PlayPause();                          return true;
                        case "previous"    : CurrentZone.Previous();                           return true;
                        case "next"        : CurrentZone.Next();                               return true;
                        // A seek that arrives without a position goes to 0.
                        case "seek"        : CurrentZone.Seek( seekpos ?? 0, resultCallback:null ); return true;
                        default:
                            Log.WriteWarning( "unexpected command: " + cmd );
                            return false;
                    }
                }

                waterm3lon();
                return true;
            });
        }

        /// <summary>
        /// Builds three text lines, a length, a live flag and an image from the zone. It then
        /// pushes the position, the text group and the image to the platform separately, each only
        /// when it differs from what was last sent.
        /// </summary>
        private void UpdatePlatformNowPlaying( Zalsabex.Broker.Api.Zone zone )
        {
            if ( !EnablePlatformNowPlaying ) return;

            // The whole zone is handed over on every call. Only the position, text and image calls
            // below are deduplicated.
            PlatformNowPlaying.Instance.UpdateState( zone );

            string line1   = "";
            string line2   = "";
            string line3   = "";
            ImageSpec img  = null;
            bool isLive    = false;
            int length     = 0;

            // A zone without a seek position counts as live, with a length of 0.
            if ( ( isLive = ( zone.SeekPosition == null ) ) ) length = 0;

            switch ( zone.Mode )
            {
                case ZoneMode.Playlist:
                {
                    var np = zone.NowPlaying;
                    if ( np != null )
                    {
                        // If no track is flagged current, the text and image stay empty.
                        var trackItem = np.Tracks.Where( x => x.IsCurrent ).FirstOrDefault();
                        if ( trackItem == null ) break;
                        // When the now-playing list holds more than one track and the current
                        // track has a performance, the work title is shown instead of the track
                        // title.
                        if ( np.Tracks.Count > 1 && trackItem.Track.Performance != null ) line1 = trackItem.Track.Performance.Work.Title;
                        else                                                              line1 = trackItem.Track.Title;
                        var trackPerformers = brooexposure_BROKERTrackLite.property_get_track_performers_summary( trackItem.Track );
                        line2 = string.Join( ", ", trackPerformers.Select( x => RootBase.Instance.Localization.GetLocalizedPerformerName( x ) ) );
                        line3 = RootBase.Instance.Localization.GetLocalizedAlbumTitle( trackItem.Track.Album );
                        // The album image is requested at 512, which matches the 512 by 512 size
                        // passed to UpdateImage below.
                        if ( ( length = trackItem.Track.LengthSeconds ) != null && trackItem.Track.Album.Image != null ) img = RootBase.Instance.ImageHelper.GetImageSpec( trackItem.Track.Album.Image, 512 );
                    }
                    break;
                }

                case ZoneMode.Source:
                {
                    if ( zone.Channel != null )
                    {
                        line1 = zone.Channel.Channel.Name;
                        line2 = zone.Channel.NowPlaying?.Title    ?? "";
                        line3 = zone.Channel.NowPlaying?.Subtitle ?? "";
                        isLive = true;
                        if      ( zone.Channel.NowPlaying?.Image != null  ) img = RootBase.Instance.ImageHelper.GetImageSpec( zone.Channel.NowPlaying.Image, 512 );
                        else if ( zone.Channel?.Channel?.Image != null    ) img = RootBase.Instance.ImageHelper.GetImageSpec( zone.Channel.Channel.Image, 512 );
                    }
                    break;
                }
            }

            // The position is pushed on its own whenever it changes, including a change to or from
            // null. A null position is sent as 0.
            if ( zone.SeekPosition != _platformnowplaying_last_seekpos )
            {
                _platformnowplaying_last_seekpos = zone.SeekPosition;
                PlatformNowPlaying.Instance.UpdatePosition( zone.SeekPosition ?? 0 );
            }

            // If any one of the five values differs, all five are resent together. For example, a
            // new length with identical text still triggers a full update.
            if ( line1 != _platformnowplaying_last_line1 || line2 != _platformnowplaying_last_line2 || line3 != _platformnowplaying_last_line3 || length != _platformnowplaying_last_length || isLive != _platformnowplaying_last_is_live )
            {
                PlatformNowPlaying.Instance.UpdateNowPlaying( line1, line2, line3, length, isLive );
                _platformnowplaying_last_line1   = line1;
                _platformnowplaying_last_line2   = line2;
                _platformnowplaying_last_line3   = line3;
                _platformnowplaying_last_length  = length;
                _platformnowplaying_last_is_live = isLive;
            }

            // object.Equals accepts null on either side, so a change from an image to no image is
            // also pushed, with null as the spec.
            if ( !object.Equals( img, _platformnowplaying_last_image ) )
            {
                PlatformNowPlaying.Instance.UpdateImage( 512, 512, img );
                _platformnowplaying_last_image = img;
            }
        }

        public bool SupportsPlatformNowPlaying
        {
            get { return PlatformNowPlaying.Instance.IsSupported; }
        }

        public bool EnablePlatformNowPlaying
        {
            get { return true; }
            set { }
        }

        private void ev_endpoint_changed( Zalsabex.Broker.Api.Endpoint endpoint )
        {
            Zalsabex.Broker.Api.Zone zone = endpoint?.Zone;
            if ( CurrentZone == null ) return;
        }

        /// <summary>
        /// Only changes to the current zone are acted on. The endpoint subscriptions are then
        /// reconciled with the zone's endpoint list by set difference, so an endpoint that joins is
        /// hooked and one that leaves is unhooked.
        /// </summary>
        private void ev_zone_changed( Zalsabex.Broker.Api.Zone zone )
        {
            if ( zone != CurrentZone ) return; // not our zone

            UpdatePlatformNowPlaying( zone );

            // Both differences are materialised with ToList before _subscribed_endpoints is
            // modified. Except is lazy and would otherwise enumerate the list while the loops
            // below change it.
            var new_endpoints = zone.Endpoints.Except( _subscribed_endpoints ).ToList();
            var old_endpoints = _subscribed_endpoints.Except( zone.Endpoints ).ToList();

            foreach ( var nep in new_endpoints ) { nep.Changed += ev_endpoint_changed; _subscribed_endpoints.Add( nep ); }
            foreach ( var oep in old_endpoints ) { oep.Changed -= ev_endpoint_changed; _subscribed_endpoints.Remove( oep ); }
        }

        /// <summary>
        /// Runs on every broker swap, including a disconnect, where newbroker is null, and the
        /// constructor's initial call.
        /// </summary>
        private void ev_broker_changed( Zalsabex.Broker.Api.Broker oldbroker, Zalsabex.Broker.Api.Broker newbroker )
        {
            // Broker disconnected: reset the platform now playing state after 15s,
            // unless a reconnect happened in the meantime.
            int broker_change_seq = ++_broker_change_seq;
            if ( newbroker == null )
            {
                CallingThread.Current.AddOneShotTimer(
                    TimeSpan.FromSeconds(15),
                    () =>
                    {
                        // For example, a disconnect raises the counter to 5 and schedules the
                        // reset. If a reconnect within 15 seconds raises it to 6, the timer sees 5
                        // against 6 and does nothing.
                        if ( broker_change_seq == _broker_change_seq )
                            PlatformNowPlaying.Instance.Reset();
                    });
            }

            if ( oldbroker != null )
            {
                ((System.IDataSource)oldbroker.Transport.Zones).Changed -= ev_zones_changed;
                // The settings handles are per broker, so the old broker's handles are dropped.
                // The cached ids stay in place until the new broker's stored values overwrite
                // them.
                _prop_selected_zone               = null;
                _prop_selected_single_endpoint    = null;
            }

            if ( newbroker != null )
            {
                ((System.IDataSource)newbroker.Transport.Zones).Changed += ev_zones_changed;
                // The settings keys include the broker id, so each broker remembers its own zone
                // choice and single-endpoint choice.
                _prop_selected_zone               = new EldelinSettings( $"selected_zone-{newbroker.BrokerId}" );
                _prop_selected_single_endpoint    = new EldelinSettings( $"selected_single_endpoint-{newbroker.BrokerId}" );

                // A missing or unparsable stored value leaves the id null, which is treated as
                // having no remembered choice.
                try    { _selected_zoneid = new Sooid( _prop_selected_zone.String ); }
                catch( Exception ) { _selected_zoneid = null; }

                try    { _selected_single_endpointid = new Sooid( _prop_selected_single_endpoint.String ); }
                catch( Exception ) { _selected_single_endpointid = null; }

                if (CurrentZone != null) UpdatePlatformNowPlaying( CurrentZone );
            }

            _RefreshZones();
        }

        /// <summary>
        /// Setting a different zone unhooks the old zone and its endpoints, then hooks the new
        /// zone. It runs the change handlers once by hand so the platform display reflects the new
        /// zone immediately, and then raises CurrentZoneChanged and notifies RootBase. Assigning
        /// the same zone again does nothing.
        /// </summary>
        public Zalsabex.Broker.Api.Zone CurrentZone
        {
            get { return _currentzone; }
            set
            {
                if (_currentzone != value)
                {
                    if ( _currentzone != null )
                    {
                        _currentzone.Changed -= ev_zone_changed;
                        foreach ( var ep in _subscribed_endpoints ) { ep.Changed -= ev_endpoint_changed; }
                        _subscribed_endpoints.Clear();
                    }

                    _currentzone = value;

                    if ( _currentzone != null )
                    {
                       _currentzone.Changed += ev_zone_changed;
                        ev_zone_changed( _currentzone );                 //--- hit it manually to setup the initial state

                        foreach ( Zalsabex.Broker.Api.Endpoint ep in _currentzone.Endpoints )
                        {
                            ep.Changed += ev_endpoint_changed;
                            if ( !_subscribed_endpoints.Contains( ep ) ) _subscribed_endpoints.Add( ep );
                            ev_endpoint_changed( ep ); //--- hit it manually to setup the initial state
                        }
                    }
                    else { ev_endpoint_changed( null ); }

                    if (CurrentZoneChanged != null) CurrentZoneChanged( this );
                    RootBase.Instance.NotifyChanged( this );
                }
            }
        }

        /// <summary>
        /// This property is write-only. The given zone is matched by ZoneId against the broker's
        /// current list, so a zone object from an older list resolves to the live one, or to null
        /// if it is gone. A zone that is found is stored as the choice, and selecting null deletes
        /// both stored choices.
        /// </summary>
        public Zalsabex.Broker.Api.Zone UserSelectedCurrentZone
        {
            set
            {
                var newzone = value == null ? null : _root.Broker.Transport.Zones.FirstOrDefault( x => x.ZoneId == value.ZoneId );
                CurrentZone = newzone;

                if ( newzone != null )
                {
                    _selected_zoneid = newzone.ZoneId;
                    _prop_selected_zone.String = _selected_zoneid.ToString();

                    // A single-endpoint zone records its endpoint. For example, if that endpoint
                    // is later grouped into a two-endpoint zone, the record is kept as long as it
                    // is one of the two, and is forgotten otherwise.
                    if ( newzone.Endpoints.Count == 1 )
                    {
                        _selected_single_endpointid = newzone.Endpoints[0].EndpointId;
                        _prop_selected_single_endpoint.String = _selected_single_endpointid.ToString();
                    }
                    else if ( _selected_single_endpointid.HasValue && ! newzone.Endpoints.Any( x => x.EndpointId == _selected_single_endpointid.Value ) )
                    {
                        _selected_single_endpointid = null;
                        _prop_selected_single_endpoint.Delete();
                    }
                }
                else
                {
                    _prop_selected_zone.Delete();
                    _prop_selected_single_endpoint.Delete();
                    _selected_zoneid = null;
                    _selected_single_endpointid = null;
                }
            }
        }

        /// <summary>
        /// Stays true while either id is remembered, even when that id no longer matches any
        /// existing zone or endpoint.
        /// </summary>
        public bool HasUserSelectedZone
        {
            get { return _selected_single_endpointid.HasValue || _selected_zoneid.HasValue; }
        }

        /// <summary>
        /// Picks the current zone in priority order. It keeps the current zone if the broker still
        /// lists it, then tries the remembered zone id, then the zone that contains the remembered
        /// single endpoint. If no choice is remembered, it takes the first zone with an available
        /// endpoint that is a system-output device of a RaatServer on the broker's own machine.
        /// Otherwise, or with no broker, the current zone becomes null.
        /// </summary>
        private void _RefreshZones()
        {
            if (_root.Broker != null)
            {
                //--- Check if current one is still in list.
                if (_currentzone != null)
                {
                    // The comparison is by object reference, not by ZoneId.
                    foreach (var zone in _root.Broker.Transport.Zones) if (zone == _currentzone) return;
                }

                //--- Load in remembered choice.
                if (_selected_zoneid != null)
                {
                    foreach (var zone in _root.Broker.Transport.Zones)
                    {
                        if (zone.ZoneId == _selected_zoneid.Value)
                        {
                            CurrentZone = zone;
                            return;
                        }
                    }
                }

                //--- Load in remembered single endpoint choice.
                if (_selected_single_endpointid != null)
                {
                    // This step finds the endpoint even after it has moved into a different zone
                    // since it was stored.
                    foreach (var zone in _root.Broker.Transport.Zones)
                    {
                        foreach (var ep in zone.Endpoints)
                        {
                            if (ep.EndpointId == _selected_single_endpointid.Value)
                            {
                                CurrentZone = zone;
                                return;
                            }
                        }
                    }
                }

                //--- Select a zone based on defaults as we have no memory user choices.
                //--- Prefer zone that the broker is running on.
                if ( ! HasUserSelectedZone )
                {
                    foreach ( var zone in _root.Broker.Transport.Zones )
                    {
                        foreach ( var ep in zone.Endpoints )
                        {
                            if (ep.IsAvailable == false) continue;
                            // Finds the RaatServer device whose endpoint is this one. Endpoints
                            // without such a device are skipped.
                            var raatsadi = _root.Broker.Transport.RaatServers.SelectMany( x => x.Devices ).FirstOrDefault( x => x.Endpoint == ep );
                            if (raatsadi == null) continue;
                            if (raatsadi.RaatServer.MachineId != _root.Broker.MachineId) continue;
                            if (raatsadi.IsSystemOutput == false) continue;

                            Eldelin.Debug.WriteInfo( "[zones] selecting system output on the broker as the current zone" );
                            // Selecting through UserSelectedCurrentZone stores this default as the
                            // user's choice, so later refreshes restore it by id.
                            UserSelectedCurrentZone = zone;
                            return;
                        }
                    }
                }
            }

            CurrentZone = null;
        }

        private string _GetZonePropertyName(Zalsabex.Broker.Api.Zone z)
        {
            return z.ZoneId.ToString();
        }



    }

    /// <summary>
    /// Reads of current_zone return CurrentZone directly. Writes go through
    /// UserSelectedCurrentZone, so they are resolved against the live zone list and remembered for
    /// the broker.
    /// </summary>
    [Zendazo.ExtensionAttribute(typeof(Zones))]
    [Zendazo.ExposeProperty("has_user_selected_zone", "HasUserSelectedZone" )]
    [Zendazo.ExposeProperty("supports_platform_nowplaying", "SupportsPlatformNowPlaying" )]
    [Zendazo.ExposeProperty("enable_platform_nowplaying", "EnablePlatformNowPlaying" )]
    [Zendazo.ExposeProperty("supports_platform_background_volume", "SupportsPlatformBackgroundVolume" )]
    [Zendazo.ExposeProperty("enable_platform_background_volume", "EnablePlatformBackgroundVolume" )]
    [Zendazo.ExposeProperty("enable_platform_volume", "EnablePlatformVolume" )]
    [Zendazo.ExposeProperty("enable_platform_background_volume", "EnablePlatformBackgroundVolume" )]
    public static  class brooexposure_Zones
    {
        public static Zalsabex.Broker.Api.Zone property_get_current_zone( Zones z ) 
        { 
            return z.CurrentZone; 
        }

        public static void property_set_current_zone( Zones zones, Zalsabex.Broker.Api.Zone z ) 
        {
            zones.UserSelectedCurrentZone = z; 
        }
    }


    //---
    //--- System Standby 
    //---
    [Zendazo.ExtensionAttribute(typeof(Zalsabex.Broker.Api.SourceControl))]
    [Zendazo.ExposeMethod("standby", "Standby")]
    [Zendazo.ExposeMethod("toggle_standby", "ToggleStandby")]
    [Zendazo.ExposeProperty("status", "Status")]
    [Zendazo.ExposeProperty("display_name", "DisplayName" )]
    [Zendazo.ExposeProperty("supports_standby", "SupportsStandby" )]
    public static class brooexposure_BROKERSourceControl
    {
        /// <summary>
        /// Adapts the broker's result callback into one that receives only the result's Status
        /// string.
        /// </summary>
        public static void method_convenience_switch( Zalsabex.Broker.Api.SourceControl o, Action<string> cb )
        {
            o.ConvenienceSwitch( res => { cb( res.Status ); } );
        }
    }

    [Zendazo.ExtensionAttribute(typeof(Zalsabex.Broker.Api.Product))]
    [Zendazo.ExposeProperty("vendor", "Vendor")]
    [Zendazo.ExposeProperty("friendly_name", "FriendlyName" )]
    [Zendazo.ExposeProperty("model_name", "ModelName" )]
    [Zendazo.ExposeProperty("is_zalsabex_ready", "IsZalsabexReady" )]
    [Zendazo.ExposeProperty("is_zalsabex_tested", "IsZalsabexTested" )]
    [Zendazo.ExposeProperty("manual_url", "ManualUrl" )]
    public static class brooexposure_BROKERProduct
    {
        /// <summary>
        /// The line art image is requested at size 256.
        /// </summary>
        public static QuameRio.ImageSpec property_get_line_art_image( Zalsabex.Broker.Api.Product o ) { return RootBase.Instance.ImageHelper.GetImageSpec( o.LineArtImage, 256 ); }
    }

    [Zendazo.ExtensionAttribute(typeof(Zalsabex.Broker.Api.Vendor))]
    [Zendazo.ExposeProperty("friendly_name", "FriendlyName" )]
    [Zendazo.ExposeProperty("name", "Name" )]
    [Zendazo.ExposeProperty("website_url", "WebsiteUrl" )]
    public static class brooexposure_BROKERVendor
    {
        /// <summary>
        /// The vendor image is requested at size 256, like the product line art above.
        /// </summary>
        public static QuameRio.ImageSpec property_get_image( Zalsabex.Broker.Api.Vendor o ) { return RootBase.Instance.ImageHelper.GetImageSpec( o.Image, 256 ); }
    }
}
