/*
 * Keeps track of which playback zone is current for the active broker and mirrors what plays there
 * into the platform's now-playing session, or mirrors an Essentials player instead when that
 * player owns the session. Broker changes, zone-list changes and the current zone's change events
 * all funnel into _RefreshZones and the CurrentZone setter, which subscribe to the chosen zone and
 * push its metadata. Commands coming back from the session are run against the current zone
 * through a retry loop, unless the Essentials player takes them first. Both push paths share one
 * cache of the last values sent, so only differences reach the platform, and
 * ForgetPlatformNowPlaying must clear that cache whenever ownership of the session moves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zalsabex.Broker.Api;
using Zalsabex.FileSystem;
using static Zendazo.Runtime.Extensions;
using static Zalsabex.Client.Extensions;
using System.Windows.Forms;
using QuameRio;
using Base;
using Eldelin;

namespace Zalsabex.Client.Models
{
    using Broker = Zalsabex.Broker.Api.Broker;
    public class Zones
    {
        /// <summary>
        /// Owner of the broker reference; the broker can be swapped at any time and is read fresh
        /// on each use.
        /// </summary>
        readonly RootBase _root;

        /// <summary>
        /// Backing field for CurrentZone; assign through the property so event subscriptions stay
        /// balanced.
        /// </summary>
        Zone _currentzone;

        /// <summary>
        /// Per-broker persisted settings, recreated from the broker id on each broker change and
        /// cleared when the broker goes away.
        /// </summary>
        EldelinSettings _prop_selected_zone;
        EldelinSettings _prop_selected_single_endpoint;
        /// <summary>
        /// In-memory copies of the persisted ids, parsed once per broker change and used by
        /// _RefreshZones to restore the selection.
        /// </summary>
        Sooid? _selected_zoneid;
        Sooid? _selected_single_endpointid;

        /// <summary>
        /// Last values sent to the platform session; each update compares against them so unchanged
        /// fields are not re-sent.
        /// </summary>
        string _platformnowplaying_last_line1;
        string _platformnowplaying_last_line2;
        string _platformnowplaying_last_line3;
        int    _platformnowplaying_last_length;
        bool   _platformnowplaying_last_is_live;
        int?   _platformnowplaying_last_seekpos;
        object _platformnowplaying_last_image;

        // Sentinel that never equals a real image, so the first
        // comparison after forgetting always misses.
        private static readonly object ForgottenImage = new object();

        // Sentinel for "no seek posted yet" so the very first
        // comparison against any real zone.SeekPosition always misses
        // even when that real value happens to be null.
        private const int ForgottenSeekpos = Int32.MinValue;

        // Counter for ev_broker_changed() call sequence. Captured per
        // call so the 15 s deferred reset can skip itself if a newer
        // broker change bumped the counter.
        private int _broker_change_seq = 0;

        /// <summary>
        /// The call to ev_broker_changed with a null old broker wires up the current broker exactly
        /// as a later change would, loading its saved selection before the platform session is
        /// initialised.
        /// </summary>
        public Zones(RootBase root, IntPtr nativeHandle)
        {
            _root = root;
            _root.BrokerChanged += ev_broker_changed;
            ev_broker_changed(null, _root.Broker);
            _RefreshZones();
            InitPlatformNowPlaying(nativeHandle);
            ZalsabexPlayActions.Started += OnZalsabexPlayStarted;
            // A change on this device can move the now-playing session
            // between the Essentials player and the current zone.
            DropsZalsabexHere.ThisDevice.Changed += () => {
                // Resyncs only when the computed ownership differs from the last decided one, so
                // device changes that leave the owner unchanged cost nothing.
                if (_essentials != null && DropOwnsNowPlaying != _dropOwnsNowPlaying)
                {
                    SyncPlatformNowPlaying();
                }
            };
        }

        /// <summary>
        /// Appends the callback to the handler list; registering the same callback twice keeps both
        /// entries.
        /// </summary>
        public void method_register_system_volume_changed_handler(Action<string> cb)
        {
            _system_volume_changed_handlers.Add(cb);
        }

        /// <summary>
        /// A change to the broker's zone list may remove the current zone or add the saved one, so
        /// the selection is re-resolved.
        /// </summary>
        void ev_zones_changed(IDataSource datasource)
        {
            _RefreshZones();
        }

        private readonly List<Action<string>> _system_volume_changed_handlers = new List<Action<string>>();

        /// <summary>
        /// Endpoints of the current zone whose Changed event is hooked; ev_zone_changed keeps this
        /// list equal to the zone's endpoint set.
        /// </summary>
        readonly List<Endpoint> _subscribed_endpoints = new List<Endpoint>();

        void InitPlatformNowPlaying(IntPtr nativeHandle)
        {
            // The callback returns true at once and runs the command later in the background, so
            // the platform never waits on the broker.
            PlatformNowPlaying.Instance.Init(nativeHandle, (string cmd, int? seekpos) => {
                AlbumLite clicked_album = null;
                // The album is captured now, at click time, because the retries below run after
                // delays and the zone may have moved to another track by then.
                if (NeedsAlbumSnapshot(cmd))
                {
                    try
                    {
                        clicked_album = NowPlayingAlbum(CurrentZone);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteWarning($"[nowplaying] {cmd} album snapshot failed: {ex}");
                    }
                }

                async Task<bool> runCommand()
                {
                    // A button the Essentials player consumes counts as done, without needing a
                    // broker or a current zone.
                    if (TakeDropButton(cmd))
                        return true;

                    if (_root.Broker == null || CurrentZone == null)
                    {
                        Log.WriteInfo($"Got cmd {cmd} @ {seekpos} but CurrentZone was null");
                        return false;
                    }

                    var tcs = new TaskCompletionSource<bool>();
                    // A MissingMethod status also counts as reachable, so a broker that does not
                    // answer the ping method is still sent commands.
                    _root.Broker.NetworkPing((Result res) => {
                        tcs.TrySetResult(res.Status == Status.Success || res.Status == Status.MissingMethod);
                    });
                    if (!await tcs.Task)
                    {
                        Log.WriteInfo($"Got cmd {cmd} @ {seekpos} but network ping failed");
                        return false;
                    }

                    Log.WriteInfo($"Got cmd {cmd} @ {seekpos} and CurrentZone was NOT null");
                    // Each known command returns true to end the retries; an unknown one returns
                    // false and is therefore attempted on every retry.
                    switch (cmd)
                    {
                        case "pause":
                            CurrentZone.Pause();
                            return true;
                        case "play":
                            ZalsabexPlayActions.Play(CurrentZone);
                            return true;
                        case "playpause":
                            ZalsabexPlayActions.PlayPause(CurrentZone);
                            return true;
                        case "stop":
                            CurrentZone.Stop();
                            return true;
                        case "previous":
                            CurrentZone.Previous();
                            return true;
                        case "next":
                            CurrentZone.Next();
                            return true;
                        case "seek":
                            CurrentZone.Seek(seekpos.GetValueOrDefault(), null);
                            return true;
                        case "favorite":
                            SetNowPlayingFavorite(clicked_album, true);
                            return true;
                        case "unfavorite":
                            SetNowPlayingFavorite(clicked_album, false);
                            return true;
                        case "add_listen_later":
                            SetNowPlayingListenLater(clicked_album, true);
                            return true;
                        case "remove_listen_later":
                            SetNowPlayingListenLater(clicked_album, false);
                            return true;
                        default:
                            Log.WriteWarning("unexpected command: " + cmd);
                            return false;
                    }
                }

                async Task<bool> tryRunCommand()
                {
                    try
                    {
                        return await runCommand();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteWarning($"[nowplaying] cmd {cmd} @ {seekpos} threw: {ex}");
                        // A throwing command returns true, so it is logged once and not retried.
                        return true;
                    }
                }

                async void runWithRetries()
                {
                    // Delays are waited before each attempt: the first try comes after 50 ms and
                    // the fifth after 3800 ms in total; a false result from runCommand moves on to
                    // the next delay.
                    foreach (var delay in new[] { 50, 250, 500, 1000, 2000 })
                    {
                        await Task.Delay(delay);
                        if (await tryRunCommand())
                            return;
                    }
                    Log.WriteWarning($"couldn't execute cmd {cmd} @ {seekpos} after 5 attempts");
                }

                runWithRetries();
                return true;
            });
        }

        void UpdatePlatformNowPlaying(Zone zone)
        {
            // Nothing is pushed for the zone while the Essentials player owns the session, or the
            // two sources would overwrite each other.
            if (!EnablePlatformNowPlaying)
                return;
            if (_dropOwnsNowPlaying)
                return;

            PlatformNowPlaying.Instance.UpdateState(zone);

            string line1 = "";
            string line2 = "";
            string line3 = "";
            ImageSpec image = null;
            // With no seek position the zone counts as live; channel mode below forces live
            // regardless.
            bool is_live = !zone.SeekPosition.HasValue;
            int length = 0;

            switch (zone.Mode)
            {
                case ZoneMode.Track:
                    var item = zone.NowPlaying;
                    var current = item != null ? item.Tracks.FirstOrDefault(x => x.IsCurrent) : null;
                    if (item != null && current != null)
                    {
                        // For a multi-track item whose current track belongs to a performance, the
                        // work title is shown instead of the track title, e.g. a symphony movement
                        // shows the symphony.
                        if (item.Tracks.Count > 1 && current.Track.Performance != null)
                            line1 = current.Track.Performance.Work.Title;
                        else
                            line1 = current.Track.Title;
                        var performers = brooexposure_BROKERTrackLite.property_get_track_performers_summary(current.Track);
                        // Performer names are localized one by one and joined, e.g. two performers
                        // give "A, B".
                        line2 = string.Join(", ", performers.Select(x => RootBase.Instance.Localization.GetLocalizedPerformerName(x)));
                        line3 = RootBase.Instance.Localization.GetLocalizedAlbumTitle(current.Track.Album);
                        length = current.Track.LengthSeconds;
                        if (current.Track.Album.Image != null)
                            image = RootBase.Instance.ImageHelper.GetImageSpec(current.Track.Album.Image, 512, null);
                    }
                    break;
                case ZoneMode.Channel:
                    if (zone.Channel != null)
                    {
                        line1 = zone.Channel.Channel.Name;
                        line2 = zone.Channel.NowPlaying?.Title ?? "";
                        line3 = zone.Channel.NowPlaying?.Subtitle ?? "";
                        is_live = true;
                        if (zone.Channel.NowPlaying?.Image != null)
                            image = RootBase.Instance.ImageHelper.GetImageSpec(zone.Channel.NowPlaying.Image, 512, null);
                        else if (zone.Channel?.Channel?.Image != null)
                            image = RootBase.Instance.ImageHelper.GetImageSpec(zone.Channel.Channel.Image, 512, null);
                    }
                    break;
            }

            // A null position is sent as 0; after a forget, the sentinel differs from null too, so
            // the first update always sends a position.
            if (_platformnowplaying_last_seekpos != zone.SeekPosition)
            {
                _platformnowplaying_last_seekpos = zone.SeekPosition;
                PlatformNowPlaying.Instance.UpdatePosition(zone.SeekPosition.GetValueOrDefault());
            }

            // Text, length and live flag are sent together as one call whenever any of them
            // differs from the cached values.
            if (line1 != _platformnowplaying_last_line1
                || line2 != _platformnowplaying_last_line2
                || line3 != _platformnowplaying_last_line3
                || length != _platformnowplaying_last_length
                || is_live != _platformnowplaying_last_is_live)
            {
                PlatformNowPlaying.Instance.UpdateNowPlaying(line1, line2, line3, length, is_live);
                _platformnowplaying_last_line1 = line1;
                _platformnowplaying_last_line2 = line2;
                _platformnowplaying_last_line3 = line3;
                _platformnowplaying_last_length = length;
                _platformnowplaying_last_is_live = is_live;
            }

            // Object equality is used, so the ForgottenImage sentinel forces one image push, even
            // a null one, after a forget.
            if (!Equals(image, _platformnowplaying_last_image))
            {
                PlatformNowPlaying.Instance.UpdateImage(512, 512, image);
                _platformnowplaying_last_image = image;
            }
        }

        /// <summary>
        /// Null-tolerant wrapper so callers can pass CurrentZone directly.
        /// </summary>
        static TrackLite NowPlayingTrack(Zone z)
        {
            if (z == null)
                return null;
            return BROKERZoneExtensions.GetTrack(z);
        }

        static bool NeedsAlbumSnapshot(string cmd)
        {
            // Only these four commands act on the album and so need the click-time snapshot.
            return cmd == "favorite" || cmd == "unfavorite" || cmd == "add_listen_later" || cmd == "remove_listen_later";
        }

        internal static AlbumLite NowPlayingAlbum(Zone z)
        {
            // Only track mode has an album; channel mode and a null zone give null.
            if (z == null || z.Mode != ZoneMode.Track)
                return null;
            return NowPlayingTrack(z)?.Album;
        }

        static bool CanFavoriteAlbum(AlbumLite album)
        {
            // An album can be favorited only when it comes from the library and is not banned.
            return ((AlbumBase)album).Source == MediaSource.Library && !brooexposure_BROKERAlbumLite.property_get_is_banned(album);
        }

        internal static PlatformLibraryState GetNowPlayingLibraryState(Zone z)
        {
            // A default state hides every library button, and it is what callers get when no album
            // is playing or any read throws.
            var state = default(PlatformLibraryState);
            try
            {
                var album = NowPlayingAlbum(z);
                if (album == null)
                    return state;
                state.FavoriteShown = CanFavoriteAlbum(album);
                if (state.FavoriteShown)
                    state.IsFavorite = brooexposure_BROKERAlbumLite.property_get_is_favorite(album);
                state.LaterShown = RootBase.Instance.Broker?.Library?.SupportsListenLater ?? false;
                // Listen-later visibility depends on the broker's library support, not on the
                // album.
                state.IsListenLater = state.LaterShown && brooexposure_BROKERAlbumLite.property_get_is_listen_later(album);
            }
            catch (Exception ex)
            {
                Log.WriteWarning($"[nowplaying] library state read failed: {ex}");
                return default(PlatformLibraryState);
            }
            return state;
        }

        /// <summary>
        /// Returns the profile to change the album under, or null with a warning when there was no
        /// album at click time or no current profile; the what text only labels the log lines.
        /// </summary>
        Profile GetMutationProfile(AlbumLite album, string what)
        {
            if (album == null)
            {
                Log.WriteWarning($"[nowplaying] {what} ignored: no album was playing when the button was clicked (mode {CurrentZone?.Mode})");
                return null;
            }
            var account = RootBase.Instance.Broker?.Accounts?.Account;
            var profile = account == null ? null : BrokerAccountExtensions.GetCurrentProfile(account);
            if (profile == null)
            {
                Log.WriteWarning("[nowplaying] " + what + " ignored: no current profile");
                return null;
            }
            return profile;
        }

        void SetNowPlayingListenLater(AlbumLite album, bool value)
        {
            var profile = GetMutationProfile(album, "listen later");
            if (profile == null)
                return;
            // Checked again at run time because the broker may have changed since the button was
            // shown.
            if (!(RootBase.Instance.Broker?.Library?.SupportsListenLater ?? false))
            {
                Log.WriteWarning("[nowplaying] listen later ignored: core does not support it");
                return;
            }
            Log.WriteInfo($"[nowplaying] set listen later={value} album='{album.Title}' was={brooexposure_BROKERAlbumLite.property_get_is_listen_later(album)}");
            // Setting true marks the album Pending, false clears it to None.
            var state = value ? ListenLaterState.Pending : ListenLaterState.None;
            RootBase.Instance.Broker.Library.SetListenLaterState(profile.ProfileId, album, state, (Result res) => {
                if (res.Status != Status.Success)
                    Log.WriteWarning($"[nowplaying] set listen later to {value} failed: {res.Status}");
                else
                    Log.WriteInfo($"[nowplaying] set listen later={value} confirmed for '{album.Title}'");
                // Repushes once the broker answers, whether or not it succeeded, so the session
                // shows the state the album now reports.
                RepushPlatformNowPlaying();
            });
        }

        void SetNowPlayingFavorite(AlbumLite album, bool value)
        {
            if (GetMutationProfile(album, "favorite") == null)
                return;
            // Same rule that decides whether the favorite button is shown.
            if (!CanFavoriteAlbum(album))
            {
                Log.WriteWarning($"[nowplaying] favorite ignored: '{album.Title}' is not a favoritable library album (source {((AlbumBase)album).Source})");
                return;
            }
            Log.WriteInfo($"[nowplaying] set album favorite={value} album='{album.Title}' source={((AlbumBase)album).Source} was={brooexposure_BROKERAlbumLite.property_get_is_favorite(album)}");
            brooexposure_BROKERAlbumLite.method_set_is_favorite(album, value, (string status) => {
                if (status != Status.Success)
                    Log.WriteWarning($"[nowplaying] set album favorite to {value} failed: {status}");
                else
                    Log.WriteInfo($"[nowplaying] set album favorite={value} confirmed for '{album.Title}'");
                RepushPlatformNowPlaying();
            });
            // Repushes both right after issuing the change and again in the callback, so the
            // session is refreshed at each point.
            RepushPlatformNowPlaying();
        }

        /// <summary>
        /// Callable from broker callbacks, so failures are logged instead of thrown out of them.
        /// </summary>
        void RepushPlatformNowPlaying()
        {
            var zone = CurrentZone;
            if (zone == null)
                return;
            try
            {
                UpdatePlatformNowPlaying(zone);
            }
            catch (Exception ex)
            {
                Log.WriteWarning($"[nowplaying] repush failed: {ex}");
            }
        }

        public bool SupportsPlatformNowPlaying => PlatformNowPlaying.Instance.IsSupported;

        public bool EnablePlatformNowPlaying
        {
            get { return true; }
            set { }
        }

        void ev_endpoint_changed(Endpoint endpoint)
        {
            var zone = endpoint == null ? null : endpoint.Zone;
        }

        void ev_zone_changed(Zone zone)
        {
            // Zones other than the current one are ignored; they may still fire while being
            // unsubscribed.
            if (zone != _currentzone)
                return;

            // Diffs the zone's endpoints against the hooked ones, e.g. hooked {A,B} and zone now
            // {B,C}: C is hooked and A unhooked.
            var nj = zone.Endpoints.Except(_subscribed_endpoints).ToList();
            var oj = _subscribed_endpoints.Except(zone.Endpoints).ToList();

            foreach (var ep in nj)
            {
                ep.Changed += ev_endpoint_changed;
                _subscribed_endpoints.Add(ep);
            }

            foreach (var ep in oj)
            {
                ep.Changed -= ev_endpoint_changed;
                _subscribed_endpoints.Remove(ep);
            }

            UpdatePlatformNowPlaying(zone);
        }

        void ev_broker_changed(Broker oldbroker, Broker newbroker)
        {
            // Captured before any branch so the deferred reset below can compare against later
            // calls.
            var seq = ++_broker_change_seq;

            if (newbroker == null)
            {
                // The reset waits for 15 s without a newer broker change.
                Zalsabex.CallingThread.Current.AddOneShotTimer(TimeSpan.FromSeconds(15), () => {
                    if (seq != _broker_change_seq)
                        return;
                    ResetPlatformNowPlaying();
                    // After the reset, an Essentials player that should own the session takes it
                    // over again.
                    if (_essentials != null && DropOwnsNowPlaying)
                    {
                        SyncPlatformNowPlaying();
                    }
                }, null);
            }

            if (oldbroker != null)
            {
                // The old broker's zone list must be unhooked before the fields are swapped, or
                // its changes would still refresh this object.
                oldbroker.Transport.Zones.Changed -= ev_zones_changed;
                _prop_selected_zone = null;
                _prop_selected_single_endpoint = null;
            }

            if (newbroker != null)
            {
                newbroker.Transport.Zones.Changed += ev_zones_changed;
                // Settings are keyed by broker id, so each broker keeps its own remembered zone
                // and endpoint.
                _prop_selected_zone = new EldelinSettings("selected_zone-"+newbroker.BrokerId);
                _prop_selected_single_endpoint = new EldelinSettings("selected_single_endpoint-"+newbroker.BrokerId);
                // A missing or unparsable stored value leaves no selection rather than failing the
                // broker change.
                try { _selected_zoneid = new Sooid(_prop_selected_zone.String); } catch { _selected_zoneid = null; }
                try { _selected_single_endpointid = new Sooid(_prop_selected_single_endpoint.String); } catch { _selected_single_endpointid = null; }

                if (CurrentZone != null) // You can set CurrentZone without changing zones, so, re-publish the
                                         // config in case it has changed
                {
                    UpdatePlatformNowPlaying(CurrentZone);
                }
            }

            // Runs for every change, including to null, so CurrentZone is cleared or re-resolved
            // against the new broker.
            _RefreshZones();
        }

        public event Action<Zones> CurrentZoneChanged;

        public Zone CurrentZone
        {
            get
            {
                return _currentzone;
            }
            set
            {
                // Only a different value does any work; reassigning the same zone fires no events.
                if ( _currentzone != value )
                {
                    // The old zone and all its hooked endpoints are unhooked and the list cleared,
                    // so no stale handler survives a switch.
                    if ( _currentzone != null ) {
                        _currentzone.Changed -= ev_zone_changed;
                        foreach ( var z in _subscribed_endpoints ) {
                            z.Changed -= ev_endpoint_changed;
                        }
                        _subscribed_endpoints.Clear();
                    }
                    _currentzone = value;
                    if ( _currentzone != null ) {
                        _currentzone.Changed += ev_zone_changed;
                        // Called directly to hook the new zone's endpoints and push its
                        // now-playing data at once instead of waiting for its first change.
                        ev_zone_changed( _currentzone );
                    } else {
                        ev_endpoint_changed( null );
                    }
                    // Subscribers are told only after the field and subscriptions are updated, so
                    // handlers that read CurrentZone see the new zone.
                    if ( CurrentZoneChanged != null )
                        CurrentZoneChanged( this );
                    RootBase.Instance.NotifyChanged( this );
                }
            }
        }
        public Zone UserSelectedCurrentZone
        {
            set
            {
                // The zone is looked up by id in the broker's live list, so a stale Zone instance
                // is replaced by the current one and an unknown id clears the selection; a
                // non-null value needs a broker.
                var zone = value==null ? null : _root.Broker.Transport.Zones.FirstOrDefault(x=>x.ZoneId == value.ZoneId);

                CurrentZone = zone;
                if(zone != null)
                {
                    _selected_zoneid = zone.ZoneId;
                    _prop_selected_zone.String = _selected_zoneid.ToString();
                    // A one-endpoint zone also remembers that endpoint, so _RefreshZones can find
                    // it again if the zone id changes.
                    if(zone.Endpoints.Count == 1)
                    {
                        _selected_single_endpointid = zone.Endpoints[0].EndpointId;
                        _prop_selected_single_endpoint.String = _selected_single_endpointid.ToString();
                    }
                    else if(_selected_single_endpointid != null)
                    {
                        // forget the remembered endpoint if it is not
                        // part of the selected zone
                        if(!zone.Endpoints.Any(x=>x.EndpointId == _selected_single_endpointid.Value))
                        {
                            _selected_single_endpointid = null;
                            _prop_selected_single_endpoint.Delete();
                        }
                    }
                }
                else
                {
                    // Clearing deletes both saved ids, which lets _RefreshZones pick a system
                    // output automatically again.
                    _prop_selected_zone.Delete();
                    _prop_selected_single_endpoint.Delete();
                    _selected_zoneid = null;
                    _selected_single_endpointid = null;
                }
            }
        }

        /// <summary>
        /// True when either saved id is set, even if no zone with it exists now.
        /// </summary>
        public bool HasUserSelectedZone => _selected_single_endpointid != null || _selected_zoneid != null;

        // --- Zalsabex Essentials ---

        EssentialsZone _essentials;
        /// <summary>
        /// Ownership as last decided by SyncPlatformNowPlaying; comparing it with
        /// DropOwnsNowPlaying detects when ownership flips.
        /// </summary>
        bool _dropOwnsNowPlaying;

        public EssentialsZone Essentials => _essentials;
        public event Action<Zones> EssentialsChanged;

        /// <summary>
        /// Records whether Zalsabex or the drop started playback last, which feeds the ownership
        /// decision.
        /// </summary>
        readonly EssentialsStartOrder _startOrder = new EssentialsStartOrder();

        void OnZalsabexPlayStarted()
        {
            if (_essentials == null)
                return;
            // ZalsabexStarted returns false unless the start changes which one started last, so
            // repeated play starts don't resync.
            if (!_startOrder.ZalsabexStarted())
                return;
            Log.WriteInfo("[Drops][zone] Zalsabex started after the drop");
            OnEssentialsChanged();
        }

        internal void ShowEssentials(EssentialsZone zone)
        {
            // At most one Essentials player is held; a previous one is hidden and disposed first.
            if (_essentials != null)
                HideEssentials(_essentials.Deck);

            _essentials = zone;
            _essentials.Changed += OnEssentialsZoneChanged;
            // The order tracker is reset with the new player's playing state and deck generation.
            _startOrder.Open(zone.Transport.Playing, zone.Deck.State.Generation);
            Log.WriteInfo("[Drops][zone] the Essentials player opens");
            OnEssentialsChanged();
        }

        internal void HideEssentials(DropsDeck deck)
        {
            // A hide for a deck other than the shown one is ignored, so a late hide cannot remove
            // a newer player.
            if (_essentials == null || _essentials.Deck != deck)
                return;
            _essentials.Changed -= OnEssentialsZoneChanged;
            _essentials.Dispose();
            _essentials = null;
            Log.WriteInfo("[Drops][zone] the Essentials player is removed");
            OnEssentialsChanged();
        }

        void OnEssentialsZoneChanged(EssentialsZone zone)
        {
            if (_startOrder.DropChanged(zone.Transport.Playing, zone.Deck.State.Generation))
                Log.WriteInfo("[Drops][zone] the drop started after Zalsabex");
            // A flip in ownership needs a full sync; while still owned only the Essentials
            // metadata is pushed, and while not owned nothing changes here.
            if (DropOwnsNowPlaying != _dropOwnsNowPlaying)
            {
                SyncPlatformNowPlaying();
            }
            else if (_dropOwnsNowPlaying)
            {
                UpdatePlatformNowPlayingEssentials(zone);
            }
        }

        // Whether the Essentials player currently owns the platform
        // now-playing session and its buttons.
        bool DropOwnsNowPlaying
        {
            get
            {
                return _essentials != null
                    && EssentialsZoneRules.OwnsNowPlaying(
                        EnablePlatformNowPlaying,
                        _startOrder.ZalsabexStartedLast,
                        _essentials.Transport,
                        DropsZalsabexHere.ThisDevice.ZalsabexPlayingHere);
            }
        }

        /// <summary>
        /// Clears the platform session and the cache, and hands ownership back to the zone side.
        /// </summary>
        void ResetPlatformNowPlaying()
        {
            PlatformNowPlaying.Instance.Reset();
            _dropOwnsNowPlaying = false;
            ForgetPlatformNowPlaying();
        }

        void SyncPlatformNowPlaying()
        {
            // Kept to know whether the session was showing the Essentials player before this sync.
            var was_owned = _dropOwnsNowPlaying;
            _dropOwnsNowPlaying = DropOwnsNowPlaying;
            if (_dropOwnsNowPlaying)
            {
                UpdatePlatformNowPlayingEssentials(_essentials);
            }
            else
            {
                // The cache is cleared so the zone push sends every field, overwriting what the
                // Essentials player left behind.
                ForgetPlatformNowPlaying();
                if (_currentzone != null)
                {
                    UpdatePlatformNowPlaying(_currentzone);
                }
                else if (EnablePlatformNowPlaying && was_owned)
                {
                    PlatformNowPlaying.Instance.Reset();
                }
                else if (EnablePlatformNowPlaying)
                {
                    PlatformNowPlaying.Instance.UpdateState(null);
                }
            }
        }

        // Media keys and phone buttons for the Essentials player.
        bool TakeDropButton(string cmd)
        {
            if (_essentials == null)
                return false;
            // The player decides the route from the command and whether it owns the session.
            var route = _essentials.TakeButton(cmd, _dropOwnsNowPlaying);
            Log.WriteInfo($"Got cmd {cmd} for the Essentials zone: {route.Action}");
            // A route that pauses the zone does so only when the zone is playing, so no needless
            // pause reaches the broker.
            if (route.PausesZone && _currentzone != null && ZalsabexPlayActions.IsPlaying(_currentzone))
            {
                _currentzone.Pause();
            }
            return route.Consumed;
        }

        // An unrouted key answers false.
        internal bool TakeMediaKey(string key)
        {
            // Maps the key to a button name; a key with no mapping never reaches the Essentials
            // player.
            var button = EssentialsZoneRules.MediaKeyButton(key);
            return button != null && TakeDropButton(button);
        }

        void OnEssentialsChanged()
        {
            // Ownership is resynced before subscribers are notified, so they observe the updated
            // session.
            SyncPlatformNowPlaying();
            if (EssentialsChanged != null)
                EssentialsChanged(this);
            RootBase.Instance.NotifyChanged(this);
        }

        void UpdatePlatformNowPlayingEssentials(EssentialsZone zone)
        {
            if (EnablePlatformNowPlaying == false)
                return;
            if (zone == null)
                return;

            IPlatformNowPlaying npp = PlatformNowPlaying.Instance;
            npp.UpdateEssentialsState(zone.Transport);
            string line1 = zone.Title;
            string line2 = zone.Deck.Artist ?? "";
            string line3 = zone.Album ?? "";
            int l = zone.LengthSeconds;
            // Essentials content is never reported as live.
            bool is_live = false;
            if (line1 != _platformnowplaying_last_line1
                || line2 != _platformnowplaying_last_line2
                || line3 != _platformnowplaying_last_line3
                || l != _platformnowplaying_last_length
                || _platformnowplaying_last_is_live != is_live)
            {
                npp.UpdateNowPlaying(line1, line2, line3, l, is_live);
                _platformnowplaying_last_line1 = line1;
                _platformnowplaying_last_line2 = line2;
                _platformnowplaying_last_line3 = line3;
                _platformnowplaying_last_length = l;
                _platformnowplaying_last_is_live = is_live;
            }

            // Compared against the shared nullable cache, so a forgotten sentinel or a value left
            // by the zone path forces a push.
            int seekpos = zone.PositionSeconds;
            if (seekpos != _platformnowplaying_last_seekpos)
            {
                _platformnowplaying_last_seekpos = seekpos;
                npp.UpdatePosition(seekpos);
            }

            ImageSpec image = zone.Image;
            if (!Equals(image, _platformnowplaying_last_image))
            {
                npp.UpdateImage(512, 512, image);
                _platformnowplaying_last_image = image;
            }
        }

        /// <summary>
        /// Null lines and a length of -1 make the next update send its text unless it matches
        /// exactly these values; the sentinels do the same for position and image.
        /// </summary>
        void ForgetPlatformNowPlaying()
        {
            _platformnowplaying_last_line1 = null;
            _platformnowplaying_last_line2 = null;
            _platformnowplaying_last_line3 = null;
            _platformnowplaying_last_length = -1;
            _platformnowplaying_last_seekpos = ForgottenSeekpos;
            _platformnowplaying_last_image = ForgottenImage;
        }

        void _RefreshZones()
        {
            if (_root.Broker != null)
            {
                // The current zone is kept as long as the broker still lists that same instance.
                if (_currentzone != null)
                {
                    foreach (Zone z in _root.Broker.Transport.Zones)
                    {
                        if (z == _currentzone)
                            return;
                    }
                }

                // Next preference is the saved zone id, then a zone that contains the saved single
                // endpoint.
                if (_selected_zoneid != null)
                {
                    foreach (Zone z in _root.Broker.Transport.Zones)
                    {
                        if (z.ZoneId == _selected_zoneid.Value)
                        {
                            CurrentZone = z;
                            return;
                        }
                    }
                }

                if (_selected_single_endpointid != null)
                {
                    foreach (Zone z in _root.Broker.Transport.Zones)
                    {
                        foreach (Endpoint ep in z.Endpoints)
                        {
                            if (ep.EndpointId == _selected_single_endpointid.Value)
                            {
                                CurrentZone = z;
                                return;
                            }
                        }
                    }
                }

                // Only with no saved selection is a zone picked automatically; a saved selection
                // that matches nothing leaves CurrentZone null but keeps the saved ids for a later
                // refresh.
                if (!HasUserSelectedZone)
                {
                    foreach (Zone z in _root.Broker.Transport.Zones)
                    {
                        foreach (Endpoint ep in z.Endpoints)
                        {
                            if (!ep.IsAvailable)
                                continue;
                            // Finds the device behind this endpoint across all RAAT servers to
                            // check whether it is the broker machine's own system output.
                            var device = _root.Broker.Transport.RaatServers
                                .SelectMany(x => x.Devices)
                                .FirstOrDefault(x => x.Endpoint == ep);
                            if (device != null && device.RaatServer.MachineId == _root.Broker.MachineId && device.IsSystemOutput)
                            {
                                Debug.WriteInfo("[zones] selecting system output on the broker as the current zone");
                                // Assigned through UserSelectedCurrentZone so the automatic choice
                                // is persisted like a user choice.
                                UserSelectedCurrentZone = z;
                                return;
                            }
                        }
                    }
                }
            }

            // Reached with no broker or no matching zone.
            CurrentZone = null;
        }

        string _GetZonePropertyName(Zone z)
        {
            // The zone id's text form serves as the name.
            return z.ZoneId.ToString();
        }
    }
}
