/*
 * Keeps the Zenvenex account state and moves it through a login status machine. Init runs
 * FirstInit once, then reads the encrypted account record from the registry, picks a starting
 * status and starts a token refresh. OAuth polling, the refresh timer, network changes and
 * subscription fetches all feed back into _TransitionStatus. _TransitionStatus records the status,
 * republishes location, device-map and mobile credentials, fires Changed and re-saves the record.
 * _accountdata, _cached_subscription and the stream-format fields are shared across these paths.
 * Most changes are applied through Post, onto the module's own thread.
 */
#nullable enable
using Base;
using LevelDb;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Transport.Zenvenex;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;
using Zalsabex.Zenvenex;
using Zalsabex.ServiceProxies.OauthcbService;
using Eldelin;

namespace Zalsabex.Broker.Zenvenex {
    public partial class Module : SharedRequestProcessor<Module, MediaThread>, Api.Zenvenex, IZenvenexTokenRefreshHelper {
        /// <summary>
        /// Set once by the constructor; the module uses it for locations, metadata, mobile
        /// credentials, load status and the playback and telemetry registries.
        /// </summary>
        internal readonly State _state;
        /// <summary>
        /// Lets Init run FirstInit exactly once, on its first call.
        /// </summary>
        bool _firstinit = true;

        #region Local variables
        List<ResultCallback<string?>> _refresh_token_result_cbs = new();

        /// <summary>
        /// Starts at NoAccountConfigured, and _TransitionStatus ignores a move to the current
        /// status. So an Init that finds no stored account fires no Changed event and no location
        /// or save work.
        /// </summary>
        _LoginStatus _loginstatus = _LoginStatus.NoAccountConfigured;

        /// <summary>
        /// Null until the first _UpdateLocation call, so that first call always counts as a change
        /// and always sets the metadata collection and mobile credentials.
        /// </summary>
        bool? _last_isloggedin;

        /// <summary>
        /// Assigned in FirstInit; before that it is null despite the non-null type, so nothing may
        /// use it before Init.
        /// </summary>
        Zalsabex.Zenvenex.Proxy _zenvenex_proxy = null!;

        static Logger Log = new Logger("ZenvenexModule");

        /// <summary>
        /// Only recorded; the account record is read from _reg_account on every Init whatever the
        /// handle is.
        /// </summary>
        Database? _currentdb;

        /// <summary>
        /// Callback-service proxy used to poll for OAuth completion; created in FirstInit.
        /// </summary>
        ServiceProxies.OauthcbService.Proxy _roonoauthproxy = null!;

        /// <summary>
        /// Non-null while an OAuth transaction is pending. _poll_oauth returns AlreadyFinished when
        /// it is null and clears it once a poll result is handed to it.
        /// </summary>
        OauthTransactionFinisher? _transaction_finisher;

        /// <summary>
        /// Transaction id sent with each poll; cleared together with _transaction_finisher.
        /// </summary>
        String? _oauth_transaction_id;

        int _oauth_start_seq = 0;

        /// <summary>
        /// Read by _poll_oauth: while false, a poll timeout returns early and leaves the
        /// transaction open. Once true, a timeout is passed on to the finisher and ends the
        /// transaction.
        /// </summary>
        bool _stoppolling = false;

        /// <summary>
        /// Replaced at the start of every poll; _ClearLogin cancels the current one to abort a poll
        /// in flight.
        /// </summary>
        CancellationTokenSource _poll_oauth_ctok = null!;

        /// <summary>
        /// Periodic refresh timer; disposed and nulled on logout, on NoAccountConfigured and
        /// UnknownError, and before a new one is created.
        /// </summary>
        System.Threading.Timer? _refresh_timer;

        /// <summary>
        /// Null when no account is configured; many paths check this before touching tokens.
        /// </summary>
        AccountData? _accountdata;

        /// <summary>
        /// Registry entry holding the account record as encrypted JSON; read in Init, written or
        /// deleted by _SaveAccountData.
        /// </summary>
        EldelinRegistry _reg_account = null!;
        #endregion


        // Stream format settings
        ZenvenexStreamFormat _desired_stream_format = ZenvenexStreamFormat.BEST;
        /// <summary>
        /// Replaced from the subscription during Init and after each subscription fetch. Until
        /// then, mobile credentials report AAC as the maximum quality.
        /// </summary>
        List<ZenvenexStreamFormat> _available_stream_formats = new() { ZenvenexStreamFormat.AAC }; // Safe default

        // Cached subscription info for stream format determination
        Subscription? _cached_subscription;

