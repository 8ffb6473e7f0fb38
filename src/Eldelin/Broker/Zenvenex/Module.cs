/*
 * Manages the module's single streaming-service account: restoring it from an encrypted registry
 * entry, signing in through a polled OAuth transaction, keeping tokens fresh on a timer and on
 * network changes, and fetching the subscription that decides which stream formats are offered.
 * Every state change goes through _TransitionStatus, which clears cached data for the new status,
 * stores it, rebuilds the location and push data, raises Changed, saves the account and refreshes
 * the mobile credentials. Public entry points queue their work with Post, so shared fields are
 * mostly touched on the module's processing context, and results go back to the caller's context.
 * Init must run before other calls, because its first call runs FirstInit, which creates the
 * registry entry and proxies used everywhere else.
 */
namespace Eldelin.Broker.Zenvenex
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Base;
    using Zalsabex.Analytics;
    using Zalsabex;
    using Zalsabex.Zenvenex;
    using Zalsabex.ServiceProxies.OauthcbService;
    using Eldelin.Broker.Api;
    using Eldelin.Concurrency;
    using Zalsabex.JSONExtensions;

#pragma warning disable 169, 414, 612, 1591, 219, 693, 414
    using _Zenvenex        = Eldelin.Broker.Api.Zenvenex;
