/*
 * Runs the broker's KKBox account and content module. It loads the encrypted account record from
 * the registry, drives OAuth sign-in and periodic token refresh, and keeps a login state machine.
 * It also answers client requests for tracks, albums, playlists, stations, radio categories, seeds
 * and playback URLs. Most public entry points post their work through SharedObject/SharedState
 * Post, check IsLoggedIn, call the KKBox proxy or service proxy, and post the result back through
 * the caller's context. Every change of _loginstatus after construction goes through
 * _TransitionStatus, which updates proxy tokens, stream formats, locations, the library backend
 * and the saved record. FirstInit must run before any account or proxy use; the first Init call
 * runs it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Threading.Tasks;
using System.Linq;
using Base;
using Eldelin;
using Zalsabex;
using Sooid = System.Sooid;
using ResultCallback = Base.ResultCallback;
using Result = Base.Result;
using Status = Base.Status;
using ResultCallbackException = Base.ResultCallback<System.Exception>;
using Zalsabex.Concurrency;
using Zalsabex.Logging;
using Zalsabex.JSONExtensions;
using Zalsabex.Broker.Metadata;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Streaming;
using Zalsabex.Storage;
using Zalsabex.ServiceProxies.OauthcbService;

namespace Zalsabex.Broker.KKBox
{
    /// <summary>
    /// Also serves as the token refresh helper handed to the KKBox proxy in FirstInit, so a proxy
    /// call that meets an expired token calls back into the explicit RefreshToken implementation
    /// below.
    /// </summary>
    public class Module : SharedRequestProcessor<Module, MediaThread>,
                                 Zalsabex.Broker.Api.KKBox,
                                 Zalsabex.KKBox.IKKBoxTokenRefreshHelper
    {
        internal readonly State _state;
        Zalsabex.Logging.Logger _logger;
        /// <summary>
        /// Direct KKBox API client. Its AccessToken, RefreshToken and TokenInfo are kept in step
        /// with _accountdata by _RefreshToken, _poll_oauth and _TransitionStatus, so any token
        /// change must update both places.
        /// </summary>
        Zalsabex.KKBox.Proxy _kkboxproxy;
        /// <summary>
        /// Service proxy used only for the favorite tracks and albums lists, which take the access
        /// token and the current catalog collection per call.
        /// </summary>
        Zalsabex.ServiceProxies.KKBoxService.Proxy _roonkkboxproxy;
        /// <summary>
        /// OAuth service proxy: creates the sign-in URL and transaction, long-polls for its
        /// completion, and exchanges the refresh token for new tokens.
        /// </summary>
        Zalsabex.ServiceProxies.OauthcbService.Proxy _roonoauthproxy;
        /// <summary>
        /// Streaming cache tied to the current database; Init disposes it and opens a new one
        /// whenever the database changes, and leaves it null when the database is null.
        /// </summary>
        StreamingCache _cache;
        /// <summary>
        /// Registry entry holding the AccountData record as encrypted JSON; written or deleted only
        /// by _SaveAccountData and read by Init.
        /// </summary>
        Eldelin.EldelinRegistry _reg_account;
        /// <summary>
        /// Null means no account. Set by Init from the registry or by a successful OAuth poll, and
        /// cleared by any transition to NoAccountConfigured.
        /// </summary>
        AccountData _accountdata;
        /// <summary>
        /// Null until the first _UpdateLocation call, so the first call counts as a change
        /// whichever way the login flag points and runs the full location and library setup.
        /// </summary>
        bool? _last_isloggedin;
        /// <summary>
        /// Library backend that exists while logged in: created when the login flag turns true and
        /// unmanaged, removed and disposed when it turns false.
        /// </summary>
        private KKBoxStorageBackend _storagebackend;

        /// <summary>
        /// Periodic refresh timer armed after each successful refresh; disposed before re-arming
        /// and on transitions to NoAccountConfigured or UnknownError, so at most one is live.
        /// </summary>
        Timer _refresh_timer;
        /// <summary>
        /// Non-null while an OAuth sign-in is pending. Repeated StartOauth calls reuse it, and it
        /// is cleared once a poll returns anything other than a network timeout or error.
        /// </summary>
        OauthTransactionFinisher _transaction_finisher;
        string _oauth_transaction_id;
        /// <summary>
        /// Bumped by every StartOauth; the poll loop and its expiry timer compare their captured
        /// value against it, so a newer start makes older loops and timers quit.
        /// </summary>
        int _oauth_start_seq = 0;
        /// <summary>
        /// Bumped for each WaitForLogin waiter; only the timer holding the newest value flushes the
        /// waiters.
        /// </summary>
        int _login_timer_seq = 0;
        /// <summary>
        /// Current stream format preference, clamped to what the account allows whenever token info
        /// is applied or the user changes it, and copied into AccountData on each save.
        /// </summary>
        Zalsabex.KKBox.SoundQuality _desired_stream_format;
        /// <summary>
        /// Time of the last device-map push; with the pending flag below it limits pushes to one
        /// per two minutes.
        /// </summary>
        DateTime? _last_update_push_data;
        bool _push_data_timer_pending;
        Database _currentdb;
        /// <summary>
        /// Set by the five-minute expiry timer to end background polling; PollOauth polls by hand
        /// only while this is set.
        /// </summary>
        bool _stoppolling;
        /// <summary>
        /// Cancels the in-flight OAuth poll request; replaced on each poll and cancelled by the
        /// expiry timer or by _ClearLogin.
        /// </summary>
        CancellationTokenSource _poll_oauth_ctok;

        private static readonly string[] _logger_prefixes = new string[] { "kkbox", "module" };

        /// <summary>
        /// Cache of playlist wrappers keyed by sooid. GetOrCreatePlaylist reloads and returns an
        /// entry that is still present instead of creating a second wrapper for the same playlist.
        /// </summary>
        private readonly WeakValueDictionary<Sooid, KKBoxPlaylist> _playlists =
            new WeakValueDictionary<Sooid, KKBoxPlaylist>();

        /// <summary>
        /// Station wrappers keyed by the station sooid built from station id and category; used by
        /// GetOrCreateStation.
        /// </summary>
        private readonly WeakValueDictionary<Sooid, KKBoxStation> _stations =
            new WeakValueDictionary<Sooid, KKBoxStation>();

        /// <summary>
        /// Radio category wrappers keyed like stations; used by GetOrCreateRadioCategory.
        /// </summary>
        private readonly WeakValueDictionary<Sooid, KKBoxRadioCategory> _radio_categories =
            new WeakValueDictionary<Sooid, KKBoxRadioCategory>();

        /// <summary>
        /// Seed playlist wrappers keyed by the seed track's playlist sooid; used by
        /// GetOrCreateSeedPlaylist.
        /// </summary>
        private readonly WeakValueDictionary<Sooid, KKBoxSeedPlaylist> _recommended_seeds =
            new WeakValueDictionary<Sooid, KKBoxSeedPlaylist>();

        internal State State { get { return _state; } }
        internal Broker.Metadata.Context KKBoxContext { get { return _state.Metadata.KKBoxContext; } }
        internal QueryManager QueryManager { get { return KKBoxContext.QueryManager; } }
        internal Zalsabex.KKBox.Proxy Proxy { get { return _kkboxproxy; } }

        /// <summary>
        /// Persisted account record. _SaveAccountData serializes it to JSON, encrypts it and stores
        /// it in _reg_account, and Init reads it back through Parse.
        /// </summary>
        class AccountData
        {
            public Zalsabex.KKBox.TokenInfo TokenInfo { get; set; }
            public string AccessToken { get; set; }
            public string RefreshToken { get; set; }
            public string Scope { get; set; }

            /// True iff the user has disabled kkbox support for this broker.
            public bool IsDisabled { get; set; }

            /// <summary>
            /// Overwritten from _desired_stream_format just before every save, so the stored value
            /// follows the module field.
            /// </summary>
            public Zalsabex.KKBox.SoundQuality DesiredStreamFormat { get; set; }

            /// <summary>
            /// Optional fields come back null when absent, and a missing desired_stream_format
            /// falls back to LOSSLESS. isdisabled is read with GetBool rather than an optional
            /// getter.
            /// </summary>
            public static AccountData Parse(object o)
            {
                var dsf_str = o.GetOptString("desired_stream_format");
                return new AccountData
                {
                    TokenInfo = Zalsabex.KKBox.TokenInfo.Parse(o.GetOptObject("token_info")),
                    AccessToken = o.GetOptString("access_token"),
                    RefreshToken = o.GetOptString("refresh_token"),
                    Scope = o.GetOptString("scope"),
                    IsDisabled = o.GetBool("isdisabled"),
                    DesiredStreamFormat = dsf_str is null
                        ? Zalsabex.KKBox.SoundQuality.LOSSLESS
                        : Zalsabex.KKBox.KKBoxUtils.ParseSoundQuality(dsf_str),
                };
            }

            /// <summary>
            /// Null TokenInfo and token strings are left out so Parse reads them back as null.
            /// isdisabled and desired_stream_format are written every time.
            /// </summary>
            public JDictionary ToJson()
            {
                var ret = new JDictionary();
                if (TokenInfo != null)
                    ret["token_info"] = TokenInfo.ToJson();
                if (AccessToken != null)
                    ret["access_token"] = AccessToken;
                if (RefreshToken != null)
                    ret["refresh_token"] = RefreshToken;
                if (Scope != null)
                    ret["scope"] = Scope;
                ret["isdisabled"] = IsDisabled;
                ret["desired_stream_format"] = Zalsabex.KKBox.KKBoxUtils.SoundQualityToString(DesiredStreamFormat);
                return ret;
            }
        }

        /// <summary>
        /// Internal login state, finer-grained than the API status; _ToExternalStatus maps it for
        /// clients and IsLoggedIn treats two members as logged in.
        /// </summary>
        private enum _LoginStatus
        {
            Disabled = 0, // KKBox disabled, after being logged in
            NoAccountConfigured = 1, // not configured, not logged in
            AttemptingLogin = 2,
            LoginSucceeded = 3, // login has succeeded
            StartupWithCredentials = 4, // opened with no network present, trusting saved credentials
            /// <summary>
            /// Entering this state clears the access token and stops the refresh timer but keeps
            /// the refresh token, so a later retry can still refresh.
            /// </summary>
            UnknownError = 5,
            KKBoxError = 6, // general KKBox product issue
            /// <summary>
            /// Set when token info reports an account status other than PREMIUM, PR_ACCOUNT or
            /// TRIAL, or when saved token info says EXPIRED.
            /// </summary>
            InvalidSubscription = 7,
            Suspended = 8, // suspended KKBox account
            AttemptExpired = 9 // login attempt timeout
        }
        /// <summary>
        /// Starting state. A transition to the same state returns early in _TransitionStatus, so a
        /// first move to NoAccountConfigured does no other work.
        /// </summary>
        private _LoginStatus _loginstatus = _LoginStatus.NoAccountConfigured;

        /// <summary>
        /// Callers waiting on the token refresh in flight. The first entry starts the request and
        /// later ones only wait; all are flushed together when it finishes.
        /// </summary>
        List<ResultCallback<string>> _refresh_token_result_cbs = new List<ResultCallback<string>>();
        /// <summary>
        /// WaitForLogin waiters, flushed by _check_login_cbs when the newest 30-second timer fires.
        /// </summary>
        List<Action> _login_cbs = new List<Action>();
        /// <summary>
        /// Allowed formats in best-first order, starting as NONE until token info is applied. The
        /// first element drives GetMaximumStreamQuality, and the list gates fallback playback URLs.
        /// </summary>
        private List<Zalsabex.KKBox.SoundQuality> _available_stream_formats = new List<Zalsabex.KKBox.SoundQuality> { Zalsabex.KKBox.SoundQuality.NONE };

        public event Action<Zalsabex.Broker.Api.KKBox> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }
        private static Event<Action<Zalsabex.Broker.Api.KKBox>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.KKBox>>();

        /// <summary>
        /// Only wires state, logger and load-status registration. Proxies, registry and event
        /// hookups are created later in FirstInit, which the first Init call runs.
        /// </summary>
        internal Module(State state)
        {
            _state = state;
            _logger = new Logger(null, "kkboxdebug", Bits.Gate("zalsabex.broker.core.kkboxdebug"), _logger_prefixes);
            _state.LoadStatus.RegisterMediaModule("kkbox");
        }

        /// <summary>
        /// Publishes username, region, account status and subscription to the device map at most
        /// once per two minutes. A call inside the window arms one two-minute timer that clears the
        /// timestamp and retries, so the latest state still goes out. Example: calls at 0s and 30s
        /// push at 0s, and the timer pushes again at 2m30s.
        /// </summary>
        private void _UpdatePushData()
        {
            // While a retry timer is pending, further calls are absorbed; the timer's push will
            // read the state as it is then.
            if (_push_data_timer_pending)
                return;
            var now = DateTime.UtcNow;
            if (_last_update_push_data is null || now - _last_update_push_data.Value > TimeSpan.FromMinutes(2))
            {
                _last_update_push_data = now;
                var d = new JDictionary();
                // When logged out an empty dictionary is pushed, so none of the account fields are
                // sent.
                if (IsLoggedIn)
                {
                    d["username"] = Username;
                    d["region"] = _accountdata.TokenInfo.Territory;
                    d["account_status"] = _accountdata.TokenInfo.AccountStatus;
                    d["subscription_service"] = _accountdata.TokenInfo.SubscriptionService;
                }
                DeviceMap.Instance.ChangeMyInfo("kkbox", d);
                return;
            }

            if (!_push_data_timer_pending)
            {
                _push_data_timer_pending = true;
                // The callback clears the pending flag and timestamp before re-entering, so the
                // re-entry passes the time check and pushes at once.
                CallingThread.Current.AddOneShotTimer(TimeSpan.FromMinutes(2), () =>
                {
                    _push_data_timer_pending = false;
                    _last_update_push_data = null;
                    _UpdatePushData();
                });
            }
        }

        /// <summary>
        /// Every state-change notification goes through here: the device-map push (rate-limited)
        /// runs first, then Changed handlers receive this module.
        /// </summary>
        internal void OnChanged()
        {
            _UpdatePushData();
            FireEvent(ChangedEvent, h => h(this));
        }

        /// <summary>
        /// StartupWithCredentials is reported as LoginSucceeded so clients treat saved credentials
        /// as logged in, and UnknownError and KKBoxError both become LoginFailed. A new internal
        /// member must be added here or the default throws.
        /// </summary>
        private Zalsabex.Broker.Api.LoginStatus _ToExternalStatus(_LoginStatus internal_status)
        {
            switch (internal_status)
            {
                case _LoginStatus.Disabled: return Broker.Api.LoginStatus.Disabled;
                case _LoginStatus.NoAccountConfigured: return Broker.Api.LoginStatus.NoAccountConfigured;
                case _LoginStatus.AttemptingLogin: return Broker.Api.LoginStatus.AttemptingLogin;
                case _LoginStatus.LoginSucceeded:
                case _LoginStatus.StartupWithCredentials: return Broker.Api.LoginStatus.LoginSucceeded;
                case _LoginStatus.UnknownError:
                case _LoginStatus.KKBoxError: return Broker.Api.LoginStatus.LoginFailed;
                case _LoginStatus.InvalidSubscription: return Broker.Api.LoginStatus.InvalidSubscription;
                case _LoginStatus.Suspended: return Broker.Api.LoginStatus.Suspended;
                case _LoginStatus.AttemptExpired: return Broker.Api.LoginStatus.AttemptExpired;
                default: throw new NotImplementedException($"KKBox internal status {internal_status} needs a translation to an Api.LoginStatus");
            }
        }

        #region API exposed to eldelin host

        /// <summary>
        /// Unlike Username and UserId, this dereferences _accountdata and TokenInfo without null
        /// checks, so it needs both to be set.
        /// </summary>
        public string Territory { get { return Read(self => self._accountdata.TokenInfo.Territory.ToString()); } }
        public Zalsabex.Broker.Api.LoginStatus LoginStatus { get { return Read(self => _ToExternalStatus(self._loginstatus)); } }
        /// <summary>
        /// Reads _loginstatus directly rather than through Read; true for LoginSucceeded and for
        /// StartupWithCredentials.
        /// </summary>
        internal bool IsLoggedIn { get {return _loginstatus == _LoginStatus.LoginSucceeded || _loginstatus == _LoginStatus.StartupWithCredentials; } }
        public string Username { get { return Read(self => self._accountdata?.TokenInfo?.Username); } }
        public string UserId { get { return Read(self => self._accountdata?.TokenInfo?.Subject); } }

        // Flag to tell the client if KKBoxStreamFormat setting is available
        public bool SupportsDesiredStreamFormat { get { return true; } }
        // Logged-in, which means attempting to stream will succeed
        public bool IsStreamingCapable { get { return IsLoggedIn; } }
        // This is a stream format offered by the streaming service to the user
        public Zalsabex.Broker.Api.KKBoxStreamFormat DesiredStreamFormat { get { return Read(self => self._desired_stream_format.ToApi()); } }
        /// <summary>
        /// Maps the allowed formats to API values in the same best-first order.
        /// </summary>
        public Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.KKBoxStreamFormat> AvailableDesiredStreamFormat { get { return Read(self => self._available_stream_formats.Select(x => x.ToApi()).ToDataList()); } }

        // Zalsabex library StorageBackend tracking KKBox library.
        public Guid? StorageBackendId { get { return _accountdata?.TokenInfo?.Subject is { } tuserid ? StringHash.StringToGuid("kkbox:" + tuserid) : null; } }

        /// <summary>
        /// Looks only at the first, best allowed format: LOSSLESS maps to 24-bit 192 kHz stereo
        /// FLAC, CD to 16-bit 44.1 kHz FLAC, HIGH to 320 kbps MP3, and anything else to 0. Example:
        /// a hifi subscriber's list starts with LOSSLESS, so the 24/192 quality is returned.
        /// </summary>
        public ulong GetMaximumStreamQuality(bool ignoreContentSource)
        {
            switch (_available_stream_formats.FirstOrDefault())
            {
                case Zalsabex.KKBox.SoundQuality.LOSSLESS: return Zalsabex.Broker.Music.TrackQuality.Parse(new Zalsabex.Broker.Music.TrackQualityParameter
                {
                    FileFormat = "Flac",
                    SampleRate = 192000,
                    BitsPerSample = 24,
                    Channels = 2,
                    Bitrate = 0,
                    IsLibrary = true,
                    IsService = true
                }, ignoreContentSource);
                case Zalsabex.KKBox.SoundQuality.CD: return Zalsabex.Broker.Music.TrackQuality.Parse(new Zalsabex.Broker.Music.TrackQualityParameter
                {
                    FileFormat = "Flac",
                    SampleRate = 44100,
                    BitsPerSample = 16,
                    Channels = 2,
                    Bitrate = 0,
                    IsLibrary = true,
                    IsService = true
                }, ignoreContentSource);
                case Zalsabex.KKBox.SoundQuality.HIGH: return Zalsabex.Broker.Music.TrackQuality.Parse(new Zalsabex.Broker.Music.TrackQualityParameter
                {
                    FileFormat = "Mp3",
                    SampleRate = 44100,
                    BitsPerSample = 16,
                    Channels = 2,
                    Bitrate = 320,
                    IsLibrary = true,
                    IsService = true
                }, ignoreContentSource);
                default: return 0;
            }
        }

        #endregion

        /// <summary>
        /// Refreshes the main KKBox location's online flag on every call. The heavier work runs
        /// only when the login flag flips (or on the first call): it sets the territory catalog,
        /// re-adds the location, builds or tears down the library backend, and pushes mobile
        /// credentials.
        /// </summary>
        private void _UpdateLocation()
        {
            var is_loggedin = IsLoggedIn;

            _state.Locations.AddOrUpdateBasicLocation(new BasicLocationData
            {
                LocationId = Locations.KKBox,
                Name = "KKBox",
                IsOnline = is_loggedin,
                Type = Zalsabex.Broker.Api.LocationType.KKBox
            });

            if (is_loggedin != _last_isloggedin)
            {
                // Update tracking catalog id
                if (is_loggedin)
                {
                    // Catalog id is the territory lower-cased after a prefix; for example
                    // territory "JP" gives "kkbox-jp".
                    var catalogId = $"kkbox-{_accountdata.TokenInfo.Territory.ToLowerInvariant()}";
                    _state.Metadata.KKBoxContext.SetCollection(catalogId);
                }

                Base.Log.WriteInfo("update kkbox location {0} => {1}", _last_isloggedin, is_loggedin);
                _state.Locations.AddOrUpdateBasicLocation(_GetLocation(is_loggedin));
                // Recorded before the library setup, so the flip is not handled twice even if
                // later steps fail.
                _last_isloggedin = is_loggedin;

                // Library setup
                if (is_loggedin)
                {
                    // StorageBackendId.Value needs TokenInfo.Subject to be set; the id is derived
                    // from the subject, so the same user maps to the same backend id.
                    _storagebackend = new KKBoxStorageBackend(_state, StorageBackendId.Value, this, _cache, _kkboxproxy);
                    _state.Storage.ManageStorageBackend(_storagebackend);
                    // Adds a second location under the backend's own id; _GetLocation names it
                    // "KKBOX Library" because an id is passed.
                    _state.Locations.AddOrUpdateBasicLocation(_GetLocation(is_loggedin, _storagebackend.UniqueId));
                }
                else
                {
                    // Null when the module goes offline without having been logged in since start,
                    // so there is nothing to tear down.
                    if (_storagebackend != null)
                    {
                        _state.Storage.UnmanageStorageBackend(_storagebackend);
                        _state.Locations.Remove(_storagebackend.UniqueId);
                        _storagebackend.Dispose();
                    }

                    // Clears the catalog collection that the login branch set from the territory.
                    _state.Metadata.KKBoxContext.SetCollection(null);
                }

                // Mobile credentials are pushed only on a flip, not on every location refresh.
                UpdateZalsabexMobileCredentials();
            }
        }

        /// <summary>
        /// Runs FirstInit on the first call. When the database changes it drops the old cache,
        /// deletes the legacy cache folder, opens kkbox_2.db, then decrypts the saved account and
        /// picks a starting status without contacting the service. Loading is reported finished on
        /// every call, even when the database is unchanged.
        /// </summary>
        public void Init(Database db)
        {
            if (_firstinit)
            {
                _firstinit = false;
                FirstInit();
            }

            if (db != _currentdb)
            {
                if (_cache != null)
                {
                    _cache.Dispose();
                    _cache = null;
                }

                // Cleanup old KKBox cache folder
                try
                {
                    // Removes the older cache folder; any failure is only logged so Init carries
                    // on to the new cache and the account load.
                    var kkbox_cache_folder = Path.Combine(_state.Config.CacheLocation, "kkbox.db");
                    if (Directory.Exists(kkbox_cache_folder))
                    {
                        Eldelin.Debug.WriteInfo("[kkbox] cleaning up old cache directory {0}", kkbox_cache_folder);
                        Directory.Delete(kkbox_cache_folder, recursive: true);
                    }
                }
                catch (Exception ex)
                {
                    Base.Log.WriteException("While cleaning up kkbox cache dir", ex);
                }

                _currentdb = db;
                if (_currentdb != null)
                {
                    _cache = new StreamingCache(Path.Combine(_state.Config.CacheLocation, "kkbox_2.db"));
                    var account = _reg_account.String;
                    // An empty registry value means no account was ever saved or it was deleted.
                    if (string.IsNullOrEmpty(account))
                    {
                        _TransitionStatus(_LoginStatus.NoAccountConfigured);
                    }
                    else
                    {
                        var account_valid = false;
                        try
                        {
                            // Decrypt and parse share one try. On any failure the status moves to
                            // NoAccountConfigured, which, unless that is already the status, also
                            // saves a null account and so deletes the registry entry.
                            var account_json = EncryptedAccountHelper.DecryptString(account);
                            _accountdata = AccountData.Parse(JSON.JsonDecode(account_json));
                            account_valid = true;
                        }
                        catch (Exception ex)
                        {
                            Base.Log.WriteException("loading KKBOX account data", ex);
                            _TransitionStatus(_LoginStatus.NoAccountConfigured);
                        }
                        if (account_valid)
                        {
                            // A disabled account stays disabled at startup and no refresh is
                            // attempted.
                            if (_accountdata.IsDisabled)
                            {
                                _TransitionStatus(_LoginStatus.Disabled);
                            }
                            else if (_accountdata.RefreshToken == null)
                            {
                                _TransitionStatus(_LoginStatus.KKBoxError);
                            }
                            else if (_accountdata.TokenInfo is not null)
                            {
                                // Saved token info is trusted offline: StartupWithCredentials
                                // counts as logged in, and passing the token info makes
                                // _TransitionStatus load the tokens into the proxy and work out
                                // the stream formats.
                                if (_accountdata.TokenInfo.AccountStatus != "EXPIRED")
                                {
                                    _TransitionStatus(_LoginStatus.StartupWithCredentials, _accountdata.TokenInfo);
                                }
                                else
                                {
                                    _TransitionStatus(_LoginStatus.InvalidSubscription);
                                }
                            }
                            else
                            {
                                // some bug, somehow
                                _TransitionStatus(_LoginStatus.KKBoxError);
                            }
                        }
                    }
                }
                else
                {
                    // save_accountdata false matters here: saving a null account would delete the
                    // registry entry, and the stored account must survive a period with no
                    // database.
                    _TransitionStatus(_LoginStatus.NoAccountConfigured, save_accountdata: false);
                }
            }

            _state.LoadStatus.NotifyIsMediaModuleLoading("kkbox", false);
        }

        #region Init

        /// <summary>
        /// async void single-flight token refresh. On success it stores the new tokens in the proxy
        /// and _accountdata, re-arms the periodic timer and saves; the queued callers then get the
        /// access token once _VerifyToken succeeds, which also sets the status. An unauthorized
        /// reply moves to KKBoxError. Any other failure moves to UnknownError, unless update_status
        /// is false and the override bit is set false.
        /// </summary>
        private async void _RefreshToken(bool update_status, ResultCallback<string> old_cb_result)
        {
            // Replaced with a no-op so the flush loop never calls a null delegate.
            if (old_cb_result == null)
            {
                old_cb_result = (_result) => { };
            }

            // No account: this caller gets NotLoggedIn at once and nothing is queued.
            if (_accountdata == null)
            {
                old_cb_result(Status.NotLoggedIn);
                return;
            }

            // A disabled account returns here without queuing the callback or invoking it.
            if (_accountdata.IsDisabled)
            {
                return;
            }

            // The count check below makes every caller after the first only wait; the first caller
            // goes on to issue the request.
            _refresh_token_result_cbs.Add(old_cb_result);
            // if there is refreshing, return
            if (_refresh_token_result_cbs.Count > 1)
            {
                Eldelin.Debug.WriteDebug($"[kkbox] RefreshToken, returning because in progress, update_status: {update_status}, cbs count: {_refresh_token_result_cbs.Count}");
                return;
            }

            // Snapshots and clears the waiters before invoking them, so a waiter that starts
            // another refresh begins a new round instead of being flushed by this one.
            ResultCallback<string> cb_result = (kkbox_res) =>
            {
                var cbs = _refresh_token_result_cbs.ToArray();
                _refresh_token_result_cbs.Clear();
                foreach (var cb in cbs)
                    cb(kkbox_res);
            };

            try
            {
                var refresh_res = await _roonoauthproxy.KKBoxRefreshToken(_accountdata.RefreshToken);
                if (refresh_res.IsSuccess)
                {
                    WriteBarrier();
                    _kkboxproxy.AccessToken = refresh_res.Value.AccessToken;
                    _kkboxproxy.RefreshToken = refresh_res.Value.RefreshToken;
                    _accountdata.AccessToken = refresh_res.Value.AccessToken;
                    _accountdata.RefreshToken = refresh_res.Value.RefreshToken;
                    // Interval in milliseconds, by default half the token lifetime unless the bit
                    // overrides it. Example: ExpiresIn 3600 gives 1800 seconds, so 1,800,000 ms.
                    var refresh_interval = Bits.Get("zalsabex.broker.core.kkbox.token_refresh_interval").GetInt(refresh_res.Value.ExpiresIn / 2) * 1000;
                    // The previous timer is disposed before the new one is created, so only one
                    // periodic refresh runs.
                    if (_refresh_timer != null)
                    {
                        _refresh_timer.Dispose();
                        _refresh_timer = null;
                    }
                    // The timer fires on a thread-pool thread, so it posts back into the shared
                    // media state. Periodic refreshes pass update_status false and push mobile
                    // credentials when done.
                    _refresh_timer = new Timer((_) =>
                        SharedState<MediaThread>.Post(() => _RefreshToken(update_status: false,
                                old_cb_result: (res) => UpdateZalsabexMobileCredentials())),
                            null, refresh_interval, refresh_interval);

                    // Verification fetches token info and sets the login status. Waiters receive
                    // the new access token only if it succeeds, and otherwise the verification
                    // failure.
                    _VerifyToken((result) =>
                    {
                        if (result.IsSuccess)
                            cb_result(refresh_res.Value.AccessToken);
                        else
                            cb_result(new Result<string>(result));
                    });
                    // The new tokens are saved right away, before verification has answered.
                    _SaveAccountData();
                    // If the account was disabled while the request was out, the waiters are
                    // dropped without a result.
                    if (_accountdata.IsDisabled) _refresh_token_result_cbs.Clear();
                }
                else
                {
                    // The service rejected the refresh token itself, so the account is kept but
                    // marked KKBoxError.
                    if (refresh_res.Status == "KKBoxUnauthorized")
                    {
                        _TransitionStatus(_LoginStatus.KKBoxError);
                        cb_result(new Result<string>(Status.Unauthorized));
                        return;
                    }
                    else if (update_status || Bits.Get("zalsabex.broker.core.kkbox.always_logout_on_token_refresh_failure").GetBool(true))
                    {
                        _TransitionStatus(_LoginStatus.UnknownError);
                        cb_result(new Result<string>(refresh_res));
                        return;
                    }
                    else
                    {
                        cb_result(new Result<string>(refresh_res));
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from the request gives every waiter UnexpectedError and leaves the
                // status as it was.
                Base.Log.WriteException("While refreshing KKBox oauth token", ex);
                cb_result(Status.UnexpectedError);
            }
        }

        /// <summary>
        /// Fetches token info for the current access token and derives the status from it: PREMIUM,
        /// PR_ACCOUNT or TRIAL give LoginSucceeded (which reloads proxy tokens and formats), any
        /// other status gives InvalidSubscription, and a failed request gives UnknownError. After
        /// the callback it fires Changed and refreshes mobile credentials. With no account it
        /// returns without calling cb_result.
        /// </summary>
        private void _VerifyToken(ResultCallback cb_result)
        {
            if (_accountdata == null)
            {
                return;
            }

            if (cb_result == null)
                cb_result = _ => { };
            try
            {
                _kkboxproxy.GetTokenInfo(_accountdata.AccessToken, (result) =>
                {
                    WriteBarrier();
                    if (result.IsSuccess)
                    {
                        var tokeninfo = result.Value;
                        _kkboxproxy.TokenInfo = tokeninfo;
                        _accountdata.TokenInfo = tokeninfo;

                        // An empty subscription list is only logged; _get_available_stream_formats
                        // then offers no LOSSLESS or CD.
                        if (tokeninfo.SubscriptionService.Count == 0)
                        {
                            Base.Log.WriteWarning("No kkbox sub service");
                        }

                        if (tokeninfo.AccountStatus == "PREMIUM"
                            || tokeninfo.AccountStatus == "PR_ACCOUNT"
                            || tokeninfo.AccountStatus == "TRIAL")
                        {
                            // Passing the token info makes _TransitionStatus copy tokens to the
                            // proxy and recompute formats. If the status is already
                            // LoginSucceeded, _TransitionStatus returns early and the formats are
                            // not recomputed.
                            _TransitionStatus(_LoginStatus.LoginSucceeded, tokeninfo);
                        }
                        else
                        {
                            _TransitionStatus(_LoginStatus.InvalidSubscription);
                        }
                        cb_result(Status.Success);
                    }
                    else
                    {
                        Base.Log.WriteWarning("Error getting KKBOX Token info");
                        _TransitionStatus(_LoginStatus.UnknownError);
                        cb_result(result);
                    }
                    OnChanged();
                    UpdateZalsabexMobileCredentials();
                });
            }
            catch (Exception ex)
            {
                // Catches exceptions thrown by the GetTokenInfo call itself, not by its later
                // callback.
                Base.Log.WriteException("While verifying KKBox token", ex);
                cb_result(Status.UnexpectedError);
            }
        }

        private bool _firstinit = true;

        /// <summary>
        /// Builds the registry handle and proxies that the rest of the class dereferences. It
        /// registers this module as the proxy's refresh helper, subscribes to reachability changes,
        /// and registers the KKBox playback manager.
        /// </summary>
        public void FirstInit()
        {
            WriteBarrier();
            _reg_account = new EldelinRegistry("Core", "kkbox_account");
            _kkboxproxy = new Zalsabex.KKBox.Proxy(Zalsabex.ClientUserAgent.Instance, _state.Config.UniqueId.ToString(), Eldelin.Debug.Version.DisplayValue, _state.HttpCache);
            _roonkkboxproxy = new Zalsabex.ServiceProxies.KKBoxService.Proxy();
            // The proxy's device id is the broker id, the same string GetPlaybackUrlInternal sends
            // and GetPlaybackUrl authorizes.
            _kkboxproxy.DeviceId = _state.BrokerId.ToString();
            _kkboxproxy.RefreshHelper = this;
            _roonoauthproxy = new Zalsabex.ServiceProxies.OauthcbService.Proxy();
            _state.NetworkReachability.ReachabilityChanged += ev_networkchanged;
            _state.PlaybackManager.Register(new Zalsabex.Broker.Transport.KKBox.PlaybackManager(_state));
        }

        /// <summary>
        /// Moves to KKBoxError, which keeps the account and refresh token but reports LoginFailed
        /// to clients.
        /// </summary>
        private void ev_notloggedin(Zalsabex.KKBox.Proxy proxy)
        {
            Eldelin.Debug.WriteInfo("[kkbox] got notloggedin. forcing user login");
            _TransitionStatus(_LoginStatus.KKBoxError);
        }

        /// <summary>
        /// Called by the proxy when a request meets an expired token. It captures the caller's
        /// context, posts into the shared media state, saves the account, marks AttemptingLogin and
        /// runs a status-updating refresh. The result is posted back to the captured context, or
        /// NotLoggedIn if there is no account.
        /// </summary>
        void Zalsabex.KKBox.IKKBoxTokenRefreshHelper.RefreshToken(ResultCallback<string> cb_result)
        {
            var cx = CallingThread.Current;
            SharedState<MediaThread>.Post(() =>
            {
                if (_accountdata != null)
                {
                    Eldelin.Debug.WriteInfo("[kkbox] got token expired. refreshing token");
                    _SaveAccountData();
                    _TransitionStatus(_LoginStatus.AttemptingLogin);
                    _RefreshToken(true, (refresh_res) => cx.Post(() => cb_result(refresh_res)));
                }
                else
                {
                    Eldelin.Debug.WriteWarning("[kkbox] got token expired with no accountdata.");
                    cx.Post(() => cb_result(Status.NotLoggedIn));
                }
            });
        }

        /// <summary>
        /// A null account deletes the registry entry; otherwise the current desired format is
        /// stamped in and the record is written as encrypted JSON.
        /// </summary>
        private void _SaveAccountData()
        {
            if (_accountdata == null)
            {
                _reg_account.Delete();
            }
            else
            {
                _accountdata.DesiredStreamFormat = _desired_stream_format;
                _reg_account.String = EncryptedAccountHelper.EncryptString(JSON.JsonEncode(_accountdata.ToJson()));
            }
        }

        /// <summary>
        /// With a backend id the location is the library one, named "KKBOX Library"; without one it
        /// is the main KKBox location.
        /// </summary>
        private BasicLocationData _GetLocation(bool isonline, Guid? storagebackend_locationid = null)
        {
            return new BasicLocationData
            {
                LocationId = storagebackend_locationid ?? Locations.KKBox,
                Name = storagebackend_locationid != null ? "KKBOX Library" : "KKBox",
                IsOnline = isonline,
                Type = Zalsabex.Broker.Api.LocationType.KKBox
            };
        }

        /// <summary>
        /// Central state change. On NoAccountConfigured it drops the account and timer; on
        /// UnknownError it clears only the access token and timer. When token info is passed and an
        /// account exists, it copies tokens to the proxy and recomputes and clamps formats. It then
        /// updates locations, fires Changed and by default saves. login_res only acts as a switch;
        /// the values come from _accountdata.TokenInfo.
        /// </summary>
        private void _TransitionStatus(_LoginStatus new_status,
                                       Zalsabex.KKBox.TokenInfo login_res = null,
                                       bool save_accountdata = true)
        {
            // Same status: no location update, notification or save happens.
            if (new_status == _loginstatus)
                return;
            LoginStatusLog.LogTransition("kkbox", _loginstatus, new_status);
            WriteBarrier();

            if (new_status == _LoginStatus.NoAccountConfigured)
            {
                _accountdata = null;
                if (_refresh_timer != null)
                {
                    _refresh_timer.Dispose();
                    _refresh_timer = null;
                }
            }
            else if (new_status == _LoginStatus.UnknownError)
            {
                if (_accountdata != null)
                    _accountdata.AccessToken = null;
                if (_refresh_timer != null)
                {
                    _refresh_timer.Dispose();
                    _refresh_timer = null;
                }
            }

            // Example: a hifi PREMIUM account gets [LOSSLESS, CD, HIGH] and a desired HIGH stays
            // HIGH; a non-hifi PREMIUM account gets [HIGH], so a desired LOSSLESS becomes HIGH.
            if (login_res != null && _accountdata != null)
            {
                _kkboxproxy.AccessToken = _accountdata.AccessToken;
                _kkboxproxy.RefreshToken = _accountdata.RefreshToken;
                _kkboxproxy.TokenInfo = _accountdata.TokenInfo;
                _available_stream_formats = _get_available_stream_formats(_accountdata.TokenInfo);
                _desired_stream_format = _clamp_desired_stream_format(_desired_stream_format, _accountdata.TokenInfo);
            }
            // Assigned before _UpdateLocation because IsLoggedIn reads _loginstatus.
            _loginstatus = new_status;
            _UpdateLocation();
            OnChanged();
            // Saving after a NoAccountConfigured transition deletes the registry entry, because
            // the account was nulled above.
            if (save_accountdata)
                _SaveAccountData();
        }

        #endregion

        /// <summary>
        /// On any reachability change, runs a status-updating refresh if an enabled account exists;
        /// the result is discarded.
        /// </summary>
        private void ev_networkchanged(NetworkReachability reachability)
        {
            Post(() =>
            {
                Eldelin.Debug.WriteDebug("[kkbox] network reachability changed. refreshing token");
                if (_accountdata != null && !_accountdata.IsDisabled)
                {
                    _RefreshToken(update_status: true, old_cb_result: _ => { });
                }
            });
        }

        /// <summary>
        /// No-op without a mobile component. When logged in it sends the proxy state plus
        /// maxSoundQuality, the upper-cased name of the best allowed format (for example "LOSSLESS"
        /// for a hifi subscriber); otherwise it sends null.
        /// </summary>
        private void UpdateZalsabexMobileCredentials()
        {
            if (_state.Mobile == null)
            {
                return;
            }

            if (IsLoggedIn)
            {
                var dict = _kkboxproxy.GetState();
                dict["maxSoundQuality"] = _get_available_stream_formats(_accountdata?.TokenInfo).First().ToString().ToUpperInvariant();
                _state.Mobile.UpdateCredentials("kkbox", dict);
            }
            else
            {
                _state.Mobile.UpdateCredentials("kkbox", null);
            }
        }

        #region Sync

        /// <summary>
        /// Posted; does nothing when there is no library backend, as when no login has happened
        /// since start.
        /// </summary>
        public void SyncLibrary()
        {
            Post(() =>
            {
                if (_storagebackend != null)
                    _storagebackend.Sync();
            });
        }

        public void SyncPlaylists()
        {
            Post(() =>
            {
                if (_storagebackend != null)
                    _storagebackend.SyncPlaylists();
            });
        }

        /// <summary>
        /// With no backend nothing runs and cb_result is not called.
        /// </summary>
        public void SyncPlaylist(Sooid playlistsooid, ResultCallback<MediaFile> cb_result)
        {
            Post(() =>
            {
                if (_storagebackend != null)
                    _storagebackend.SyncPlaylist(playlistsooid, cb_result);
            });
        }

        #endregion

        #region Oauth

        /// <summary>
        /// Begins or resumes sign-in. It bumps the start sequence, marks AttemptingLogin, reuses a
        /// pending transaction or creates one, and hands the finisher to the client at once. A
        /// background task polls until a result, retrying on network timeouts and errors, and a
        /// five-minute timer ends polling. Expiry becomes AttemptExpired and other failures
        /// UnknownError; success is handled in _poll_oauth.
        /// </summary>
        public void StartOauth(string lang, ResultCallback<Zalsabex.Broker.Api.OauthTransactionFinisher> cb_result)
        {
            SharedObject<Module, MediaThread>.Post(clientcx =>
            {
                _stoppolling = false;
                // Interlocked because the background task and the timer compare against this
                // counter.
                var my_start_seq = Interlocked.Increment(ref _oauth_start_seq);
                _TransitionStatus(_LoginStatus.AttemptingLogin);
                if (_transaction_finisher == null)
                {
                    string oauth_url, display_code;
                    (oauth_url, display_code)
                        = _roonoauthproxy.GetKKBoxAuthAndCreateUrl(lang, out _oauth_transaction_id);
                    // The finisher carries the auth URL and display code for the client and
                    // receives the poll outcome through OnDone.
                    _transaction_finisher = new OauthTransactionFinisher(oauth_url, display_code);
                }
                clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.OauthTransactionFinisher>(_transaction_finisher)));
                // Fire-and-forget poll loop; the client already has the finisher and learns the
                // outcome through it and the status.
                _ = Task.Run(async () =>
                {
                    var poll_res = new Result<OauthTokenInfo>(Status.UnexpectedError);
                    // stop polling once the login attempt has expired
                    CallingThread.Current.AddOneShotTimer(TimeSpan.FromMinutes(5), () =>
                    {
                        if (my_start_seq != _oauth_start_seq)
                            return;
                        _stoppolling = true;
                        _poll_oauth_ctok?.Cancel();
                    });

                    while (!_stoppolling)
                    {
                        poll_res = await _poll_oauth();
                        // A newer StartOauth ends this loop. A Canceled result that did not come
                        // from expiry, such as _ClearLogin cancelling the token, also ends it
                        // quietly with no status change.
                        if (my_start_seq != _oauth_start_seq
                            || (!_stoppolling && poll_res.Status == Status.Canceled))
                            return;
                        // Only network timeouts and errors are retried; success, failure and
                        // AlreadyFinished end the loop.
                        if (poll_res.Status != Status.NetworkTimeout && poll_res.Status != Status.NetworkError)
                            break;
                    }

                    Post(() =>
                    {
                        // Expiry shows up as Canceled (token cancelled) or as a timeout left over
                        // after polling stopped; both become AttemptExpired.
                        if (poll_res.Status == Status.NetworkTimeout || poll_res.Status == Status.Canceled)
                        {
                            _TransitionStatus(_LoginStatus.AttemptExpired);
                            return;
                        }
                        // A successful poll leaves the status to _VerifyToken, which _poll_oauth
                        // started.
                        if (poll_res.IsFailure)
                            _TransitionStatus(_LoginStatus.UnknownError);
                    });
                });
            });
        }

        /// <summary>
        /// One long poll of the OAuth service for the pending transaction; returns AlreadyFinished
        /// when none is pending. Network timeouts and errors return without touching the
        /// transaction so the caller can poll again. Any other reply is finished in a posted block:
        /// on success a new account with tokens but no token info is installed and verified, then
        /// the transaction is cleared and the finisher told.
        /// </summary>
        private async Task<Result<OauthTokenInfo>> _poll_oauth()
        {
            Eldelin.Debug.WriteTrace("Polling for KKBox OAuth...");
            if (_transaction_finisher == null)
            {
                return new Status("AlreadyFinished");
            }
            // Captured because the posted block below nulls the field before calling OnDone.
            var finisher = _transaction_finisher;

            // A fresh source per poll, stored so the expiry timer and _ClearLogin cancel the
            // request in flight.
            _poll_oauth_ctok = new CancellationTokenSource();
            var poll_res = await _roonoauthproxy.KKBoxPollForAuth(_oauth_transaction_id, _poll_oauth_ctok.Token);
            // Read as (active and NetworkTimeout) or NetworkError: a network error returns here in
            // every case, while a timeout after polling has stopped falls through and finishes the
            // transaction.
            if (_stoppolling == false
                && poll_res.Status == Base.Status.NetworkTimeout
                || poll_res.Status == Base.Status.NetworkError)
            {
                // presumably not connected to the Internet right now; the caller polls again.
                return poll_res;
            }
            Post(() =>
            {
                if (poll_res.IsSuccess)
                {
                    // TokenInfo stays null until _VerifyToken fills it; Scope is unset and the
                    // desired format is the enum default until the next save copies the module
                    // field.
                    _accountdata = new AccountData
                    {
                        TokenInfo = null,
                        AccessToken = poll_res.Value.AccessToken,
                        RefreshToken = poll_res.Value.RefreshToken,
                        IsDisabled = false
                    };
                    _kkboxproxy.AccessToken = poll_res.Value.AccessToken;
                    _kkboxproxy.RefreshToken = poll_res.Value.RefreshToken;

                    _VerifyToken(_ => { });
                }
                // Cleared on success and failure alike, so the next StartOauth creates a new
                // transaction.
                _transaction_finisher = null;
                _oauth_transaction_id = null;

                finisher.OnDone(poll_res);
            });
            return poll_res;
        }

        /// <summary>
        /// Retry needs a stored refresh token. Without one the caller gets NotLoggedIn and the
        /// status is left alone.
        /// </summary>
        /// <summary>
        /// The client asks again when the user comes back from the browser. While a sign-in is
        /// pending and the background poll has given up, the transaction is polled once more.
        /// </summary>
        public void PollOauth()
        {
            // Polls only when a transaction is still pending and the expiry timer has already
            // stopped the background loop.
            Post(async () =>
            {
                if (_transaction_finisher != null && _stoppolling)
                    await _poll_oauth();
            });
        }

        /// <summary>
        /// With a refresh token it marks AttemptingLogin and runs a status-updating refresh,
        /// posting the outcome back to the caller's context.
        /// </summary>
        public void RetryOauth(ResultCallback cb_result)
        {
            var cx = CallingThread.Current;
            SharedState<MediaThread>.Post(() =>
            {
                if (_accountdata?.RefreshToken != null)
                {
                    _TransitionStatus(_LoginStatus.AttemptingLogin);
                    _RefreshToken(update_status: true, old_cb_result: (res) => cx.Post(() => cb_result(res)));
                }
                else
                {
                    cx.Post(() => cb_result(Status.NotLoggedIn));
                }
            });
        }

        #endregion

        #region Handle user logins

        /// <summary>
        /// Reports analytics and logs out at the service only when token info exists, since
        /// Territory needs it. It then cancels any in-flight OAuth poll and moves to
        /// NoAccountConfigured, which drops the account, stops refreshing, tears down the library
        /// and deletes the registry entry.
        /// </summary>
        private void _ClearLogin()
        {
            if (_accountdata != null
             && _accountdata.TokenInfo != null)
            {
                Zalsabex.Analytics.EventManager.Instance.Report(
                        new Zalsabex.Analytics.Event
                        {
                            Type = "core.kkbox.logged_out",
                            Properties =
                            {
                                { "kkbox_region", Territory },
                                { "kkbox_subscription_type", _accountdata.TokenInfo.AccountStatus },
                            }
                        });
                Base.Log.WriteTrace("Logging out of KKBOX");
                // The logout reply is ignored; local state is cleared whatever it returns.
                _kkboxproxy.Logout((_) => {});
            }
            // Cancelling while _stoppolling is false makes the poll loop end on Canceled without a
            // status change.
            _poll_oauth_ctok?.Cancel();
            _TransitionStatus(_LoginStatus.NoAccountConfigured);
        }

        /// <summary>
        /// With no account the result is NotSupported; with the same value it is Success and
        /// nothing changes. Disabling saves and moves to Disabled. Enabling trusts saved token info
        /// that has not expired (StartupWithCredentials, or InvalidSubscription for EXPIRED);
        /// otherwise it runs a status-updating refresh and reports that result.
        /// </summary>
        public void SetDisabled(bool disabled, ResultCallback cb_result)
        {
            SharedObject<Module, MediaThread>.Post(clientcx =>
            {
                if (_accountdata == null)
                {
                    clientcx.Post(() => cb_result(Status.NotSupported));
                    return;
                }

                if (_accountdata.IsDisabled == disabled)
                {
                    clientcx.Post(() => cb_result(Status.Success));
                    return;
                }

                Zalsabex.Analytics.EventManager.Instance.Report(
                        new Zalsabex.Analytics.Event
                        {
                            Type = disabled ? "core.kkbox.disabled" : "core.kkbox.enabled",
                            Properties =
                            {
                                { "kkbox_region", _accountdata.TokenInfo?.Territory },
                                { "kkbox_account_type", _accountdata.TokenInfo?.AccountStatus },
                            }
                        });

                WriteBarrier();

                _accountdata.IsDisabled = disabled;
                // Saved before the transition, so the flag is stored even when the transition is a
                // no-op.
                _SaveAccountData();
                if (_accountdata.IsDisabled)
                {
                    _TransitionStatus(_LoginStatus.Disabled);
                    clientcx.Post(() => cb_result(Status.Success));
                }
                else
                {
                    // Saved token info is used only while its Expires time is still ahead;
                    // otherwise the account must refresh before it counts as logged in.
                    if ((_accountdata.TokenInfo is not null) && DateTime.Now < _accountdata.TokenInfo.Expires)
                    {
                        if (_accountdata.TokenInfo.AccountStatus != "EXPIRED")
                        {
                            _TransitionStatus(_LoginStatus.StartupWithCredentials, _accountdata.TokenInfo);
                        }
                        else
                        {
                            _TransitionStatus(_LoginStatus.InvalidSubscription);
                        }
                        clientcx.Post(() => cb_result(Status.Success));
                    }
                    else
                    {
                        _TransitionStatus(_LoginStatus.AttemptingLogin);
                        _RefreshToken(update_status: true, old_cb_result: (result) => clientcx.Post(() => cb_result(result)));
                    }
                }
                // Fires Changed again after the transition's own notification, so the disabled
                // flag change is announced even if the status did not move.
                OnChanged();
            });
        }

        /// <summary>
        /// Fire-and-forget; callers see the outcome through Changed and LoginStatus.
        /// </summary>
        public void ClearLogin()
        {
            SharedObject<Module, MediaThread>.Post(clientcx =>
            {
                _ClearLogin();
            });
        }

        /// <summary>
        /// Completes at once only when the status is LoginSucceeded (StartupWithCredentials does
        /// not count). Otherwise the waiter is queued and released by the 30-second timer, whatever
        /// the status is then; no other code in this class calls _check_login_cbs.
        /// </summary>
        public Task WaitForLogin()
        {
            var tcs = new TaskCompletionSource<bool>();
            Post(() => _wait_for_login(() => tcs.SetResult(true)));
            return tcs.Task;
        }

        private void _wait_for_login(Action cb)
        {
            if (_loginstatus == _LoginStatus.LoginSucceeded)
            {
                cb();
                return;
            }

            _login_cbs.Add(cb);
            // Each new waiter restarts the window: only the newest timer flushes, and it releases
            // every queued waiter. Example: waiters at 0s and 20s are both released at 50s.
            var timer_seq = ++_login_timer_seq;
            CallingThread.Current.AddOneShotTimer(30 * 1000, () =>
            {
                if (timer_seq == _login_timer_seq)
                    _check_login_cbs();
            });
        }

        /// <summary>
        /// Snapshot then clear, so callbacks that queue new waiters are not flushed in this pass.
        /// Each callback's exception is logged and the rest still run.
        /// </summary>
        private void _check_login_cbs()
        {
            var cbs = _login_cbs.ToArray();
            _login_cbs.Clear();
            foreach (var cb in cbs)
            {
                try
                {
                    cb();
                }
                catch (Exception ex)
                {
                    Base.Log.WriteWarning("While running wait for login callback: {0}", ex);
                }
            }
        }

        #endregion

        #region Handle track data management

        /// <summary>
        /// Display labels for API stream formats; any value not listed throws ArgumentException.
        /// </summary>
        public static string SoundQualityToString(Zalsabex.Broker.Api.KKBoxStreamFormat quality)
        {
            switch (quality)
            {
                case Zalsabex.Broker.Api.KKBoxStreamFormat.FLAC_24_PLAIN: return "24bit Hi-Res Quality";
                case Zalsabex.Broker.Api.KKBoxStreamFormat.FLAC_16_PLAIN: return "16bit CD Quality";
                case Zalsabex.Broker.Api.KKBoxStreamFormat.AAC_320_PLAIN: return "320k";
                case Zalsabex.Broker.Api.KKBoxStreamFormat.NONE: return "NONE";
                default: throw new ArgumentException("quality");
            }
        }

        /// <summary>
        /// Keeps only ids whose sooid type is a KKBox track, playlist or album and drops the rest
        /// without error. Success is reported right after handing them to the backend, without
        /// waiting for the backend to finish.
        /// </summary>
        public void AddToLibrary(IList<long> objectids, ResultCallback cb_result)
        {
            SharedObject<Module, MediaThread>.Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                var sooids = objectids.Select(x => TinySooid.Get(x)).Where(x => x.Type == SooidType.KKBoxTrack || x.Type == SooidType.KKBoxPlaylist || x.Type == SooidType.KKBoxAlbum).ToList();
                _storagebackend.AddToLibrary(sooids);
                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        /// <summary>
        /// Keeps the target when the account allows it, else the first, best allowed format.
        /// Example: LOSSLESS for a non-hifi PREMIUM account becomes HIGH; any target with null
        /// token info becomes NONE.
        /// </summary>
        private static Zalsabex.KKBox.SoundQuality _clamp_desired_stream_format(Zalsabex.KKBox.SoundQuality target, Zalsabex.KKBox.TokenInfo tokeninfo)
        {
            var available_stream_formats = _get_available_stream_formats(tokeninfo);
            if (!available_stream_formats.Contains(target))
            {
                return available_stream_formats.FirstOrDefault();
            }
            return target;
        }

        /// <summary>
        /// Builds the allowed list best first: a kkbox-hifi subscription adds LOSSLESS and CD, a
        /// paid or trial status adds HIGH, and any other status adds NONE. Example: hifi and TRIAL
        /// give [LOSSLESS, CD, HIGH]; hifi with another status gives [LOSSLESS, CD, NONE].
        /// </summary>
        private static List<Zalsabex.KKBox.SoundQuality> _get_available_stream_formats(Zalsabex.KKBox.TokenInfo tokeninfo)
        {
            if (tokeninfo == null)
            {
                return new List<Zalsabex.KKBox.SoundQuality> { Zalsabex.KKBox.SoundQuality.NONE };
            }

            var aval = new List<Zalsabex.KKBox.SoundQuality>();

            if (tokeninfo.SubscriptionService.Contains("kkbox-hifi"))
            {
                aval.AddRange(new List<Zalsabex.KKBox.SoundQuality> { Zalsabex.KKBox.SoundQuality.LOSSLESS, Zalsabex.KKBox.SoundQuality.CD });
            }
            if (tokeninfo.AccountStatus == "TRIAL"
                || tokeninfo.AccountStatus == "PREMIUM"
                || tokeninfo.AccountStatus == "PR_ACCOUNT")
            {
                aval.AddRange(new List<Zalsabex.KKBox.SoundQuality> { Zalsabex.KKBox.SoundQuality.HIGH });
            }
            else
            {
                aval.AddRange(new List<Zalsabex.KKBox.SoundQuality> { Zalsabex.KKBox.SoundQuality.NONE });
            }

            return aval;
        }

        /// <summary>
        /// Checked on the calling side for a quick answer and again after posting, since the
        /// account can be cleared in between. A change is clamped to what the account allows,
        /// saved, announced and reported with the requested value; the client gets Success even if
        /// clamping picked another format. An unchanged value returns Success with nothing saved.
        /// </summary>
        public void SetDesiredStreamFormat(Zalsabex.Broker.Api.KKBoxStreamFormat target, ResultCallback cb_result)
        {
            if (_accountdata == null)
            {
                cb_result(Status.NotLoggedIn);
                return;
            }

            SharedObject<Module, MediaThread>.Post(clientcx =>
            {
                if (_accountdata == null)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                if (target != _desired_stream_format.ToApi())
                {
                    WriteBarrier();
                    Base.Log.WriteDebug($"Changing KKBOX preferred stream target from {_desired_stream_format} => {target}");

                    // Compared against the current value before clamping, so asking again for a
                    // format the account lacks clamps and saves again each time.
                    _desired_stream_format = _clamp_desired_stream_format(target.ToKKBox(), _accountdata.TokenInfo);
                    _SaveAccountData();
                    OnChanged();

                    Zalsabex.Analytics.EventManager.Instance.Report(
                        new Zalsabex.Analytics.Event
                        {
                            Type = $"core.kkbox.set_stream_quality",
                            Properties =
                            {
                                { "kkbox_region", _accountdata.TokenInfo?.Territory },
                                { "kkbox_account_type", _accountdata.TokenInfo?.AccountStatus },
                                { "kkbox_stream_quality", target.ToString().ToLowerInvariant() },
                            }
                        });
                    clientcx.Post(() => cb_result(Status.Success));
                }
                else
                {
                    clientcx.Post(() => cb_result(Status.Success));
                }
            });
        }

        /// <summary>
        /// No login check and no posting; callers handle both. From the returned streamables keyed
        /// by format, it takes the highest key at or below the desired format, else the highest key
        /// among allowed formats, else NotAvailable.
        /// </summary>
        internal void GetPlaybackUrlInternal(Sooid tracksooid, ResultCallback<string> cb_result)
        {
            _kkboxproxy.GetPlaybackUrls(tracksooid.StringData,
                        _state.BrokerId.ToString(),
                        (result) =>
                {
                    if (result.IsSuccess)
                    {
                        var offline_url = result.Value.Streamables
                                            .OrderByDescending(x => x.Key)
                                            .FirstOrDefault(x => x.Key <= _desired_stream_format).Value;

                        var stream_url = result.Value.Streamables
                                            .OrderByDescending(x => x.Key)
                                            .FirstOrDefault(x => _available_stream_formats.Contains(x.Key)).Value;

                        if (offline_url != null)
                        {
                            cb_result(offline_url);
                        }
                        else if (stream_url != null)
                        {
                            cb_result(stream_url);
                        }
                        else
                        {
                            cb_result(new Result<string>(Status.NotAvailable, "[kkbox] No streaming URL returned"));
                        }
                    }
                    else
                    {
                        // The status is passed through unchanged, which lets GetPlaybackUrl spot
                        // PlayingOnAnotherDevice.
                        cb_result(new Result<string>(result.Status, result.ErrorText));
                    }
                });
        }

        /// <summary>
        /// Posted and login-checked, then awaits GetPlaybackUrlInternal through a
        /// TaskCompletionSource. On PlayingOnAnotherDevice it authorizes this device and retries
        /// once, returning the retry's result whatever it is; other failures pass status and error
        /// text through.
        /// </summary>
        public void GetPlaybackUrl(long trackid, ResultCallback<string> cb_result)
        {
            SharedObject<Module, MediaThread>.Post(async clientcx =>
            {
                void returnNotLoggedIn() => clientcx.Post(() => cb_result(Status.NotLoggedIn));

                if (!IsLoggedIn)
                {
                    returnNotLoggedIn();
                    return;
                }

                var tracksooid = TinySooid.Get(trackid);
                var tcs = new TaskCompletionSource<Result<string>>();
                GetPlaybackUrlInternal(tracksooid, (result) => tcs.SetResult(result));
                var res = await tcs.Task;

                if (res.IsSuccess)
                {
                    clientcx.Post(() =>
                    {
                        cb_result(res.Value);
                    });
                }
                else if (res.Status == Zalsabex.KKBox.KKBoxStatus.PlayingOnAnotherDevice)
                {
                    // Authorizes the proxy's device id, the broker id that the URL request also
                    // sends, before asking for the URL once more.
                    _kkboxproxy.DeviceAuthorize(_kkboxproxy.DeviceId, async device_res =>
                    {
                        if (!device_res.IsSuccess)
                        {
                            clientcx.Post(() =>
                                cb_result(new Result<string>(device_res.Status, device_res.ErrorText)));
                            return;
                        }

                        var new_tcs = new TaskCompletionSource<Result<string>>();
                        GetPlaybackUrlInternal(tracksooid, (result) => new_tcs.SetResult(result));
                        var new_res = await new_tcs.Task;

                        if (new_res.IsSuccess)
                        {
                            clientcx.Post(() => cb_result(new_res.Value));
                        }
                        else
                        {
                            clientcx.Post(() => cb_result(new_res));
                        }
                    });
                }
                else
                {
                    clientcx.Post(() =>
                    {
                        cb_result(new Result<string>(res.Status, res.ErrorText));
                    });
                }
            });
        }
        #endregion

        #region Handle kkbox metadata

        #region track

        /// <summary>
        /// Synchronous lookup in the KKBox metadata context only: no network request and no login
        /// check.
        /// </summary>
        public bool TryGetExistingTrackLite(long mediaid, out Zalsabex.Broker.Api.TrackLite track)
        {
            return KKBoxContext.TryGetTrackLite(TinySooid.Get(mediaid), out track);
        }

        /// <summary>
        /// Resolves one track through the metadata layer with the library's content preferences,
        /// after the usual post and login check.
        /// </summary>
        public void GetTrackLite(long trackid, ResultCallback<Zalsabex.Broker.Api.TrackLite> cb_result)
        {
            SharedObject<Module, MediaThread>.Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                _state.Metadata.GetTrackLite(trackid, KKBoxContext,
                                                _state.Music.Library.LibraryApi.ContentPreferencesString,
                                                (result) =>
                {
                    clientcx.Post(() => cb_result(result));
                });
            });
        }

        /// <summary>
        /// No posting and no login check; wraps the metadata callback in a task.
        /// </summary>
        public Task<Result<IList<Zalsabex.Broker.Api.TrackLite>>> GetTrackLitesAsync(IEnumerable<long> trackids)
        {
            var tcs = new TaskCompletionSource<Result<IList<Zalsabex.Broker.Api.TrackLite>>>();
            _state.Metadata.GetTrackLites(trackids, KKBoxContext,
                                            _state.Music.Library.LibraryApi.ContentPreferencesString,
                                            (result) =>
            {
                tcs.SetResult(result);
            });
            return tcs.Task;
        }

        /// <summary>
        /// The lambda reads the access token and collection when TracksListRequest invokes it after
        /// its login check, not when this method is called.
        /// </summary>
        public void GetFavoriteTracks(
            int offset, int count,
            ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>> cb_result)
        {
            TracksListRequest(() => _roonkkboxproxy.FavoriteTracks(_accountdata.AccessToken, KKBoxContext.Collection, offset, count), cb_result);
        }

        /// <summary>
        /// Checks login before and after the await, so a logout while the request is out yields
        /// NotLoggedIn instead of results. On success the container becomes TrackLites with the
        /// service's offset and total; a failure is passed on as is.
        /// </summary>
        public void TracksListRequest(Func<Task<Result<Zalsabex.ServiceProxies.MetadataService2.TracksContainer>>> cb_gettrackstask,
                                      ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>> cb_result)
        {
            SharedObject<Module, MediaThread>.Post(async (clientcx) =>
            {
                void returnNotLoggedIn() => clientcx.Post(() => cb_result(Status.NotLoggedIn));

                if (!IsLoggedIn)
                {
                    returnNotLoggedIn();
                    return;
                }

                var result = await cb_gettrackstask();

                if (!IsLoggedIn)
                {
                    returnNotLoggedIn();
                    return;
                }

                if (result.IsSuccess)
                {
                    var ret = new Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>
                    {
                        Items = _state.Metadata.GetTrackLites(KKBoxContext, result.Value),
                        Offset = result.Value.offset,
                        TotalCount = result.Value.totalCount
                    };
                    clientcx.Post(() => cb_result(ret));
                }
                else
                {
                    clientcx.Post(() =>
                    {
                        cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>>(result));
                    });
                }
            });
        }

        // internal only. doesn't post to MediaThread.
        internal void GetTrackLitesInternalPartitioned(IEnumerable<long> trackids,
                                                       ResultCallback<IList<Zalsabex.Broker.Api.TrackLite>> cb_result)
        {
            // Requests Full translation for the ids; used by GetPlaylistTrackLites from within its
            // own posted work.
            _state.Metadata.GetTrackLitesInternalPartitioned(trackids, KKBoxContext, _state.Music.Library.LibraryApi.ContentPreferencesString,
                                                             Zalsabex.ServiceProxies.MetadataService2.TranslateMode.Full, cb_result);
        }

        #endregion

        #region album

        /// <summary>
        /// Same shape as TracksListRequest: login checked before and after the awaited request, and
        /// the container mapped to AlbumLites with the service's offset and total.
        /// </summary>
        public void AlbumsListRequest(Func<Task<Result<Zalsabex.ServiceProxies.MetadataService2.AlbumsContainer>>> cb_getalbumstask,
                                      ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
        {
            SharedObject<Module, MediaThread>.Post(async (clientcx) =>
            {
                void returnNotLoggedIn() => clientcx.Post(() => cb_result(Status.NotLoggedIn));

                if (!IsLoggedIn)
                {
                    returnNotLoggedIn();
                    return;
                }

                var result = await cb_getalbumstask();

                if (!IsLoggedIn)
                {
                    returnNotLoggedIn();
                    return;
                }

                if (result.IsSuccess)
                {
                    var ret = new Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>
                    {
                        Items = _state.Metadata.GetAlbumLites(KKBoxContext, result.Value),
                        Offset = result.Value.offset,
                        TotalCount = result.Value.totalCount
                    };
                    clientcx.Post(() => cb_result(ret));
                }
                else
                {
                    clientcx.Post(() =>
                    {
                        cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(result));
                    });
                }
            });
        }

        /// <summary>
        /// Like GetFavoriteTracks, the token and collection are read only when the request lambda
        /// runs after the login check.
        /// </summary>
        public void GetFavoriteAlbums(int offset, int count, ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
        {
            AlbumsListRequest(() => _roonkkboxproxy.FavoriteAlbums(_accountdata.AccessToken, KKBoxContext.Collection, offset, count), cb_result);
        }

        /// <summary>
        /// Posted and login-checked, then resolved by the metadata layer within the KKBox context.
        /// </summary>
        public void GetAlbumTrackLites(long albumid,
                                        ResultCallback<IList<Zalsabex.Broker.Api.TrackLite>> cb_result)
        {
            SharedObject<Module, MediaThread>.Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                _state.Metadata.GetAlbumTrackLites(albumid, KKBoxContext, (result) =>
                {
                    clientcx.Post(() => cb_result(result));
                });
            });
        }

        /// <summary>
        /// Goes through GetAlbumTrackLites, so the post and login check apply.
        /// </summary>
        public Task<Result<IList<Zalsabex.Broker.Api.TrackLite>>> GetAlbumTrackLitesAsync(long albumid)
        {
            var tcs = new TaskCompletionSource<Result<IList<Zalsabex.Broker.Api.TrackLite>>>();
            GetAlbumTrackLites(albumid, result =>
            {
                tcs.SetResult(result);
            });
            return tcs.Task;
        }


        #endregion

        #region playlist

        /// <summary>
        /// Tests the sooid as playlist, station, recommended seed, then radio, and the first match
        /// wins; anything else gets NotSupported. The inner call reports through its own context
        /// and the result is then forwarded to this caller's context.
        /// </summary>
        public void GetPlaylistAny(Sooid playlistsooid, ResultCallback<Zalsabex.Broker.Api.Playlist> cb_result)
        {
            SharedObject<Module, MediaThread>.Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                Base.Log.WriteDebug($"GetPlaylistAny is playlist={KKBoxUtils.IsPlaylist(playlistsooid)}, is station={KKBoxUtils.IsStation(playlistsooid)}, is radio={KKBoxUtils.IsRadio(playlistsooid)}, is recommended={KKBoxUtils.IsRecommendedSeed(playlistsooid)}");

                if (KKBoxUtils.IsPlaylist(playlistsooid))
                {
                    GetPlaylist(playlistsooid, result => {
                        clientcx.Post(() => cb_result(result));
                    });
                    return;
                }

                if (KKBoxUtils.IsStation(playlistsooid))
                {
                    GetStation(playlistsooid, result => {
                        clientcx.Post(() => cb_result(result));
                    });
                    return;
                }

                if (KKBoxUtils.IsRecommendedSeed(playlistsooid))
                {
                    GetSeedPlaylist(playlistsooid, result => {
                        clientcx.Post(() => cb_result(result));
                    });
                    return;
                }

                if (KKBoxUtils.IsRadio(playlistsooid))
                {
                    GetRadio(playlistsooid, result => {
                        clientcx.Post(() => cb_result(result));
                    });
                    return;
                }

                clientcx.Post(() => cb_result(Status.NotSupported));
                Base.Log.WriteWarning($"failed to GetPlaylistAny for {playlistsooid}");
            });
        }

        /// <summary>
        /// The sooid combines playlist id and category, so the same playlist fetched under two
        /// categories yields two wrappers. Artwork diagnostics are logged: a debug line with up to
        /// three usable URLs, a warning when images exist but none has a usable URL, and a warning
        /// when there are none. A cached wrapper is reloaded with the new data and returned;
        /// otherwise a new one is cached.
        /// </summary>
        internal KKBoxPlaylist GetOrCreatePlaylist(Zalsabex.KKBox.Playlist playlist, KKBoxPlaylist.PlaylistCategory category)
        {
            var kkplaylistsooid = KKBoxUtils.ToKKBoxPlaylistSooid(playlist.PlaylistId, category);

            // Copied into a list so that null Images becomes an empty list for the checks below.
            var rawImages = playlist.Images != null ? new List<Zalsabex.KKBox.Image>(playlist.Images) : new List<Zalsabex.KKBox.Image>();
            var usableImageUrls = rawImages
                .Where(img => img != null && !string.IsNullOrWhiteSpace(img.Url))
                .Select(img => img.Url)
                .ToList();

            if (_logger.IsDebugEnabled)
            {
                var sampleUrls = string.Join(", ", usableImageUrls.Take(3));
                _logger.WriteDebug($"ingest raw KKBOX playlistId={playlist.PlaylistId} category={category} rawImageCount={rawImages.Count} usableImageCount={usableImageUrls.Count} sampleUrls={sampleUrls}");
            }

            if (usableImageUrls.Count == 0 && rawImages.Count > 0)
            {
                _logger.WriteWarning($"ingest unusable-artwork KKBOX playlistId={playlist.PlaylistId} category={category} rawImageCount={rawImages.Count} firstRawUrl={rawImages[0]?.Url ?? "<null>"}");
            }
            else if (rawImages.Count == 0)
            {
                _logger.WriteWarning($"ingest missing-artwork KKBOX playlistId={playlist.PlaylistId} category={category} rawImageCount=0");
            }

            KKBoxPlaylist kkplaylist;
            if (_playlists.TryGetValue(kkplaylistsooid, out kkplaylist))
            {
                kkplaylist.Load(playlist);
                return kkplaylist;
            }

            kkplaylist = new KKBoxPlaylist(this, playlist, category);
            _playlists[kkplaylistsooid] = kkplaylist;

            return kkplaylist;
        }

        /// <summary>
        /// Delegates directly to the library backend, without posting or a login check.
        /// </summary>
        internal void CreateNewPlaylistMediaFile(Zalsabex.Broker.Api.PlaylistParameters parameters, ResultCallback<MediaFile> cb_result)
        {
            _storagebackend.CreateNewPlaylistMediaFile(parameters, cb_result);
        }

        /// <summary>
        /// Splits the sooid into category and playlist id; a malformed one gives NotFound. The
        /// playlist is fetched for the user's territory, and the category string is turned into the
        /// enum that keys the wrapper.
        /// </summary>
        public void GetPlaylist(Sooid playlistsooid, ResultCallback<Zalsabex.Broker.Api.Playlist> cb_result)
        {
            SharedObject<Module, MediaThread>.Post(clientcx =>
            {
                void returnNotLoggedIn() => clientcx.Post(() => cb_result(Status.NotLoggedIn));
                void returnNotFound() => clientcx.Post(() => cb_result(Status.NotFound));

                if (!IsLoggedIn)
                {
                    returnNotLoggedIn();
                    return;
                }

                string category, playlistid;
                if (!KKBoxUtils.TryGetKKBoxPlaylistParts(playlistsooid, out category, out playlistid))
                {
                    Base.Log.WriteWarning($"GetPlaylist received invalid KKBOX playlist id {playlistsooid}");
                    returnNotFound();
                    return;
                }

                Base.Log.WriteDebug($"GetPlaylist category: {category}, id: {playlistid}");
                _kkboxproxy.GetPlaylist(playlistid, category, Territory, (result) =>
                {
                    if (result.IsSuccess)
                    {
                        var ret = GetOrCreatePlaylist(result.Value, KKBoxPlaylist.StringToKKBoxPlaylistCategory(category));
                        clientcx.Post(() => cb_result(ret));
                    }
                    else
                    {
                        Base.Log.WriteWarning($"[0] failed to GetRadio for {playlistsooid}");
                        clientcx.Post(() =>
                            cb_result(new Result<Zalsabex.Broker.Api.Playlist>(result)));
                    }
                });
            });
        }

        /// <summary>
        /// No login check; Success is posted right after handing the delete to the backend.
        /// </summary>
        public void DeletePlaylist(Sooid playlistid, ResultCallback cb_result)
        {
            SharedObject<Module, MediaThread>.Post(clientcx =>
            {
                _storagebackend.DeletePlaylist(playlistid);
                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        /// <summary>
        /// Synchronous rename through the backend; the third argument is passed as null.
        /// </summary>
        public void UpdatePlaylistName(Sooid playlistid, string newname)
        {
            _storagebackend.UpdatePlaylist(playlistid, newname, null);
        }

        /// <summary>
        /// Turns zero-based indices into the backend's one-based ones and keeps their descending
        /// order. Example: [4, 2, 0] becomes [5, 3, 1].
        /// </summary>
        internal void RemoveItemsFromPlaylist(Sooid playlistid, IList<Sooid> existing_sooids, IList<int> indicestoremove_descending, ResultCallback cb_result)
        {
            _storagebackend.RemoveItemsFromPlaylist(playlistid, indicestoremove_descending.Select(x => x + 1).ToList(), cb_result);
        }

        /// <summary>
        /// Both positions shift by one for the backend; for example insertidx 0 and removeidx 3
        /// become 1 and 4.
        /// </summary>
        internal void MoveItemsInPlaylist(Sooid playlistid, IList<Sooid> existing_sooids, int insertidx, int removeidx, ResultCallback cb_result)
        {
            // plusoneswap
            _storagebackend.MoveItemsInPlaylist(playlistid, insertidx + 1, removeidx + 1, cb_result);
        }

        /// <summary>
        /// Example: inserting at the start, insertionpoint 0, is sent as position 1.
        /// </summary>
        internal void InsertItemsToPlaylist(Sooid playlistid, int insertionpoint, IList<Sooid> trackidstoinsert, ResultCallback cb_result)
        {
            // plusoneswap
            _storagebackend.InsertItemsToPlaylist(playlistid, insertionpoint + 1, trackidstoinsert, cb_result);
        }

        /// <summary>
        /// Fetches every track id of the playlist for the territory, converts them to KKBox track
        /// ids, and resolves them to TrackLites in partitions. With debug logging on, ids the
        /// metadata result lacks are logged; the resolved subset is returned either way.
        /// </summary>
        public void GetPlaylistTrackLites(Sooid playlistsooid, ResultCallback<IList<Zalsabex.Broker.Api.TrackLite>> cb_result)
        {
            SharedObject<Module, MediaThread>.Post(clientcx =>
            {
                void returnNotLoggedIn() => clientcx.Post(() => cb_result(Status.NotLoggedIn));
                void returnNotFound() => clientcx.Post(() => cb_result(Status.NotFound));

                if (!IsLoggedIn)
                {
                    returnNotLoggedIn();
                    return;
                }

                string category;
                string playlistid;
                if (!KKBoxUtils.TryGetKKBoxPlaylistParts(playlistsooid, out category, out playlistid))
                {
                    Base.Log.WriteWarning($"GetPlaylistTrackLites received invalid KKBOX playlist id {playlistsooid}");
                    returnNotFound();
                    return;
                }

                Proxy.GetAllPlaylistTracks(category, playlistid, _accountdata.TokenInfo.Territory, (result) =>
                {
                    if (result.IsSuccess)
                    {
                        var trackids = result.Value.Select(x => KKBoxUtils.ToKKBoxTrackId(x.TrackId));
                        GetTrackLitesInternalPartitioned(trackids, (result2) =>
                        {
                            if (result2.IsSuccess)
                            {
                                if (_logger.IsDebugEnabled)
                                {
                                    var available_ids = result2.Value.Select(x => TinySooid.Get(x.TrackId).StringData);
                                    var missing_ids = trackids.Select(x => TinySooid.Get(x).StringData).Except(available_ids);
                                    if (missing_ids.Any())
                                    {
                                        _logger.WriteDebug($"fetching playlist {playlistid} -- missing tracks: " + string.Join(", ", missing_ids));
                                    }
                                }

                                clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.TrackLite>>(result2.Value)));
                            }
                            else
                            {
                                clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.TrackLite>>(result2)));
                            }
                        });
                    }
                    else
                    {
                        clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.TrackLite>>(result)));
                    }
                });
            });
        }

        /// <summary>
        /// Goes through GetPlaylistTrackLites, so the post and login check apply.
        /// </summary>
        public Task<Result<IList<Zalsabex.Broker.Api.TrackLite>>> GetPlaylistTrackLitesAsync(Sooid playlistsooid)
        {
            var tcs = new TaskCompletionSource<Result<IList<Zalsabex.Broker.Api.TrackLite>>>();
            GetPlaylistTrackLites(playlistsooid, result =>
            {
                tcs.SetResult(result);
            });
            return tcs.Task;
        }

        /// <summary>
        /// Collected playlists are wrapped with the NewHits category, so they share sooids and
        /// cached wrappers with new-hits playlists of the same id.
        /// </summary>
        public void GetCollectedPlaylists(int offset, int count, ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            SharedObject<Module, MediaThread>.Post(clientcx =>
            {
                void returnNotLoggedIn() => clientcx.Post(() => cb_result(Status.NotLoggedIn));

                if (!IsLoggedIn)
                {
                    returnNotLoggedIn();
                    return;
                }

                _kkboxproxy.GetCurrentUserCollectedPlaylists(_accountdata.TokenInfo.Territory, offset, count, result =>
                {
                    if (result.IsSuccess)
                    {
                        var ret = new Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>
                        {
                            Items = result.Value.Items.Select(x => GetOrCreatePlaylist(x, KKBoxPlaylist.PlaylistCategory.NewHits)).ToList<Zalsabex.Broker.Api.Playlist>(),
                            Offset = result.Value.Offset,
                            TotalCount = result.Value.TotalCount
                        };
                        clientcx.Post(() => cb_result(ret));
                    }
                    else
                    {
                        clientcx.Post(() =>
                        {
                            cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result));
                        });
                    }
                });
            });
        }

        /// <summary>
        /// One page of new-hits playlists for the territory, with the service's offset and total.
        /// </summary>
        public void GetNewHitsPlaylists(int offset, int count, ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            SharedObject<Module, MediaThread>.Post(clientcx =>
            {
                void returnNotLoggedIn() => clientcx.Post(() => cb_result(Status.NotLoggedIn));

                if (!IsLoggedIn)
                {
                    returnNotLoggedIn();
                    return;
                }

                _kkboxproxy.GetNewHitsPlaylists(_accountdata.TokenInfo.Territory, offset, count, result =>
                {
                    if (result.IsSuccess)
                    {
                        var ret = new Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>
                        {
                            Items = result.Value.Items.Select(x => GetOrCreatePlaylist(x, KKBoxPlaylist.PlaylistCategory.NewHits)).ToList<Zalsabex.Broker.Api.Playlist>(),
                            Offset = result.Value.Offset,
                            TotalCount = result.Value.TotalCount
                        };
                        clientcx.Post(() => cb_result(ret));
                    }
                    else
                    {
                        clientcx.Post(() =>
                        {
                            cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result));
                        });
                    }
                });
            });
        }

        /// <summary>
        /// One page of featured playlists, wrapped with the Featured category.
        /// </summary>
        public void GetFeaturedPlaylists(int offset, int count, ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            SharedObject<Module, MediaThread>.Post(clientcx =>
            {
                void returnNotLoggedIn() => clientcx.Post(() => cb_result(Status.NotLoggedIn));

                if (!IsLoggedIn)
                {
                    returnNotLoggedIn();
                    return;
                }

                _kkboxproxy.GetFeaturedPlaylists(_accountdata.TokenInfo.Territory, offset, count, result =>
                {
                    if (result.IsSuccess)
                    {
                        var ret = new Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>
                        {
                            Items = result.Value.Items.Select(x => GetOrCreatePlaylist(x, KKBoxPlaylist.PlaylistCategory.Featured)).ToList<Zalsabex.Broker.Api.Playlist>(),
                            Offset = result.Value.Offset,
                            TotalCount = result.Value.TotalCount
                        };
                        clientcx.Post(() => cb_result(ret));
                    }
                    else
                    {
                        clientcx.Post(() =>
                        {
                            cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result));
                        });
                    }
                });
            });
        }

        /// <summary>
        /// Sorting by title applies only within the returned page; offset and total come from the
        /// service unchanged.
        /// </summary>
        public void GetSessionPlaylists(int offset, int count, ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            SharedObject<Module, MediaThread>.Post(clientcx =>
            {
                void returnNotLoggedIn() => clientcx.Post(() => cb_result(Status.NotLoggedIn));

                if (!IsLoggedIn)
                {
                    returnNotLoggedIn();
                    return;
                }

                _kkboxproxy.GetSessionPlaylists(_accountdata.TokenInfo.Territory, offset, count, result =>
                {
                    if (result.IsSuccess)
                    {
                        var ret = new Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>
                        {
                            Items = result.Value.Items.OrderBy(x => x.Title).Select(x => GetOrCreatePlaylist(x, KKBoxPlaylist.PlaylistCategory.Session)).ToList<Zalsabex.Broker.Api.Playlist>(),
                            Offset = result.Value.Offset,
                            TotalCount = result.Value.TotalCount
                        };
                        clientcx.Post(() => cb_result(ret));
                    }
                    else
                    {
                        clientcx.Post(() =>
                        {
                            cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result));
                        });
                    }
                });
            });
        }

        #endregion

        #region radio

        /// <summary>
        /// Handles only the "Radio" category and fetches it as a radio category wrapper. Any
        /// failure is reported as NotFound; other categories are only logged and cb_result is not
        /// called.
        /// </summary>
        public void GetRadio(Sooid playlistsooid, ResultCallback<Zalsabex.Broker.Api.Playlist> cb_result)
        {
            SharedObject<Module, MediaThread>.Post(clientcx =>
            {
                void returnNotLoggedIn() => clientcx.Post(() => cb_result(Status.NotLoggedIn));
                void returnNotFound() => clientcx.Post(() => cb_result(Status.NotFound));

                if (!IsLoggedIn)
                {
                    returnNotLoggedIn();
                    return;
                }

                var category = KKBoxUtils.ToKKBoxPlaylistCategory(playlistsooid);
                var id = KKBoxUtils.ToKKBoxPlaylistId(playlistsooid);
                Base.Log.WriteDebug($"GetRadio category: {category}, id: {id}");

                if (category == "Radio")
                {
                    _kkboxproxy.GetRadioCategory(id, Territory, null, null, (result) =>
                    {
                        if (result.IsSuccess)
                        {
                            var ret = GetOrCreateRadioCategory(result.Value, KKBoxPlaylist.PlaylistCategory.Radio);
                            clientcx.Post(() =>
                                cb_result(new Result<Zalsabex.Broker.Api.Playlist>(ret)));
                        }
                        else
                        {
                            Base.Log.WriteWarning($"[0] failed to GetRadio for {playlistsooid}");
                            returnNotFound();
                        }
                    });
                }
                else
                {
                    Base.Log.WriteWarning($"[1] failed to GetStation for {playlistsooid}");
                }
            });
        }

        /// <summary>
        /// Radio categories use the station-style sooid built from category id and playlist
        /// category; a cached wrapper is reloaded, otherwise a new one is cached.
        /// </summary>
        internal KKBoxPlaylist GetOrCreateRadioCategory(Zalsabex.KKBox.Category radio_category, KKBoxPlaylist.PlaylistCategory playlist_category)
        {
            var kkstationsooid = KKBoxUtils.ToKKBoxStationSooid(radio_category.CategoryId, playlist_category);

            KKBoxRadioCategory kkstation;
            if (_radio_categories.TryGetValue(kkstationsooid, out kkstation))
            {
                kkstation.Load(radio_category);
                return kkstation;
            }

            return _radio_categories[kkstationsooid] = new KKBoxRadioCategory(this, radio_category, playlist_category);
        }

        /// <summary>
        /// One page of radio categories for the territory, each wrapped with the Radio category.
        /// </summary>
        public void GetRadioCategories(int offset, int count, ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            SharedObject<Module, MediaThread>.Post(clientcx =>
            {
                void returnNotLoggedIn() => clientcx.Post(() => cb_result(Status.NotLoggedIn));

                if (!IsLoggedIn)
                {
                    returnNotLoggedIn();
                    return;
                }

                _kkboxproxy.GetRadioCategories(_accountdata.TokenInfo.Territory, offset, count, result =>
                {
                    if (result.IsSuccess)
                    {
                        var ret = new Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>
                        {
                            Items = result.Value.Items.Select(x => GetOrCreateRadioCategory(x, KKBoxPlaylist.PlaylistCategory.Radio)).ToList<Zalsabex.Broker.Api.Playlist>(),
                            Offset = result.Value.Offset,
                            TotalCount = result.Value.TotalCount
                        };
                        clientcx.Post(() => cb_result(ret));
                    }
                    else
                    {
                        clientcx.Post(() =>
                        {
                            cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result));
                        });
                    }
                });
            });
        }

        #endregion

        #region seed

        /// <summary>
        /// Parses the sooid like GetPlaylist and handles only the "Seed" category by fetching the
        /// seed track. Any failure is reported as NotFound; other categories are only logged and
        /// cb_result is not called.
        /// </summary>
        public void GetSeedPlaylist(Sooid playlistsooid, ResultCallback<Zalsabex.Broker.Api.Playlist> cb_result)
        {
            SharedObject<Module, MediaThread>.Post(clientcx =>
            {
                void returnNotLoggedIn() => clientcx.Post(() => cb_result(Status.NotLoggedIn));
                void returnNotFound() => clientcx.Post(() => cb_result(Status.NotFound));

                if (!IsLoggedIn)
                {
                    returnNotLoggedIn();
                    return;
                }

                string category;
                string id;
                if (!KKBoxUtils.TryGetKKBoxPlaylistParts(playlistsooid, out category, out id))
                {
                    Base.Log.WriteWarning($"GetSeedPlaylist received invalid KKBOX playlist id {playlistsooid}");
                    returnNotFound();
                    return;
                }
                Base.Log.WriteDebug($"GetSeedPlaylist category: {category}, id: {id}");

                if (category == "Seed")
                {
                    _kkboxproxy.GetSeedTrack(null, id, _accountdata.TokenInfo.Territory, null, null, (result) =>
                    {
                        if (result.IsSuccess)
                        {
                            var ret = GetOrCreateSeedPlaylist(result.Value, KKBoxPlaylist.PlaylistCategory.Seed);
                            clientcx.Post(() => cb_result(ret));
                        }
                        else
                        {
                            Base.Log.WriteWarning($"[0] failed to GetSeedPlaylist for {playlistsooid}");
                            returnNotFound();
                        }
                    }, null);
                }
                else
                {
                    Base.Log.WriteWarning($"[1] failed to GetSeedPlaylist for {playlistsooid}");
                }
            });
        }

        /// <summary>
        /// One page of recommended seed tracks for the territory, each wrapped as a Seed playlist.
        /// </summary>
        public void GetRecommendedSeeds(int offset, int count, ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            SharedObject<Module, MediaThread>.Post(clientcx =>
            {
                void returnNotLoggedIn() => clientcx.Post(() => cb_result(Status.NotLoggedIn));

                if (!IsLoggedIn)
                {
                    returnNotLoggedIn();
                    return;
                }

                _kkboxproxy.GetRecommendedSeedTracks(null, _accountdata.TokenInfo.Territory, offset, count, result =>
                {
                    if (result.IsSuccess)
                    {
                        var ret = new Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>
                        {
                            Items = result.Value.Items.Select(x => GetOrCreateSeedPlaylist(x, KKBoxPlaylist.PlaylistCategory.Seed)).ToList<Zalsabex.Broker.Api.Playlist>(),
                            Offset = result.Value.Offset,
                            TotalCount = result.Value.TotalCount
                        };
                        clientcx.Post(() => cb_result(ret));
                    }
                    else
                    {
                        clientcx.Post(() =>
                        {
                            cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result));
                        });
                    }
                }, null);
            });
        }

        /// <summary>
        /// Keyed by the seed track's id with the playlist category. Artwork is requested through
        /// GetImageForSeed from the first recommended track, and the wrapper is built or reloaded
        /// with the images value current at that point, which starts as the shared empty list.
        /// </summary>
        internal KKBoxPlaylist GetOrCreateSeedPlaylist(Zalsabex.KKBox.Track seed_track, KKBoxPlaylist.PlaylistCategory playlist_category)
        {
            var kkseedsooid = KKBoxUtils.ToKKBoxPlaylistSooid(seed_track.TrackId, playlist_category);

            Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image> images = Api.EmptyDataList<Zalsabex.Broker.Api.Image>.Instance;
            GetImageForSeed(seed_track.TrackId, result =>
            {
                images = result.Value;
            });

            KKBoxSeedPlaylist kkseed;
            if (_recommended_seeds.TryGetValue(kkseedsooid, out kkseed))
            {
                kkseed.Load(seed_track, images);
                return kkseed;
            }

            return _recommended_seeds[kkseedsooid] = new KKBoxSeedPlaylist(this, seed_track, images, playlist_category);
        }

        #endregion

        #region station

        /// <summary>
        /// Parses the sooid, then fetches a genre or mood station by category; a failure passes the
        /// underlying result through. Any other category is only logged and cb_result is not
        /// called.
        /// </summary>
        public void GetStation(Sooid playlistsooid, ResultCallback<Zalsabex.Broker.Api.Playlist> cb_result)
        {
            SharedObject<Module, MediaThread>.Post(clientcx =>
            {
                void returnNotLoggedIn() => clientcx.Post(() => cb_result(Status.NotLoggedIn));
                void returnNotFound() => clientcx.Post(() => cb_result(Status.NotFound));

                if (!IsLoggedIn)
                {
                    returnNotLoggedIn();
                    return;
                }

                string category;
                string id;
                if (!KKBoxUtils.TryGetKKBoxPlaylistParts(playlistsooid, out category, out id))
                {
                    Base.Log.WriteWarning($"GetStation received invalid KKBOX station id {playlistsooid}");
                    returnNotFound();
                    return;
                }
                Base.Log.WriteDebug($"GetStation category: {category}, id: {id}");

                if (category == "Genre")
                {
                    _kkboxproxy.GetGenreStation(id, Territory, (result) =>
                    {
                        if (result.IsSuccess)
                        {
                            var ret = GetOrCreateStation(result.Value, KKBoxPlaylist.PlaylistCategory.Genre);
                            clientcx.Post(() =>
                                cb_result(new Result<Zalsabex.Broker.Api.Playlist>(ret)));
                        }
                        else
                        {
                            Base.Log.WriteWarning($"[0] failed to GetStation for {playlistsooid}");
                            clientcx.Post(() =>
                                cb_result(new Result<Zalsabex.Broker.Api.Playlist>(result)));
                        }
                    });
                }
                else if (category == "Mood")
                {
                    _kkboxproxy.GetMoodStation(id, Territory, (result) =>
                    {
                        if (result.IsSuccess)
                        {
                            var ret = GetOrCreateStation(result.Value, KKBoxPlaylist.PlaylistCategory.Mood);
                            clientcx.Post(() =>
                                cb_result(new Result<Zalsabex.Broker.Api.Playlist>(ret)));
                        }
                        else
                        {
                            Base.Log.WriteWarning($"[1] failed to GetStation for {playlistsooid}");
                            clientcx.Post(() =>
                                cb_result(new Result<Zalsabex.Broker.Api.Playlist>(result)));
                        }
                    });
                }
                else
                {
                    Base.Log.WriteWarning($"[2] failed to GetStation for {playlistsooid}");
                }
            });
        }

        /// <summary>
        /// The sooid combines station id and category; a cached wrapper is reloaded with the new
        /// station data, otherwise a new one is cached.
        /// </summary>
        internal KKBoxPlaylist GetOrCreateStation(Zalsabex.KKBox.Station station, KKBoxPlaylist.PlaylistCategory category)
        {
            var kkstationsooid = KKBoxUtils.ToKKBoxStationSooid(station.StationId, category);

            KKBoxStation kkstation;
            if (_stations.TryGetValue(kkstationsooid, out kkstation))
            {
                kkstation.Load(station);
                return kkstation;
            }

            return _stations[kkstationsooid] = new KKBoxStation(this, station, category);
        }

        /// <summary>
        /// Drops null entries and blank URLs. With two or more usable images it skips the first and
        /// takes the next; with one it uses that one. Example: [large, medium, small] gives medium.
        /// Null or empty input gives the shared empty list.
        /// </summary>
        private static Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image> BuildAlbumImageDataList(IEnumerable<Zalsabex.KKBox.Image> albumImages)
        {
            // Filter out null entries and entries with whitespace-only URLs before taking our first usable URL.
            var usableImages = albumImages?.Where(img => img != null && !string.IsNullOrWhiteSpace(img.Url))?.ToList();
            if (usableImages == null || usableImages.Count == 0)
            {
                return Api.EmptyDataList<Zalsabex.Broker.Api.Image>.Instance;
            }

            // Prefer a smaller tile image when KKBOX gives us a medium/small option.
            var orderedImages = usableImages.Skip(1).ToList();
            if (orderedImages.Count == 0)
            {
                orderedImages = usableImages;
            }

            return orderedImages
                    .Take(1)
                    .Select(img => ImageCollection.GetApiImageFromUrl(img.Url))
                    .ToDataList();
        }

        /// <summary>
        /// Requests one track (offset 0, count 1) of the station and uses its album art. Genre uses
        /// the genre endpoint and every other category the mood endpoint. Errors and empty pages
        /// give an empty list as a success result, so cb receives a success in every case.
        /// </summary>
        internal void GetImageForStation(string stationid, KKBoxPlaylist.PlaylistCategory category, ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>> cb)
        {
            if (category == KKBoxPlaylist.PlaylistCategory.Genre)
            {
                // KKBOX's genre-station metadata can omit usable artwork. The first track's album art is the
                // closest stable thumbnail for the station tile.
                Proxy.GetGenreStationTracks(null, stationid, Territory, 0, 1, (result) => {
                    if (result.IsSuccess)
                    {
                        if (result.Value.Items.Count > 0)
                        {
                            var albumImages = result.Value.Items.FirstOrDefault()?.Album?.Images;
                            var imageList = BuildAlbumImageDataList(albumImages);
                            cb(new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>>(imageList));
                        }
                        else
                        {
                            cb(new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>>((Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>) Api.EmptyDataList<Zalsabex.Broker.Api.Image>.Instance));
                        }
                    }
                    else
                    {
                        // There's no point in returning an error here since this is a BG operation
                        cb(new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>>((Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>) Api.EmptyDataList<Zalsabex.Broker.Api.Image>.Instance));
                    }
                });
            }
            else
            {
                Proxy.GetMoodStationTracks(null, stationid, Territory, 0, 1, (result) =>
                {
                    if (result.IsSuccess)
                    {
                        if (result.Value.Items.Count > 0)
                        {
                            var albumImages = result.Value.Items.FirstOrDefault()?.Album?.Images;
                            var imageList = BuildAlbumImageDataList(albumImages);
                            cb(new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>>(imageList));
                        }
                        else
                        {
                            cb(new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>>((Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>) Api.EmptyDataList<Zalsabex.Broker.Api.Image>.Instance));
                        }
                    }
                    else
                    {
                        // There's no point in returning an error here since this is a BG operation
                        cb(new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>>((Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>) Api.EmptyDataList<Zalsabex.Broker.Api.Image>.Instance));
                    }
                });
            }
        }

        /// <summary>
        /// Same one-track approach for a radio category; errors and empty pages give an empty image
        /// list as a success result.
        /// </summary>
        internal void GetImageForCategory(string categoryid, ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>> cb)
        {
            // KKBOX category metadata can omit usable artwork. The first track's album art is the closest
            // stable thumbnail for the radio category tile.
            Proxy.GetRadioCategoryTracks(null, categoryid, Territory, 0, 1, (result) =>
            {
                if (result.IsSuccess)
                {
                    if (result.Value.Items.Count > 0)
                    {
                        var albumImages = result.Value.Items.FirstOrDefault()?.Album?.Images;
                        var imageList = BuildAlbumImageDataList(albumImages);
                        cb(new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>>(imageList));
                    }
                    else
                    {
                        cb(new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>>((Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>) Api.EmptyDataList<Zalsabex.Broker.Api.Image>.Instance));
                    }
                }
                else
                {
                    // There's no point in returning an error here since this is a BG operation
                    cb(new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>>((Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>) Api.EmptyDataList<Zalsabex.Broker.Api.Image>.Instance));
                }
            });
        }

        /// <summary>
        /// Uses the first track recommended from the seed; errors and empty pages give an empty
        /// image list as a success result.
        /// </summary>
        internal void GetImageForSeed(string seedid, ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>> cb)
        {
            Proxy.GetRecommendedTracksFromSeed(null, seedid, Territory, 0, 1, (result) =>
            {
                if (result.IsSuccess)
                {
                    if (result.Value.Items.Count > 0)
                    {
                        var albumImages = result.Value.Items.FirstOrDefault()?.Album?.Images;
                        var imageList = BuildAlbumImageDataList(albumImages);
                        cb(new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>>(imageList));
                    }
                    else
                    {
                        cb(new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>>((Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>) Api.EmptyDataList<Zalsabex.Broker.Api.Image>.Instance));
                    }
                }
                else
                {
                    // There's no point in returning an error here since this is a BG operation
                    cb(new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>>((Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>) Api.EmptyDataList<Zalsabex.Broker.Api.Image>.Instance));
                }
            }, null);
        }

        /// <summary>
        /// Genre stations are shuffled by a fresh Guid per item, so their order within the page
        /// changes on every request; offset and total come from the service.
        /// </summary>
        public void GetGenres(int offset, int count, ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            SharedObject<Module, MediaThread>.Post(clientcx =>
            {
                void returnNotLoggedIn() => clientcx.Post(() => cb_result(Status.NotLoggedIn));

                if (!IsLoggedIn)
                {
                    returnNotLoggedIn();
                    return;
                }

                _kkboxproxy.GetGenreStations(_accountdata.TokenInfo.Territory, offset, count, result =>
                {
                    if (result.IsSuccess)
                    {
                        var ret = new Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>
                        {
                            Items = result.Value.Items.OrderBy(_ => Guid.NewGuid()).Select(x => GetOrCreateStation(x, KKBoxPlaylist.PlaylistCategory.Genre)).ToList<Zalsabex.Broker.Api.Playlist>(),
                            Offset = result.Value.Offset,
                            TotalCount = result.Value.TotalCount
                        };
                        clientcx.Post(() => cb_result(ret));
                    }
                    else
                    {
                        clientcx.Post(() =>
                        {
                            cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result));
                        });
                    }
                });
            });
        }

        /// <summary>
        /// Mood stations are sorted by name within the returned page only.
        /// </summary>
        public void GetMoods(int offset, int count, ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            SharedObject<Module, MediaThread>.Post(clientcx =>
            {
                void returnNotLoggedIn() => clientcx.Post(() => cb_result(Status.NotLoggedIn));

                if (!IsLoggedIn)
                {
                    returnNotLoggedIn();
                    return;
                }

                _kkboxproxy.GetMoodStations(_accountdata.TokenInfo.Territory, offset, count, result =>
                {
                    if (result.IsSuccess)
                    {
                        var ret = new Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>
                        {
                            Items = result.Value.Items.OrderBy(x => x.Name).Select(x => GetOrCreateStation(x, KKBoxPlaylist.PlaylistCategory.Mood)).ToList<Zalsabex.Broker.Api.Playlist>(),
                            Offset = result.Value.Offset,
                            TotalCount = result.Value.TotalCount
                        };
                        clientcx.Post(() => cb_result(ret));
                    }
                    else
                    {
                        clientcx.Post(() =>
                        {
                            cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result));
                        });
                    }
                });
            });
        }

        #endregion

        #endregion

    }
}