        /// <summary>
        /// Builds the format list with the best format first. AAC is always present and BEST is
        /// prepended for a HighQuality plan: a plan with ServiceLevel "HighQuality" gives [BEST,
        /// AAC], while a null subscription gives [AAC].
        /// </summary>
        private static List<ZenvenexStreamFormat> _get_available_stream_formats(Subscription? subscription) {
            var formats = new List<ZenvenexStreamFormat>();

            // AAC is always available
            formats.Add(ZenvenexStreamFormat.AAC);

            var plan = subscription?.Plan;
            var serviceLevel = plan?.ServiceLevel;
            // A missing subscription or plan counts as not high quality.
            var isHighQuality = plan?.IsHighQuality ?? false;

            Log.WriteInfo(" Determining formats - Service Level: {0}, IsHighQuality: {1}, Plan: {2}",
                          serviceLevel ?? "Unknown", isHighQuality, plan?.PlanId ?? plan?.Id ?? "Unknown");

            // HighQuality or HighQuality plan includes FLAC
            if ((serviceLevel == "HighQuality") || isHighQuality) {
                // Inserted at index 0 so First() yields the highest format, which both the clamp
                // fallback and maxSoundQuality rely on.
                formats.Insert(0, ZenvenexStreamFormat.BEST);
                Log.WriteInfo(" Adding FLAC format for HighQuality account");
            }

            Log.WriteInfo(" Available formats: {0}", string.Join(", ", formats));
            return formats;
        }

        /// <summary>
        /// Returns the target if the subscription allows it, otherwise the best allowed format. For
        /// example, target BEST with a null subscription gives the list [AAC] and returns AAC.
        /// </summary>
        private static ZenvenexStreamFormat _clamp_desired_stream_format(ZenvenexStreamFormat target, Subscription? subscription) {
            var availableFormats = _get_available_stream_formats(subscription);

            if (!availableFormats.Contains(target)) {
                // The list always holds AAC, so First() cannot throw here.
                return availableFormats.First();
            }

            return target;
        }

        /// <summary>
        /// Recomputes both format fields from the cached subscription; used when a login succeeds.
        /// </summary>
        private void _UpdateAvailableFormats() {
            _available_stream_formats = _get_available_stream_formats(_cached_subscription);
            _desired_stream_format = _clamp_desired_stream_format(_desired_stream_format, _cached_subscription);
        }

        // Track telemetry events for Zenvenex content
        readonly Dictionary<Sooid, TelemetryEvent> _telemetry_events = new();

        /// <summary>
        /// Registers the "zenvenex" media module as loading; Init later reports it as no longer
        /// loading.
        /// </summary>
        internal Module(State state) {
            _state = state;
            _state.LoadStatus.RegisterMediaModule("zenvenex");
        }

        /// <summary>
        /// Writes the Zenvenex location on every call. Only when the logged-in flag differs from
        /// the last seen value does it also switch the metadata collection, rewrite the location
        /// and push mobile credentials.
        /// </summary>
        void _UpdateLocation() {
            // We are logged in if we have a Zenvenex account.
            var isonline = this.IsLoggedIn;

            _state.Locations.AddOrUpdateBasicLocation(new BasicLocationData() {
                LocationId = Locations.Zenvenex,
                Name = "Zenvenex",
                IsOnline = isonline,
                Type = LocationType.Zenvenex
            });

            // Compares a bool with a bool?, so the null start value always counts as a change.
            if (isonline != _last_isloggedin) {
                // when login or logout from zenvenex, change the corresponding context
                if (isonline) {
                    // Logging in selects the "zenvenex-ww" collection; logging out clears it with
                    // null.
                    _state.Metadata.ZenvenexContext.SetCollection("zenvenex-ww");
                } else {
                    _state.Metadata.ZenvenexContext.SetCollection(null);
                }
                Log.WriteInfo(" update zenvenex location {0} => {1}", _last_isloggedin, isonline);
                _state.Locations.AddOrUpdateBasicLocation(_GetLocation(isonline));
                // Recorded after the updates so the next call only reacts to a real change.
                _last_isloggedin = isonline;
                UpdateZalsabexMobileCredentials();
            }
        }

        /// <summary>
        /// Builds the same location record that _UpdateLocation writes directly.
        /// </summary>
        private BasicLocationData _GetLocation(bool isonline) {
            return new BasicLocationData() {
                LocationId = Locations.Zenvenex,
                Name = "Zenvenex",
                IsOnline = isonline,
                Type = LocationType.Zenvenex
            };
        }