#pragma warning restore 169, 414, 612, 1591, 219, 693, 414

    using Debug              = Eldelin.Debug;
    using Event              = Zalsabex.Analytics.Event;
    using Logger             = Eldelin.Diagnostics.Logger;


    public partial class Module : SharedRequestProcessor<Module, MediaThread>, _Zenvenex, IZenvenexTokenRefreshHelper
    {
        internal readonly State _state;
        /// <summary>
        /// Nullable so that the first _UpdateLocation call always counts as a change, since null
        /// never equals true or false.
        /// </summary>
        Nullable<bool> _last_isloggedin;
        bool _firstinit = true;
        private List<ResultCallback<string>> _refresh_token_result_cbs = new List<ResultCallback<string>>();
        /// <summary>
        /// Starts at NoAccountConfigured, so a transition to that same status on a first Init
        /// returns early in _TransitionStatus and has no side effects.
        /// </summary>
        private _LoginStatus _loginstatus = _LoginStatus.NoAccountConfigured;
        private Zalsabex.Zenvenex.Proxy _zenvenex_proxy;
        private Database _currentdb;
        private Zalsabex.ServiceProxies.OauthcbService.Proxy _roonoauthproxy;
        private OauthTransactionFinisher? _transaction_finisher;
        private string? _oauth_transaction_id;
        private int _oauth_start_seq;
        private bool _stoppolling;
        private System.Threading.CancellationTokenSource? _poll_oauth_ctok;
        private System.Threading.Timer? _refresh_timer;
        private AccountData? _accountdata;
        private EldelinRegistry _reg_account;
        private Subscription? _cached_subscription;
        private readonly Dictionary<Sooid, TelemetryEvent> _telemetry_events = new Dictionary<Sooid, TelemetryEvent>();

        /// <summary>
        /// Preferred format; it is clamped against the subscription before use, so without a
        /// high-quality plan it falls back to AAC.
        /// </summary>
        private ZenvenexStreamFormat _desired_stream_format = ZenvenexStreamFormat.FLAC16_44;
        /// <summary>
        /// AAC alone until a subscription is loaded; AAC is in the list in every case.
        /// </summary>
        private List<ZenvenexStreamFormat> _available_stream_formats = new List<ZenvenexStreamFormat> { ZenvenexStreamFormat.AAC };

        /// <summary>
        /// Builds the offered formats from the plan, with FLAC16_44 placed first when the service
        /// level is "HighQuality" or IsHighQuality is set. For example, a null subscription gives
        /// [AAC], and a plan with ServiceLevel "HighQuality" gives [FLAC16_44, AAC].
        /// </summary>
        private static List<ZenvenexStreamFormat> _get_available_stream_formats(Subscription? subscription)
        {
            var formats = new List<ZenvenexStreamFormat> { ZenvenexStreamFormat.AAC };

            var plan = subscription?.Plan;
            var serviceLevel = plan?.ServiceLevel;
            var isHighQuality = plan?.IsHighQuality ?? false;

            Log.WriteInfo(" Determining formats - Service Level: {0}, IsHighQuality: {1}, Plan: {2}",
                serviceLevel ?? "Unknown", isHighQuality, plan?.PlanId ?? plan?.Id ?? "Unknown");

            // Check for High Quality/FLAC support
            if (serviceLevel == "HighQuality" || isHighQuality)
            {
                // Inserted at index 0 so that First() in the clamp and in the mobile credentials
                // picks the best quality.
                formats.Insert(0, ZenvenexStreamFormat.FLAC16_44);
                Log.WriteInfo(" Adding FLAC format for HighQuality account");
            }

            Log.WriteInfo(" Available formats: {0}", string.Join(", ", formats));
            return formats;
        }

        /// <summary>
        /// Keeps the target if the subscription allows it and otherwise returns the first offered
        /// format. For example, FLAC16_44 with a null subscription becomes AAC; the list is never
        /// empty, so First() cannot throw.
        /// </summary>
        private static ZenvenexStreamFormat _clamp_desired_stream_format(ZenvenexStreamFormat target, Subscription? subscription)
        {
            var formats = _get_available_stream_formats(subscription);
            return formats.Contains(target) ? target : formats.First();
        }

        /// <summary>
        /// Recomputes both format fields from the cached subscription, keeping the current
        /// preference when it is still allowed.
        /// </summary>
        private void _UpdateAvailableFormats()
        {
            _available_stream_formats = _get_available_stream_formats(_cached_subscription);
            _desired_stream_format = _clamp_desired_stream_format(_desired_stream_format, _cached_subscription);
        }
        public event Action<_Zenvenex> Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }

        internal Module(State state)
        {
            _state = state;
            _state.LoadStatus.RegisterMediaModule("zenvenex");
        }
        /// <summary>
        /// Publishes the service location each call, and when the online state differs from the
        /// last one seen, also switches the metadata collection, re-adds the location and pushes
        /// fresh mobile credentials.
        /// </summary>
        void _UpdateLocation()
        {
            bool online = IsLoggedIn;
            _state.Locations.AddOrUpdateBasicLocation(new BasicLocationData()
            {
                LocationId = Locations.Zenvenex,
                Name       = "Zenvenex",
                IsOnline   = online,
                Type       = LocationType.Service,
            });

            if (online != _last_isloggedin)
            {
                // NOTE: This is where a collection is set to enable album lookups in the
                // service rather than collection rights
                _state.Metadata.ZenvenexContext.SetCollection((online) ? "zenvenex-ww" : null);

                Log.WriteInfo(" update zenvenex location {0} => {1}", _last_isloggedin, online);

                _state.Locations.AddOrUpdateBasicLocation(_GetLocation(online));
                // Recorded only after the updates above, so a repeated call with the same state
                // skips them.
                _last_isloggedin = online;
                
                // Update Zalsabex Mobile credentials when login status changes
                UpdateZalsabexMobileCredentials();
            }
        }
        BasicLocationData _GetLocation(bool isonline)
        {
            BasicLocationData locdata = new BasicLocationData()
            {
                LocationId = Locations.Zenvenex,
                Name       = "Zenvenex",
                IsOnline   = isonline,
                Type       = LocationType.Service,
            };
            return locdata;
        }
        /// <summary>
        /// Rebuilds the device push data before raising Changed, so handlers that read device info
        /// see the current account.
        /// </summary>
        internal void OnChanged()
        {
            Log.WriteInfo(" OnChanged() called, firing ChangedEvent");
            _UpdatePushData();
            FireEvent(ChangedEvent, h => h((_Zenvenex)this));
        }
        void _UpdatePushData()
        {
            // Left empty when logged out, so the "zenvenex" entry is replaced with no user fields
            // at all.
            JDictionary jd = new JDictionary();
            if (IsLoggedIn)
            {
                jd["username"] = Username;
                jd["user_id"] = UserId;
                jd["subscription_type"] = SubscriptionType;
                jd["has_valid_subscription"] = HasValidSubscription;
            }
            DeviceMap.Instance.ChangeMyInfo("zenvenex", jd);
        }

        /// <summary>
        /// Reachability events may arrive on another thread, so the check and the refresh are
        /// queued with Post. Refresh runs only when an enabled account exists, and its result is
        /// discarded.
        /// </summary>
        private void ev_networkchanged(NetworkReachability reachability)
        {
            Post(() =>
            {
                if (_accountdata != null && !_accountdata.IsDisabled)
                {
                    Debug.WriteDebug(" network reachability changed. refreshing token");
                    ResultCallback<string> cb_result = (_) => {};
                    _RefreshToken(true, cb_result);
                }
            });
        }

        /// <summary>
        /// Does nothing without a mobile component. When logged in, it sends the token, identity
        /// and subscription details; otherwise it sends null to clear them.
        /// </summary>
        private void UpdateZalsabexMobileCredentials()
        {
            if (_state.Mobile != null)
            {
                if (IsLoggedIn)
                {
                    var credentials = new JDictionary();
                    credentials["access_token"] = _accountdata?.AccessToken;
                    credentials["username"] = _accountdata?.Username;
                    credentials["subscription_type"] = _cached_subscription?.Status;
                    credentials["has_valid_subscription"] = _cached_subscription?.IsContentAccessible ?? false;
                    // Best offered format, upper-cased: FLAC16_44 for a high-quality plan,
                    // otherwise AAC.
                    credentials["maxSoundQuality"] = _available_stream_formats.First().ToString().ToUpperInvariant();
                    credentials["nn_userID"] = _accountdata?.UserId;
                    credentials["subscriptionID"] = _cached_subscription?.LegacySubscriptionId;
                    credentials["subCostplanIDAccessList"] = _cached_subscription?.PlanId;
                    credentials["startDateStamp"] = _cached_subscription?.StartedAt.ToZenvenexTimestamp();
                    credentials["endDateStamp"] = _cached_subscription?.EndsAt.ToZenvenexTimestamp();
                    _state.Mobile.UpdateCredentials("zenvenex", credentials);
                }
                else
                {
                    _state.Mobile.UpdateCredentials("zenvenex", null);
                }
            }
        }
        /// <summary>
        /// One-time setup called from the first Init: it creates the registry entry and proxies,
        /// makes this module the proxy's refresh helper, subscribes to reachability changes, and
        /// registers the playback manager and telemetry reporter.
        /// </summary>
        public void FirstInit()
        {
            WriteBarrier();
            _reg_account = new EldelinRegistry("Core", "zenvenex_account");
            _roonoauthproxy = new Zalsabex.ServiceProxies.OauthcbService.Proxy(null);

            _zenvenex_proxy = new Zalsabex.Zenvenex.Proxy();
            _zenvenex_proxy.RefreshHelper = this;

            _state.NetworkReachability.ReachabilityChanged += ev_networkchanged;
            _state.PlaybackManager.Register(new Eldelin.Broker.Transport.Zenvenex.PlaybackManager(_state));
            _state.ARCTelemetryReporter.Register(new Eldelin.Broker.Transport.Zenvenex.ZenvenexARCTelemetryReporter(_state));
            Log.WriteInfo("Zenvenex module first initialization complete");

            
        }

        /// <summary>
        /// Loads the stored account and picks the starting status. No stored value gives
        /// NoAccountConfigured; a decode failure gives NoAccountConfigured; a disabled account
        /// gives Disabled; a missing refresh token gives ZenvenexError. Otherwise the status
        /// becomes StartupWithCredentials (when an access token exists) or AttemptingLogin, and a
        /// token refresh is started. The media-module loading flag is cleared at the end on every
        /// path.
        /// </summary>
        public void Init(Database db)
        {
            if (_firstinit)
            {
                _firstinit = false;
                FirstInit();
            }

            // this should be a no-op on startup
            if (db != _currentdb)
            {
                _currentdb = db;
            }

            // Holds the encrypted JSON written by _SaveAccountData.
            string? encrypted_acct = _reg_account.String;
            if (string.IsNullOrEmpty(encrypted_acct))
            {
                _TransitionStatus(_LoginStatus.NoAccountConfigured);
            }
            else
            {
                bool account_loaded = false;
                try
                {
                    string? accountdata = EncryptedAccountHelper.DecryptString(encrypted_acct);
                    _accountdata = AccountData.Parse(JSON.JsonDecode(accountdata));
                    
                    _cached_subscription = _accountdata.Subscription;
                    _available_stream_formats = _get_available_stream_formats(_cached_subscription);
                    // The saved preference is clamped, so a stored FLAC16_44 preference on a plan
                    // without high quality loads as AAC.
                    _desired_stream_format = _clamp_desired_stream_format(_accountdata.DesiredStreamFormat, _cached_subscription);
                    Log.WriteInfo(" Loaded account data with formats: {0}, Service Level: {1}, Desired Format: {2}",
                        string.Join(", ", _available_stream_formats),
                        _cached_subscription?.Plan?.ServiceLevel ?? "Unknown",
                        _desired_stream_format);
                    account_loaded = true;
                }
                catch (Exception e)
                {
                    Log.WriteException(" Failed to load saved account data", e);
                    _TransitionStatus(_LoginStatus.NoAccountConfigured);
                }

                // Kept outside the try, so exceptions from the transitions below are not reported
                // as load failures.
                if (account_loaded)
                {
                    if (_accountdata!.IsDisabled)
                    {
                        _TransitionStatus(_LoginStatus.Disabled);
                    }
                    else
                    {
                        // Without a refresh token the session cannot be renewed, so no refresh is
                        // attempted and the status becomes ZenvenexError.
                        if (_accountdata.RefreshToken == null)
                        {
                            _TransitionStatus(_LoginStatus.ZenvenexError);
                        }
                        else
                        {
                            if (_accountdata.AccessToken != null)
                            {
                                _TransitionStatus(_LoginStatus.StartupWithCredentials);
                                // The stored token is handed to the proxy straight away, so
                                // requests can run before the first refresh completes.
                                _zenvenex_proxy.AccessToken = _accountdata.AccessToken;
                                _available_stream_formats = _get_available_stream_formats(_cached_subscription);
                                _desired_stream_format = _clamp_desired_stream_format(_accountdata.DesiredStreamFormat, _cached_subscription);
                                Log.WriteInfo(" Startup with formats: {0}, Service Level: {1}, Desired Format: {2}",
                                    string.Join(", ", _available_stream_formats),
                                    _cached_subscription?.Plan?.ServiceLevel ?? "Unknown",
                                    _desired_stream_format);
                            }
                            else
                            {
                                _TransitionStatus(_LoginStatus.AttemptingLogin);
                            }

                            // Do initial token refresh, retrying once on network error
                            _RefreshToken(false, (res) =>
                            {
                                if (res.Status == Status.NetworkError || res.Status == Status.NetworkTimeout)
                                {
                                    Log.WriteInfo("  Initial token refresh failed with network error, retrying...");
                                    _RefreshToken(true, (_) => {});
                                }
                            });
                        }
                    }
                }
            }
            _state.LoadStatus.NotifyIsMediaModuleLoading("zenvenex", false);
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares the lists, dictionary, proxies and timer
        /// with this instance.
        /// </summary>
        override protected Module Copy() { return (Module)MemberwiseClone(); }

        /// <summary>
        /// Starts an OAuth transaction and hands the caller a finisher. It returns null if a
        /// transaction is already open, the status on network failure, and UnknownError on any
        /// other failure. While the transaction is open, polling runs in the background and is
        /// started again each time a poll ends, unless stopping was requested.
        /// </summary>
        public void StartOauth(string lang, ResultCallback<OauthTransactionFinisher> cb_result)
        {
            // due to the weirdness in the webpage url being eagerly opened outside of
            // the broker service, we need to check for already logged in state here
            Post(async (ClientContext clientcx) =>
            {
                if (_transaction_finisher != null)
                {
                    // if a transaction is already in progress, don't start another and return
                    // an empty finisher
                    clientcx.Post(() => { cb_result(null!); });
                    return;
                }

                var res = await _roonoauthproxy.ZenvenexStartOauth(lang);
                if (res.Status == Status.NetworkError || res.Status == Status.NetworkTimeout)
                {
                    clientcx.Post(() => { cb_result(res.Status); } );
                    return;
                }

                if (res.IsSuccess == false)
                {
                    clientcx.Post(() =>
                    {
                        DateTime? timestamp = SafeApplication.Instance.BootTimestamp;
                        // An error notice is shown only once the boot time is known and more than
                        // 30 seconds have passed since boot; otherwise only the callback result
                        // and the error message are sent.
                        bool may_show_status = timestamp != null && DateTime.UtcNow > timestamp + TimeSpan.FromSeconds(30);

                        if (may_show_status)
                        {
                            string body= SR.ZenvenexAuthStartFailedMessage;
                            InformationNotifier.Instance.Error(SR.ZenvenexAuthStartFailedTitle, body, 5 * 60,
                                 (_) =>
                                 {
                                     Services.WebBrowser.Open("https://help.vendor.example/portal/en/kb/articles/zenvenex-account");
                                 });
                        }
                        
                        cb_result(Status.UnknownError);
                        
                        Dictionary<string, string> meta_data = new Dictionary<string, string>() { { "error_type", "zenvenex_oauth_start" } };
                        Posting.PostMessage("CG.E.BROKER", "ERROR", nameof(Module), $"code response for zenvenex OauthStart {res.Status}", null, meta_data, Guid.NewGuid().ToString());
                    });

                    return;
                }

                // start polling
                _stoppolling = false;
                OauthTransactionFinisher? finisher = null;
                finisher = new OauthTransactionFinisher(
                    url: res.Value.LoginUrl,
                    transactionid: res.Value.Id,
                    starttime: res.Value.StartTime,
                    roonauthproxy: _roonoauthproxy,
                    src: (string src) =>
                    {
                        // Polling stops for good only when the request comes from "client". Any
                        // source completes the finisher as Failed, but only while a transaction is
                        // still recorded.
                        _stoppolling = src == "client";
                        Status status = Status.Failed;
                        if (_transaction_finisher != null)
                        {
                            finisher!.OnDone(status);
                        }
                    });
                _transaction_finisher = finisher;
                _oauth_start_seq++;
                _oauth_transaction_id = res.Value.Id;
                // The continuation runs when the poll task ends; it calls StartOauth again with
                // the same language and callback unless _stoppolling is set.
                _poll_oauth().ContinueWith((_) =>
                {
                    if (!_stoppolling) StartOauth(lang, cb_result); //continue polling if we stopped because of a timeout
                });

                clientcx.Post(() => { cb_result(finisher); });
            });
        }

        /// <summary>
        /// Makes one long poll for the current transaction. It returns "AlreadyFinished" if no
        /// transaction is open. If the poll fails on the network and stopping was not requested, it
        /// returns without touching state, so the transaction stays open. Otherwise it queues the
        /// final handling, which stores the account on success and then closes the transaction.
        /// </summary>
        async Task<Result<OauthTokenInfo>> _poll_oauth()
        {
            if (_transaction_finisher == null)
            {
                return new Status("AlreadyFinished");
            }

            // Captured so that the queued handler completes this transaction's finisher even if
            // the field changes before it runs.
            var finisher = _transaction_finisher;
            // A fresh source per poll; _ClearLogin cancels it to end a wait in progress.
            _poll_oauth_ctok = new System.Threading.CancellationTokenSource();
            Result <OauthTokenInfo> poll_res = await _roonoauthproxy.ZenvenexPollForAuth(_oauth_transaction_id!, _poll_oauth_ctok.Token);

            if (!_stoppolling && (poll_res.Status == Status.NetworkTimeout || poll_res.Status == Status.NetworkError))
            {
                return poll_res;
            }

            Post(() =>
            {
                if (poll_res.IsSuccess)
                {
                    // Identity comes from the user-data claims, and the username falls back from
                    // preferred_username to username.
                    var userData = poll_res.Value.UserData;
                    _accountdata = new AccountData
                    {
                        AccessToken  = poll_res.Value.AccessToken,
                        RefreshToken = poll_res.Value.RefreshToken,
                        IdToken      = userData.GetOptString("id_token"),
                        Username     = userData.GetOptString("preferred_username")
                                       ?? userData.GetOptString("username"),
                        UserId       = userData.GetOptString("sub"),
                        Email        = userData.GetOptString("email"),
                        Name         = userData.GetOptString("name"),
                        Roles        = userData.GetStringList("roles"),
                        IsDisabled   = false,
                        ExpiresAt    = DateTime.UtcNow.AddSeconds(poll_res.Value.ExpiresIn),
                        Subscription = null,
                    };

                    _zenvenex_proxy.AccessToken = _accountdata.AccessToken;
                    _SaveAccountData();
                    // Login completes asynchronously: the subscription lookup moves the status to
                    // LoginSucceeded, or to InvalidSubscription or ZenvenexError.
                    _GetSubscriptionInfo(false);
                }

                // Cleared on success and on failure, so the next StartOauth can open a new
                // transaction before the finisher is completed.
                _transaction_finisher = null;
                _oauth_transaction_id = null;
                finisher.OnDone(poll_res);
            });

            return poll_res;
        }

        /// <summary>
        /// Refreshes with the stored refresh token and reports the refresh result on the calling
        /// thread; without a refresh token it reports NotLoggedIn.
        /// </summary>
        public void RetryOauth(ResultCallback cb_result)
        {
            CallingThread cx = CallingThread.Current;
            Post(() => 
            {
                if (_accountdata?.RefreshToken != null)
                {
                    _TransitionStatus(_LoginStatus.AttemptingLogin);
                    _RefreshToken(true, (Result<string> res) => 
                    {
                        if (res.IsSuccess)
                        {
                            cx.Post(() => 
                            { 
                                cb_result(res);                                
                            } );
                        }
                        else
                        {
                            cx.Post(() => 
                            { 
                                cb_result(res);                                
                            } );
                        }
                    });
                }
                else
                {
                    cx.Post(() => 
                    { 
                        cb_result(Status.NotLoggedIn);                                
                    } );
                }
            });
        }

        public void ClearLogin()
        {
            Post((clientcx) =>
            {
                _ClearLogin();
            });
        }
        /// <summary>
        /// Reports a logout event when a user id is known, cancels any OAuth poll in progress,
        /// stops the refresh timer and drops the account. The NoAccountConfigured transition then
        /// saves with no account, which deletes the registry entry; if the status is already
        /// NoAccountConfigured, the transition returns early and nothing is saved.
        /// </summary>
        void _ClearLogin()
        {
            if (_accountdata != null && _accountdata.UserId != null)
            {
                EventManager.Instance.Report(new Event
                {
                    Type = "core.zenvenex.logged_out",
                    Properties =
                    {
                        { "zenvenex_user_id", _accountdata.UserId },
                        { "zenvenex_username", _accountdata.Username ?? "unknown" },
                        { "zenvenex_subscription_type", _cached_subscription?.Status ?? "unknown" }
                    }
                });
            }

            _poll_oauth_ctok?.Cancel();

            if (_refresh_timer != null)
            {
                _refresh_timer.Dispose();
                _refresh_timer = null;
            }
            _cached_subscription = null;
            _accountdata = null;
            _TransitionStatus(_LoginStatus.NoAccountConfigured);
        }

        /// <summary>
        /// Turns the account off or on and saves the flag. With no account it reports NotSupported,
        /// and with no change it reports Success without touching state. When disabling, the caller
        /// gets Success at once. When enabling, the status is restored from the stored tokens and
        /// the caller gets the result of the token refresh.
        /// </summary>
        public void SetDisabled(bool disabled, ResultCallback cb_result)
        {
            Post((clientcx) =>
            {
                if (_accountdata == null)
                {
                    clientcx.Post(() => { cb_result(Status.NotSupported); });
                    return;
                }

                if (_accountdata.IsDisabled == disabled)
                {
                    // Already in the requested state, return success
                    clientcx.Post(() => { cb_result(Status.Success); });
                    return;
                }

                EventManager.Instance.Report(new Event
                {
                    Type = disabled ? "core.zenvenex.disabled" : "core.zenvenex.enabled",
                    Properties =
                    {
                        { "zenvenex_user_id", _accountdata.UserId ?? "unknown" },
                        { "zenvenex_username", _accountdata.Username ?? "unknown" }
                    }
                });
                
                WriteBarrier();
                // Saved before the transition, so the persisted flag is correct even if the status
                // is unchanged and the transition returns early.
                _accountdata.IsDisabled = disabled;
                _SaveAccountData();

                if (_accountdata.IsDisabled)
                {
                    _TransitionStatus(_LoginStatus.Disabled);
                    clientcx.Post(() => { cb_result(Status.Success); });
                }
                else
                {
                    if (_accountdata.AccessToken != null && _accountdata.RefreshToken != null)
                    {
                        _TransitionStatus(_LoginStatus.StartupWithCredentials);
                        _zenvenex_proxy.AccessToken = _accountdata.AccessToken;
                    }
                    else
                    {
                        _TransitionStatus(_LoginStatus.AttemptingLogin);
                    }
                    _RefreshToken(true, (result) => { clientcx.Post(() => { cb_result(result); }); });
                }
                // Raised after either branch; when the status changed, handlers are notified a
                // second time, because the transition already called OnChanged.
                OnChanged();

            });
        }


        /// <summary>
        /// Writes the current account as encrypted JSON, or deletes the entry when there is no
        /// account. The desired format is copied in first so that Init can restore it.
        /// </summary>
        void _SaveAccountData()
        {
            if (_accountdata == null)
            {
                _reg_account.Delete();
                return;
            }

            _accountdata.DesiredStreamFormat = _desired_stream_format;
            string encrypted = EncryptedAccountHelper.EncryptString(JSON.JsonEncode(_accountdata.ToJson()));
            _reg_account.String = encrypted;
        }

        /// <summary>
        /// Replaces any existing timer with one that fires at the same interval repeatedly, with
        /// the first firing one interval after setup. A configured bit can override the interval;
        /// otherwise half the lifetime is used. For example, 3600 seconds gives 1800 seconds, or
        /// 1,800,000 ms, and 3599 gives 1799 through integer division.
        /// </summary>
        void _SetupRefreshTimer(int expiresInSeconds)
        {
            int refreshIntervalMs = Bits.Get("zalsabex.broker.core.zenvenex.token_refresh_interval").GetInt(expiresInSeconds / 2) * 1000;

            if (_refresh_timer != null)
            {
                _refresh_timer.Dispose();
                _refresh_timer = null;
            }

            _refresh_timer = new System.Threading.Timer(_ =>
            {
                // The timer fires on a thread-pool thread, so the refresh is queued with Post, and
                // the mobile credentials are updated whatever the refresh outcome.
                Post(() =>
                {
                    _RefreshToken(false, (__) => 
                    {
                        UpdateZalsabexMobileCredentials();
                    });
                });
            }, null, refreshIntervalMs, refreshIntervalMs);

            Log.WriteInfo("  Set up refresh timer, next refresh in {0}ms", refreshIntervalMs);
        }

        /// <summary>
        /// Central state change; nothing happens if the status is unchanged. LoginSucceeded
        /// requires login_res, which becomes the account and triggers a format update and login
        /// event. Each failure status drops the cached subscription; error statuses also clear the
        /// proxy token. NoAccountConfigured and UnknownError stop the refresh timer. After the new
        /// status is stored, it updates the location, raises Changed, saves the account unless told
        /// not to, and for the listed statuses refreshes the mobile credentials.
        /// </summary>
        void _TransitionStatus(_LoginStatus new_status, AccountData? login_res = null, bool save_accountdata = true)
        {
            Log.WriteInfo(" transition loginstatus from {0} to {1}", _loginstatus, new_status);

            if (new_status == _loginstatus)
            {
                Log.WriteInfo(" Status unchanged, returning early");
                return;
            }

            if (new_status == _LoginStatus.LoginSucceeded && login_res == null)
            {
                throw new ArgumentException("login result must be non-null when new_status is LoginSucceeded");
            }

            // Update data on status changes
            if (new_status == _LoginStatus.LoginSucceeded)
            {
                _accountdata = login_res;
                _UpdateAvailableFormats();
                
                if (_accountdata!.UserId != null)
                {
                    EventManager.Instance.Report(new Event
                    {
                        Type = "core.zenvenex.logged_in",
                        Properties =
                        {
                            { "zenvenex_user_id", _accountdata.UserId },
                            { "zenvenex_username", _accountdata.Username ?? "unknown" },
                            { "zenvenex_subscription_type", _cached_subscription?.Status ?? "unknown" },
                            { "zenvenex_has_valid_subscription", _cached_subscription?.IsContentAccessible ?? false }
                        }
                    });
                }
            }

            if (new_status == _LoginStatus.Disabled ||
                new_status == _LoginStatus.NoAccountConfigured ||
                new_status == _LoginStatus.InvalidSubscription ||
                new_status == _LoginStatus.UnknownError ||
                new_status == _LoginStatus.ZenvenexError)
            {
                _cached_subscription = null;
            }

            if (new_status == _LoginStatus.UnknownError ||
                new_status == _LoginStatus.ZenvenexError)
            {
                if (_zenvenex_proxy != null)
                {
                    _zenvenex_proxy.AccessToken = null;
                }
            }

            if (new_status == _LoginStatus.NoAccountConfigured)
            {
                if (_refresh_timer != null)
                {
                    _refresh_timer.Dispose();
                    _refresh_timer = null;
                }
            }
            else if (new_status == _LoginStatus.UnknownError)
            {
                if (_accountdata != null)
                {
                    // Dropped before the save below, so the stored account keeps only its refresh
                    // token and the next Init starts in AttemptingLogin.
                    _accountdata.AccessToken = null;
                }
                if (_refresh_timer != null)
                {
                    _refresh_timer.Dispose();
                    _refresh_timer = null;
                }
            }

            // The new status is stored before the location and push data are rebuilt, so both are
            // built after the change.
            WriteBarrier();
            _loginstatus = new_status;
            
            // Update location for status changes that affect online/offline state
            _UpdateLocation();
            OnChanged();

            if (save_accountdata)
            {
                _SaveAccountData();
            }

            // Update Zalsabex Mobile credentials for relevant status changes
            if (new_status == _LoginStatus.LoginSucceeded || 
                new_status == _LoginStatus.StartupWithCredentials)
            {
                UpdateZalsabexMobileCredentials();
            }
            else if (new_status == _LoginStatus.UnknownError ||
                     new_status == _LoginStatus.ZenvenexError ||
                     new_status == _LoginStatus.InvalidSubscription ||
                     new_status == _LoginStatus.Disabled)
            {
                UpdateZalsabexMobileCredentials();
            }
        }

        /// <summary>
        /// Fetches the subscription and applies it: it caches the subscription, recomputes formats,
        /// and moves to InvalidSubscription if content is not accessible. For a new login, it also
        /// sets up the refresh timer and moves to LoginSucceeded. A failed request moves to
        /// ZenvenexError. The catch covers only exceptions thrown while starting the request, and
        /// maps them to InvalidSubscription.
        /// </summary>
        async void _GetSubscriptionInfo(bool is_for_token_refresh = false)
        {
            try
            {
                Log.WriteInfo(" Fetching subscription info for user {0}...", _accountdata!.UserId);

                _zenvenex_proxy.GetUserSubscriptions((result) =>
                {
                    if (result.IsSuccess)
                    {
                        var sub = result.Value;
                        Log.WriteInfo(" Subscription info for user {0}:", _accountdata.UserId);
                        Log.WriteInfo("   Status: {0}", sub.Status ?? "unknown");
                        Log.WriteInfo("   CancelsAtPeriodEnd: {0}", sub.CancelsAtPeriodEnd);
                        Log.WriteInfo("   Content Accessible: {0}", sub.IsContentAccessible);
                        Log.WriteInfo("   Started At: {0}", sub.StartedAt?.ToString() ?? "unknown");
                        Log.WriteInfo("   Ends At: {0}", sub.EndsAt?.ToString() ?? "unknown");

                        WriteBarrier();
                        _cached_subscription = sub;
                        _accountdata!.Subscription = sub;
                        _available_stream_formats = _get_available_stream_formats(sub);
                        // Clamps the current preference instead of the stored one, so a preference
                        // already lowered stays lowered until the user changes it.
                        _desired_stream_format = _clamp_desired_stream_format(_desired_stream_format, sub);

                        Log.WriteInfo(" Updated available formats: {0}, Service Level: {1}",
                            string.Join(", ", _available_stream_formats),
                            sub.Plan?.ServiceLevel ?? "Unknown");

                        if (!sub.IsContentAccessible)
                        {
                            Log.WriteWarning(" User {0} does not have valid subscription. Status: {1}, Content Accessible: {2}, CancelsAtPeriodEnd: {3}", 
                                _accountdata.UserId, sub.Status, sub.IsContentAccessible, sub.CancelsAtPeriodEnd);
                            
                            // Transitions are queued with Post rather than run inside the proxy
                            // callback.
                            Post(() => 
                            {
                                _TransitionStatus(_LoginStatus.InvalidSubscription);
                            });
                        }
                        else
                        {
                            if (sub.CancelsAtPeriodEnd)
                            {
                                Log.WriteInfo(" User {0} subscription cancels at period end (EndsAt: {1}), but content is still accessible", 
                                    _accountdata.UserId, sub.EndsAt?.ToString() ?? "unknown");
                            }
                            
                            // During a token refresh the status is left as it is; only a new login
                            // or startup sets up the timer and reports LoginSucceeded.
                            if (!is_for_token_refresh)
                            {
                                if (_refresh_timer == null && _accountdata!.ExpiresAt > DateTime.UtcNow)
                                {
                                    // Remaining lifetime in seconds; for example, a token expiring
                                    // in ten minutes gives 600, so by default the timer fires
                                    // every 300 seconds. A timer already running is left alone.
                                    int expiresInSeconds = (int)(_accountdata.ExpiresAt - DateTime.UtcNow).TotalSeconds;
                                    _SetupRefreshTimer(expiresInSeconds);
                                }

                                Post(() => 
                                {
                                    // Passes the current account as the login result, which
                                    // _TransitionStatus requires for LoginSucceeded.
                                    _TransitionStatus(_LoginStatus.LoginSucceeded, _accountdata, true);
                                });
                            }
                        }

                        // Update Zalsabex Mobile credentials with current status
                        UpdateZalsabexMobileCredentials();
                    }
                    else
                    {
                        Log.WriteWarning(" Failed to get subscription info: {0}", result.Status);
                        Post(() => 
                        {
                            _TransitionStatus(_LoginStatus.ZenvenexError);
                        });
                    }
                });
            }
            catch (Exception e)
            {
                Log.WriteException(" Exception getting subscription info", e);
                Post(() => 
                {
                    _TransitionStatus(_LoginStatus.InvalidSubscription);
                });
            }
        }
    }
}
