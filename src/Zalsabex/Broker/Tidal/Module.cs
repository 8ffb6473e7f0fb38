/*
 * Connects the broker's TIDAL API to the TIDAL service. It keeps one account record, runs sign-in
 * and token refresh, and answers browsing, favorites, playlist, mix and playback requests. Most
 * work moves onto the module's own thread through Post, and results go back to the caller through
 * the clientcx context. Every login state change passes through _TransitionStatus, which
 * republishes locations, the storage backend and the metadata collection through _UpdateLocation
 * and then fires Changed. Init loads the encrypted account from the registry and starts a refresh,
 * and _RefreshToken, _RefreshSession and _GetSubscription chain from there to LoginSucceeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eldelin.Broker;
using Eldelin;
using MusicDb;
using Zalsabex.BitsManagement;
using Base;
using PribeNia;
using CalriRio;
using Zalsabex.JSONExtensions;
using Sqlite.Kv;
using Zalsabex.Analytics;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Metadata;
using Zalsabex.Broker.Music;
using Zalsabex.Broker.Transport.Tidal;
using Zalsabex.Concurrency;
using Zalsabex.ServiceProxies.MetadataService2;
using Zalsabex.ServiceProxies.OauthcbService;
using Zalsabex.ServiceProxies.TidalService;
using Zalsabex.Storage;
using Zalsabex.Tidal;
using Album = Zalsabex.Broker.Api.Album;
using Performer = Zalsabex.Broker.Api.Performer;
using Work = Zalsabex.Broker.Api.Work;
using Mix = Zalsabex.Tidal.Mix;

namespace Zalsabex.Broker.Tidal
{
    /// <summary>
    /// Implements ITidalTokenRefreshHelper so the TIDAL proxy can ask this module for a new access
    /// token. FirstInit sets RefreshHelper to this instance. Getters that go through Read receive
    /// the module as self. A few members, such as IsLoggedIn and SubscriptionType, read fields
    /// directly.
    /// </summary>
    public class Module : SharedRequestProcessor<Module, MediaThread>, Zalsabex.Broker.Api.Tidal, ITidalTokenRefreshHelper
    {
        // Events
        static private Event<Action<Zalsabex.Broker.Api.Tidal>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.Tidal>>();

        /// <summary>
        /// Combines the subscription with the clamped user format through
        /// TidalSoundQuality.Effective. GetPlaybackUrl and NotifyDropPlayback both use it to choose
        /// the quality passed to GetPlaybackInfo.
        /// </summary>
        private SoundQuality _EffectiveSoundQuality(Subscription sub) =>
            TidalSoundQuality.Effective(sub, _effective_stream_format);

        /// <summary>
        /// Collapses internal states into the public enum. StartupWithCredentials reports as
        /// LoginSucceeded, so clients see a working account before the network refresh confirms it.
        /// UnknownError and TidalError both report as LoginFailed, even though only TidalError
        /// discards the account.
        /// </summary>
        Zalsabex.Broker.Api.LoginStatus _ToExternalStatus(_LoginStatus internal_status)
        {
            switch (internal_status)
            {
                case _LoginStatus.Disabled: return LoginStatus.Disabled;
                case _LoginStatus.NoAccountConfigured: return LoginStatus.NoAccountConfigured;
                case _LoginStatus.AttemptingLogin: return LoginStatus.AttemptingLogin;
                case _LoginStatus.LoginSucceeded:
                case _LoginStatus.StartupWithCredentials:
                    return LoginStatus.LoginSucceeded;
                case _LoginStatus.UnknownError:
                case _LoginStatus.TidalError:
                    return LoginStatus.LoginFailed;
                case _LoginStatus.InvalidSubscription: return LoginStatus.InvalidSubscription;
                case _LoginStatus.Suspended: return LoginStatus.Suspended;
                case _LoginStatus.AttemptExpired: return LoginStatus.AttemptExpired;
            }
            // Every _LoginStatus value must be mapped above. A new value that is not mapped throws
            // here.
            throw new NotImplementedException($"Tidal internal status {internal_status} needs a translation to an Api.LoginStatus");
        }

        /// <summary>
        /// Keyed by playlist sooid. GetOrCreatePlaylist reuses any entry the dictionary still
        /// returns, so repeated lookups of one playlist id share a single TidalPlaylist object.
        /// </summary>
        private readonly WeakValueDictionary<Sooid, TidalPlaylist> _playlists = new();
        /// <summary>
        /// The mix counterpart of _playlists, keyed by mix sooid and filled by GetOrCreateMix.
        /// </summary>
        private readonly WeakValueDictionary<Sooid, TidalMix> _mixes = new();
        /// <summary>
        /// Starts as NoAccountConfigured, and only _TransitionStatus assigns it. Because of that
        /// starting value, the first transition to NoAccountConfigured is a no-op.
        /// </summary>
        private _LoginStatus _loginstatus = _LoginStatus.NoAccountConfigured;

        /// <summary>
        /// The persisted account record. _SaveAccountData stores it encrypted in the registry, and
        /// Init reads it back. The session LoginResult lives here because the token and session
        /// refresh paths read the stored session id and user id from it.
        /// </summary>
        private class AccountData
        {
            public LoginResult LoginResult { get; set; }
            public string Username { get; set; }
            public string AccessToken { get; set; }
            public string RefreshToken { get; set; }
            public bool IsDisabled { get; set; }
            public SoundQuality DesiredStreamFormat { get; set; }

            /// <summary>
            /// Reads the same key names that ToJson writes, for example access_token and
            /// refresh_token. Optional strings that are absent come back as null, and the other
            /// methods check for that null before using them.
            /// </summary>
            public static AccountData Parse(object o)
            {
                // An account saved without this key defaults to HIRES. Later clamping brings it
                // down to what the plan allows.
                string dsf = o.GetOptString("desired_stream_format");
                return new AccountData
                {
                    LoginResult = o.GetOptObject("loginResult", LoginResult.Parse),
                    Username = o.GetOptString("username"),
                    AccessToken = o.GetOptString("access_token"),
                    RefreshToken = o.GetOptString("refresh_token"),
                    IsDisabled = o.GetBool("isdisabled"),
                    DesiredStreamFormat = dsf != null
                        ? Zalsabex.Tidal.TidalUtils.ParseSoundQuality(dsf)
                        : SoundQuality.HiRes,
                };
            }

            /// <summary>
            /// Null properties are left out rather than written. Parse then finds those keys absent
            /// and yields null again. The isdisabled flag and the stream format are written on
            /// every save.
            /// </summary>
            public JDictionary ToJson()
            {
                var jd = new JDictionary();
                if(LoginResult != null)
                    jd["loginResult"] = LoginResult.ToJson();
                if(Username != null)
                    jd["username"] = Username;
                if(AccessToken != null)
                    jd["access_token"] = AccessToken;
                if(RefreshToken != null)
                    jd["refresh_token"] = RefreshToken;
                jd["isdisabled"] = IsDisabled;
                // Written as a string through SoundQualityToString, the counterpart of the
                // ParseSoundQuality call in Parse.
                jd["desired_stream_format"] = Zalsabex.Tidal.TidalUtils.SoundQualityToString(DesiredStreamFormat);
                return jd;
            }
        }

        /// <summary>
        /// Shared broker state. It gives access to configuration, metadata, locations, storage, the
        /// playback manager, music and mobile, all of which this module updates.
        /// </summary>
        internal readonly State _state;
        /// <summary>
        /// Created in _UpdateLocation when the account becomes online and unmanaged and disposed
        /// when it goes offline. Until the first online edge it is null.
        /// </summary>
        private TidalStorageBackend _storagebackend;
        /// <summary>
        /// Client for the TIDAL API itself. It holds the access token and the local session that
        /// browsing, playback info and session calls use.
        /// </summary>
        private Zalsabex.Tidal.Proxy _tidalproxy;
        /// <summary>
        /// Service proxy used for favorites and for featured, genre, rising and suggested lists.
        /// Those calls pass the collection and, where needed, the user id and access token
        /// explicitly.
        /// </summary>
        private Zalsabex.ServiceProxies.TidalService.Proxy _roontidalproxy;
        /// <summary>
        /// Drives the OAuth flow. It builds the authorization URL, polls for the sign-in result and
        /// exchanges the refresh token for new access tokens.
        /// </summary>
        private Zalsabex.ServiceProxies.OauthcbService.Proxy _roonoauthproxy;
        /// <summary>
        /// Opened per database in Init, disposed when the database changes, and handed to each new
        /// storage backend.
        /// </summary>
        private TidalCache _cache;
        /// <summary>
        /// The registry value Core/tidal_account, holding the encrypted account JSON. It is created
        /// in FirstInit and must exist before Init reads it.
        /// </summary>
        private EldelinRegistry _reg_account;
        /// <summary>
        /// Null whenever no account is configured. NoAccountConfigured and TidalError transitions
        /// set it to null, so code that runs after a callback or await checks it again before use.
        /// </summary>
        private AccountData _accountdata;
        /// <summary>
        /// The last online value _UpdateLocation acted on. It starts as null, so the first call
        /// always counts as an edge.
        /// </summary>
        private bool? _last_storageonline = null;
        /// <summary>
        /// The last logged-in value _UpdateLocation acted on. The null start makes the first call
        /// set or clear the metadata collection.
        /// </summary>
        private bool? _last_isloggedin = null;
        /// <summary>
        /// Filled by _GetSubscription and cleared by the NoAccountConfigured, UnknownError,
        /// TidalError and LoginSucceeded transitions.
        /// </summary>
        private Subscription _cached_subscription;
        /// <summary>
        /// The user's desired format clamped to what the plan offers. It is None while no account
        /// is loaded.
        /// </summary>
        private SoundQuality _effective_stream_format = SoundQuality.None;
        /// <summary>
        /// Best-first list from _get_available_stream_formats. With no account it holds only None.
        /// </summary>
        private List<SoundQuality> _available_stream_formats = new() { SoundQuality.None };
        /// <summary>
        /// Callbacks waiting for the token refresh in flight. A count above one on entry means
        /// another caller is already refreshing.
        /// </summary>
        private List<ResultCallback<string>> _refresh_token_result_cbs = new();
        /// <summary>
        /// Periodic refresh timer. A successful refresh replaces it, and transitions that drop the
        /// account dispose it.
        /// </summary>
        private Timer _refresh_timer;
        /// <summary>
        /// The sign-in handed to the client by StartOauth. It is non-null while a transaction is
        /// pending, and _poll_oauth clears it once a final result arrives.
        /// </summary>
        private OauthTransactionFinisher _transaction_finisher;
        private string _oauth_transaction_id;
        /// <summary>
        /// Incremented on each StartOauth. Timeout timers and poll loops compare their captured
        /// copy against it.
        /// </summary>
        private int _oauth_start_seq = 0;
        /// <summary>
        /// Only the wait timer that holds the latest value releases the queued login waiters.
        /// </summary>
        private int _login_timer_seq = 0;
        /// <summary>
        /// Incremented on every limit notification, so clients see a new event even when the item
        /// type repeats.
        /// </summary>
        private int _favorites_limit_bump = 0;
        private TidalFavoriteItemType _favorites_limit_item_type = TidalFavoriteItemType.Album;
        /// <summary>
        /// Time of the last device-info push. It is null before the first push and after the
        /// delayed timer fires.
        /// </summary>
        private DateTime? _last_update_push_data;
        private bool _push_data_timer_pending = false;
        /// <summary>
        /// Init compares the incoming database by reference against this field to decide whether to
        /// reload the cache and account.
        /// </summary>
        private Database _currentdb;
        /// <summary>
        /// Set by the five-minute OAuth timeout. PollOauth uses it to tell that background polling
        /// has stopped.
        /// </summary>
        private bool _stoppolling;
        /// <summary>
        /// A new source is created for every poll. The timeout timer and _ClearLogin cancel the
        /// poll that is current at that moment.
        /// </summary>
        private CancellationTokenSource _poll_oauth_ctok;
        /// <summary>
        /// Actions parked by _wait_for_login until LoginSucceeded or the 30 s timer.
        /// </summary>
        private List<Action> _login_cbs = new();
        /// <summary>
        /// Lets Init run FirstInit once, on its first call.
        /// </summary>
        private bool _firstinit = true;
        /// <summary>
        /// Registers "tidal" as a loading media module. Init clears that flag at its end through
        /// NotifyIsMediaModuleLoading.
        /// </summary>
        internal Module(State state)
        {
            _state = state;
            _state.LoadStatus.RegisterMediaModule("tidal");
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the copy shares the lists, proxies, timer and
        /// account record with the original.
        /// </summary>
        protected override Module Copy() { return (Module)this.MemberwiseClone(); }

        /// <summary>
        /// Converts the playlist id to a sooid and reuses the live object when there is one. The
        /// list methods below pass this method to Select for every playlist item.
        /// </summary>
        internal TidalPlaylist GetOrCreatePlaylist(Zalsabex.Tidal.Playlist playlist)
        {
            var ret = playlist.PlaylistId.ToTidalPlaylistSooid();

            TidalPlaylist playlistobj;
            if(_playlists.TryGetValue(ret, out playlistobj))
            {
                // Load updates the existing object in place, so earlier holders of the reference
                // see the new data.
                playlistobj.Load(playlist);
                return playlistobj;
            }

            // The assignment both stores the new object and returns it.
            return _playlists[ret]= new TidalPlaylist(this, playlist);
        }

        /// <summary>
        /// Passes straight to the storage backend, which exists only after the account has gone
        /// online.
        /// </summary>
        internal void CreateNewPlaylistMediaFile(PlaylistParameters parameters, ResultCallback<MediaFile> cb_result)
        {
            _storagebackend.CreateNewPlaylistMediaFile(parameters, cb_result);
        }

        /// <summary>
        /// Same reuse pattern as GetOrCreatePlaylist, for mixes keyed by mix sooid.
        /// </summary>
        internal TidalMix GetOrCreateMix(Mix mix)
        {
            var ret = mix.MixId.ToTidalMixSooid();

            TidalMix mixobj;
            if (_mixes.TryGetValue(ret, out mixobj))
            {
                mixobj.Load(mix);
                return mixobj;
            }

            return _mixes[ret] = new TidalMix(this, mix);
        }

        internal State State { get { return _state; } }
        /// <summary>
        /// The metadata context whose collection _UpdateLocation sets per country. Every metadata
        /// lookup in this module passes it.
        /// </summary>
        internal Metadata.Context TidalContext { get { return _state.Metadata.TidalContext; } }
        internal QueryManager QueryManager { get { return TidalContext.QueryManager; } }
        internal Zalsabex.Tidal.Proxy Proxy { get { return _tidalproxy; } }

        /// <summary>
        /// Pushes the user's info to the device map at most once every 2 minutes. A call inside
        /// that window arms one timer, which later clears the timestamp and pushes again, so the
        /// latest state is still sent.
        /// </summary>
        private void _UpdatePushData()
        {
            // While a delayed push is armed, calls return here and rely on that timer to send the
            // latest state.
            if (_push_data_timer_pending) return;

            DateTime utcnow = DateTime.UtcNow;
            // Example: a push at t=0 and a call at t=60 s fall inside the window, so the call arms
            // a timer. At t=180 s the timer clears the stamp, and this test then passes and
            // pushes.
            if (!_last_update_push_data.HasValue || utcnow - _last_update_push_data.Value > TimeSpan.FromMinutes(2))
            {
                _last_update_push_data = utcnow;
                var pd = new JDictionary();
                // When logged out, an empty dictionary is sent under "tidal".
                if (IsLoggedIn)
                {
                    pd["username"] = Username;
                    pd["user_id"] = UserId;
                    pd["region"] = CollectionName;
                    pd["subscription_type"] = SubscriptionType;
                }
                DeviceMap.Instance.ChangeMyInfo("tidal", pd);
            }
            else if (!_push_data_timer_pending)
            {
                _push_data_timer_pending = true;
                // The timer is registered on the thread that called, through
                // CallingThread.Current.
                CallingThread.Current.AddOneShotTimer(TimeSpan.FromMinutes(2), () =>
                {
                    _push_data_timer_pending = false;
                    _last_update_push_data = null;
                    _UpdatePushData();
                });
            }
        }

        /// <summary>
        /// Called after state changes. It pushes device info, subject to the rate limit, and then
        /// invokes every Changed handler with this module.
        /// </summary>
        internal void OnChanged()
        {
            _UpdatePushData();
            FireEvent(ChangedEvent, h => h(this));
        }

        public event Action<Zalsabex.Broker.Api.Tidal> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        /// <summary>
        /// Safe to call repeatedly. FirstInit runs once, and the cache and account reload happen
        /// only when the database changes. The module is always marked as no longer loading.
        /// </summary>
        public void Init(Database db)
        {
            if(_firstinit)
            {
                _firstinit = false;
                FirstInit();
            }

            // The database is compared by reference, so passing the same one again skips the
            // reload. Passing null tears down the cache and leaves the stored account in the
            // registry.
            if (db != _currentdb)
            {
                // Tear down any previous cache before swapping to a different DB.
                if (_cache != null)
                {
                    _cache.Dispose();
                    _cache = null;
                }

                // Clean up legacy .db directory
                try {
                    // Any failure here is logged and ignored, so a leftover directory that cannot
                    // be deleted does not stop Init.
                    var olddir = System.IO.Path.Combine(_state.Config.CacheLocation, "tidal.db");
                    if (System.IO.Directory.Exists(olddir))
                    {
                        Debug.WriteInfo("[tidal] cleaning up old cache directory {0}", olddir);
                        System.IO.Directory.Delete(olddir, true);
                    }
                } catch (Exception e) { Log.WriteException("While cleaning up tidal cache dir", e); }

                _currentdb = db;
                if (_currentdb != null)
                {
                    // A new cache file, tidal_2.db, is opened under the configured cache location
                    // for the new database.
                    _cache = new TidalCache(System.IO.Path.Combine(_state.Config.CacheLocation, "tidal_2.db"));
                    var s = _reg_account.String;
                    // With no stored account the status goes to NoAccountConfigured. On a first
                    // Init the status already has that value, so the call does nothing.
                    if (string.IsNullOrEmpty(s))
                    {
                        _TransitionStatus(_LoginStatus.NoAccountConfigured, null, true);
                    }
                    else
                    {
                        bool success = false;
                        try
                        {
                            // Both decryption and JSON errors land in the catch below, which
                            // treats the account as unconfigured.
                            var decrypted = EncryptedAccountHelper.DecryptString(s);
                            _accountdata = AccountData.Parse(JSON.JsonDecode(decrypted));
                            // When no subscription is cached, the full PREMIUM list applies. A
                            // stored HIRES is not in that list, so it clamps to HIRES_LOSSLESS,
                            // while a stored HIGH stays HIGH.
                            _available_stream_formats = _get_available_stream_formats(_cached_subscription);
                            _effective_stream_format = _clamp_desired_stream_format(_accountdata.DesiredStreamFormat, _cached_subscription);
                            success = true;
                        }
                        catch (Exception e)
                        {
                            Log.WriteException("loading TIDAL account data", e);
                            _TransitionStatus(_LoginStatus.NoAccountConfigured, null, true);
                        }

                        if (success)
                        {
                            // A disabled account never refreshes at startup. A missing refresh
                            // token goes straight to TidalError, which drops the account.
                            if (_accountdata.IsDisabled)
                                _TransitionStatus(_LoginStatus.Disabled, null, true);
                            else if (_accountdata.RefreshToken == null)
                                _TransitionStatus(_LoginStatus.TidalError, null, true);
                            else
                            {
                                // A stored LoginResult lets the account show as logged in
                                // immediately, before the network refresh confirms it.
                                if (_accountdata.LoginResult != null) // existing one means they we're previously logged in successfully (note we have to keep this state in _accountdata because refresh might need it)
                                    _TransitionStatus(_LoginStatus.StartupWithCredentials, null, true);
                                else
                                    _TransitionStatus(_LoginStatus.AttemptingLogin, null, true);

                                // The proxy gets the stored session now, so requests can use it
                                // while the token refresh is pending.
                                _tidalproxy.LoginResult = _accountdata.LoginResult;

                                // The retry passes update_status as true. If the network is still
                                // down, the status becomes UnknownError instead of staying at
                                // StartupWithCredentials or AttemptingLogin.
                                _RefreshToken(false, res =>
                                {
                                    if (res.Status == Status.NetworkError || res.Status == Status.NetworkTimeout)
                                        _RefreshToken(true, _ => { }); // Do another attempt, because we did not have network connection when we first tried
                                });
                            }
                        }
                    }
                }
                else
                {
                    // save_accountdata is false here, so detaching the database does not delete
                    // the stored account.
                    _TransitionStatus(_LoginStatus.NoAccountConfigured, null, false);
                }
            }

            _state.LoadStatus.NotifyIsMediaModuleLoading("tidal", false);
        }

        /// <summary>
        /// Creates the registry handle and both proxies, wires the proxy hooks, reads proxy options
        /// from Bits and registers the TIDAL playback manager. Init calls it on its first run,
        /// before reading _reg_account.
        /// </summary>
        public void FirstInit()
        {
            WriteBarrier(false);
 
            _reg_account = new EldelinRegistry("Core", "tidal_account");

            _tidalproxy = new Zalsabex.Tidal.Proxy((Zalsabex.UserAgent)Zalsabex.ClientUserAgent.Instance, _state.Config.UniqueId.ToString(), Debug.Version.DisplayValue, _state.HttpCache);
            // A not-logged-in signal from the proxy becomes TidalError through ev_notloggedin,
            // which discards the account.
            _tidalproxy.GotNotLoggedIn += ev_notloggedin;
            // The proxy asks this module for a new token through
            // ITidalTokenRefreshHelper.RefreshToken.
            _tidalproxy.RefreshHelper = this;

            // Defaults when the bit is unset: user-feed and hi-res playlists off, recently updated
            // playlists on.
            _tidalproxy.ShowUserFeedPlaylists = Bits.Get("zalsabex.broker.core.tidal.show_userfeed_playlists").GetBool(false);
            _tidalproxy.ShowHiResPlaylists = Bits.Get("zalsabex.broker.core.tidal.show_hires_playlists").GetBool(false);
            _tidalproxy.ShowRecentlyUpdatedPlaylists = Bits.Get("zalsabex.broker.core.tidal.show_recently_updated_playlists").GetBool(true);
            _tidalproxy.TidalClientVersion = Bits.Get("zalsabex.broker.core.tidal.client_version").GetString("2026.1.13");

            // The locale is read once, here in FirstInit.
            _tidalproxy.Locale = GetLocale();

            _roontidalproxy = new Zalsabex.ServiceProxies.TidalService.Proxy(null);
            _roonoauthproxy = new Zalsabex.ServiceProxies.OauthcbService.Proxy(null, null);

            // Every reachability change triggers a token refresh through ev_networkchanged.
            _state.NetworkReachability.ReachabilityChanged += ev_networkchanged;

            _state.PlaybackManager.Register(new Zalsabex.Broker.Transport.Tidal.PlaybackManager(_state));
        }

        /// <summary>
        /// Prefers the locale setting, then the UI culture, then en_US, and swaps dashes for
        /// underscores. For example, "de-DE" becomes "de_DE". The invariant culture has an empty
        /// name, so it falls through to en_US.
        /// </summary>
        public static string GetLocale()
        {
            string locale = ((EldelinRegistry)EldelinSettings.Get("locale")).String.Trim();
            if (string.IsNullOrWhiteSpace(locale))
                locale = Thread.CurrentThread.CurrentUICulture.Name;
            if (!string.IsNullOrWhiteSpace(locale))
                return locale.Replace('-', '_');
            return "en_US";
        }

        /// <summary>
        /// StartupWithCredentials counts as logged in, so requests are served with the stored
        /// session before the refresh confirms it. AttemptingLogin does not count.
        /// </summary>
        internal bool IsLoggedIn
        {
            get
            {
                return (_loginstatus == _LoginStatus.LoginSucceeded || _loginstatus == _LoginStatus.StartupWithCredentials);
            }
        }

        /// <summary>
        /// Currently identical to IsLoggedIn.
        /// </summary>
        internal bool IsStreamingCapable
        {
            get
            {
                return IsLoggedIn;
            }
        }

        /// <summary>
        /// True only while the account record holds an access token. UnknownError and the
        /// token-expiry path clear it.
        /// </summary>
        internal bool HasAccessToken
        {
            get { return Read(self => self._accountdata?.AccessToken != null); }
        }

        // Api implementation
        public Zalsabex.Broker.Api.LoginStatus LoginStatus
        {
            get { return Read(self => self._ToExternalStatus(self._loginstatus)); }
        }

        public string Username
        {
            get { return Read(self => self._accountdata?.Username); }
        }

        public int FavoritesLimitBump
        {
            get { return Read(self => self._favorites_limit_bump); }
        }

        public TidalFavoriteItemType FavoritesLimitItemType
        {
            get { return Read(self => self._favorites_limit_item_type); }
        }

        public string UserId
        {
            get { return Read(self => self._accountdata?.LoginResult?.UserId); }
        }

        /// <summary>
        /// For example, a country code of "US" gives "tidal-us". This is the same string
        /// _UpdateLocation sets as the metadata collection. It is null when no account is loaded.
        /// </summary>
        public string CollectionName
        {
            get { return Read(self => self._accountdata != null ? "tidal-" + _accountdata.LoginResult.CountryCode.ToLowerInvariant() : null); }
        }

        public bool CanSlurpTrackFormat
        {
            // Requires both the HIRES_LOSSLESS format and a PREMIUM_PLUS plan. This reads
            // _cached_subscription.Type without a null check.
            get { return _effective_stream_format == SoundQuality.HiResLossless && _cached_subscription.Type == "PREMIUM_PLUS"; }
        }

        /// <summary>
        /// Null until a subscription has been fetched and cached.
        /// </summary>
        public SoundQuality? HighestSoundQuality
        {
            get { return _cached_subscription != null ? _cached_subscription.HighestSoundQuality : null; }
        }

        public bool TidalMaxEnabled => true;

        public bool SupportsDesiredStreamFormat => true;

        /// <summary>
        /// Returns the clamped effective format, not the stored request. After a downgrade to a
        /// HIGH plan, a stored HIRES_LOSSLESS reads back as HIGH.
        /// </summary>
        public TidalStreamFormat DesiredStreamFormat =>
            Read(self => self._effective_stream_format.ToApi());

        /// <summary>
        /// Converted on every read from the best-first list through ToApi.
        /// </summary>
        public DataList<TidalStreamFormat> AvailableDesiredStreamFormat =>
            Read(self => self._available_stream_formats.Select(x => x.ToApi()).ToDataList());

        /// <summary>
        /// Null until _GetSubscription caches a subscription.
        /// </summary>
        public string SubscriptionType => _cached_subscription?.Type;

        /// <summary>
        /// A deterministic GUID from "tidal:" plus the user id, so the same user gets the same
        /// backend id on every run. It is null when no user id is stored.
        /// </summary>
        public Guid? StorageBackendId
        {
            get
            {
                string userid = UserId;
                return userid != null ? StringHash.StringToGuid("tidal:" + userid) : null;
            }
        }

        /// <summary>
        /// This maps the best format the plan allows to a quality value. For example, LOSSLESS maps
        /// to 16-bit/44.1 kHz FLAC. UNKNOWN, which means there is no account or the plan is FREE,
        /// gives 0.
        /// </summary>
        public ulong GetMaximumStreamQuality(bool ignoreContentSource)
        {
            // Only the first, best entry is consulted. HIGH maps to 320 kbps MP3 and LOW to 96
            // kbps MP3, both at 44.1 kHz.
            return _available_stream_formats.FirstOrDefault() switch
            {
                SoundQuality.HiResLossless => TrackQuality.Parse(new TrackQualityParameter { FileFormat = "Flac", SampleRate = 192000, BitsPerSample = 24, Channels = 2, Bitrate = 0, IsLibrary = true, IsService = true }, ignoreContentSource),
                SoundQuality.Lossless => TrackQuality.Parse(new TrackQualityParameter { FileFormat = "Flac", SampleRate = 44100, BitsPerSample = 16, Channels = 2, Bitrate = 0, IsLibrary = true, IsService = true }, ignoreContentSource),
                SoundQuality.High => TrackQuality.Parse(new TrackQualityParameter { FileFormat = "Mp3", SampleRate = 44100, BitsPerSample = 16, Channels = 2, Bitrate = 320, IsLibrary = true, IsService = true }, ignoreContentSource),
                SoundQuality.Low => TrackQuality.Parse(new TrackQualityParameter { FileFormat = "Mp3", SampleRate = 44100, BitsPerSample = 16, Channels = 2, Bitrate = 96, IsLibrary = true, IsService = true }, ignoreContentSource),
                _ => 0,
            };
        }

        /// <summary>
        /// Calls that arrive while a refresh is in flight queue their callback and return. The
        /// first caller performs the refresh, and every queued callback receives its single result.
        /// A disabled account returns without invoking the callback at all.
        /// </summary>
        private async void _RefreshToken(bool update_status, ResultCallback<string> old_cb_result)
        {
            // A null callback becomes a no-op, so the queue and its draining never hold null.
            old_cb_result ??= _ => { };
            // With no account, the caller gets NotLoggedIn at once and never joins the queue.
            if(_accountdata == null)
            {
                old_cb_result(Status.NotLoggedIn);
                return;
            }
            if(_accountdata.IsDisabled)
                return;
            // The first caller's callback is added before the count test, so it sits in the list
            // that cb_result later drains.
            _refresh_token_result_cbs.Add(old_cb_result);
            // Only the first registrant continues. The others are answered when cb_result drains
            // the list.
            if(_refresh_token_result_cbs.Count > 1)
            {
                Debug.WriteDebug($"[tidal] RefreshToken, returning because in progress, update_status: {update_status}, cbs count: {_refresh_token_result_cbs.Count}");
                return;
            }
            ResultCallback<string> cb_result = (tidal_res) =>
            {
                // The list is copied and cleared before the callbacks are invoked, so a callback
                // that starts a new refresh is not treated as a duplicate of this one.
                var rs = _refresh_token_result_cbs.ToArray();
                _refresh_token_result_cbs.Clear();
                foreach (var r in rs)
                    r(tidal_res);
            };
            try
            {
                // A missing refresh token goes to TidalError, which drops the account, and every
                // queued caller then receives Unauthorized.
                if(_accountdata.RefreshToken == null)
                {
                    Log.WriteWarning("[tidal] token refresh: missing refresh token");
                    _TransitionStatus(_LoginStatus.TidalError, null, true);
                    cb_result(Status.Unauthorized);
                    return;
                }
                Log.WriteTrace("[tidal] token refresh started");
                // While this await is pending, later callers only join _refresh_token_result_cbs
                // and return.
                var refresh_res = await _roonoauthproxy.TidalRefreshToken(_accountdata.RefreshToken, default);
                if (refresh_res.IsSuccess)
                {
                    // The token is set on the proxy for immediate use and on the record so that
                    // _SaveAccountData persists it.
                    _tidalproxy.AccessToken = refresh_res.Value.AccessToken;
                    _accountdata.AccessToken = refresh_res.Value.AccessToken;

                    // The interval is in seconds, defaulting to half the token lifetime. For
                    // example, ExpiresIn 14400 gives a refresh every 7200 s, which is 7,200,000
                    // ms.
                    int rtime = Bits.Get("zalsabex.broker.core.tidal.token_refresh_interval").GetInt(refresh_res.Value.ExpiresIn / 2) * 1000;
                    // The old timer is disposed before a new one is created, so only one periodic
                    // refresh is active.
                    if (_refresh_timer != null)
                    {
                        _refresh_timer.Dispose();
                        _refresh_timer = null;
                    }

                    // Timer ticks arrive on a pool thread, so the refresh is posted back onto the
                    // module's thread.
                    _refresh_timer = new Timer((_) => Post(() => _RefreshToken(false, _ => { })), null, rtime, rtime);

                    // _UpdateLocation needs LoginSucceeded as well as a token to go online, so a
                    // startup refresh only goes online after the session check transitions.
                    _SaveAccountData();
                    _UpdateLocation();
                    this.OnChanged();

                    // Disabling can happen while the await is pending. In that case the queued
                    // callbacks are dropped without being called.
                    if (_accountdata.IsDisabled)
                    {
                        _refresh_token_result_cbs.Clear();
                        return;
                    }
                    // The session is refreshed before callers hear about success, so they get the
                    // token only once a session exists.
                    _RefreshSession(true, result =>
                    {
                        if (result.IsSuccess)
                            cb_result(refresh_res.Value.AccessToken);
                        else
                            cb_result(new Result<string>(result));
                    });
                    return;
                }

                // Being rejected by the service is final, so the status goes to TidalError and the
                // account is cleared. Other failures keep the account so it can be retried.
                if (refresh_res.Status == "TidalUnauthorized")
                {
                    Log.WriteWarning("[tidal] token refresh: unauthorized");
                    _TransitionStatus(_LoginStatus.TidalError, null, true);
                    cb_result(Status.Unauthorized);
                    return;
                }
                // Without update_status, a transient failure leaves the current status alone, as
                // happens on background timer and startup attempts.
                if(update_status)
                {
                    _TransitionStatus(_LoginStatus.UnknownError, null, true);
                    cb_result(new Result<string>(refresh_res));
                    return;
                }
                else
                {
                    // The current status is left as it is, but the queued callers still receive
                    // the failure.
                    cb_result(new Result<string>(refresh_res));
                }
            }
            catch(Exception e)
            {
                // Every queued caller receives UnexpectedError, and the status is left unchanged.
                Log.WriteException("While refreshing Tidal oauth token", e);
                cb_result(Status.UnexpectedError);
            }
        }

        /// <summary>
        /// With no stored session id, a session is created from the tokens. Otherwise the stored
        /// session is validated. A NotFound response clears the session id and recurses into the
        /// create-from-token path.
        /// </summary>
        private void _RefreshSession(bool is_for_token_refresh, ResultCallback cb_result)
        {
            // This returns without calling cb_result, so a caller waiting on it (such as
            // _RefreshToken) is never answered once the account data has been cleared.
            if(_accountdata == null)
                return;

            cb_result ??= _ => { };
            try
            {
                // No session id is stored after a fresh OAuth sign-in, where LoginResult is null,
                // or after a NotFound below cleared the id.
                if (_accountdata.LoginResult?.SessionId == null)
                {
                    // is_for_token_refresh is passed on to the proxy unchanged. The tokens come
                    // from the record refreshed just before.
                    _tidalproxy.GetSessionFromToken(_accountdata.AccessToken, _accountdata.RefreshToken, is_for_token_refresh, result =>
                    {
                        // The barrier comes before _accountdata is modified inside this callback.
                        WriteBarrier(false);
                        if(result.IsSuccess)
                        {
                            // A fresh LoginResult is built from the response and stored. The
                            // LoginSucceeded transition stores it again.
                            LoginResult lr = new LoginResult { UserId = result.Value.UserId, SessionId = result.Value.SessionId, CountryCode = result.Value.CountryCode };
                            _accountdata.LoginResult = lr;
                            // _GetSubscription may answer at once from the cache. An
                            // InvalidSubscription result leads to that status, and any other
                            // result, including a failed fetch, leads to LoginSucceeded.
                            _GetSubscription(is_for_token_refresh, sub_res =>
                            {
                                if (sub_res.Status == TidalStatus.InvalidSubscription)
                                {
                                    _TransitionStatus(_LoginStatus.InvalidSubscription, null, true);
                                }
                                else
                                {
                                    _TransitionStatus(_LoginStatus.LoginSucceeded, lr, true);
                                }
                            });
                            // Success is reported before the subscription check finishes. Its
                            // outcome arrives later only as a status transition.
                            cb_result(Status.Success);
                        }
                        else
                        {
                            if (result.Status == TidalStatus.AccountSuspended)
                            {
                                _TransitionStatus(_LoginStatus.Suspended, null, true);
                                cb_result(result);
                            }
                            else if (result.Status == Status.Unauthorized || result.Status == Status.NotLoggedIn || result.Status == Status.NotFound)
                            {
                                _TransitionStatus(_LoginStatus.TidalError, null, true);
                                cb_result(result);
                            }
                            else
                            {
                                _TransitionStatus(_LoginStatus.UnknownError, null, true);
                                cb_result(result);
                            }
                        }

                        // Runs after every outcome, so locations, the collection and listeners
                        // reflect the new status.
                        _UpdateLocation();
                        OnChanged();
                    });
                }
                else
                {
                // Validates the stored session id. NotFound falls back to creating a session from
                // the tokens.
                _tidalproxy.GetSession(_accountdata.LoginResult.SessionId, is_for_token_refresh, result =>
                {
                    if(result.IsSuccess)
                    {
                        LoginResult lr = new LoginResult { UserId = result.Value.UserId, SessionId = result.Value.SessionId, CountryCode = result.Value.CountryCode };
                        _accountdata.LoginResult = lr;
                        _GetSubscription(is_for_token_refresh, sub_res =>
                        {
                            if (sub_res.Status == TidalStatus.InvalidSubscription)
                            {
                                _TransitionStatus(_LoginStatus.InvalidSubscription, null, true);
                            }
                            else
                            {
                                _TransitionStatus(_LoginStatus.LoginSucceeded, lr, true);
                            }
                        });
                        cb_result(Status.Success);
                    }
                    else
                    {
                        if (result.Status == TidalStatus.AccountSuspended)
                        {
                            // Clearing LoginResult means a later _RefreshSession builds a new
                            // session from the tokens.
                            if (_accountdata != null)
                                _accountdata.LoginResult = null;
                            _TransitionStatus(_LoginStatus.Suspended, null, true);
                            cb_result(result);
                        }
                        else if(result.Status == Status.NotFound)
                        {
                            // The session id is cleared before recursing. Without this, the
                            // recursion would take the GetSession branch again and loop.
                            if(_accountdata != null)
                                _accountdata.LoginResult.SessionId = null;
                            _RefreshSession(is_for_token_refresh, cb_result);
                        }
                        else if(result.Status == Status.Unauthorized || result.Status == Status.NotLoggedIn)
                        {
                            // The session is dropped before the TidalError transition, which then
                            // discards the whole account.
                            if(_accountdata != null)
                                _accountdata.LoginResult = null;
                            _TransitionStatus(_LoginStatus.TidalError, null, true);
                            cb_result(result);
                        }
                        else
                        {
                            // Other failures, such as network errors, keep the account but clear
                            // its access token through the UnknownError transition.
                            _TransitionStatus(_LoginStatus.UnknownError, null, true);
                            cb_result(result);
                        }
                    }
                });
                }
            }
            catch(Exception e)
            {
                // Exceptions thrown while starting the request are logged, and the caller receives
                // UnexpectedError.
                Log.WriteException("While refreshing Tidal session", e);
                cb_result(Status.UnexpectedError);
            }
        }

        /// <summary>
        /// The public lookups share one pattern. Post moves the work onto the module thread,
        /// IsLoggedIn is checked there, and the result is posted back through clientcx.
        /// </summary>
        public void GetTrackLite(long trackid, ResultCallback<TrackLite> cb_result)
        {
            Post(clientcx =>
            {
                if(!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }
                // The library's content preferences string is passed through to the metadata
                // lookup.
                _state.Metadata.GetTrackLite(trackid, TidalContext, _state.Music.Library.LibraryApi.ContentPreferencesString, result =>
                {
                    clientcx.Post(() => cb_result(result));
                });
            });
        }

        public void GetAlbumLite(long albumid, ResultCallback<AlbumLite> cb_result)
        {
            Post(clientcx =>
            {
                if(!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }
                _state.Metadata.GetAlbumLite(albumid, TidalContext, _state.Music.Library.LibraryApi.ContentPreferencesString, result =>
                {
                    clientcx.Post(() => cb_result(result));
                });
            });
        }

        /// <summary>
        /// The internal variants skip Post, the login check and the post back, so callers handle
        /// thread and login state themselves.
        /// </summary>
        internal void GetTrackLitesInternalPartitioned(IEnumerable<long> trackids, ResultCallback<IList<TrackLite>> cb_result)
        {
            _state.Metadata.GetTrackLitesInternalPartitioned(trackids, TidalContext, _state.Music.Library.LibraryApi.ContentPreferencesString, cb_result);
        }

        internal void GetTrackLitesInternal(IEnumerable<long> trackids, ResultCallback<IList<TrackLite>> cb_result)
        {
            _state.Metadata.GetTrackLitesInternal(trackids, TidalContext, _state.Music.Library.LibraryApi.ContentPreferencesString, cb_result);
        }

        /// <summary>
        /// This variant has no Post and no login check. The task completes from the metadata
        /// callback with whatever result it gives.
        /// </summary>
        public Task<Result<IList<TrackLite>>> GetTrackLitesAsync(IEnumerable<long> trackids)
        {
            var tcs = new TaskCompletionSource<Result<IList<TrackLite>>>();
            _state.Metadata.GetTrackLites(trackids, TidalContext, _state.Music.Library.LibraryApi.ContentPreferencesString, result => tcs.SetResult(result));
            return tcs.Task;
        }

        public bool SupportsGetWorkLites => true;

        public void GetWorkLites(IEnumerable<long> workids, ResultCallback<IList<WorkLite>> cb_result)
        {
            Post(clientcx =>
            {
                if(!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }
                _state.Metadata.GetWorkLites(workids, TidalContext, result =>
                {
                    clientcx.Post(() => cb_result(result));
                });
            });
        }

        internal void GetAlbumTrackLitesInternal(long albumid, ResultCallback<IList<TrackLite>> cb_result)
        {
            _state.Metadata.GetAlbumTrackLitesInternal(albumid, TidalContext, cb_result);
        }

        public void GetAlbumTrackLites(long albumid, ResultCallback<IList<TrackLite>> cb_result)
        {
            Post(clientcx =>
            {
                if(!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }
                _state.Metadata.GetAlbumTrackLites(albumid, TidalContext, result =>
                {
                    clientcx.Post(() => cb_result(result));
                });
            });
        }

        /// <summary>
        /// Wraps the callback form. When logged out, the task completes with a NotLoggedIn result
        /// instead of faulting.
        /// </summary>
        public Task<Result<IList<TrackLite>>> GetAlbumTrackLitesAsync(long albumid)
        {
            TaskCompletionSource<Result<IList<TrackLite>>> tcs = new TaskCompletionSource<Result<IList<TrackLite>>>();
            GetAlbumTrackLites(albumid, result => tcs.SetResult(result));
            return tcs.Task;
        }

        public void GetPerformanceTrackLites(long performanceid, ResultCallback<IList<TrackLite>> cb_result)
        {
            Post(clientcx =>
            {
                if(!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }
                _state.Metadata.GetPerformanceTrackLites(performanceid, TidalContext, result =>
                {
                    clientcx.Post(() => cb_result(result));
                });
            });
        }

        /// <summary>
        /// This overload and the other short overloads below use the Full mode.
        /// </summary>
        public void GetAlbum(long albumid, ResultCallback<Album> cb_result)
        {
            GetAlbum(albumid, GetAlbumMode.Full, cb_result);
        }
        public void GetAlbum(long albumid, GetAlbumMode mode, ResultCallback<Album> cb_result)
        {
            Post(clientcx =>
            {
                if(!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }
                _state.Metadata.GetAlbum(albumid, mode, TidalContext, result =>
                {
                    clientcx.Post(() => cb_result(result));
                });
            });
        }

        public void GetPerformer(long performerid, ResultCallback<Performer> cb_result)
        {
            GetPerformer(performerid, GetPerformerMode.Full, cb_result);
        }
        public void GetPerformer(long performerid, GetPerformerMode mode, ResultCallback<Performer> cb_result)
        {
            Post(clientcx =>
            {
                if(!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }
                _state.Metadata.GetPerformer(performerid, mode, TidalContext, result =>
                {
                    clientcx.Post(() => cb_result(result));
                });
            });
        }

        public void GetWork(long workid, ResultCallback<Work> cb_result)
        {
            GetWork(workid, GetWorkMode.Full, cb_result);
        }
        public void GetWork(long workid, GetWorkMode mode, ResultCallback<Work> cb_result)
        {
            Post(clientcx =>
            {
                if(!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }
                _state.Metadata.GetWork(workid, mode, TidalContext, result =>
                {
                    clientcx.Post(() => cb_result(result));
                });
            });
        }

        /// <summary>
        /// StringData carries the TIDAL playlist id. On success, the shared TidalPlaylist from
        /// GetOrCreatePlaylist is returned.
        /// </summary>
        public void GetPlaylist(Sooid playlistid, ResultCallback<Zalsabex.Broker.Api.Playlist> cb_result)
        {
            Post(clientcx =>
            {
                if(!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }
                Proxy.GetPlaylist(playlistid.StringData, result =>
                {
                    if(result.IsSuccess)
                    {
                        // A successful fetch also refreshes any existing TidalPlaylist object for
                        // this id.
                        var ret = GetOrCreatePlaylist(result.Value);
                        clientcx.Post(() => cb_result(ret));
                    }
                    else
                        clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.Playlist>(result)));
                });
            });
        }

        public void GetMix(Sooid mixid, ResultCallback<Zalsabex.Broker.Api.Playlist> cb_result)
        {
            Post(clientcx =>
            {
                if(!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }
                // Starts as null and is assigned further down, so the daily-mix step can take it
                // as its fallback.
                Action tryHistoryMixes = null;
                Action callback_notfound = () => clientcx.Post(() => cb_result(Status.NotFound));
                // Searches one mix list for mixid. When the mix is missing or the fetch fails, it
                // moves on to the fallback. The last list in the chain reports NotFound, or
                // reports its error when the fetch failed.
                void _find_during_fetch(Action<ResultCallback<IList<Mix>>> fetch, Action fallback)
                {
                    fetch(result =>
                    {
                        if (result.IsSuccess)
                        {
                            // Matches on the exact mix id string. If a list contains duplicates,
                            // the first match wins.
                            var mix = result.Value.FirstOrDefault(x => x.MixId == mixid.StringData);
                            if (mix != null)
                            {
                                var ret = GetOrCreateMix(mix);
                                clientcx.Post(() => cb_result(ret));
                            }
                            else
                            {
                                // Not in this endpoint. If history is also defined, try that. Otherwise, we can give up.
                                (fallback ?? callback_notfound)();
                            }
                        }
                        else if(fallback != null)
                            fallback();
                        else
                            clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.Playlist>(result)));
                    });
                }
                // Example trace: a mix missing from the combined list and the daily list is found
                // in the history list. If history also misses, callback_notfound answers NotFound.
                tryHistoryMixes = () => _find_during_fetch(Proxy.GetHistoryMixes, null);
                // The order is combined daily and history mixes, then daily, then history.
                _find_during_fetch(Proxy.GetDailyandHistoryMixes, () => _find_during_fetch(Proxy.GetDailyMixes, tryHistoryMixes)); // kind of ugly lets keep checking in different sub-calls in case friendly names are changing
            });
        }

        /// <summary>
        /// Fetches every track entry of the playlist and then resolves the ids in partitions
        /// through the metadata layer.
        /// </summary>
        public void GetPlaylistTrackLites(Sooid playlistid, ResultCallback<IList<TrackLite>> cb_result)
        {
            Post(clientcx =>
            {
                if(!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                Proxy.GetAllPlaylistTracks(playlistid.StringData, result =>
                {
                    if(result.IsSuccess)
                    {
                        // Select is deferred, so the ids are produced only when the partitioned
                        // lookup enumerates them.
                        var ids = result.Value.Select(x=>x.TrackId.ToTidalTrackId());
                        GetTrackLitesInternalPartitioned(ids, result2 =>
                        {
                            if (result2.IsSuccess)
                            {
                                clientcx.Post(() => cb_result(new Result<IList<TrackLite>>(result2.Value)));
                            }
                            else
                                clientcx.Post(() => cb_result(new Result<IList<TrackLite>>(result2)));
                        });
                    }
                    else
                        clientcx.Post(() => cb_result(new Result<IList<TrackLite>>(result)));
                });
            });
        }

        public Task<Result<IList<TrackLite>>> GetPlaylistTrackLitesAsync(Sooid playlistsooid)
        {
            TaskCompletionSource<Result<IList<TrackLite>>> tcs = new TaskCompletionSource<Result<IList<TrackLite>>>();
            GetPlaylistTrackLites(playlistsooid, result => tcs.SetResult(result));
            return tcs.Task;
        }

        public void GetMixTrackLites(Sooid mixid, ResultCallback<IList<TrackLite>> cb_result)
        {
            Post(clientcx =>
            {
                if(!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                Proxy.GetAllMixTracks(mixid.StringData, result =>
                {
                    if(result.IsSuccess)
                    {
                        var ids = result.Value.Select(x=>x.TrackId.ToTidalTrackId());
                        GetTrackLitesInternalPartitioned(ids, result2 =>
                        {
                            if (result2.IsSuccess)
                            {
                                clientcx.Post(() => cb_result(new Result<IList<TrackLite>>(result2.Value)));
                            }
                            else
                                clientcx.Post(() => cb_result(new Result<IList<TrackLite>>(result2)));
                        });
                    }
                    else
                        clientcx.Post(() => cb_result(new Result<IList<TrackLite>>(result)));
                });
            });
        }
        /// <summary>
        /// No Post and no login check. The single id is wrapped in an array, and cb_result is
        /// called directly by the metadata layer.
        /// </summary>
        public void GetPerformerMainAlbumLites(long performerid, ResultCallback<IList<AlbumLite>> cb_result)
        {
            _state.Metadata.GetPerformerMainAlbumLites(new long[] { performerid }, TidalContext, cb_result);
        }

        /// <summary>
        /// Each start bumps _oauth_start_seq. Timers and poll loops from an earlier start compare
        /// their captured sequence number and exit, so only the newest attempt changes the status.
        /// One pending transaction is reused until it finishes.
        /// </summary>
        public void StartOauth(string lang, ResultCallback<Zalsabex.Broker.Api.OauthTransactionFinisher> cb_result)
        {
            Post(clientcx =>
            {
                // Reset so that the new poll loop runs even if an earlier attempt timed out.
                _stoppolling = false;
                // Interlocked.Increment returns the new value. Timers and loops captured under an
                // older value then see a mismatch and stop.
                int start_seq = Interlocked.Increment(ref _oauth_start_seq);
                _TransitionStatus(_LoginStatus.AttemptingLogin, null, true);
                // A pending transaction is reused, so repeated starts hand the client the same
                // finisher and URL.
                if (_transaction_finisher == null)
                {
                    (string authurl, string authredirect) = _roonoauthproxy.GetTidalAuthAndCreateUrl(lang, out string transaction_id);
                    _oauth_transaction_id = transaction_id;
                    _transaction_finisher = new OauthTransactionFinisher(authurl, authredirect);
                }
                // The client gets the finisher before polling starts.
                clientcx.Post(() =>
                {
                    cb_result(new Result<Zalsabex.Broker.Api.OauthTransactionFinisher>(_transaction_finisher));
                });
                // Polling runs on a thread-pool task, and its final status change is posted back
                // onto the module thread.
                _ = Task.Run(async () =>
                {
                    var poll_res = new Result<OauthTokenInfo>(Status.UnexpectedError);
                    // Polling gives up after 5 minutes. The timer sets _stoppolling and cancels
                    // the in-flight poll, which ends as Canceled and then becomes AttemptExpired.
                    CallingThread.Current.AddOneShotTimer(TimeSpan.FromMinutes(5), () =>
                    {
                        if (start_seq != _oauth_start_seq)
                            return; // stale timer from previous start_seq
                        _stoppolling = true;
                        _poll_oauth_ctok?.Cancel();
                    });
                    // Network timeouts and errors restart the poll at once. Any other result,
                    // including success, ends the loop.
                    while (!_stoppolling)
                    {
                        poll_res = await _poll_oauth();
                        // A Canceled result while polling has not been stopped means the poll was
                        // cancelled for another reason, such as ClearLogin. It is ignored rather
                        // than reported as an expired attempt.
                        if (start_seq != _oauth_start_seq || (!_stoppolling && poll_res.Status == Status.Canceled))
                            return; // stale poll result
                        if (poll_res.Status == Status.NetworkTimeout || poll_res.Status == Status.NetworkError)
                            continue;
                        break;
                    }
                    // Only expired and failed attempts change status here. A successful sign-in
                    // reaches its status through _RefreshSession, which _poll_oauth starts.
                    Post(() =>
                    {
                        if (poll_res.Status == Status.NetworkTimeout || poll_res.Status == Status.Canceled)
                        {
                            _TransitionStatus(_LoginStatus.AttemptExpired, null, true);
                        }
                        else if (poll_res.IsFailure)
                        {
                            _TransitionStatus(_LoginStatus.UnknownError, null, true);
                        }
                    });
                });
            });
        }

        /// <summary>
        /// Returns an AlreadyFinished status when no transaction is pending, for example on a
        /// second PollOauth after completion.
        /// </summary>
        private async Task<Result<OauthTokenInfo>> _poll_oauth()
        {
            if (_transaction_finisher == null)
                return new Status("AlreadyFinished");
            // The finisher is captured locally, so OnDone reaches this transaction even after the
            // field has been cleared.
            var finisher = _transaction_finisher;
            // A new token source is created for each poll, so the timeout timer and _ClearLogin
            // cancel the poll that is current.
            _poll_oauth_ctok = new System.Threading.CancellationTokenSource();
            var poll_res = await _roonoauthproxy.TidalPollForAuth(_oauth_transaction_id, _poll_oauth_ctok.Token);
            // Transient network failures return before the transaction is finished, so the
            // caller's loop can poll again with the same transaction id.
            if (!_stoppolling && poll_res.Status == Status.NetworkTimeout || poll_res.Status == Status.NetworkError)
                return poll_res;
            // Any result that is not transient, success or failure, finishes the transaction on
            // the module thread.
            Post(() =>
            {
                if (poll_res.IsSuccess)
                {
                    // The new account starts with no LoginResult. _RefreshSession then creates the
                    // session from the fresh tokens.
                    _accountdata = new AccountData
                    {
                        LoginResult = null,
                        Username = poll_res.Value.UserData.GetOptString("username"),
                        AccessToken = poll_res.Value.AccessToken,
                        RefreshToken = poll_res.Value.RefreshToken,
                        IsDisabled = false,
                        DesiredStreamFormat = SoundQuality.None,
                    };
                    // Session creation starts with a no-op callback, and the status moves through
                    // _RefreshSession's transitions. The stored format None later clamps to the
                    // plan's first format, for example HIRES_LOSSLESS on PREMIUM.
                    _RefreshSession(false, _ => { });
                }
                // Cleared for every final result, so the next StartOauth creates a new
                // transaction.
                _transaction_finisher = null;
                _oauth_transaction_id = null;
                finisher.OnDone(poll_res);
            });
            return poll_res;
        }

        /// <summary>
        /// The client asks again when the user comes back from the browser. While a sign-in is
        /// pending and the background poll has given up, the transaction is polled once more.
        /// </summary>
        public void PollOauth()
        {
            Post(async () =>
            {
                if (_transaction_finisher != null && _stoppolling)
                    await _poll_oauth();
            });
        }

        /// <summary>
        /// The caller's thread is captured before Post so the answer goes back there. After
        /// TidalError the account is gone, so the answer is NotLoggedIn.
        /// </summary>
        public void RetryOauth(ResultCallback cb_result)
        {
            CallingThread cx = CallingThread.Current;
            Post(() =>
            {
                if (_accountdata?.RefreshToken != null)
                {
                    _TransitionStatus(_LoginStatus.AttemptingLogin, null, true);
                    _RefreshToken(true, res =>
                    {
                        cx.Post(() => cb_result(res));
                    });
                }
                else
                    cx.Post(() => cb_result(Status.NotLoggedIn));
            });
        }

        /// <summary>
        /// Reports logout analytics and logs out remotely only when there was a session. Any
        /// pending OAuth poll is always cancelled.
        /// </summary>
        void _ClearLogin()
        {
            if(_accountdata != null && _accountdata.LoginResult != null)
            {
                // Analytics are reported before the remote logout, while the country code and
                // subscription type are still available.
                EventManager.Instance.Report(new Zalsabex.Analytics.Event
                {
                    Type = "core.tidal.logged_out",
                    Properties = {
                        { "tidal_region", _accountdata.LoginResult.CountryCode.ToLowerInvariant() },
                        { "tidal_subscription_type", SubscriptionType },
                    }
                });
                _tidalproxy.Logout(_ => { });
            }
            // Cancels any OAuth poll in flight. With polling not stopped, the loop then treats the
            // Canceled result as stale and exits quietly.
            _poll_oauth_ctok?.Cancel();
            // When the status is already NoAccountConfigured, this transition does nothing and
            // nothing is saved.
            _TransitionStatus(_LoginStatus.NoAccountConfigured, null, true);
        }

        /// <summary>
        /// Answers NotSupported when no account exists, and Success at once when the flag already
        /// has the requested value. In that case no analytics are sent and nothing is saved.
        /// </summary>
        public void SetDisabled(bool disabled, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                if(_accountdata == null)
                {
                    clientcx.Post(() => cb_result(Status.NotSupported));
                    return;
                }
                if(_accountdata.IsDisabled == disabled)
                {
                    clientcx.Post(() => cb_result(Status.Success));
                    return;
                }

                EventManager.Instance.Report(new Zalsabex.Analytics.Event
                {
                    Type = disabled ? "core.tidal.disabled" : "core.tidal.enabled",
                    Properties = {
                        { "tidal_region", _accountdata.LoginResult.CountryCode.ToLowerInvariant() },
                        { "tidal_subscription_type", SubscriptionType },
                    }
                });

                // The barrier comes before the account record changes.
                WriteBarrier(false);
                _accountdata.IsDisabled = disabled;
                // The flag is saved here. The transition below also saves when it changes the
                // status.
                _SaveAccountData();
                if (_accountdata.IsDisabled)
                {
                    // The Disabled transition logs the proxy out locally but keeps the account and
                    // tokens for a later re-enable.
                    _TransitionStatus(_LoginStatus.Disabled, null, true);
                    clientcx.Post(() => cb_result(Status.Success));
                }
                else
                {
                    // The account shows as logged in straight away only when a session and a
                    // refresh token are both stored.
                    if (_accountdata.LoginResult != null && _accountdata.RefreshToken != null)
                    {
                        _TransitionStatus(_LoginStatus.StartupWithCredentials, null, true);
                    }
                    else
                    {
                        _TransitionStatus(_LoginStatus.AttemptingLogin, null, true);
                    }
                    // update_status is true, so a failed refresh moves the status to UnknownError
                    // or TidalError, and the caller receives the result.
                    _RefreshToken(true, result =>
                    {
                        clientcx.Post(() => cb_result(result));
                    });
                }

                // Runs in both branches, right after the status change.
                _UpdateLocation();
                OnChanged();
            });
        }

        /// <summary>
        /// No callback is given. The logout happens later on the module thread.
        /// </summary>
        public void ClearLogin()
        {
            Post(clientcx =>
            {
                _ClearLogin();
            });
        }

        /// <summary>
        /// The task completes on LoginSucceeded or when the 30 s timer fires, and its result never
        /// tells which. StartupWithCredentials does not complete it immediately.
        /// </summary>
        public Task WaitForLogin()
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            Post(() => _wait_for_login(() => tcs.SetResult(true)));
            return tcs.Task;
        }

        /// <summary>
        /// Runs cb immediately when the status is LoginSucceeded. Otherwise cb is queued, and after
        /// 30 s it is released as well. Only the most recent timer releases the queue, so each new
        /// waiter pushes the deadline back for every queued callback.
        /// </summary>
        void _wait_for_login(Action cb)
        {
            if(_loginstatus == _LoginStatus.LoginSucceeded)
            {
                cb();
                return;
            }
            
            _login_cbs.Add(cb);
            // Example: waiter A arrives at t=0 with seq 1, and waiter B at t=20 s with seq 2. A's
            // timer at 30 s sees a mismatch and does nothing, and B's timer at 50 s releases both.
            var timer_seq = ++_login_timer_seq;
            CallingThread.Current.AddOneShotTimer(30000, () =>
            {
                if (timer_seq == _login_timer_seq)
                    _check_login_cbs();
            });
        }

        /// <summary>
        /// The queue is copied and cleared before the callbacks run, so a callback that waits again
        /// is queued fresh. Exceptions are logged so the remaining callbacks still run.
        /// </summary>
        void _check_login_cbs()
        {
            var cbs = _login_cbs.ToArray();
            _login_cbs.Clear();
            foreach (var cb in cbs)
            {
                try
                {
                    cb();
                }
                catch(Exception e)
                {
                    Log.WriteWarning("While running wait for login callback: {0}", e);
                }
            }
        }

        /// <summary>
        /// Does nothing while no storage backend exists, that is, before the account has first gone
        /// online.
        /// </summary>
        public void SyncLibrary()
        {
            Post(() =>
            {
                if (_storagebackend != null) _storagebackend.Sync();
            });
        }

        public void SyncPlaylists()
        {
            Post(() =>
            {
                if (_storagebackend != null) _storagebackend.SyncPlaylists();
            });
        }

        /// <summary>
        /// Passed to the storage backend on the module thread. cb_result is handed over as it is,
        /// with no post back.
        /// </summary>
        public void SyncPlaylist(Sooid playlistsooid, ResultCallback<MediaFile> cb_result)
        {
            Post(() =>
            {
                if (_storagebackend != null)
                    _storagebackend.SyncPlaylist(playlistsooid, cb_result);
            });
        }

        /// <summary>
        /// Runs the proxy's user-feed cache clear on the module thread.
        /// </summary>
        public void ClearUserFeedCache()
        {
            Post(() =>
            {
                _tidalproxy.ClearUserFeedCache();
            });
        }

        /// <summary>
        /// Any reachability change, in either direction, refreshes the token with update_status
        /// set. Disabled or missing accounts are skipped.
        /// </summary>
        private void ev_networkchanged(NetworkReachability reachability)
        {
            Post(() =>
            {
                Debug.WriteDebug("[tidal] network reachability changed. refreshing token");
                if (_accountdata != null && !_accountdata.IsDisabled)
                    _RefreshToken(true, _=>{});
            });
        }

        /// <summary>
        /// TidalError discards the stored account, so the user has to sign in with OAuth again.
        /// </summary>
        private void ev_notloggedin(Zalsabex.Tidal.Proxy proxy)
        {
            Debug.WriteInfo("[tidal] got notloggedin. forcing user login");
            _TransitionStatus(_LoginStatus.TidalError, null, true);
        }

        // ITidalTokenRefreshHelper
        void ITidalTokenRefreshHelper.RefreshToken(ResultCallback<string> cb_result)
        {
            // The access token is cleared and saved before refreshing, so no request is made with
            // the expired token meanwhile.
            CallingThread cx = CallingThread.Current;
            Post(() =>
            {
                if(_accountdata != null)
                {
                    Debug.WriteInfo("[tidal] got token expired. refreshing token");
                    // to make sure the send credentials again
                    _accountdata.AccessToken = null;
                    _SaveAccountData();
                    // AttemptingLogin makes IsLoggedIn false, so new requests answer NotLoggedIn
                    // until the session refresh transitions again.
                    _TransitionStatus(_LoginStatus.AttemptingLogin, null, true);
                    _RefreshToken(true, refresh_res =>
                    {
                        // The result goes back on the thread captured before Post.
                        cx.Post(() => cb_result(refresh_res));
                    });
                }
                else
                {
                    Debug.WriteWarning("[tidal] got token expired with no accountdata.");
                    cx.Post(() => cb_result(Status.NotLoggedIn));
                }
            });
        }

        /// <summary>
        /// The subscription is cached until a transition clears it (NoAccountConfigured,
        /// UnknownError, TidalError, LoginSucceeded). This makes repeated playback requests cost no
        /// network call.
        /// </summary>
        void _GetSubscription(bool is_for_token_refresh, ResultCallback<Subscription> cb_result)
        {
            if (_cached_subscription != null)
            {
                cb_result(_cached_subscription);
                return;
            }
            // Reads LoginResult.UserId. The callers reach this point only from states where a
            // LoginResult is stored.
            _tidalproxy.GetSubscription(_accountdata.LoginResult.UserId, is_for_token_refresh, result =>
            {
                if (result.IsSuccess)
                {
                    // Treat FREE/no-subscription as InvalidSubscription since Zalsabex only supports paid Tidal accounts
                    if (result.Value.Type == "FREE" || (result.Value.Status == "NO_SUBSCRIPTION" && !result.Value.ValidUntil.HasValue))
                    {
                        // The InvalidSubscription result is not cached, so each later call asks
                        // the service again. A NO_SUBSCRIPTION status with a ValidUntil date is
                        // still accepted.
                        cb_result(new Result<Subscription>(TidalStatus.InvalidSubscription));
                        return;
                    }
                    // The barrier comes before the cached subscription and the format fields are
                    // written.
                    WriteBarrier(false);
                    // The result is not cached when the account has been cleared while the request
                    // was in flight.
                    if (_accountdata != null)
                    {
                        _cached_subscription = result.Value;
                        _available_stream_formats = _get_available_stream_formats(_cached_subscription);
                        _effective_stream_format = _clamp_desired_stream_format(_accountdata.DesiredStreamFormat, _cached_subscription);
                    }
                    // The mobile credentials read the format list that was set just above.
                    UpdateZalsabexMobileCredentials();
                    OnChanged();
                    cb_result(result.Value);
                }
                else
                {
                    cb_result(new Result<Subscription>(result));
                }
            });
        }

        // This func can be called in the context of the metadata proxy an will be posted back correctly
        public void GetPlaybackUrl(long trackid, ResultCallback<string> cb_result)
        {
            Post(clientcx =>
            {
                if(!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                // The numeric track id becomes a sooid, and its StringData is the TIDAL track id
                // sent to the proxy.
                Sooid tracksooid = TinySooid.Get(trackid);
                _GetSubscription(false, subresult =>
                {
                    if (subresult.IsSuccess)
                    {
                        // Requests the effective quality, that is, the user's clamped choice
                        // combined with the plan.
                        SoundQuality available_quality = _EffectiveSoundQuality(subresult.Value);

                        _tidalproxy.GetPlaybackInfo(tracksooid.StringData, available_quality, playback_result =>
                            {
                                if(playback_result.IsSuccess)
                                {
                                    // Only unencrypted DASH manifests produce a URL, and the first
                                    // asset URL is returned. Encrypted or other manifest types
                                    // answer NotImplemented.
                                    if (playback_result.Value.ManifestType == ManifestType.Dash)
                                    {
                                        var manifest = playback_result.Value.Manifest;
                                        if (manifest.EncryptionType == EncryptionType.None)
                                        {
                                            clientcx.Post(() => cb_result(playback_result.Value.Manifest.AssetUrls.First()));
                                        }
                                        else
                                        {
                                            Log.WriteDebug("[tidal] Found unsupported encryption type, trackid: {0}, collection: {1}", tracksooid, TidalContext.Collection);
                                            clientcx.Post(() => { cb_result(new Result<string>(Status.NotImplemented, $"Unsupported encryption type: {manifest.EncryptionType}"));});
                                        }
                                    }
                                    else
                                    {
                                        Log.WriteDebug("[tidal] Found unsupported manifest type, trackid: {0}, collection: {1}", tracksooid, TidalContext.Collection);
                                        Log.WriteDebug("[tidal] manifest type: {0}", playback_result.Value.OriginalManifestType);
                                        clientcx.Post(() => { cb_result(new Result<string>(Status.NotImplemented, $"Unsupported stream type: {playback_result.Value.ManifestType}"));});
                                    }
                                }
                                else
                                    clientcx.Post(() => cb_result(new Result<string>(playback_result)));
                            }
                        );
                    }
                    else
                    {
                        // A failed subscription check also moves the status to
                        // InvalidSubscription, so IsLoggedIn becomes false for later requests.
                        if (subresult.Status == TidalStatus.InvalidSubscription)
                        {
                            _TransitionStatus(_LoginStatus.InvalidSubscription, null, true);
                        }
                        clientcx.Post(() => cb_result(new Result<string>(subresult)));
                    }
                });
            });
        }

        /// <summary>
        /// Reports a play by requesting playback info at the effective quality. The outcome is only
        /// logged, and no callback exists.
        /// </summary>
        public void NotifyDropPlayback(string trackid)
        {
            Post(clientcx =>
            {
                if(!IsLoggedIn)
                {
                    Log.WriteWarning("[Drops][licensing] tidal play for '{0}' not reported: not logged in", trackid);
                    return;
                }

                _GetSubscription(false, subresult =>
                {
                    if (subresult.IsSuccess)
                    {
                        SoundQuality available_quality = _EffectiveSoundQuality(subresult.Value);
                        Log.WriteInfo("[Drops][licensing] tidal PLAY trackid={0} quality={1}", trackid, available_quality);
                        _tidalproxy.GetPlaybackInfo(trackid, available_quality, playback_result =>
                        {
                            if(playback_result.IsSuccess)
                                Log.WriteDebug("[Drops][licensing] tidal play reported for '{0}'", trackid);
                            else
                                Log.WriteWarning("[Drops][licensing] tidal play failed for '{0}': {1}", trackid, playback_result.Status);
                        });
                    }
                    else
                    {
                        Log.WriteWarning("[Drops][licensing] tidal play for '{0}' not reported: subscription lookup failed ({1})", trackid, subresult.Status);
                    }
                });
            });
        }


        /// <summary>
        /// Only runs when a mobile component is present. Logged in, it sends the proxy state plus
        /// maxSoundQuality. Logged out, it sends null for "tidal".
        /// </summary>
        void UpdateZalsabexMobileCredentials()
        {
            if (_state.Mobile != null)
            {
                if (IsLoggedIn)
                {
                    JDictionary credentials = _tidalproxy.GetState();
                    // The first entry of the list is the best format, for example HiResLossless on
                    // a PREMIUM plan.
                    credentials["maxSoundQuality"] = Zalsabex.Tidal.TidalUtils.SoundQualityToString(_available_stream_formats.First());
                    _state.Mobile.UpdateCredentials("tidal", credentials);
                }
                else
                    _state.Mobile.UpdateCredentials("tidal", null);
            }
        }

        /// <summary>
        /// With a backend id, it builds the "TIDAL Library" location keyed by that id. Without one,
        /// it builds the main TIDAL location.
        /// </summary>
        private BasicLocationData _GetLocation(bool isonline, Guid? storagebackend_locationid = null)
        {
            return new BasicLocationData
            {
                LocationId = storagebackend_locationid ?? Locations.Tidal,
                Name = storagebackend_locationid.HasValue ? "TIDAL Library" : "TIDAL",
                IsOnline = isonline,
                Type = LocationType.Tidal
            };
        }

        /// <summary>
        /// A null record deletes the registry value. Otherwise the JSON from ToJson is encrypted
        /// and stored.
        /// </summary>
        private void _SaveAccountData()
        {
            if (_accountdata == null)
                _reg_account.Delete();
            else
                _reg_account.String = EncryptedAccountHelper.EncryptString(JSON.JsonEncode(_accountdata.ToJson()));
        }

        private void _UpdateLocation()
        {
            // Online means both a successful login and an access token held by the proxy.
            // StartupWithCredentials does not count.
            bool isonline = _loginstatus == _LoginStatus.LoginSucceeded && _tidalproxy.AccessToken != null;
            // The main TIDAL location is republished on every call, not only on edges.
            _state.Locations.AddOrUpdateBasicLocation(new BasicLocationData
            {
                LocationId = Locations.Tidal,
                Name = "TIDAL",
                IsOnline = isonline,
                Type = LocationType.Tidal
            });

            // The storage backend is created or torn down only on an online edge, so repeated
            // calls do not create duplicates.
            if (_last_storageonline != isonline)
            {
                _state.Locations.AddOrUpdateBasicLocation(_GetLocation(isonline));
                _last_storageonline = isonline;
                if (isonline)
                {
                    // StorageBackendId needs a user id. Being online implies LoginSucceeded, which
                    // stores a LoginResult, so Value is available here.
                    _storagebackend = new TidalStorageBackend(_state, StorageBackendId.Value, this, _tidalproxy, _cache);

                    _state.Storage.ManageStorageBackend(_storagebackend);

                    _state.Locations.AddOrUpdateBasicLocation(_GetLocation(isonline, _storagebackend.UniqueId));
                } 
                else if(_storagebackend != null)
                {
                    // Going offline unmanages the backend, removes its library location and
                    // disposes it.
                    _state.Storage.UnmanageStorageBackend(_storagebackend);
                    _state.Locations.Remove(_storagebackend.UniqueId);
                    _storagebackend.Dispose();
                }
            }

            // The metadata collection is keyed by country, for example "tidal-us". It changes only
            // when the logged-in state flips.
            if (_last_isloggedin != IsLoggedIn)
            {
                _last_isloggedin = IsLoggedIn;
                if (IsLoggedIn)
                {
                    var collection = "tidal-" + _accountdata.LoginResult.CountryCode.ToLowerInvariant();
                    _state.Metadata.TidalContext.SetCollection(collection);
                }
                else
                {
                    _state.Metadata.TidalContext.SetCollection(null);
                }
            }
            // Runs on every call, so mobile credentials follow each status change.
            UpdateZalsabexMobileCredentials();
        }

        /// <summary>
        /// Single entry point for login state changes. A transition to the current state is a
        /// no-op, so none of the side effects below run twice. NoAccountConfigured and TidalError
        /// drop the account data and stop the refresh timer. UnknownError keeps the account but
        /// clears the access token. Every real transition republishes the location, fires Changed
        /// and, when save_accountdata is set, persists the account record, which is deleted when it
        /// has become null.
        /// </summary>
        private void _TransitionStatus(_LoginStatus new_status, LoginResult login_res = null, bool save_accountdata = true)
        {
            if(new_status == _loginstatus)
                return;

            // The old and new states are logged before any field changes.
            LoginStatusLog.LogTransition("tidal", _loginstatus, new_status);

            // The barrier comes before the status-dependent fields are modified below.
            WriteBarrier(false);

            // Forgetting the account also resets the format list to the single UNKNOWN entry,
            // which makes GetMaximumStreamQuality return 0.
            if(new_status == _LoginStatus.NoAccountConfigured)
            {
                _cached_subscription = null;
                _accountdata = null;
                _effective_stream_format = SoundQuality.None;
                _available_stream_formats = new List<SoundQuality> { SoundQuality.None };
                if (_refresh_timer != null)
                {
                    _refresh_timer.Dispose();
                    _refresh_timer = null;
                }
            } else if (new_status == _LoginStatus.UnknownError)
            {
                // The refresh token survives an UnknownError, so the timer keeps retrying unless
                // the bit turns it off.
                _cached_subscription = null;
                // clear the access token so we don't try to send requests with an expired/left over accesstoken
                if (_accountdata != null)
                    _accountdata.AccessToken = null;
                if (Bits.Get("zalsabex.broker.core.tidal.refresh_token_after_error").GetBool(true) == false)
                {
                    if (_refresh_timer != null)
                    {
                        _refresh_timer.Dispose();
                        _refresh_timer = null;
                    }
                }
            }
            else if (new_status == _LoginStatus.TidalError)
            {
                _cached_subscription = null;
                // TidalError discards the refresh token along with everything else, so recovery
                // needs a new OAuth sign-in rather than RetryOauth.
                _accountdata = null;
                if (_refresh_timer != null)
                {
                    _refresh_timer.Dispose();
                    _refresh_timer = null;
                }
            }
            else if (new_status == _LoginStatus.Disabled)
            {
                // Only the proxy's local session ends. The tokens stay, so re-enabling can refresh
                // without a new sign-in.
                _tidalproxy.LocalLogout();
            }
            else if (new_status == _LoginStatus.StartupWithCredentials)
            {
                // This dereferences _accountdata.LoginResult, so callers only enter
                // StartupWithCredentials when a stored LoginResult exists.
                _tidalproxy.LocalLogin(_accountdata.LoginResult);
            } else if (new_status == _LoginStatus.InvalidSubscription || new_status == _LoginStatus.AttemptingLogin || new_status == _LoginStatus.Suspended || new_status == _LoginStatus.AttemptExpired)
            {
                // nothing
            }
            else if (new_status == _LoginStatus.LoginSucceeded)
            {
                // LoginSucceeded always needs the session result. The dev-only check below also
                // requires the proxy to hold an access token.
                if(login_res == null)
                    throw new ArgumentException("login result must be non-null when new_status is LoginSucceeded");
                // need an accesstoken for api/client operations + signing to succeed. other token, etc.
                if (Zalsabex.AppEnvironment.IsDevEnvironment && _tidalproxy.AccessToken == null)
                    throw new InvalidOperationException("new_status being LoginSucceeded should imply a successful login with an access token");
                // The cached subscription is dropped here, so the next _GetSubscription call
                // fetches it again for this session. Waiters parked in _wait_for_login are
                // released only on this transition.
                _accountdata.LoginResult = login_res;
                _cached_subscription = null;
                _check_login_cbs();
            }

            // The status is assigned before _UpdateLocation runs, because that method derives
            // online state and collection from _loginstatus.
            _loginstatus = new_status;
            _UpdateLocation();
            OnChanged();
            (_state.Music?.LocalLibrary as Zalsabex.Broker.Music.LibraryApi)?.NotifyStreamingLoginChanged();
            if (save_accountdata)
                _SaveAccountData();
        }

        /// <summary>
        /// The desired format is kept only if the plan offers it. Otherwise the best available
        /// format is used. For example, HIRES_LOSSLESS on a HIGH plan becomes HIGH.
        /// </summary>
        private static SoundQuality _clamp_desired_stream_format(SoundQuality target, Subscription login_res)
        {
            var formats = _get_available_stream_formats(login_res);
            // If the list holds only None, as for FREE or an unknown plan, the result is None
            // whatever was requested.
            return formats.Contains(target) ? target : formats.FirstOrDefault();
        }

        /// <summary>
        /// The list is ordered best first. Its first entry is taken as the plan's ceiling by
        /// GetMaximumStreamQuality and by the mobile credentials. A null subscription, which
        /// happens before one has been fetched, allows the full PREMIUM list.
        /// </summary>
        private static List<SoundQuality> _get_available_stream_formats(Subscription sub)
        {
            if (sub == null)
                return new List<SoundQuality> { SoundQuality.HiResLossless, SoundQuality.Lossless, SoundQuality.High, SoundQuality.Low };
            // FREE allows no streaming format, so the list holds only None.
            if (sub.Type == "FREE")
                return new List<SoundQuality> { SoundQuality.None };
            // PREMIUM and PREMIUM_PLUS get the full list by plan type, whatever
            // HighestSoundQuality says.
            if (sub.Type == "PREMIUM_PLUS" || sub.Type == "PREMIUM")
                return new List<SoundQuality> { SoundQuality.HiResLossless, SoundQuality.Lossless, SoundQuality.High, SoundQuality.Low };
            // Other plan types use HighestSoundQuality. For example, HIGH gives HIGH then LOW, and
            // LOSSLESS gives a list that starts with HIRES.
            if (sub.HighestSoundQuality == SoundQuality.HiRes || sub.HighestSoundQuality == SoundQuality.Lossless)
                return new List<SoundQuality> { SoundQuality.HiRes, SoundQuality.Lossless, SoundQuality.High, SoundQuality.Low };
            else if (sub.HighestSoundQuality == SoundQuality.High)
                return new List<SoundQuality> { SoundQuality.High, SoundQuality.Low };
            else if (sub.HighestSoundQuality == SoundQuality.Low)
                return new List<SoundQuality> { SoundQuality.Low };
            else
                return new List<SoundQuality> { SoundQuality.None };
        }

        public void SetDesiredStreamFormat(TidalStreamFormat target, ResultCallback cb_result)
        {
            // ToTidal throws ArgumentException for a value that is not mapped, before any state is
            // touched.
            SoundQuality tidal_target = target.ToTidal();
            // This early check reads _accountdata off the module thread. The posted block checks
            // it again.
            if(_accountdata == null)
            {
                cb_result(Status.NotLoggedIn);
                return;
            }

            Post(clientcx =>
            {
                // Checked again on the module thread because the account may have been cleared
                // since the first check.
                if (_accountdata == null)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                // Avoid posting another XWrite if it's already the same
                if (tidal_target != _accountdata.DesiredStreamFormat)
                {
                    WriteBarrier(false);
                    // The request is stored unclamped, so when a subscription offering it is
                    // fetched later, _GetSubscription's clamp restores it.
                    _accountdata.DesiredStreamFormat = tidal_target;
                    // With no cached subscription the full PREMIUM list applies. For example,
                    // HIRES clamps to HIRES_LOSSLESS until a subscription is known.
                    _effective_stream_format = _clamp_desired_stream_format(tidal_target, _cached_subscription);
                    _SaveAccountData();
                    OnChanged();
                    EventManager.Instance.Report(new Zalsabex.Analytics.Event
                    {
                        Type = "core.tidal.set_stream_quality",
                        Properties = {
                            { "tidal_region", _accountdata.LoginResult.CountryCode.ToLowerInvariant() },
                            { "tidal_subscription_type", SubscriptionType },
                            { "tidal_stream_quality", target.ToString().ToLowerInvariant() },
                        }
                    });
                    clientcx.Post(() => cb_result(Status.Success));
                    return;
                }
                clientcx.Post(() => cb_result(Status.Success));
                return;
            });
        }

        /// <summary>
        /// Answers synchronously from the TIDAL metadata context, with no Post and no login check.
        /// </summary>
        public bool TryGetExistingTrackLite(long mediaid, out TrackLite track)
        {
            return TidalContext.TryGetTrackLite(TinySooid.Get(mediaid), out track);
        }

        public bool SupportsGenreBrowsing => true;

        /// <summary>
        /// The genre list comes from the TIDAL proxy. Images are built at 460x306, and a genre
        /// without an image gets a null Image.
        /// </summary>
        public void GetGenres(ResultCallback<IList<TidalGenre>> cb_result)
        {
            Post(clientcx =>
            {
                if(!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }
                _tidalproxy.GetGenres(null, result =>
                {
                    if(result.IsSuccess)
                    {
                        // Each proxy genre becomes an API genre. Its Path is what
                        // GetGenrePlaylists and the genre track and album lists pass back.
                        var ret = result.Value.Select(x => new TidalGenre()
                        {
                            Name = x.Name,
                            Path = x.Path,
                            Image = x.Image == null ? null : ImageCollection.GetApiImageFromUrl(_tidalproxy.GetImageUrl(x.Image, "460x306"))
                        }).ToList();
                        clientcx.Post(() => cb_result(ret));
                    }
                    else
                        clientcx.Post(() => cb_result(new Result<IList<TidalGenre>>(result)));
                });
            });
        }

        /// <summary>
        /// A paged list. Offset and total come from the service, and every item goes through
        /// GetOrCreatePlaylist.
        /// </summary>
        public void GetGenrePlaylists(TidalGenre genre, int offset, int count, ResultCallback<Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            Post(clientcx =>
            {
                if(!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }
                _tidalproxy.GetGenrePlaylists(null, genre.Path, offset, count, result =>
                {
                    if(result.IsSuccess)
                    {
                        var ret = new Api.PartialList<Zalsabex.Broker.Api.Playlist>
                        {
                            Items = result.Value.Items.Select(GetOrCreatePlaylist).ToList<Zalsabex.Broker.Api.Playlist>(),
                            Offset = result.Value.Offset,
                            TotalCount = result.Value.TotalCount,
                        };

                        clientcx.Post(() => cb_result(ret));
                    }
                    else
                        clientcx.Post(() => cb_result(new Result<Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result)));
                });
            });
        }

        /// <summary>
        /// Same flow as GetGenres, with mood images built at 540x540.
        /// </summary>
        public void GetMoods(ResultCallback<IList<TidalMood>> cb_result)
        {
            Post(clientcx =>
            {
                if(!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }
                _tidalproxy.GetMoods(null, result =>
                {
                    if(result.IsSuccess)
                    {
                        var ret = result.Value.Select(x => new TidalMood()
                        {
                            Name = x.Name,
                            Path = x.Path,
                            Image = x.Image == null ? null : ImageCollection.GetApiImageFromUrl(_tidalproxy.GetImageUrl(x.Image, "540x540"))
                        }).ToList();
                        clientcx.Post(() => cb_result(ret));
                    }
                    else
                        clientcx.Post(() => cb_result(new Result<IList<TidalMood>>(result)));
                });
            });
        }

        public void GetMoodPlaylists(TidalMood mood, int offset, int count, ResultCallback<Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            Post(clientcx =>
            {
                if(!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }
                _tidalproxy.GetMoodPlaylists(null, mood.Path, offset, count, result =>
                {
                    if(result.IsSuccess)
                    {
                        var ret = new Api.PartialList<Zalsabex.Broker.Api.Playlist>
                        {
                            Items = result.Value.Items.Select(GetOrCreatePlaylist).ToList<Zalsabex.Broker.Api.Playlist>(),
                            Offset = result.Value.Offset,
                            TotalCount = result.Value.TotalCount,
                        };

                        clientcx.Post(() => cb_result(ret));
                    }
                    else
                        clientcx.Post(() => cb_result(new Result<Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result)));
                });
            });
        }

        /// <summary>
        /// The Func runs only after TracksListRequest has confirmed login on the module thread, so
        /// _accountdata is read while an account is loaded.
        /// </summary>
        public void GetFavoriteTracks(int offset, int count, ResultCallback<Api.PartialList<TrackLite>> cb_result)
        {
            TracksListRequest(() => _roontidalproxy.FavoriteTracks(_accountdata.LoginResult.UserId, _accountdata.AccessToken, TidalContext.Collection, offset, count), cb_result);
        }

        public void GetFavoriteAlbums(int offset, int count, ResultCallback<Api.PartialList<AlbumLite>> cb_result)
        {
            AlbumsListRequest(() => _roontidalproxy.FavoriteAlbums(_accountdata.LoginResult.UserId, _accountdata.AccessToken, TidalContext.Collection, offset, count), cb_result);
        }

        public void GetFavoriteArtists(int offset, int count, ResultCallback<Api.PartialList<PerformerLite>> cb_result)
        {
            PerformersListRequest(() => _roontidalproxy.FavoriteArtists(_accountdata.LoginResult.UserId, _accountdata.AccessToken, TidalContext.Collection, offset, count), cb_result);
        }

        /// <summary>
        /// Shared by the album lists. The task factory runs on the module thread after the login
        /// check, and the lite objects come from the metadata layer.
        /// </summary>
        public void AlbumsListRequest(Func<Task<Result<AlbumsContainer>>> cb_getalbumstask, ResultCallback<Api.PartialList<AlbumLite>> cb_result)
        {
            Action callback_notloggedin = null;
            Action callback_notloggedin2 = null;
            Post(async clientcx =>
            {
                if(!IsLoggedIn)
                {
                    // The not-logged-in callback is created lazily and reused.
                    clientcx.Post(callback_notloggedin ?? (callback_notloggedin = () => cb_result(Status.NotLoggedIn)));
                    return;
                }

                // The factory decides the source when it runs, so a flag such as
                // PersonalizedSuggestionsEnabled is read per request.
                Result<AlbumsContainer> result = await cb_getalbumstask();

                // Login is checked again after the await, because the account may have logged out
                // while the request was in flight.
                if (!IsLoggedIn)
                {
                    clientcx.Post(callback_notloggedin2 ?? (callback_notloggedin2 = () => cb_result(Status.NotLoggedIn)));
                    return;
                }

                // A failed request keeps its status in the Result handed to the caller.
                if (result.IsSuccess)
                {
                    var ret = new Api.PartialList<AlbumLite>
                    {
                        Items = _state.Metadata.GetAlbumLites(TidalContext, result.Value), Offset = result.Value.offset,
                        TotalCount = result.Value.totalCount,
                    };

                    clientcx.Post(() => cb_result(ret));
                }
                else
                    clientcx.Post(() => cb_result(new Result<Api.PartialList<AlbumLite>>(result)));
            });
        }

        /// <summary>
        /// Track counterpart of AlbumsListRequest, with the same two login checks around the await.
        /// </summary>
        public void TracksListRequest(Func<Task<Result<TracksContainer>>> cb_gettrackstask, ResultCallback<Api.PartialList<TrackLite>> cb_result)
        {
            Action callback_notloggedin = null;
            Action callback_notloggedin2 = null;
            Post(async clientcx =>
            {
                if(!IsLoggedIn)
                {
                    clientcx.Post(callback_notloggedin ?? (callback_notloggedin = () => cb_result(Status.NotLoggedIn)));
                    return;
                }

                Result<TracksContainer> result = await cb_gettrackstask();

                if (!IsLoggedIn)
                {
                    clientcx.Post(callback_notloggedin2 ?? (callback_notloggedin2 = () => cb_result(Status.NotLoggedIn)));
                    return;
                }

                if (result.IsSuccess)
                {
                    var ret = new Api.PartialList<TrackLite>
                    {
                        Items = _state.Metadata.GetTrackLites(TidalContext, result.Value), Offset = result.Value.offset,
                        TotalCount = result.Value.totalCount,
                    };

                    clientcx.Post(() => cb_result(ret));
                }
                else
                    clientcx.Post(() => cb_result(new Result<Api.PartialList<TrackLite>>(result)));
            });
        }

        /// <summary>
        /// Performer counterpart of AlbumsListRequest, used for favorite artists.
        /// </summary>
        public void PerformersListRequest(Func<Task<Result<PerformersContainer>>> cb_getperformerstask, ResultCallback<Api.PartialList<PerformerLite>> cb_result)
        {
            Action callback_notloggedin = null;
            Action callback_notloggedin2 = null;
            Post(async clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(callback_notloggedin ?? (callback_notloggedin = () => cb_result(Status.NotLoggedIn)));
                    return;
                }

                Result<PerformersContainer> result = await cb_getperformerstask();

                if (!IsLoggedIn)
                {
                    clientcx.Post(callback_notloggedin2 ?? (callback_notloggedin2 = () => cb_result(Status.NotLoggedIn)));
                    return;
                }

                if (result.IsSuccess)
                {
                    var ret = new Api.PartialList<PerformerLite>
                    {
                        Items = _state.Metadata.GetPerformerLites(TidalContext, result.Value), Offset = result.Value.offset,
                        TotalCount = result.Value.totalCount,
                    };

                    clientcx.Post(() => cb_result(ret));
                }
                else
                    clientcx.Post(() => cb_result(new Result<Api.PartialList<PerformerLite>>(result)));
            });
        }

        /// <summary>
        /// Read from Bits on every request. The default is off.
        /// </summary>
        private bool PersonalizedSuggestionsEnabled
        {
            get
            {
                return Bits.Get("zalsabex.broker.core.tidal.use_personalized_suggestions").GetBool(false);
            }
        }

        private async Task<Result<AlbumsContainer>> SuggestedOrFeaturedNewAlbums(int offset, int count)
        {
            string userid = _accountdata?.LoginResult?.UserId;
            string accesstoken = _accountdata?.AccessToken;
            // Personalized results are used only with a user and a token. An empty or failed
            // suggestion list falls back to the featured list.
            if (userid != null && accesstoken != null)
            {
                var suggested = await _roontidalproxy.SuggestedNewAlbums(userid, accesstoken, _tidalproxy.Locale, TidalContext.Collection, offset, count);
                // Example: a suggestion list with totalCount 0 counts as empty, so the featured
                // new albums are returned instead.
                if (suggested.IsSuccess && suggested.Value != null && suggested.Value.totalCount > 0)
                    return suggested;
            }
            return await _roontidalproxy.FeaturedNewAlbums(TidalContext.Collection, offset, count);
        }

        /// <summary>
        /// Track counterpart of SuggestedOrFeaturedNewAlbums, with the same fallback to the
        /// featured list.
        /// </summary>
        private async Task<Result<TracksContainer>> SuggestedOrFeaturedNewTracks(int offset, int count)
        {
            string userid = _accountdata?.LoginResult?.UserId;
            string accesstoken = _accountdata?.AccessToken;
            if (userid != null && accesstoken != null)
            {
                var suggested = await _roontidalproxy.SuggestedNewTracks(userid, accesstoken, _tidalproxy.Locale, TidalContext.Collection, offset, count);
                if (suggested.IsSuccess && suggested.Value != null && suggested.Value.totalCount > 0)
                    return suggested;
            }
            return await _roontidalproxy.FeaturedNewTracks(TidalContext.Collection, offset, count);
        }

        /// <summary>
        /// The flag is checked when the factory runs, after the login check.
        /// </summary>
        public void GetNewAlbums(int offset, int count, ResultCallback<Api.PartialList<AlbumLite>> cb_result)
        {
            AlbumsListRequest(() => PersonalizedSuggestionsEnabled
                ? SuggestedOrFeaturedNewAlbums(offset, count)
                : _roontidalproxy.FeaturedNewAlbums(TidalContext.Collection, offset, count), cb_result);
        }

        public void GetRecommendedAlbums(int offset, int count, ResultCallback<Api.PartialList<AlbumLite>> cb_result)
        {
            AlbumsListRequest(() => _roontidalproxy.FeaturedRecommendedAlbums(TidalContext.Collection, offset, count), cb_result);
        }

        /// <summary>
        /// The genre's Path selects the genre, and the collection keeps the results within the
        /// account's country.
        /// </summary>
        public void GetGenreTracks(TidalGenre genre, int offset, int count, ResultCallback<Api.PartialList<TrackLite>> cb_result)
        {
            TracksListRequest(() => _roontidalproxy.GenreTracks(genre.Path, TidalContext.Collection, offset, count), cb_result);
        }

        public void GetGenreAlbums(TidalGenre genre, int offset, int count, ResultCallback<Api.PartialList<AlbumLite>> cb_result)
        {
            AlbumsListRequest(() => _roontidalproxy.GenreAlbums(genre.Path, TidalContext.Collection, offset, count), cb_result);
        }

        public bool SupportsMasters => true;

        public void GetMastersAlbums(int offset, int count, ResultCallback<Api.PartialList<AlbumLite>> cb_result)
        {
            AlbumsListRequest(() => _roontidalproxy.MasterRecommendedAlbums(TidalContext.Collection, offset, count), cb_result);
        }

        public void GetRisingTracks(int offset, int count, ResultCallback<Api.PartialList<TrackLite>> cb_result)
        {
            TracksListRequest(() => _roontidalproxy.RisingNewTracks(TidalContext.Collection, offset, count), cb_result);
        }

        public void GetRisingAlbums(int offset, int count, ResultCallback<Api.PartialList<AlbumLite>> cb_result)
        {
            AlbumsListRequest(() => _roontidalproxy.RisingNewAlbums(TidalContext.Collection, offset, count), cb_result);
        }

        public void GetTopAlbums(int offset, int count, ResultCallback<Api.PartialList<AlbumLite>> cb_result)
        {
            AlbumsListRequest(() => _roontidalproxy.FeaturedTopAlbums(TidalContext.Collection, offset, count), cb_result);
        }

        public void GetNewTracks(int offset, int count, ResultCallback<Api.PartialList<TrackLite>> cb_result)
        {
            TracksListRequest(() => PersonalizedSuggestionsEnabled
                ? SuggestedOrFeaturedNewTracks(offset, count)
                : _roontidalproxy.FeaturedNewTracks(TidalContext.Collection, offset, count), cb_result);
        }

        public void GetRecommendedTracks(int offset, int count, ResultCallback<Api.PartialList<TrackLite>> cb_result)
        {
            TracksListRequest(() => _roontidalproxy.FeaturedRecommendedTracks(TidalContext.Collection, offset, count), cb_result);
        }

        public void GetTopTracks(int offset, int count, ResultCallback<Api.PartialList<TrackLite>> cb_result)
        {
            TracksListRequest(() => _roontidalproxy.FeaturedTopTracks(TidalContext.Collection, offset, count), cb_result);
        }

        /// <summary>
        /// A paged list from the TIDAL proxy. Offset and total come from the service response.
        /// </summary>
        public void GetNewPlaylists(int offset, int count, ResultCallback<Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            Post(clientcx =>
            {
                if(!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                _tidalproxy.GetFeaturedNewPlaylists(null, offset, count, result =>
                {
                    if(result.IsSuccess)
                    {
                        var ret = new Api.PartialList<Zalsabex.Broker.Api.Playlist>
                        {
                            Items = result.Value.Items.Select(GetOrCreatePlaylist).ToList<Zalsabex.Broker.Api.Playlist>(),
                            Offset = result.Value.Offset,
                            TotalCount = result.Value.TotalCount,
                        };

                        clientcx.Post(() => cb_result(ret));
                    }
                    else
                        clientcx.Post(() => cb_result(new Result<Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result)));
                });
            });
        }

        public void GetMastersPlaylists(int offset, int count, ResultCallback<Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            Post(clientcx =>
            {
                if(!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                _tidalproxy.GetMasterRecommendedPlaylists(null, offset, count, result =>
                {
                    if(result.IsSuccess)
                    {
                        var ret = new Api.PartialList<Zalsabex.Broker.Api.Playlist>
                        {
                            Items = result.Value.Items.Select(GetOrCreatePlaylist).ToList<Zalsabex.Broker.Api.Playlist>(),
                            Offset = result.Value.Offset,
                            TotalCount = result.Value.TotalCount,
                        };

                        clientcx.Post(() => cb_result(ret));
                    }
                    else
                        clientcx.Post(() => cb_result(new Result<Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result)));
                });
            });
        }

        public void GetExclusivePlaylists(int offset, int count, ResultCallback<Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            Post(clientcx =>
            {
                if(!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                _tidalproxy.GetFeaturedExclusivePlaylists(null, offset, count, result =>
                {
                    if(result.IsSuccess)
                    {
                        var ret = new Api.PartialList<Zalsabex.Broker.Api.Playlist>
                        {
                            Items = result.Value.Items.Select(GetOrCreatePlaylist).ToList<Zalsabex.Broker.Api.Playlist>(),
                            Offset = result.Value.Offset,
                            TotalCount = result.Value.TotalCount,
                        };

                        clientcx.Post(() => cb_result(ret));
                    }
                    else
                        clientcx.Post(() => cb_result(new Result<Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result)));
                });
            });
        }

        public void GetRecommendedPlaylists(int offset, int count, ResultCallback<Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            Post(clientcx =>
            {
                if(!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                _tidalproxy.GetFeaturedRecommendedPlaylists(null, offset, count, result =>
                {
                    if(result.IsSuccess)
                    {
                        var ret = new Api.PartialList<Zalsabex.Broker.Api.Playlist>
                        {
                            Items = result.Value.Items.Select(GetOrCreatePlaylist).ToList<Zalsabex.Broker.Api.Playlist>(),
                            Offset = result.Value.Offset,
                            TotalCount = result.Value.TotalCount,
                        };

                        clientcx.Post(() => cb_result(ret));
                    }
                    else
                        clientcx.Post(() => cb_result(new Result<Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result)));
                });
            });
        }

        /// <summary>
        /// offset and count are accepted but not passed on. The shared helper returns the full
        /// list.
        /// </summary>
        public void GetPopularPlaylists(int offset, int count, ResultCallback<Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            GetPlaylistFromTidalProxy(_tidalproxy.GetPopularPlaylists, cb_result);
        }


        public void GetHiResHeadphoneClassicsPlaylists(int offset, int count, ResultCallback<Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            GetPlaylistFromTidalProxy(_tidalproxy.GetHiResHeadphoneClassicsPlaylists, cb_result);
        }

        public void GetEssentialPlaylists(int offset, int count, ResultCallback<Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            GetPlaylistFromTidalProxy(_tidalproxy.GetEssentialPlaylists, cb_result);
        }
        public void GetRecentlyUpdatedPlaylists(int offset, int count, ResultCallback<Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            GetPlaylistFromTidalProxy(_tidalproxy.GetRecentlyUpdatedPlaylists, cb_result);
        }

        public void GetForgottenFavoritePlaylists(int offset, int count, ResultCallback<Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            GetPlaylistFromTidalProxy(_tidalproxy.GetForgottenFavoritePlaylists, cb_result);
        }

        /// <summary>
        /// Takes a proxy method group and wraps its full playlist list as one page.
        /// </summary>
        private void GetPlaylistFromTidalProxy(Action<ResultCallback<IList<Zalsabex.Tidal.Playlist>>> getPlaylistsFunc, ResultCallback<Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                getPlaylistsFunc(result =>
                {
                    if (result.IsSuccess)
                    {
                        // These playlist sources ignore offset and count. The whole list is
                        // returned from offset 0.
                        var ret = new Api.PartialList<Zalsabex.Broker.Api.Playlist>
                        {
                            Items = result.Value.Select(GetOrCreatePlaylist).ToList<Zalsabex.Broker.Api.Playlist>(),
                            Offset = 0,
                            TotalCount = result.Value.Count,
                        };

                        clientcx.Post(() => cb_result(ret));
                    }
                    else
                        clientcx.Post(() => cb_result(new Result<Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result)));
                });
            });
        }

        public void GetDailyMixes(int offset, int count, ResultCallback<Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            // Mix lists wait up to 30 s for login to finish before answering NotLoggedIn.
            Post(clientcx => _wait_for_login(() =>
            {
                // Checked again because the wait may have ended through the 30 s timer instead of
                // a login.
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                _tidalproxy.GetDailyMixes(result =>
                {
                    if (result.IsSuccess)
                    {
                        var ret = new Api.PartialList<Zalsabex.Broker.Api.Playlist>
                        {
                            Items = result.Value.Select(GetOrCreateMix).ToList<Zalsabex.Broker.Api.Playlist>(),
                            Offset = 0,
                            TotalCount = result.Value.Count,
                        };

                        clientcx.Post(() => cb_result(ret));
                    }
                    else
                        clientcx.Post(() => cb_result(new Result<Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result)));
                });
            }));
        }

        public void GetHistoryMixes(int offset, int count, ResultCallback<Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            Post(clientcx => _wait_for_login(() =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                _tidalproxy.GetHistoryMixes(result =>
                {
                    if (result.IsSuccess)
                    {
                        var ret = new Api.PartialList<Zalsabex.Broker.Api.Playlist>
                        {
                            Items = result.Value.Select(GetOrCreateMix).ToList<Zalsabex.Broker.Api.Playlist>(),
                            Offset = 0,
                            TotalCount = result.Value.Count,
                        };

                        clientcx.Post(() => cb_result(ret));
                    }
                    else
                        clientcx.Post(() => cb_result(new Result<Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result)));
                });
            }));
        }

        public void AddToLibrary(IList<long> objectids, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                if(!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                // Only track, album and performer ids are passed on. Other ids are dropped
                // silently, and the call still reports success.
                var ids = objectids.Select(x=>TinySooid.Get(x)).Where(x=>x.Type == SooidType.TidalTrack || x.Type == SooidType.TidalAlbum || x.Type == SooidType.TidalPerformer).ToList();
                // Only the filtered track, album and performer sooids are sent to the backend, as
                // one list.
                _storagebackend.AddToLibrary(ids);

                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        /// <summary>
        /// Runs on the module thread. It bumps the counter, records the item type and fires Changed
        /// so clients can react.
        /// </summary>
        internal void NotifyFavoritesLimitReached(TidalFavoriteItemType itemtype)
        {
            Post(() =>
            {
                WriteBarrier(false);

                // The counter only grows, so each notification is a new value even when the item
                // type repeats.
                _favorites_limit_bump++;
                _favorites_limit_item_type = itemtype;

                OnChanged();
            });
        }

        /// <summary>
        /// Success is reported right after the backend call, without waiting for any result from
        /// it.
        /// </summary>
        public void DeletePlaylist(Sooid filekey, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                _storagebackend.DeletePlaylist(filekey);

                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        /// <summary>
        /// Passes null for the description so that only the title is given.
        /// </summary>
        internal void UpdatePlaylistName(Sooid filekey, string title)
        {
            _storagebackend.UpdatePlaylist(filekey, title, null);
        }

        internal void UpdatePlaylistDescription(Sooid filekey, string description)
        {
            _storagebackend.UpdatePlaylist(filekey, null, description);
        }

        /// <summary>
        /// Passed to the backend directly, with no Post. cb_result goes to the backend unchanged.
        /// </summary>
        internal void InsertItemsToPlaylist(Sooid filekey, int insertionpoint, IList<Sooid> trackidstoinsert, bool should_sync, ResultCallback cb_result)
        {
            _storagebackend.InsertItemsToPlaylist(filekey, insertionpoint, trackidstoinsert, should_sync, cb_result);
        }

        internal void RemoveItemsFromPlaylist(Sooid filekey, IList<Sooid> existing_sooids, IList<int> indicestoremove, bool should_sync, ResultCallback cb_result)
        {
            // Edits can arrive after the playlist has already been removed. Those are ignored, and
            // the callback is not invoked.
            if (_storagebackend.GetCachedLibraryPlaylist(filekey) == null)
                return;  // not in our library, because seems that we might get event for removing things from playlist right after the playlist was removed...

            _storagebackend.RemoveItemsFromPlaylist(filekey, indicestoremove, should_sync, cb_result); 
        }

        /// <summary>
        /// Posted onto the module thread, and the backend's answer goes back through clientcx.
        /// Playlists not in the cached library return without a callback.
        /// </summary>
        internal void MoveItemsInPlaylist(Sooid filekey, IList<Sooid> existing_sooids, int insertidx, int removeidx, bool should_sync, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                if (_storagebackend.GetCachedLibraryPlaylist(filekey) == null)
                    return;  // not in our library, because seems that we might get event for removing things from playlist right after the playlist was removed...

                _storagebackend.MoveItemsInPlaylist(filekey, insertidx, removeidx, should_sync, result => clientcx.Post(() => cb_result(result)));
            });
        }

        TidalPromotion MakeTidalPromotion(Promotion promotion)
        {
            TidalPromotion ret = new TidalPromotion { Text = promotion.Text, Header = promotion.Header, SubHeader = promotion.SubHeader, ShortHeader = promotion.ShortHeader, ShortSubHeader = promotion.ShortSubHeader };
            if (promotion.ImageUrl != null)
                ret.Image = ImageCollection.GetApiImageFromUrl(promotion.ImageUrl);
            // Unknown promotion types return null, and GetPromotions filters those out.
            switch (promotion.Type)
            {
                case "ALBUM":
                    ret.Type = TidalPromotionType.Album;
                    // The promotion's artifact id becomes a TIDAL album id for the link.
                    ret.Album = new AlbumLink(Zalsabex.Broker.Modules.Core.Api, promotion.ArtifactId.ToTidalAlbumId());
                    break;
                case "ARTIST":
                    ret.Type = TidalPromotionType.Performer;
                    ret.Performer = new PerformerLink(Zalsabex.Broker.Modules.Core.Api, promotion.ArtifactId.ToTidalPerformerId());
                    break;
                case "PLAYLIST":
                    ret.Type = TidalPromotionType.Playlist;
                    ret.Playlist = new PlaylistLink(Zalsabex.Broker.Modules.Core.Api, promotion.ArtifactId.ToTidalPlaylistSooid());
                    break;
                case "EXTURL":
                    ret.Type = TidalPromotionType.ExternalUrl;
                    // For external URLs, the artifact id itself is the URL.
                    ret.ExternalUrl = promotion.ArtifactId;
                    break;
                default:
                    // hiding unknown types...
                    return null;
            }
            return ret;
        }

        /// <summary>
        /// A paged promotion list. Unknown promotion types are dropped, so Items can be shorter
        /// than the page while TotalCount stays the service's count.
        /// </summary>
        public void GetPromotions(int offset, int count, ResultCallback<Api.PartialList<TidalPromotion>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }
                _tidalproxy.GetPromotions(null, offset, count,
                    result =>
                    {
                        if (result.IsSuccess)
                        {
                            // The service's Offset and TotalCount are kept as they are, even after
                            // filtering.
                            var list = new Api.PartialList<TidalPromotion>
                            {
                                Items = result.Value.Items.Select(x => MakeTidalPromotion(x)).Where(x => x != null).ToList(),
                                Offset = result.Value.Offset,
                                TotalCount = result.Value.TotalCount,
                            };
                            clientcx.Post(() => cb_result(list));
                        }
                        else
                            clientcx.Post(() => cb_result(new Result<Api.PartialList<TidalPromotion>>(result)));
                    });
            });
        }

        /// <summary>
        /// Internal login states. Only _TransitionStatus assigns _loginstatus, and
        /// _ToExternalStatus has to map each value.
        /// </summary>
        private enum _LoginStatus
        {
            Disabled = 0,
            NoAccountConfigured = 1,
            AttemptingLogin = 2,
            LoginSucceeded = 3,
            StartupWithCredentials = 4,
            UnknownError = 5,
            TidalError = 6,
            InvalidSubscription = 7,
            Suspended = 8,
            AttemptExpired = 9,
        }
    }
}