        #region Events

        /// <summary>
        /// The event is stored through AddHandler and RemoveHandler under the ChangedEvent key, and
        /// raised by OnChanged.
        /// </summary>
        public event Action<Api.Zenvenex> Changed {
            add {
                AddHandler(ChangedEvent, value);
            }
            remove {
                RemoveHandler(ChangedEvent, value);
            }
        }
        /// <summary>
        /// Static, so every instance, including copies made by Copy, uses the same event key.
        /// </summary>
        private static Event<Action<Api.Zenvenex>> ChangedEvent = new();

        /// <summary>
        /// Updates the device-map entry before firing, so handlers run after the new push data is
        /// in place.
        /// </summary>
        internal void OnChanged() {
            Log.WriteInfo(" OnChanged() called, firing ChangedEvent");
            _UpdatePushData();
            FireEvent(ChangedEvent, (h) => h(this));
        }

        /// <summary>
        /// When logged out, the dictionary stays empty, which clears the account fields from the
        /// device-map entry.
        /// </summary>
        void _UpdatePushData() {
            JDictionary jdicselected = new JDictionary();
            if (IsLoggedIn) {
                jdicselected["username"] = Username;
                jdicselected["user_id"] = UserId;
                jdicselected["subscription_type"] = SubscriptionType;
                jdicselected["has_valid_subscription"] = HasValidSubscription;
            }

            // Update media module in local RAAT device map
            DeviceMap.Instance.ChangeMyInfo("zenvenex", jdicselected);
        }
        #endregion

        /// <summary>
        /// Runs on the module thread via Post. It refreshes whenever an account exists and is not
        /// disabled, whatever the current login status.
        /// </summary>
        void ev_networkchanged(NetworkReachability reachability) {
            // Even if we're not logged in, we may want to attempt a refresh (if we're in ResubscribeRequired or UnknownError state)
            Post(() => {
                if (_accountdata != null && !_accountdata.IsDisabled) {
                    Debug.WriteDebug(" network reachability changed. refreshing token");
                    _RefreshToken(update_status: true, (result) => { });
                }
            });
        }

        /// <summary>
        /// Does nothing when there is no mobile component. A logged-out module sends null
        /// credentials; a logged-in one sends tokens and subscription details.
        /// </summary>
        void UpdateZalsabexMobileCredentials() {
            if (_state.Mobile != null) {
                if (IsLoggedIn) {
                    var jdicselected = new JDictionary();
                    jdicselected["access_token"] = _accountdata?.AccessToken;
                    jdicselected["username"] = _accountdata?.Username;
                    jdicselected["subscription_type"] = _cached_subscription?.Status;
                    jdicselected["has_valid_subscription"] = _cached_subscription?.IsContentAccessible ?? false;
                    // Reports the first, highest format in upper case: [BEST, AAC] gives "BEST"
                    // and [AAC] gives "AAC".
                    jdicselected["maxSoundQuality"] = _available_stream_formats.First().ToString().ToUpperInvariant();

                    // Zenvenex user id (nn_userID) and subscription info
                    jdicselected["nn_userID"] = _accountdata?.UserId;
                    jdicselected["subscriptionID"] = _cached_subscription?.LegacySubscriptionId;
                    jdicselected["subCostplanIDAccessList"] = _cached_subscription?.PlanId;
                    jdicselected["startDateStamp"] = _cached_subscription?.StartedAt.ToZenvenexTimestamp();
                    jdicselected["endDateStamp"] = _cached_subscription?.EndsAt.ToZenvenexTimestamp();
                    _state.Mobile.UpdateCredentials("zenvenex", jdicselected);
                } else {
                    _state.Mobile.UpdateCredentials("zenvenex", null);
                }
            }
        }

        #region Init

        /// <summary>
        /// Creates the registry entry and both proxies and subscribes to reachability changes. It
        /// also registers the playback manager and telemetry reporter, and gives this module to the
        /// Zenvenex proxy as its refresh helper.
        /// </summary>
        public void FirstInit() {
            WriteBarrier();
            _reg_account = new EldelinRegistry("Core", "zenvenex_account") { };
            _roonoauthproxy = new ServiceProxies.OauthcbService.Proxy(null, null);
            _zenvenex_proxy = new Zalsabex.Zenvenex.Proxy(ClientUserAgent.Instance) {
                RefreshHelper = this
            };
            _state.NetworkReachability.ReachabilityChanged += ev_networkchanged;

            // Register Zenvenex playback manager
            _state.PlaybackManager.Register(new Zalsabex.Broker.Transport.Zenvenex.PlaybackManager(_state));

            // Register Zenvenex ARC telemetry reporter
            _state.ARCTelemetryReporter.Register(new Zalsabex.Broker.Transport.Zenvenex.ZenvenexARCTelemetryReporter(_state));

            Log.WriteInfo("Zenvenex module first initialization complete");
        }

        /// <summary>
        /// After the one-time FirstInit, the stored record picks the start status: none or
        /// unreadable gives NoAccountConfigured, disabled gives Disabled, and no refresh token
        /// gives ZenvenexError. Otherwise it starts with credentials or attempts login, then
        /// refreshes.
        /// </summary>
        public void Init(Database db) {
            if (_firstinit) {
                _firstinit = false;
                FirstInit();
            }

            if (db != _currentdb) {
                // The database handle has changed - we must reload all of our data.
                _currentdb = db;
            }

            var acctdata_str = _reg_account.String;

            // An empty or missing record means no account.
            if (string.IsNullOrEmpty(acctdata_str)) {
                _TransitionStatus(_LoginStatus.NoAccountConfigured);
            } else {
                bool acctdata_parsed = false;
                try {
                    // Decryption, JSON decoding and parsing all sit in the try, so any failure
                    // ends up as NoAccountConfigured.
                    var decrypted_str = EncryptedAccountHelper.DecryptString(acctdata_str);
                    _accountdata = AccountData.Parse(JSON.JsonDecode(decrypted_str));

                    // We have some data, but is it valid?
                    _cached_subscription = _accountdata.Subscription;
                    _available_stream_formats = _get_available_stream_formats(_cached_subscription);
                    // Restores the saved format choice but clamps it to what the stored
                    // subscription permits.
                    _desired_stream_format = _clamp_desired_stream_format(_accountdata.DesiredStreamFormat, _cached_subscription);
                    Log.WriteInfo(" Loaded account data with formats: {0}, Service Level: {1}, Desired Format: {2}",
                                  string.Join(", ", _available_stream_formats),
                                  _cached_subscription?.Plan?.ServiceLevel ?? "Unknown",
                                  _desired_stream_format);
                    acctdata_parsed = true;
                } catch (System.Exception ex) {
                    // Our account data was invalid for some reason.
                    Log.WriteException(" Failed to load saved account data", ex);
                    _TransitionStatus(_LoginStatus.NoAccountConfigured, null);
                }

                if (acctdata_parsed) {
                    // Disabled is checked first, so a disabled account is never refreshed at
                    // startup even with valid tokens.
                    if (_accountdata!.IsDisabled) {
                        _TransitionStatus(_LoginStatus.Disabled, null);
                    } else if (_accountdata.RefreshToken == null) {
                        // Without a refresh token nothing can be renewed, so no refresh is
                        // attempted.
                        _TransitionStatus(_LoginStatus.ZenvenexError, null);
                    } else {
                        // We have the data, and it seems mostly legit. Let's go!
                        if (_accountdata.AccessToken != null) {
                            // The stored access token is used at once, without waiting for the
                            // refresh to confirm it.
                            _TransitionStatus(_LoginStatus.StartupWithCredentials, null);
                            _zenvenex_proxy.AccessToken = _accountdata.AccessToken;

                            _available_stream_formats = _get_available_stream_formats(_cached_subscription);
                            _desired_stream_format = _clamp_desired_stream_format(_accountdata.DesiredStreamFormat, _cached_subscription);

                            Log.WriteInfo(" Startup with formats: {0}, Service Level: {1}, Desired Format: {2}",
                                          string.Join(", ", _available_stream_formats),
                                          _cached_subscription?.Plan?.ServiceLevel ?? "Unknown",
                                          _desired_stream_format);
                        } else {
                            _TransitionStatus(_LoginStatus.AttemptingLogin, null);
                        }

                        // The first refresh does not update status. Only a network error or
                        // timeout triggers one more attempt, this time with status updates, and
                        // that retry's result is ignored.
                        _RefreshToken(update_status: false, (res) => {
                            if (res.Status == Status.NetworkError || res.Status == Status.NetworkTimeout) {
                                Log.WriteInfo("  Initial token refresh failed with network error, retrying...");
                                _RefreshToken(update_status: true, (_) => { });
                            }
                        });
                    }
                }
            }

            // Reached on every path, including a failed parse, so the module always reports that
            // loading has finished.
            _state.LoadStatus.NotifyIsMediaModuleLoading("zenvenex", false);
        }

        #endregion

        /// <summary>
        /// Shallow copy: the lists, dictionaries, proxies and account object are shared with the
        /// original.
        /// </summary>
        protected override Module Copy() {
            return (Module)MemberwiseClone();
        }

        // Called from within the Post call wrapping FinishOauth.
        async Task<Result<ServiceProxies.OauthcbService.OauthTokenInfo>> _poll_oauth() {
            // Needs a pending transaction. The finisher is captured so the reply goes to the
            // transaction that started this poll, even if the field changes during the await.
            if (_transaction_finisher == null) {
                return new Status("AlreadyFinished");
            }

            // Capture the finisher object here. We don't want this to change while
            // we're waiting for the network.
            var finisher = _transaction_finisher;

            // A fresh token source per poll lets _ClearLogin cancel only the poll currently
            // waiting.
            _poll_oauth_ctok = new CancellationTokenSource();
            var poll_res = await _roonoauthproxy.ZenvenexPollForAuth(_oauth_transaction_id, _poll_oauth_ctok.Token);

            // If the user canceled, or tried to sign in on another device, there's no need
            // to proceed with login. Just return, ignoring the error.
            if ((!_stoppolling && poll_res.Status == Status.NetworkTimeout)
                || poll_res.Status == Status.NetworkError) {
                // Returning early. Do not save credentials.
                return poll_res;
            }

            // Early returns above leave the transaction and finisher in place for another poll.
            // From here on, the posted work always clears them and hands the result to the
            // finisher, whether or not the poll succeeded.
            Post(() => {
                if (poll_res.IsSuccess) {
                    // Extract user info from userData JSON
                    var userData = poll_res.Value.UserData;

                    // Built from the token reply and the user-data JSON; the username falls back
                    // from preferred_username to username. ExpiresAt is now plus ExpiresIn
                    // seconds, so 3600 gives one hour. The subscription stays null until it is
                    // fetched.
                    _accountdata = new AccountData {
                        AccessToken = poll_res.Value.AccessToken,
                        RefreshToken = poll_res.Value.RefreshToken,
                        IdToken = userData.GetOptString("id_token"),
                        Username = userData.GetOptString("preferred_username") ?? userData.GetOptString("username"),
                        UserId = userData.GetOptString("sub"),
                        Email = userData.GetOptString("email"),
                        Name = userData.GetOptString("name"),
                        Roles = userData.GetStringList("roles"),
                        IsDisabled = false,
                        ExpiresAt = DateTime.UtcNow.AddSeconds(poll_res.Value.ExpiresIn),
                        Subscription = null
                    };

                    // The token goes to the proxy before the save and the subscription fetch,
                    // because that fetch is what leads on to LoginSucceeded or an error status.
                    _zenvenex_proxy.AccessToken = _accountdata.AccessToken;
                    _SaveAccountData();
                    _GetSubscriptionInfo();
                }

                // Cleared before OnDone, so the finisher's code sees no pending transaction.
                _transaction_finisher = null;
                _oauth_transaction_id = null;
                finisher.OnDone(poll_res);
            });


            // Returned right away; the posted work above may not have run yet.
            return poll_res;
        }

        /// <summary>
        /// Captures the caller's thread so the result is posted back there. With a refresh token it
        /// sets AttemptingLogin and refreshes, passing the outcome on; without one it answers
        /// NotLoggedIn.
        /// </summary>
        public void RetryOauth(ResultCallback cb_result) {
            CallingThread cx = CallingThread.Current;
            SharedState<MediaThread>.Post(() => {
                if (_accountdata?.RefreshToken != null) {
                    // We don't have an access token, but we have a refresh token available
                    _TransitionStatus(_LoginStatus.AttemptingLogin, null);
                    _RefreshToken(true, (res) => {
                        if (res.IsSuccess) {
                            // We're all good to go again
                            cx.Post(() => cb_result(res));
                        } else {
                            // Refreshing our token failed. We're screwed.
                            cx.Post(() => cb_result(res));
                        }
                    });
                } else {
                    // We have no refresh token, so we need a new oauth session
                    cx.Post(() => cb_result(Status.NotLoggedIn));
                }
            });
        }

        /// <summary>
        /// Posts the logout onto the module thread.
        /// </summary>
        public void ClearLogin() {
            //clear all login data
            Post((clientcx) => {
                _ClearLogin();
            });
        }

        /// <summary>
        /// Reports the logout only when a user id is known. It then stops polling and the timer and
        /// drops the subscription and account. The stored record is deleted through the save inside
        /// _TransitionStatus, which is skipped if the status is already NoAccountConfigured.
        /// </summary>
        void _ClearLogin() {
            if (_accountdata != null && _accountdata.UserId != null) {
                Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event {
                    Type = "core.zenvenex.logged_out",
                    Properties = {
                        { "zenvenex_user_id", _accountdata.UserId },
                        { "zenvenex_username", _accountdata.Username ?? "unknown" },
                        { "zenvenex_subscription_type", _cached_subscription?.Status ?? "unknown" }
                    }
                });
            }

            // Null-conditional because no poll may ever have started.
            _poll_oauth_ctok?.Cancel();
            if (_refresh_timer != null) {
                _refresh_timer.Dispose();
                _refresh_timer = null;
            }

            // Clear our subscription
            _cached_subscription = null;

            _accountdata = null;
            _TransitionStatus(_LoginStatus.NoAccountConfigured, null);
        }

        /// <summary>
        /// Sets whether the current Zenvenex account is disabled. A disabled account
        /// will not be refreshed until it is re-enabled.
        /// </summary>
        public void SetDisabled(bool disabled, ResultCallback cb_result) {
            // No account answers NotSupported, and an unchanged flag answers Success with no save
            // or event. Otherwise the flag is saved and the status moves to Disabled, or, when
            // enabling, to StartupWithCredentials or AttemptingLogin.
            Post((clientcx) => {
                if (_accountdata == null) {                    
                    clientcx.Post(() => cb_result(Status.NotSupported));
                    return;
                }

                if (_accountdata.IsDisabled == disabled) {                    
                    clientcx.Post(() => cb_result(Status.Success));
                    return;
                }

                Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event {
                    Type = disabled ? "core.zenvenex.disabled" : "core.zenvenex.enabled",
                    Properties = {
                        { "zenvenex_user_id", _accountdata.UserId ?? "unknown" },
                        { "zenvenex_username", _accountdata.Username ?? "unknown" }
                    }
                });

                WriteBarrier();
                _accountdata.IsDisabled = disabled;
                // Saved at once so the flag survives a restart before any later status change.
                _SaveAccountData();

                // Disabling answers Success at once; enabling answers only when the refresh
                // completes. OnChanged then runs in both branches, on top of any event fired by
                // the transition itself.
                if (_accountdata.IsDisabled) {
                    _TransitionStatus(_LoginStatus.Disabled, null);
                    clientcx.Post(() => cb_result(Status.Success));
                } else {
                    // We have the data, and it seems mostly legit. Let's go!
                    if (_accountdata.AccessToken != null
                        && _accountdata.RefreshToken != null) {
                        _TransitionStatus(_LoginStatus.StartupWithCredentials, null);
                        _zenvenex_proxy.AccessToken = _accountdata.AccessToken;
                    } else {
                        _TransitionStatus(_LoginStatus.AttemptingLogin, null);
                    }

                    // No harm attempting to refresh our account.
                    _RefreshToken(update_status: true, (result) => {
                        clientcx.Post(() => cb_result(result));
                    });
                }

                // This change is instantaneous, so make sure this happens before
                // we return control to the client.
                OnChanged();
            });
        }

        /// <summary>
        /// A null account deletes the stored entry. Otherwise the current desired format is copied
        /// into the record before it is encoded as JSON, encrypted and written.
        /// </summary>
        private void _SaveAccountData() {
            if (_accountdata == null) {
                _reg_account.Delete();
            } else {
                // Reflect current DesiredStreamFormat
                _accountdata.DesiredStreamFormat = _desired_stream_format;

                var account_json_str = JSON.JsonEncode(_accountdata.ToJson());
                var encrypted_str = EncryptedAccountHelper.EncryptString(account_json_str);
                _reg_account.String = encrypted_str;
            }
        }

        /// <summary>
        /// The interval comes from a settings bit whose default is half the token lifetime,
        /// converted to milliseconds: 3600 s gives 1800 × 1000 = 1,800,000 ms. The same interval is
        /// also the period, so refreshes repeat.
        /// </summary>
        void _SetupRefreshTimer(int expiresInSeconds) {
            var interval = BitsManagement.Bits.Get("zalsabex.broker.core.zenvenex.token_refresh_interval").GetInt(expiresInSeconds / 2) * 1000; // Convert to milliseconds

            // Disposing the old timer first leaves at most one timer running.
            if (_refresh_timer != null) {
                _refresh_timer.Dispose();
                _refresh_timer = null;
            }

            // Schedule the next refresh
            _refresh_timer = new System.Threading.Timer(_ => {
                // Timer callbacks run on a thread-pool thread, so the refresh is posted back onto
                // the module's thread.
                SharedState<MediaThread>.Post(() => {
                    // Refreshes without changing status, then pushes the current credentials to
                    // the mobile side.
                    _RefreshToken(update_status: false, __ => {
                        // Refresh business logic is done in _RefreshToken
                        // Just sync credentials to ZalsabexMobile as well
                        UpdateZalsabexMobileCredentials();
                    });
                });
            }, null, interval, interval);

            Log.WriteInfo("  Set up refresh timer, next refresh in {0}ms", interval);
        }

        /// <summary>
        /// A move to the current status is a no-op. LoginSucceeded needs a non-null account and
        /// triggers the format recompute and a login report. Error and no-account statuses drop
        /// cached subscription, tokens or timer. Then the status is stored and location, Changed,
        /// save and mobile updates follow.
        /// </summary>
        void _TransitionStatus(_LoginStatus new_status, AccountData? login_res = null, bool save_accountdata = true) {
            if (new_status == _loginstatus)
                return;

            LoginStatusLog.LogTransition("zenvenex", _loginstatus, new_status);

            if (new_status == _LoginStatus.LoginSucceeded) {
                if (login_res == null)
                    throw new ArgumentException("login result must be non-null when new_status is LoginSucceeded");
                // The passed account replaces the current one before formats are recomputed from
                // the cached subscription.
                _accountdata = login_res;

                // Update available formats when login succeeds
                _UpdateAvailableFormats();

                // The logged_in report is skipped when the user id is unknown.
                if (_accountdata.UserId != null) {
                    Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event {
                        Type = "core.zenvenex.logged_in",
                        Properties = {
                            { "zenvenex_user_id", _accountdata.UserId },
                            { "zenvenex_username", _accountdata.Username ?? "unknown" },
                            { "zenvenex_subscription_type", _cached_subscription?.Status ?? "unknown" },
                            { "zenvenex_has_valid_subscription", _cached_subscription?.IsContentAccessible ?? false }
                        }
                    });
                }
            }

            // These may not have been cleared if somehow we got stuck in a bad state. Fix that up.
            // UnknownError may also need rate limiting on retries to be totally valid, but currently
            // all transitions to UnknownError request a refresh immediately, so it should be safe.
            if (new_status == _LoginStatus.NoAccountConfigured
                || new_status == _LoginStatus.HasValidSubscriptionNeedToken
                || new_status == _LoginStatus.InvalidSubscription
                || new_status == _LoginStatus.UnknownError
                || new_status == _LoginStatus.ZenvenexError) {
                // These statuses cannot have a usable subscription, so the cache is dropped and
                // later reads see no subscription details.
                _cached_subscription = null;
            }

            if (new_status == _LoginStatus.UnknownError
                || new_status == _LoginStatus.ZenvenexError) {
                if (_zenvenex_proxy != null) {
                    // Error statuses stop the proxy from sending a token that may be stale.
                    _zenvenex_proxy.AccessToken = null;
                }
            }

            if (new_status == _LoginStatus.NoAccountConfigured) {
                if (_refresh_timer != null) {
                    _refresh_timer.Dispose();
                    _refresh_timer = null;
                }
            } else if (new_status == _LoginStatus.UnknownError) {
                if (_accountdata != null) {
                    // Cleared before the save below, so the record is stored without an access
                    // token.
                    _accountdata.AccessToken = null;
                }
                if (_refresh_timer != null) {
                    _refresh_timer.Dispose();
                    _refresh_timer = null;
                }
            }

            WriteBarrier();
            // Assigned before _UpdateLocation and OnChanged, so anything they read from the status
            // sees the new value.
            _loginstatus = new_status;
            _UpdateLocation();
            OnChanged();

            if (save_accountdata) {
                // Runs after the clearing above, so the saved record reflects this transition.
                _SaveAccountData();
            }

            // Update ZalsabexMobile with new credentials
            if (new_status == _LoginStatus.LoginSucceeded
                || new_status == _LoginStatus.StartupWithCredentials) {
                UpdateZalsabexMobileCredentials();
            } else if (new_status == _LoginStatus.UnknownError || new_status == _LoginStatus.ZenvenexError || new_status == _LoginStatus.InvalidSubscription || new_status == _LoginStatus.HasValidSubscriptionNeedToken) {
                UpdateZalsabexMobileCredentials();
            }
        }

        /// <summary>
        /// This is async void, so only exceptions thrown before the callback is registered reach
        /// the catch. Failures inside the callback are handled there as ZenvenexError or
        /// InvalidSubscription.
        /// </summary>
        async void _GetSubscriptionInfo(bool is_for_token_refresh = false) {
            // _accountdata must be non-null here. A successful, accessible fetch stores the
            // subscription, recomputes formats and, for a login rather than a refresh, starts the
            // timer and posts LoginSucceeded.
            try {
                Log.WriteInfo(" Fetching subscription info for user {0}...", _accountdata!.UserId);

                _zenvenex_proxy.GetUserSubscriptions(new ResultCallback<Subscription>((result) => {
                    if (result.IsSuccess) {
                        var subscription = result.Value;

                        Log.WriteInfo(" Subscription info for user {0}:", _accountdata.UserId);
                        Log.WriteInfo("   Status: {0}", subscription.Status ?? "unknown");
                        Log.WriteInfo("   CancelsAtPeriodEnd: {0}", subscription.CancelsAtPeriodEnd);
                        Log.WriteInfo("   Content Accessible: {0}", subscription.IsContentAccessible);
                        Log.WriteInfo("   Started At: {0}", subscription.StartedAt?.ToString() ?? "unknown");
                        Log.WriteInfo("   Ends At: {0}", subscription.EndsAt?.ToString() ?? "unknown");

                        WriteBarrier();
                        _cached_subscription = subscription;
                        // Also written into the account record, so the next save persists it.
                        _accountdata.Subscription = subscription;

                        // Update available formats based on subscription level
                        _available_stream_formats = _get_available_stream_formats(subscription);
                        // Clamps the current choice to the new plan: BEST on a plan without
                        // HighQuality becomes AAC.
                        _desired_stream_format = _clamp_desired_stream_format(_desired_stream_format, subscription);

                        Log.WriteInfo(" Updated available formats: {0}, Service Level: {1}",
                                      string.Join(", ", _available_stream_formats),
                                      subscription.Plan?.ServiceLevel ?? "Unknown");

                        // Check access - subscription is valid if content is accessible (including grace period)
                        var isValidSubscription = subscription.IsContentAccessible;

                        // An inaccessible subscription posts InvalidSubscription, which drops the
                        // cache, and returns before any timer or login step.
                        if (!isValidSubscription) {
                            Log.WriteWarning(" User {0} does not have valid subscription. Status: {1}, Content Accessible: {2}, CancelsAtPeriodEnd: {3}",
                                             _accountdata.UserId, subscription.Status, isValidSubscription, subscription.CancelsAtPeriodEnd);
                            Post(() => {
                                _TransitionStatus(_LoginStatus.InvalidSubscription);
                            });
                            return;
                        }

                        // Still accessible, so it is only logged and login proceeds.
                        if (subscription.CancelsAtPeriodEnd) {
                            Log.WriteInfo(" User {0} subscription cancels at period end (EndsAt: {1}), but content is still accessible",
                                          _accountdata.UserId, subscription.EndsAt?.ToString() ?? "unknown");
                        }

                        // A refresh-driven fetch skips the timer and the login transition; only
                        // credentials are pushed.
                        if (!is_for_token_refresh) {
                            // Set up refresh timer now that we have expiration info
                            if (_refresh_timer == null && _accountdata.ExpiresAt > DateTime.UtcNow) {
                                // Whole seconds left on the token: 3600.7 s left gives 3600, so
                                // the default refresh comes after 1800 s.
                                var expiresIn = (int)(_accountdata.ExpiresAt - DateTime.UtcNow).TotalSeconds;
                                _SetupRefreshTimer(expiresIn);
                            }

                            // Switch to Logged-in state
                            Post(() => {
                                // Posted so the transition runs on the module thread.
                                _TransitionStatus(_LoginStatus.LoginSucceeded, _accountdata);
                            });
                        }

                        // Pushes credentials from the updated subscription and formats.
                        UpdateZalsabexMobileCredentials();
                    } else {
                        // A failed fetch posts ZenvenexError, which drops the cache and the
                        // proxy's access token.
                        Log.WriteWarning(" Failed to get subscription info: {0}", result.Status);
                        Post(() => {
                            _TransitionStatus(_LoginStatus.ZenvenexError);
                        });
                    }
                }));
            } catch (System.Exception ex) {
                // An exception before the callback is registered posts InvalidSubscription rather
                // than ZenvenexError.
                Log.WriteException(" Exception getting subscription info", ex);

                Post(() => {
                    _TransitionStatus(_LoginStatus.InvalidSubscription);
                });
            }
        }
    }
}
