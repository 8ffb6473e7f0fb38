/*
 * Connects the broker to a streaming music service account. It restores an encrypted stored login,
 * refreshes the session in the background, and tracks a login status, publishing the account as
 * online or offline locations and as a library storage backend. Most public request methods queue
 * work with Post onto the module's thread, check IsLoggedIn there, call either the service proxy
 * or the shared metadata layer with QobuzContext, and hand results back through clientcx.Post.
 * Status changes go through _TransitionStatus, then _UpdateLocation and OnChanged, which push
 * device info and fire Changed. Init must run first, because FirstInit creates the registry entry,
 * proxies and playback manager that the other methods use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using Base;
using Zalsabex.JSONExtensions;
using Zalsabex.BitsManagement;
using Zalsabex.FileSystem;
using Zalsabex.Storage;
using Zalsabex.Logging;
using System.Runtime.CompilerServices;
using Zalsabex.Analytics;
using PribeNia;
using Zalsabex.Qobuz;
using Zalsabex.Concurrency;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Metadata;
using Zalsabex.Broker.Mobile;
using Zalsabex.Broker.Streaming;
using Zalsabex.Broker.Music;

using Sqlite.Kv;

namespace Zalsabex.Broker.Qobuz
{
    using AuxFileImageProperties = Zalsabex.Broker.Api.AuxFileImageProperties;
    using AuxFileDocumentProperties = Zalsabex.Broker.Api.AuxFileDocumentProperties;
    using ContentLocation = Zalsabex.Broker.Api.ContentLocation;
    using Context = Zalsabex.Broker.Metadata.Context;
    /// <summary>
    /// Streaming-service module for the broker. Work that touches account state is queued with Post
    /// onto the module's own thread, and results go back to the caller through clientcx.Post. Code
    /// inside these queued callbacks may read and write fields directly. Public getters go through
    /// Read instead.
    /// </summary>
    public class Module : SharedRequestProcessor<Module, MediaThread>,Zalsabex.Broker.Api.Qobuz
    {
        /// <summary>
        /// Static prefixes handed to the module's Logger, so every instance logs under the same two
        /// prefix tags.
        /// </summary>
        private static readonly string[]/*!*/ _logger_prefixes = {"qobuz", "module"};

        /// <summary>
        /// Static, so every Module instance and every copy made by Copy registers handlers on one
        /// shared event object. OnChanged fires it with the current instance as the argument.
        /// </summary>
        static Zalsabex.Concurrency.Event<System.Action<Zalsabex.Broker.Api.Qobuz>>/*!*/ ChangedEvent = new Zalsabex.Concurrency.Event<System.Action<Zalsabex.Broker.Api.Qobuz>>();

        /// <summary>
        /// Broker-wide state passed in by the constructor. It supplies config, metadata contexts,
        /// locations, storage, the mobile module and the load status that Init reports to.
        /// </summary>
        internal readonly State _state;

        /// <summary>
        /// Playlist wrappers keyed by playlist Sooid and filled by GetOrCreatePlaylist. Repeated
        /// fetches of one playlist reload and return the same wrapper object instead of building a
        /// new one, and RefreshPlaylist only touches entries found here.
        /// </summary>
        private readonly WeakValueDictionary<System.Sooid, QobuzPlaylist> _playlists = new WeakValueDictionary<System.Sooid, QobuzPlaylist>();

        /// <summary>
        /// Client for the service's own API, used for login, session refresh, file URLs, playlists,
        /// genres, albums and stream reports. It is created in FirstInit and is null until then.
        /// </summary>
        private Zalsabex.Qobuz.Proxy _qobuzproxy;
        /// <summary>
        /// Second proxy, created in FirstInit with a null argument. It serves the task-based
        /// favourites and featured-album requests that feed AlbumsListRequest, TracksListRequest
        /// and PerformersListRequest.
        /// </summary>
        private Zalsabex.ServiceProxies.QobuzService.Proxy _roonqobuzproxy;

        /// <summary>
        /// Streaming cache opened per database in Init and passed to each new storage backend in
        /// _UpdateLocation. It is disposed and replaced whenever Init sees a different database.
        /// </summary>
        private Zalsabex.Broker.Streaming.StreamingCache _cache;

        /// <summary>
        /// Registry entry holding the encrypted account JSON. _SaveAccountData writes it, and Init
        /// reads it once each time the attached database changes.
        /// </summary>
        private Eldelin.EldelinRegistry _reg_account;

        /// <summary>
        /// Current login state, changed only through _TransitionStatus. Only LoginSucceeded counts
        /// as logged in. Disabled, InvalidSubscription and AttemptingLogin all leave IsLoggedIn
        /// false.
        /// </summary>
        private LoginStatus _loginstatus = LoginStatus.NoAccountConfigured;

        /// <summary>
        /// Persisted account record, the decrypted form of what _reg_account holds. Parse and
        /// ToJson use the same keys, so a record written by ToJson reads back through Parse with
        /// the same values.
        /// </summary>
        private class AccountData
        {
            public Zalsabex.Qobuz.LoginResult LoginResult { get;set; }

            public string Username { get;set; }
            public string UserToken { get;set; }
            public bool IsDisabled { get;set; }

            public Zalsabex.Qobuz.FormatId DesiredStreamFormat { get;set; }

            /// <summary>
            /// Reads the record from decoded JSON. loginResult and desired_stream_format are
            /// optional. A missing format becomes 0, which is default(FormatId), and
            /// _clamp_desired_stream_format then replaces it with the first available format unless
            /// default(FormatId) is itself in the available list.
            /// </summary>
            public static AccountData Parse(object o)
            {
                AccountData a = new AccountData(){
                    LoginResult = o.GetOptObject("loginResult", Zalsabex.Qobuz.LoginResult.Parse),
                    Username = o.GetString("username"),
                    UserToken = o.GetString("usertoken"),
                    IsDisabled = o.GetBool("isdisabled"),
                    DesiredStreamFormat = (Zalsabex.Qobuz.FormatId)(o.GetOptInt("desired_stream_format") ?? 0),
                    };

                return a;
            }

            /// <summary>
            /// Builds the JSON that _SaveAccountData encrypts. loginResult is left out when null,
            /// which Parse reads back as a missing optional value. The format is stored as its
            /// integer value, which Parse casts back.
            /// </summary>
            public JDictionary ToJson()
            {
                JDictionary d = new JDictionary();
                if (LoginResult != null)
                {
                    d["loginResult"] = LoginResult.ToJson();
                }
                d["username"] = Username;
                d["usertoken"] = UserToken;
                d["isdisabled"] = IsDisabled;
                d["desired_stream_format"] = (int)DesiredStreamFormat;
                return d;
            }
        }

        /// <summary>
        /// The loaded account, or null when none is configured, after logout or after an
        /// unauthorized refresh. Most operations treat null as not logged in, and _SaveAccountData
        /// deletes the stored record when it is null.
        /// </summary>
        private AccountData _accountdata;

        /// <summary>
        /// Incremented by every _Login call. A login reply compares the value it captured against
        /// this field to detect that a newer attempt has started since.
        /// </summary>
        private int _loginseq;

        /// <summary>
        /// Online state last published by _UpdateLocation. It starts as null, so the first call
        /// compares a bool with null, counts as a change and sets up the locations.
        /// </summary>
        private bool? _last_isonline;

        /// <summary>
        /// Library backend for the logged-in account. It is created on every switch to online and
        /// disposed on every switch to offline, and it is null before the first successful login.
        /// The sync methods check it for null before use.
        /// </summary>
        private QobuzStorageBackend _storagebackend;

        /// <summary>
        /// Module logger built with the static prefixes and a bit gate, used for the debug, info
        /// and warning messages below.
        /// </summary>
        private Zalsabex.Logging.Logger Log = new Zalsabex.Logging.Logger(null, "qobuzdebug", Zalsabex.BitsManagement.Bits.Gate("zalsabex.broker.core.qobuzdebug"), _logger_prefixes);

        /// <summary>
        /// Format used when asking for playback URLs. It is kept apart from the account record and
        /// set through _clamp_desired_stream_format wherever it is loaded or changed, then copied
        /// back into the record by _SaveAccountData.
        /// </summary>
        private Zalsabex.Qobuz.FormatId _desired_stream_format;

        /// <summary>
        /// Time of the last device-info push, used by _UpdatePushData as a two-minute throttle.
        /// Null means the next call pushes at once.
        /// </summary>
        DateTime? _last_update_push_data;
        /// <summary>
        /// True while a delayed push timer is queued, so at most one such timer exists at a time.
        /// </summary>
        bool _push_data_timer_pending = false;
        /// <summary>
        /// Registers the module as a loading media module. Init later reports loading finished for
        /// the same name. No proxies exist until Init runs FirstInit.
        /// </summary>
        internal Module(State state)
        {
            _state = state;

            _state.LoadStatus.RegisterMediaModule("qobuz");
        }

        /// <summary>
        /// Shallow copy used by the shared request processor. MemberwiseClone copies references, so
        /// the copy shares _accountdata, the proxies, the cache and the dictionaries with the
        /// original.
        /// </summary>
        protected override Module Copy()
        {
            return (Module)MemberwiseClone();
        }

        /// <summary>
        /// Returns the one wrapper for a playlist. An existing wrapper is reloaded without
        /// invalidating its items. Otherwise a new wrapper is built and stored under the playlist's
        /// Sooid. It is called from proxy replies in GetPlaylist, the featured lists and
        /// GetMyPlaylists.
        /// </summary>
        internal QobuzPlaylist GetOrCreatePlaylist(Zalsabex.Qobuz.Playlist playlist)
        {
            System.Sooid sooid = playlist.PlaylistId.ToQobuzPlaylistSooid();
            QobuzPlaylist ret;
            if (_playlists.TryGetValue(sooid, out ret))
            {
                ret.Load(playlist, invalidateitems: false);
            }
            else
            {
                ret = _playlists[sooid] = new QobuzPlaylist(this, playlist);
            }
            return ret;
        }

        /// <summary>
        /// Reloads an already known playlist with invalidateitems set to true, queued onto the
        /// module thread. Unknown playlists are ignored, so this never creates a wrapper.
        /// </summary>
        internal void RefreshPlaylist(Zalsabex.Qobuz.Playlist playlist)
        {
            Post(clientcx =>
            {
                QobuzPlaylist currentplaylist;
                if (_playlists.TryGetValue(playlist.PlaylistId.ToQobuzPlaylistSooid(), out currentplaylist))
                {
                    currentplaylist.Load(playlist, true);
                }
            });
        }

        /// <summary>
        /// Returns an already completed task. No login is awaited here, so callers continue at once
        /// whatever the current status is.
        /// </summary>
        public Task WaitForLogin()
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            tcs.SetResult(true);

            return tcs.Task;
        }

        /// <summary>
        /// Delegates straight to the storage backend on the caller's thread, with no Post and no
        /// login check. _storagebackend exists only after a switch to online.
        /// </summary>
        internal void CreateNewPlaylistMediaFile(Zalsabex.Broker.Api.PlaylistParameters parameters, ResultCallback<MediaFile> cb_result)
        {
            _storagebackend.CreateNewPlaylistMediaFile(parameters, cb_result);
        }


        internal State State
        {
            get
            {
                return _state;
            }
        }

        /// <summary>
        /// Metadata context for this service. QueryManager and every metadata lookup below go
        /// through it, and _UpdateLocation sets or clears its collection.
        /// </summary>
        internal Context QobuzContext
        {
            get
            {
                return _state.Metadata.QobuzContext;
            }
        }

        internal QueryManager QueryManager
        {
            get
            {
                return this.QobuzContext.QueryManager;
            }
        }

        /// <summary>
        /// Exposes the service client to other classes in the assembly. It is null until FirstInit
        /// runs.
        /// </summary>
        internal Zalsabex.Qobuz.Proxy Proxy
        {
            get
            {
                return _qobuzproxy;
            }
        }

        /// <summary>
        /// Publishes account details to the device map under a throttle of one push per two
        /// minutes, with a trailing timer so that the last change in a window is still published.
        /// For example, a push at 0:00 and a change at 0:30 queue a timer for 2:30, which clears
        /// the stamp and pushes the state at that moment.
        /// </summary>
        void _UpdatePushData()
        {
            // A timer is already queued and will push the current state when it fires, so this
            // call has nothing more to do.
            if (_push_data_timer_pending)
                return;
            DateTime now = DateTime.UtcNow;
            // Use _last_update_push_data as throttle treshold [apart from the app info available at startup],
            // don't leave a change event unacknowledged for more than two minutes
            if (_last_update_push_data == null || now - _last_update_push_data.Value > TimeSpan.FromMinutes(2))
            {
                _last_update_push_data = now;
                JDictionary app_info = new JDictionary();
                // When logged out, an empty dictionary is pushed, which clears any user details
                // published earlier.
                if (IsLoggedIn)
                {
                    // user_id and region come from the Read-based getters. region is the
                    // collection name, which is null when the login result has no credential
                    // parameters.
                    app_info["username"] = Username;
                    app_info["user_id"] = UserId;
                    app_info["region"] = CollectionName;
                    app_info["first_name"] = _accountdata?.LoginResult?.User?.FirstName;
                    app_info["last_name"] = _accountdata?.LoginResult?.User?.LastName;
                }

                DeviceMap.Instance.ChangeMyInfo("qobuz", app_info);
            }
            else
            {
                // Set before the timer is queued, so later calls in the same window return at the
                // first check instead of adding timers.
                _push_data_timer_pending = true;
                CallingThread.Current.AddOneShotTimer(TimeSpan.FromMinutes(2), () =>
                {
                    // Both flags are cleared before the recursive call, so that call takes the
                    // push branch instead of queueing another timer.
                    _push_data_timer_pending = false;
                    _last_update_push_data = null;
                    _UpdatePushData();
                }, null);
            }
        }

        /// <summary>
        /// Common final step after a state change. It refreshes the pushed device info, then calls
        /// every Changed handler with this module.
        /// </summary>
        internal void OnChanged()
        {
            _UpdatePushData();
            FireEvent<System.Action<Zalsabex.Broker.Api.Qobuz>>(ChangedEvent, (System.Action<Zalsabex.Broker.Api.Qobuz> h) => h(this));
        }

        /// <summary>
        /// Handlers are stored on the static ChangedEvent through the base class helpers, not in a
        /// per-instance delegate field.
        /// </summary>
        public event System.Action<Zalsabex.Broker.Api.Qobuz> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        /// <summary>
        /// Database the module is attached to. Init compares it with the argument by reference to
        /// decide whether to rebuild the cache and reload the account.
        /// </summary>
        private Database _currentdb;
        /// <summary>
        /// Makes FirstInit run once per module instance, on the first Init call.
        /// </summary>
        bool _firstinit = true;

        /// <summary>
        /// Attaches the module to a database, or detaches it when db is null. A new non-null
        /// database opens a fresh cache and restores the stored account. A null one clears the
        /// account in memory. Every call ends by telling the load status that this module is no
        /// longer loading.
        /// </summary>
        public void Init(Database db)
        {
            if (_firstinit)
            {
                _firstinit = false;

                FirstInit();
            }
            // Database changes rebuild the cache and reload the account. Repeated Init calls with
            // the same database only re-send the "not loading" notice.
            if (db != this._currentdb)
            {
                // The streaming cache file belongs to one database. It is disposed before
                // switching so the old file is not left open alongside the new one.
                if (_cache != null)
                {
                    _cache.Dispose();
                    _cache = null;
                }

                this._currentdb = db;

                if (this._currentdb != null)
                {
                    // start up

                    _cache = new Zalsabex.Broker.Streaming.StreamingCache(Path.Combine(_state.Config.CacheLocation, "qobuz_1.db"));

                    // The registry value is the encrypted JSON written by _SaveAccountData. A null
                    // or empty value means no account was ever saved or it was deleted on logout.
                    string accountData = _reg_account.String;

                    if (string.IsNullOrEmpty(accountData))
                    {
                        // With no stored account, status, location and listeners are moved to the
                        // logged-out state. The shared steps after this branch run again, which
                        // causes no second status notice.
                        _TransitionStatus(LoginStatus.NoAccountConfigured);

                        _accountdata = null;

                        _UpdateLocation();

                        this.OnChanged();
                    }
                    else
                    {
                        // Set only when decrypting, parsing and clamping all succeed, so the
                        // branch below never sees a half-loaded account.
                        bool gotaccountdata = false;
                        try
                        {
                            // Any failure while decrypting or parsing is treated as "no account".
                            // The module falls back to logged out instead of failing Init.
                            string decrypted = Zalsabex.EncryptedAccountHelper.DecryptString(accountData);
                            _accountdata = AccountData.Parse(JSON.JsonDecode(decrypted));
                            // The saved format is clamped against the saved login result. A
                            // subscription that has since lost a tier cannot keep requesting a
                            // format it no longer offers.
                            _desired_stream_format = _clamp_desired_stream_format(_accountdata.DesiredStreamFormat, _accountdata.LoginResult);
                            gotaccountdata = true;
                        }
                        catch(Exception ex)
                        {
                            Log.WriteException("loading qobuz account data",ex);

                            _TransitionStatus(LoginStatus.NoAccountConfigured);

                            _accountdata = null;

                            _UpdateLocation();

                            this.OnChanged();
                        }

                        if (gotaccountdata)
                        {
                            // A disabled account stays loaded but is not refreshed and does not
                            // count as logged in. SetDisabled(false) makes it usable again through
                            // a refresh.
                            if (_accountdata.IsDisabled)
                            {
                                _TransitionStatus(LoginStatus.Disabled);
                            }
                            else
                            {
                                // The stored login is trusted at once so browsing works offline.
                                // The background refresh then confirms it, or moves the status to
                                // LoginFailed or NotPremium.
                                _TransitionStatus(LoginStatus.LoginSucceeded);

                                // The proxy needs the stored login before the refresh, because the
                                // refresh calls it with the saved user token.
                                _qobuzproxy.LoginResult = _accountdata.LoginResult;

                                // Background refresh with no progress status. _RefreshSession
                                // applies its own outcome to status, storage and locations, so
                                // this callback has nothing to do.
                                _RefreshSession(notify_progress: false, cb_result: _ =>
                                {
                                    // do nothing
                                });
                            }
                        }
                    }

                }
                else
                {
                    // Detaching from the database drops the in-memory account without deleting the
                    // stored record, because _SaveAccountData is not called here.
                    _TransitionStatus(LoginStatus.NoAccountConfigured);

                    _accountdata = null;
                }

                // Runs after every database switch, including the branches above that already
                // called it. A repeated call only republishes the base location, because the
                // online state has not flipped.
                _UpdateLocation();

                this.OnChanged();
            }

            // Sent on every Init call, even when the database is unchanged.
            _state.LoadStatus.NotifyIsMediaModuleLoading("qobuz", false);
        }

        /// <summary>
        /// Creates the objects that live for the whole module: the account registry entry, both
        /// service proxies, the network listener and the playback manager. It must run before any
        /// method that uses _qobuzproxy or _reg_account.
        /// </summary>
        public void FirstInit()
        {
            // WriteBarrier comes before any field writes. It is repeated before every state change
            // in this class.
            this.WriteBarrier();

            _reg_account = new Eldelin.EldelinRegistry("Core","qobuz_account");

            // The service client is created with the user agent, this installation's unique id,
            // the displayed app version and the broker's shared HTTP cache.
            _qobuzproxy = new Zalsabex.Qobuz.Proxy(ClientUserAgent.Instance, _state.Config.UniqueId.ToString(), Eldelin.Debug.Version.DisplayValue, _state.HttpCache);

            _roonqobuzproxy = new Zalsabex.ServiceProxies.QobuzService.Proxy(null);
            // Reachability changes lead to throttled session refreshes through _ev_networkchanged.
            _state.NetworkReachability.ReachabilityChanged += (System.Action<Eldelin.NetworkReachability>)_ev_networkchanged;

            // The first-time setup runs only once per module, from Init, no matter how many
            // databases are attached later.
            _state.PlaybackManager.Register(new Zalsabex.Broker.Transport.Qobuz.PlaybackManager(_state));
        }

        /// <summary>
        /// Resolves a full-length stream URL for a track id. The long id is turned back into a
        /// Sooid whose string data is the service's track id, and the request uses the current
        /// desired format.
        /// </summary>
        public void GetPlaybackUrl(long trackid, ResultCallback<string> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                System.Sooid trackid_sooid = TinySooid.Get(trackid);

                _qobuzproxy.GetFileUrl(trackid_sooid.StringData, _desired_stream_format, FileIntent.Stream, res =>
                {
                    if (res.IsSuccess) 
                    {
                        Log.WriteDebug("result from getfileurl: format={0} {1}/{2} sample={3} restrictions={4} url={5}",
                            res.Value.FormatId,res.Value.SampleRate,res.Value.BitDepth,res.Value.IsSample,res.Value.RestrictionCodes==null?"":string.Join(",",res.Value.RestrictionCodes),Base.LogRedaction.UrlForLog(res.Value.Url));
                        // A sample URL is a preview, not the full track. It is never handed out as
                        // a playback URL.
                        if (res.Value.Url != null && !res.Value.IsSample)
                        {
                            clientcx.Post(() => cb_result(res.Value.Url));
                        }
                        else if (res.Value.IsSample)
                        {
                            // Receiving a sample starts a visible session refresh, so the login
                            // status reflects the account's current rights. This request still
                            // fails with Unauthorized.
                            _RefreshSession(notify_progress: true, cb_result: _ =>
                            {
                                // do nothing
                            });
                            clientcx.Post(() => cb_result(new Result<string>(Status.Unauthorized,"Sample url returned")));
                        }
                        else
                        {
                            // A successful reply with neither a URL nor the sample flag is
                            // reported as NotAvailable.
                            clientcx.Post(() => cb_result(new Result<string>(Status.NotAvailable, "No streaming URL returned")));
                        }
                    }
                    else
                    {
                        // Proxy errors keep their own status and error text.
                        clientcx.Post(() => cb_result(new Result<string>(res.Status, res.ErrorText)));
                    }
                });
            });
        }

        /// <summary>
        /// Builds location data for either the main service location or the library location of the
        /// storage backend. The online flag is passed through unchanged.
        /// </summary>
        BasicLocationData _GetLocation(bool isonline,Guid? storagebackend_locationid = null)
        {
            BasicLocationData data = new BasicLocationData();
            data.LocationId = storagebackend_locationid??Locations.Qobuz;
            // A non-null storage backend id marks the library location. Without one, this is the
            // main service location that always uses Locations.Qobuz.
            data.Name = storagebackend_locationid!=null?"qobuz Library":"QOBUZ";
            data.IsOnline = isonline;
            data.Type = LocationType.Qobuz;

            return data;
        }

        /// <summary>
        /// Writes the account to the registry, or removes it. It is called after successful logins
        /// and refreshes, on logout, on an unauthorized refresh, and on disable and format changes.
        /// </summary>
        void _SaveAccountData()
        {
            if (_accountdata == null)
            {
                // A null account means logged out. The stored record is removed so the next Init
                // does not restore it.
                _reg_account.Delete();
            }
            else
            {
                // The in-memory choice is copied back into the account data before encrypting, so
                // what is stored always matches what is in effect.
                _accountdata.DesiredStreamFormat = _desired_stream_format;

                // The JSON is encrypted with the shared account helper. Init reverses this with
                // DecryptString and JSON.JsonDecode.
                _reg_account.String = Zalsabex.EncryptedAccountHelper.EncryptString(JSON.JsonEncode(_accountdata.ToJson()));
            }
        }

        /// <summary>
        /// Republishes the service's online state from IsLoggedIn. Because only LoginSucceeded
        /// counts as online, moving to AttemptingLogin, Disabled or InvalidSubscription takes the
        /// account offline. That removes the library backend and clears the metadata collection
        /// until the next successful login.
        /// </summary>
        void _UpdateLocation()
        {
            bool isonline = IsLoggedIn;

            // The base location is updated on every call. The storage-backend and mobile work
            // below runs only when the online state really flips.
            _state.Locations.AddOrUpdateBasicLocation(new BasicLocationData { LocationId = Locations.Qobuz, Name = "QOBUZ", IsOnline = isonline, Type = LocationType.Qobuz });

            if (isonline != _last_isonline)
            {
                if(isonline)
                {
                    // This runs only when logged in, where LoginResult.User is present. The zone
                    // string chooses the metadata collection.
                    string zoneId = "qobuz-"+_accountdata.LoginResult.User.Zone.ToLowerInvariant();
                    _state.Metadata.QobuzContext.SetCollection(zoneId);
                }

                Log.WriteInfo("update qobuz location {0} => {1}", _last_isonline, isonline);
                // The main location is published again through _GetLocation with the same values
                // as the update above. The library location follows below when online.
                _state.Locations.AddOrUpdateBasicLocation(_GetLocation(storagebackend_locationid: null,isonline:isonline));

                _last_isonline = isonline;

                if (isonline)
                {
                    // A new backend is created on every transition to online. Its id is derived
                    // from the user id, so the same account reuses the same library location.
                    _storagebackend = new QobuzStorageBackend(_state,StorageBackendId.Value, this, _cache, _qobuzproxy);

                    // The new backend is handed to the storage layer, then its location is
                    // published under the backend's own UniqueId.
                    _state.Storage.ManageStorageBackend(_storagebackend);

                    _state.Locations.AddOrUpdateBasicLocation(_GetLocation(storagebackend_locationid:_storagebackend.UniqueId,isonline:isonline));
                }
                else
                {
                    // may be null if we got logged out near first init
                    if(_storagebackend!=null)
                    {
                        // The backend is unregistered and its location removed before it is
                        // disposed.
                        _state.Storage.UnmanageStorageBackend(_storagebackend);
                        _state.Locations.Remove(_storagebackend.UniqueId);
                        _storagebackend.Dispose();
                    }

                    // Clearing the collection stops metadata lookups from using the old account's
                    // zone.
                    _state.Metadata.QobuzContext.SetCollection(null);
                }

                // Let the mobile module know about the new location
                {
                    if(_state.Mobile!=null)
                    {
                        if (isonline)
                        {
                            // GetState returns the proxy's session data as a dictionary. The top
                            // quality is added to it before it is passed to the mobile module.
                            JDictionary state = _qobuzproxy.GetState();

                            // The best available format comes first in the list, so First() is the
                            // account's top quality. The list is never empty because of the
                            // default fallback in _get_available_stream_formats.
                            state["maxSoundQuality"] = _get_available_stream_formats(_accountdata?.LoginResult).First().ToString().ToUpperInvariant();

                            _state.Mobile.UpdateCredentials("qobuz", state);
                        }
                        else
                        {
                            _state.Mobile.UpdateCredentials("qobuz",null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Queued so it uses the backend of the current session. It does nothing while logged out.
        /// </summary>
        public void SyncLibrary()
        {
            Post(() =>
            {
                if (_storagebackend != null)
                {
                    _storagebackend.Sync();
                }
            });
        }

        public void SyncPlaylists()
        {
            Post(() =>
            {
                if (_storagebackend != null)
                {
                    _storagebackend.SyncPlaylists();
                }
            });
        }

        /// <summary>
        /// When there is no backend, cb_result is never called.
        /// </summary>
        public void SyncPlaylist(System.Sooid playlistsooid, ResultCallback<MediaFile> cb_result)
        {
            Post(() =>
            {
                if (_storagebackend != null)
                {
                    _storagebackend.SyncPlaylist(playlistsooid,cb_result);
                }
            });
        }

        /// <summary>
        /// Time of the last retry that was started, used for the minimum-gap check.
        /// </summary>
        DateTime? _throttle_last = null;
        /// <summary>
        /// Time of the last reservoir refill. The time elapsed since then adds capacity on the next
        /// pass.
        /// </summary>
        DateTime? _throttle_base = null;
        /// <summary>
        /// Retry capacity in units. It starts full at ThrottleBurst, and each started retry spends
        /// one unit.
        /// </summary>
        double _throttle_reservoir = 3.0;
        /// <summary>
        /// Upper bound on the reservoir, and therefore the number of retries that can start back to
        /// back after a long quiet spell, as long as each is ThrottleMinInterval apart.
        /// </summary>
        private const int ThrottleBurst = 3;

        /// <summary>
        /// True while a delayed retry timer is queued. It blocks new retries and timers until that
        /// timer fires.
        /// </summary>
        bool _event_pending;

        /// <summary>
        /// Handles reachability changes by refreshing the stored session under the throttle below.
        /// The check and all throttle fields are used only inside the queued callback.
        /// </summary>
        void _ev_networkchanged(Eldelin.NetworkReachability reachability)
        {
            Post(() =>
            {
                Log.WriteDebug("network reachability changed. retrying login");

                // Retries only when a stored account exists and has not been disabled by the user.
                // With no account there is nothing to refresh.
                if (_accountdata != null && !_accountdata.IsDisabled && !_event_pending)
                {
                    DateTime now = DateTime.UtcNow;

                    /*
                    Throttle network login retries:
                    - don't retry login within ThrottleMinInterval
                    - if there is still capacity in reservoir, consume one unit and and retry, otherwise enqueue retry after reservoir is refilled.

                    Reservoir: Up to 3 units as burst capacity, refilled at one unit per ThrottleRateInterval
                    */

                    if (_throttle_last != null)
                    {
                        TimeSpan delay = now - _throttle_last.Value;
                        // The minimum gap is checked before the reservoir, so even a full
                        // reservoir cannot fire two retries closer together than
                        // ThrottleMinInterval (5 seconds by default).
                        if (delay < ThrottleMinInterval)
                        {
                            Log.WriteDebug("(1) throttling outgoing connection for {0}s based on ThrottleMinInterval", (ThrottleMinInterval - delay).TotalSeconds);

                            // _event_pending lets only one delayed retry be scheduled at a time.
                            // Further reachability changes during the wait are dropped, and the
                            // timer re-runs the whole check when it fires.
                            _event_pending = true;

                            // The timer is queued on CallingThread.Current and re-enters this
                            // handler with the same reachability value once the remaining gap has
                            // passed.
                            CallingThread.Current.AddOneShotTimer(ThrottleMinInterval - delay, () =>
                            {
                                _event_pending = false;

                                _ev_networkchanged(reachability);
                            }, null);

                            return;
                        }
                    }

                    // On the very first attempt _throttle_base is null, so elapsed is zero and the
                    // reservoir keeps its initial 3.0 units.
                    TimeSpan elapsed = now - (_throttle_base ?? now);

                    // Refill the reservoir in proportion to the time since the last attempt. With
                    // the default 15-minute rate interval, 7.5 minutes of quiet adds 0.5 units. It
                    // is then capped at ThrottleBurst, so a long quiet spell still allows at most
                    // 3 back-to-back retries.
                    _throttle_reservoir += elapsed.TotalSeconds / ThrottleRateInterval.TotalSeconds;

                    if (_throttle_reservoir > ThrottleBurst)
                    {
                        _throttle_reservoir = ThrottleBurst;
                    }

                    // Every pass that reaches this point, including one that ends up waiting,
                    // moves the refill base to now, so the same span of time is never credited
                    // twice.
                    _throttle_base = now;

                    // Example with the defaults: three changes a few seconds apart spend the
                    // reservoir from 3 to about 0. A change ten minutes later adds 600/900, about
                    // 0.67, so it waits about 300 seconds for a whole unit.
                    if (_throttle_reservoir >= 1.0)
                    {
                        _throttle_reservoir -= 1;

                        // Only a retry that actually starts moves _throttle_last. Waiting passes
                        // do not, so the minimum gap counts from the last real retry.
                        _throttle_last = now;

                        _RefreshSession(notify_progress: false,cb_result: _ =>
                        {
                            // do nothing
                        });
                    }
                    else
                    {
                        // Wait just long enough for the reservoir to reach one whole unit. For
                        // example, a reservoir of 0.25 with the 900-second default gives (1 -
                        // 0.25) * 900 = 675 seconds.
                        TimeSpan wait=TimeSpan.FromSeconds((1.0 - _throttle_reservoir) * ThrottleRateInterval.TotalSeconds);

                        Log.WriteDebug("(2) throttling outgoing connection for {0}s based on ThrottleRateInterval", wait.TotalSeconds);

                        _event_pending = true;

                        CallingThread.Current.AddOneShotTimer(wait, () =>
                        {
                            _event_pending = false;

                            _ev_networkchanged(reachability);
                        }, null);
                    }
                }
            });
        }

        /// <summary>
        /// Reads the field directly, without Read, unlike the public getters. The queued callbacks
        /// and internal code use it.
        /// </summary>
        internal bool IsLoggedIn
        {
            get
            {
                return _loginstatus == LoginStatus.LoginSucceeded;
            }
        }

        // Proxy properties (read-only access)
        public bool IsStreamingCapable
        {
            get
            {
                // Streaming also needs the credential parameters. A logged-in account without them
                // has no stream format and no collection name.
                return Read(self => IsLoggedIn && self._accountdata?.LoginResult?.User?.Credential?.Parameters != null);
            }
        }

        public Zalsabex.Broker.Api.LoginStatus LoginStatus
        {
            get
            {
                return Read(self => self._loginstatus);
            }
        }

        /// <summary>
        /// Null when no account is loaded. A disabled account, or one whose last refresh failed
        /// with a non-unauthorized error, still returns its stored name.
        /// </summary>
        public string Username
        {
            get
            {
                return Read(self =>
                {
                    if (self._accountdata == null)
                        return null;

                    return self._accountdata.Username;
                });
            }
        }

        /// <summary>
        /// Null until a login result exists. StorageBackendId and the library location depend on
        /// it.
        /// </summary>
        public string UserId
        {
            get
            {
                return Read(self =>
                {
                    if (self._accountdata == null || self._accountdata.LoginResult == null)
                        return null;

                    return self._accountdata.LoginResult.UserId;
                });
            }
        }

        /// <summary>
        /// Built from the account's country code, for example a code of FR gives qobuz-fr. It is
        /// null unless IsStreamingCapable holds. _UpdateLocation chooses the metadata collection
        /// from the user's zone field.
        /// </summary>
        public string CollectionName
        {
            get
            {
                return Read(self =>
                {
                    if (IsStreamingCapable)
                        return "qobuz-"+_accountdata.LoginResult.User.CountryCode.ToLowerInvariant();

                    return null;
                });
            }
        }

        // Proxy properties

        public bool SupportsDesiredStreamFormat
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Converts the stored format with ToApi, so default(FormatId), the value used when no
        /// rights are known, is reported as None.
        /// </summary>
        public QobuzStreamFormat DesiredStreamFormat
        {
            get
            {
                return Read(self => self._desired_stream_format.ToApi());
            }
        }

        /// <summary>
        /// Lists the formats the subscription allows, best first, converted to API values. With no
        /// credential parameters the list holds only None.
        /// </summary>
        public Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.QobuzStreamFormat> AvailableDesiredStreamFormat
        {
            get
            {
                return Read(self => _get_available_stream_formats(self._accountdata?.LoginResult).Select(x => x.ToApi()).ToDataList());
            }
        }

        public Guid? StorageBackendId
        {
            get
            {
                string userid = UserId;
                // The id is a stable hash of the user id, so the same account always maps to the
                // same library. It is null while no login result is loaded.
                return userid != null ? (Guid?)StringHash.StringToGuid("qobuz:"+userid) : null;
            }
        }

        public ulong GetMaximumStreamQuality(bool ignoreContentSource)
        {
            // The first available format is the highest tier the account has. Each tier is mapped
            // to the best quality it can deliver, for example SMRP to 192 kHz/24-bit FLAC.
            QobuzStreamFormat desired_format = AvailableDesiredStreamFormat.FirstOrDefault();
            // The first entry is the best available format. When no rights are known it is None,
            // which matches no case below.
            switch (desired_format)
            {
                case QobuzStreamFormat.SMRP:
                    return TrackQuality.Parse(new TrackQualityParameter
                    {
                        FileFormat = "Flac",
                        SampleRate = 192000,
                        BitsPerSample = 24,
                        Channels = 2,
                        Bitrate = 0,
                        IsLibrary = true,
                        IsService = true
                    }, ignoreContentSource);

                case QobuzStreamFormat.SMR:
                    return TrackQuality.Parse(new TrackQualityParameter
                    {
                        FileFormat = "Flac",
                        SampleRate = 96000,
                        BitsPerSample = 24,
                        Channels = 2,
                        Bitrate = 0,
                        IsLibrary = true,
                        IsService = true
                    }, ignoreContentSource);

                case QobuzStreamFormat.LLS:
                    return TrackQuality.Parse(new TrackQualityParameter
                    {
                        FileFormat = "Flac",
                        SampleRate = 44100,
                        BitsPerSample = 16,
                        Channels = 2,
                        Bitrate = 0,
                        IsLibrary = true,
                        IsService = true
                    }, ignoreContentSource);

                case QobuzStreamFormat.STD:
                    return TrackQuality.Parse(new TrackQualityParameter
                    {
                        FileFormat = "Mp3",
                        SampleRate = 44100,
                        BitsPerSample = 16,
                        Channels = 2,
                        Bitrate = 320,
                        IsLibrary = true,
                        IsService = true
                    }, ignoreContentSource);

                // Reached for None, so an account with no known streaming rights reports a maximum
                // quality of 0.
                default:
                    return 0;
            }
        }



        /// <summary>
        /// Both intervals are read once, at type initialisation. The minimum interval may be 0,
        /// which turns the gap check off. The rate interval is clamped to at least 0.001 seconds so
        /// the refill division never divides by zero.
        /// </summary>
        static readonly TimeSpan ThrottleMinInterval = TimeSpan.FromSeconds(Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.qobuz.throttle_min_interval").GetDouble(5.0, 0.0, 24.0 * 60 * 60));
        /// <summary>
        /// The default is 900 seconds, allowed from 0.001 seconds up to one day.
        /// </summary>
        static readonly TimeSpan ThrottleRateInterval = TimeSpan.FromSeconds(Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.qobuz.throttle_rate_interval").GetDouble(15.0 * 60, 0.001, 24.0 * 60 * 60));

        private void _TransitionStatus(LoginStatus new_status)
        {
            // Only real changes are logged and passed on to the library, so repeated calls with
            // the same status cause no extra notifications.
            if (new_status == _loginstatus)
            {
                return;
            }

            LoginStatusLog.LogTransition("qobuz", _loginstatus, new_status);
            _loginstatus = new_status;

            (_state.Music?.LocalLibrary as Zalsabex.Broker.Music.LibraryApi)?.NotifyStreamingLoginChanged();
        }

        /// <summary>
        /// Refreshes the session with the stored user token. The result decides LoggedIn,
        /// NotPremium or LoginFailed. With no stored account it returns without calling cb_result.
        /// </summary>
        private void _RefreshSession(bool notify_progress,ResultCallback cb_result)
        {
            if (_accountdata == null)
            {
                return;
            }

            // A null callback is replaced with a no-op, so the reply branches below can call it
            // without checks.
            if (cb_result == null)
            {
                cb_result = _ => { };
            }

            // This is shown only for refreshes the user asked for. Background refreshes keep the
            // current status, so browsing is not interrupted by a brief LoggingIn.
            if (notify_progress)
            {
                this.WriteBarrier();
                _TransitionStatus(LoginStatus.AttemptingLogin);
                _UpdateLocation();
                this.OnChanged();
            }

            // AccountData has no password field, so the refresh relies only on the stored user
            // token from the last login result.
            if (_accountdata.LoginResult != null)
            {
                _qobuzproxy.UpdateLoginInfo(_accountdata.LoginResult.UserToken, result =>
                {
                    this.WriteBarrier();

                    if (result.IsSuccess)
                    {
                        // keep the username from before
                        string username = _accountdata.Username;

                        //remember the device from before
                        Zalsabex.Qobuz.Device device = _accountdata.LoginResult.User.Device;

                        _accountdata.Username = username;
                        _accountdata.UserToken = result.Value.UserToken;
                        _accountdata.LoginResult = result.Value;
                        // If the new login result carries no device, the device from the previous
                        // result is kept. NotifyPlaybackStarted reads the device id from here.
                        _accountdata.LoginResult.User.Device = _accountdata.LoginResult.User.Device ?? device;
                        // A successful refresh clears the disabled flag. This is how
                        // SetDisabled(false) re-enables the account once the refresh succeeds.
                        _accountdata.IsDisabled = false;

                        // Without a subscription label the account counts as free. It is blocked
                        // as NotPremium unless the block_qobuz_free_accounts bit is turned off.
                        if (_accountdata.LoginResult.User.Credential.Label != null || !Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.core.block_qobuz_free_accounts").GetBool(true))
                        {
                            _TransitionStatus(LoginStatus.LoginSucceeded);
                            // The format is clamped again only on this branch, so a tier change in
                            // the refreshed login result limits the format at once.
                            _desired_stream_format = _clamp_desired_stream_format(_accountdata.DesiredStreamFormat, _accountdata.LoginResult);
                        }
                        else
                        {
                            _TransitionStatus(LoginStatus.InvalidSubscription);
                        }

                        // Saved for both LoginSucceeded and InvalidSubscription, so the refreshed
                        // token survives a restart either way.
                        _SaveAccountData();

                        cb_result(Status.Success);
                    }
                    else if (result.Status == Status.Unauthorized)
                    {
                        Log.WriteWarning("unauth: {0}", result.ErrorText);
                        Log.WriteWarning("[qobuz] unauthorized - app disabled by user");

                        // Unauthorized drops the account and deletes the stored record, so the
                        // next Init starts with no account and a new password login is needed.
                        _TransitionStatus(LoginStatus.LoginFailed);
                        _accountdata = null;
                        _SaveAccountData();

                        cb_result(result);
                    }
                    else
                    {
                        // Other errors keep the account and its stored record, so a later
                        // RetryLogin or reachability change can refresh again with the same token.
                        _TransitionStatus(LoginStatus.LoginFailed);

                        cb_result(result);
                    }

                    _UpdateLocation();
                    this.OnChanged();
                });
            }
            else
            {
                // Without a login result there is no token to refresh, so the status goes straight
                // to LoginFailed and the callback gets UnexpectedError.
                this.WriteBarrier();

                _TransitionStatus(LoginStatus.LoginFailed);

                cb_result(Status.UnexpectedError);
                this.OnChanged();
            }
        }

        /// <summary>
        /// Public entry for a password login. Null arguments are rejected on the module thread
        /// before any request. notify_status is false, so a failure leaves the current status
        /// unchanged.
        /// </summary>
        public void Login(string username, string password, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                if (username == null || password == null)
                {
                    clientcx.Post(() => cb_result(Status.InvalidArgument));
                    return;
                }

                _Login(username, password, false, result =>
                {
                    clientcx.Post(() =>
                    {
                        cb_result(result);
                    });
                });
            });
        }

        /// <summary>
        /// Performs the password login and replaces the account on success. A matched successful
        /// reply sets LoginSucceeded or InvalidSubscription. A failure changes the status only when
        /// notify_status is set.
        /// </summary>
        private void _Login(string username, string password, bool notify_status, ResultCallback cb_result)
        {
            // Each login gets a sequence number. A reply to an older attempt finds a newer number
            // and reports Canceled, so it cannot overwrite the newer login.
            int seq = ++_loginseq;

            this.WriteBarrier();

            if (notify_status)
            {
                _TransitionStatus(LoginStatus.AttemptingLogin);
            }

            // Switching to a different user drops the current one before the request. The same
            // user stays logged in until the reply arrives.
            if (IsLoggedIn && Username != username)
            {
                _ClearLogin();
            }

            // The broker id is formatted with the "n" format, 32 hex digits with no hyphens, and
            // passed along with the credentials.
            _qobuzproxy.Login(username, password, _state.BrokerId.ToString("n"), result =>
            {
                if (seq != _loginseq)
                {
                    cb_result(Status.Canceled);
                    return;
                }

                this.WriteBarrier();

                if (result.IsSuccess)
                {
                    // The previous account is cleared, with its logout event, before the new one
                    // is stored.
                    _ClearLogin();

                    // DesiredStreamFormat starts at default(FormatId), so the clamp below replaces
                    // it with the first available format unless default(FormatId) is itself in the
                    // list.
                    _accountdata = new AccountData()
                    {
                        Username = username,
                        UserToken = result.Value.UserToken,
                        LoginResult = result.Value,
                        IsDisabled = false,
                    };

                    // Here a missing label always means NotPremium. Unlike the refresh path, no
                    // bit can override this.
                    if (_accountdata.LoginResult.User.Credential.Label != null)
                    {
                        _TransitionStatus(LoginStatus.LoginSucceeded);
                        _desired_stream_format = _clamp_desired_stream_format(_accountdata.DesiredStreamFormat, _accountdata.LoginResult);
                    }
                    else
                    {
                        _TransitionStatus(LoginStatus.InvalidSubscription);
                    }

                    _SaveAccountData();

                    // The caller is answered before the location update and the analytics report.
                    // It can therefore see LoginSucceeded before the library backend exists.
                    cb_result(Status.Success);

                    _UpdateLocation();
                    
                    EventManager.Instance.Report(
                        new Zalsabex.Analytics.Event
                        {
                            Type = "core.qobuz.logged_in",
                            Properties = {
                                {"qobuz_region", _accountdata.LoginResult.User.CountryCode.ToLowerInvariant()},
                                {"qobuz_subscription_type", _accountdata.LoginResult.User.Credential.Label}
                            },
                        }
                    );
                }
                else if (result.Status == Status.NotFound)
                { 
                    // NotFound and other errors are handled the same way: a warning is logged, and
                    // the status moves to LoginFailed only when notify_status is set.
                    if (notify_status)
                    {
                        _TransitionStatus(LoginStatus.LoginFailed);
                    }

                    Log.WriteWarning("[qobuz] login failed - {0}", result.Status);

                    cb_result(result);
                }
                else
                {
                    if (notify_status)
                    {
                        _TransitionStatus(LoginStatus.LoginFailed);
                    }

                    Log.WriteWarning("[qobuz] login failed - {0}", result.Status);

                    cb_result(result);
                }

                // Runs for every reply that matched the current sequence, whether the login
                // succeeded or failed.
                _UpdateLocation();
                this.OnChanged();
            });

            // This publishes the LoggingIn state straight away. The reply callback publishes the
            // final state later.
            _UpdateLocation();
            this.OnChanged();
        }

        /// <summary>
        /// Logs out locally. The status moves to NoAccountConfigured. The proxy's local logout and
        /// the analytics event happen only when a login result exists. Then the stored record is
        /// deleted and the locations go offline.
        /// </summary>
        void _ClearLogin()
        {
            this.WriteBarrier();

            _TransitionStatus(LoginStatus.NoAccountConfigured);

            if( _accountdata!=null && _accountdata.LoginResult != null)
            {
                _qobuzproxy.LocalLogout();

                EventManager.Instance.Report(
                    new Zalsabex.Analytics.Event
                    {
                        Type = "core.qobuz.logged_out",
                        Properties = {
                            {"qobuz_region", _accountdata.LoginResult.User.CountryCode.ToLowerInvariant()},
                            {"qobuz_subscription_type", _accountdata.LoginResult.User.Credential.Label}
                        },
                    }
                );
            }

            _accountdata = null;

            _SaveAccountData();

            _UpdateLocation();
            this.OnChanged();
        }

        /// <summary>
        /// Turns the account off or on without forgetting it. Without an account it answers
        /// NotSupported. Disabling takes effect at once, while enabling answers the caller only
        /// after the session refresh finishes.
        /// </summary>
        public void SetDisabled(bool disabled,ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                if (_accountdata == null)
                {
                    clientcx.Post(() => cb_result(Status.NotSupported));
                    return;
                }

                // Repeating the current setting succeeds with no side effects and no analytics
                // event.
                if (_accountdata.IsDisabled == disabled)
                {
                    clientcx.Post(() => cb_result(Status.Success));
                    return;
                }

                EventManager.Instance.Report(
                    new Zalsabex.Analytics.Event
                    {
                        Type = disabled ? "core.qobuz.disabled" : "core.qobuz.enabled",
                        Properties = {
                            {"qobuz_region", _accountdata.LoginResult.User.CountryCode.ToLowerInvariant()},
                            {"qobuz_subscription_type", _accountdata.LoginResult.User.Credential.Label}
                        },
                    }
                );

                this.WriteBarrier();

                _accountdata.IsDisabled = disabled;

                // The flag is saved before the status changes, so the next Init restores the
                // Disabled status.
                _SaveAccountData();
                
                if (_accountdata.IsDisabled)
                {
                    _TransitionStatus(LoginStatus.Disabled);
                    this._UpdateLocation();
                    clientcx.Post(() =>
                    {
                        cb_result(Status.Success);
                    });
                }
                else
                {
                    // Re-enabling needs a fresh session. The final status comes from the refresh,
                    // and the caller is answered when it finishes.
                    _RefreshSession(notify_progress:true,cb_result: result =>
                    {
                        clientcx.Post(() =>
                        {
                            cb_result(result);
                        });
                    });
                }

                // Runs on both branches. When enabling, the refresh has already moved the status
                // to AttemptingLogin synchronously, so this publishes the account as offline until
                // the reply.
                this._UpdateLocation();
                this.OnChanged();
            });
        }

        /// <summary>
        /// Queued logout with no callback. The work is done by _ClearLogin.
        /// </summary>
        public void ClearLogin()
        {
            Post(clientcx =>
            {
                _ClearLogin();
            });
        }

        /// <summary>
        /// Starts a visible refresh of the stored account and passes its result back through
        /// clientcx. With no account it answers NotSupported.
        /// </summary>
        public void RetryLogin(ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                if (_accountdata == null)
                {
                    clientcx.Post(() =>
                    {
                        cb_result(Status.NotSupported);
                    });
                    return;
                }

                _RefreshSession(notify_progress: true, cb_result: result =>
                {
                    clientcx.Post(() =>
                    {
                        cb_result(result);
                    });
                });
            });
        }

        /// <summary>
        /// If the target is not offered by the subscription, it falls back to the best format
        /// available.
        /// </summary>
        static FormatId _clamp_desired_stream_format(FormatId target,Zalsabex.Qobuz.LoginResult login_res)
        {
            var avail_formats = _get_available_stream_formats(login_res);
            // Example: a saved FlacCD target on an account whose parameters allow only lossy
            // streaming gives the list [MP3], so MP3 is returned.
            if(!avail_formats.Contains(target))
                return avail_formats.FirstOrDefault();

            return target;
        }

        /// <summary>
        /// Returns the formats ordered from best to worst. When no streaming rights are known it
        /// holds just default(FormatId), so callers can rely on a non-empty list.
        /// </summary>
        static List<FormatId> _get_available_stream_formats(Zalsabex.Qobuz.LoginResult login_res)
        {
            var ret=new List<FormatId>();

            var cred_params = login_res?.User?.Credential?.Parameters;
            if (cred_params != null)
            {
                // Either hi-res flag adds both hi-res tiers, highest first. A null flag counts as
                // false.
                if((cred_params.HiresStreaming ?? false) || (cred_params.HiresPurchasesStreaming ?? false))
                {
                    ret.Add(FormatId.HiresUHD192);
                    ret.Add(FormatId.HiresUHD96);
                }

                // Lossless and lossy are added only when their flag is present and true, which
                // keeps the order hi-res, then FlacCD, then MP3. An account with every flag true
                // yields four entries.
                if (cred_params.LosslessStreaming != null)
                {
                    if (cred_params.LosslessStreaming.Value)
                    {
                        ret.Add(FormatId.FlacCD);
                    }
                }

                if (cred_params.LossyStreaming != null)
                {
                    if (cred_params.LossyStreaming.Value)
                    {
                        ret.Add(FormatId.MP3);
                    }
                }
            }

            if (ret.Count == 0)
            {
                ret.Add(default(FormatId));
            }

            return ret;
        }

        /// <summary>
        /// The API value is mapped first, so an unmapped value such as None throws
        /// ArgumentException on the caller's thread before anything is queued.
        /// </summary>
        public void SetDesiredStreamFormat(QobuzStreamFormat target,ResultCallback cb_result)
        {
            FormatId qobuz_target = target.ToQobuz();

            // Checked on the caller's thread, before queueing. When there is no account, the
            // callback runs synchronously on the caller instead of through clientcx.
            if (_accountdata==null)
            {
                cb_result(Status.NotLoggedIn);
                return;
            }

            Post(clientcx =>
            {
                // Checked again on the module thread, because the account can be cleared between
                // the check above and this callback.
                if (_accountdata == null)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                // An equal value skips the save and the analytics event. A different one is
                // clamped first, so the value stored can differ from the one asked for.
                if (qobuz_target != _desired_stream_format)
                {
                    this.WriteBarrier();

                    _desired_stream_format = _clamp_desired_stream_format(qobuz_target, _accountdata.LoginResult);

                    _SaveAccountData();

                    // Listeners are notified before the analytics event and before the caller's
                    // callback is posted.
                    OnChanged();

                    EventManager.Instance.Report(
                        new Zalsabex.Analytics.Event
                        {
                            Type = "core.qobuz.set_stream_quality",
                            Properties = {
                                {"qobuz_region", _accountdata.LoginResult.User.CountryCode.ToLowerInvariant()},
                                {"qobuz_subscription_type", _accountdata.LoginResult.User.Credential.Label},
                                {"qobuz_stream_quality", _desired_stream_format.ToString().ToLowerInvariant()}
                            },
                        }
                    );

                    clientcx.Post(() =>
                    {
                        cb_result(Status.Success);
                    });
                }
                else
                {
                    clientcx.Post(() =>
                    {
                        cb_result(Status.Success);
                    });
                }
            });
        }

        public void GetGenres(ResultCallback<Zalsabex.Qobuz.PartialList<Zalsabex.Qobuz.Genre>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }
                            
                // The proxy reply goes straight to cb_result instead of through clientcx.Post, so
                // the callback is called from the proxy's reply.
                Proxy.GetGenreList(parent_genre_id:null,null,null, cb_result);
            });
        }


        /// <summary>
        /// Immediately return a track lite, If the track has already been retrieved as part
        /// of a query. Return true if the track lite is available, otherwise return false and
        /// a track lite with the default values.
        /// </summary>
        public bool TryGetExistingTrackLite(long mediaid, out TrackLite track)
        {
            return QobuzContext.TryGetTrackLite(TinySooid.Get(mediaid),out track);
        }


        /// <summary>
        /// The metadata lookups below share one pattern: queue, check the login, ask
        /// _state.Metadata with QobuzContext, then post the result back through clientcx. Track and
        /// album lookups also pass the library's content preferences string.
        /// </summary>
        public void GetTrackLite(long trackid, ResultCallback<Zalsabex.Broker.Api.TrackLite> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                _state.Metadata.GetTrackLite(trackid, QobuzContext, _state.Music.Library.LibraryApi.ContentPreferencesString, result =>
                {
                    clientcx.Post(() =>
                    {
                        cb_result(result);
                    });
                });
            });
        }

        public void GetAlbumLite(long albumid, ResultCallback<Zalsabex.Broker.Api.AlbumLite> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                _state.Metadata.GetAlbumLite(albumid, QobuzContext, _state.Music.Library.LibraryApi.ContentPreferencesString, result =>
                {
                    clientcx.Post(() =>
                    {
                        cb_result(result);
                    });
                });
            });
        }

        /// <summary>
        /// Performer and work lookups pass no content preferences string.
        /// </summary>
        public void GetPerformerLite(long performerid, ResultCallback<PerformerLite> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                _state.Metadata.GetPerformerLite(performerid, QobuzContext, result =>
                {
                    clientcx.Post(() =>
                    {
                        cb_result(result);
                    });
                });
            });
        }

        public void GetWorkLite(long workid, ResultCallback<WorkLite> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                _state.Metadata.GetWorkLite(workid, QobuzContext, result =>
                {
                    clientcx.Post(() =>
                    {
                        cb_result(result);
                    });
                });
            });
        }

        /// <summary>
        /// Runs on the caller's thread with no Post and no login check. The callback comes straight
        /// from the metadata layer.
        /// </summary>
        internal void GetTrackLitesInternalPartitioned(
                                            IEnumerable<long>/*!*/ trackids, 
                                            ResultCallback<IList<TrackLite>> cb_result)
        {
            _state.Metadata.GetTrackLitesInternalPartitioned(trackids, QobuzContext, _state.Music.Library.LibraryApi.ContentPreferencesString, cb_result);
        }

        internal void GetTrackLitesInternal(IEnumerable<long> trackids, ResultCallback<IList<TrackLite>> cb_result)
        {
            _state.Metadata.GetTrackLitesInternal(trackids, QobuzContext, _state.Music.Library.LibraryApi.ContentPreferencesString, cb_result);
        }

        public void GetTrackLites(IEnumerable<long> trackids, ResultCallback<IList<TrackLite>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                _state.Metadata.GetTrackLites(trackids, QobuzContext, _state.Music.Library.LibraryApi.ContentPreferencesString, result =>
                {
                    clientcx.Post(() =>
                    {
                        cb_result(result);
                    });
                });
            });
        }

        /// <summary>
        /// Awaitable form that skips both Post and the login check. The task completes with
        /// whatever result the metadata layer returns.
        /// </summary>
        public Task<Result<IList<TrackLite>>> GetTrackLitesAsync(IEnumerable<long> trackids)
        {
            TaskCompletionSource<Result<IList<TrackLite>>> tcs = new TaskCompletionSource<Result<IList<TrackLite>>>();

            _state.Metadata.GetTrackLites(trackids, QobuzContext, _state.Music.Library.LibraryApi.ContentPreferencesString, result =>
            {
                tcs.SetResult(result);
            });

            return tcs.Task;
        }

        public void GetAlbumLites(IEnumerable<long> albumids, ResultCallback<IList<AlbumLite>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }


                _state.Metadata.GetAlbumLites(albumids, QobuzContext, _state.Music.Library.LibraryApi.ContentPreferencesString, result =>
                {
                    clientcx.Post(() =>
                    {
                        cb_result(result);
                    });
                });
            });
        }

        public void GetEquivalentAlbumLites(IEnumerable<long> albumids, ResultCallback<IList<AlbumLite>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                // Only album ids of the Qobuz type are passed on. Other ids are dropped silently
                // and will not appear in the result.
                _state.Metadata.GetEquivalentAlbumLites(albumids.Where(x => TinySooid.GetType(x) == SooidType.QobuzAlbum), QobuzContext, _state.Music.Library.LibraryApi.ContentPreferencesString, result =>
                {
                    clientcx.Post(() =>
                    {
                        cb_result(result);
                    });
                });
            });
        }

        public void GetPerformerLites(IEnumerable<long> performerids, ResultCallback<IList<PerformerLite>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                _state.Metadata.GetPerformerLites(performerids, QobuzContext, result =>
                {
                    clientcx.Post(() =>
                    {
                        cb_result(result);
                    });
                });
            });
        }


        public bool SupportsGetWorkLites
        {
            get
            {
                return true;
            }
        }

        public void GetWorkLites(IEnumerable<long> workids, ResultCallback<IList<WorkLite>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                _state.Metadata.GetWorkLites(workids, QobuzContext, result =>
                {
                    clientcx.Post(() =>
                    {
                        cb_result(result);
                    });
                });
            });
        }

        internal void GetAlbumTrackLitesInternal(long albumid, ResultCallback<IList<TrackLite>> cb_result)
        {
            _state.Metadata.GetAlbumTrackLitesInternal(albumid, QobuzContext, cb_result);
        }

        public void GetAlbumTrackLites(long albumid, ResultCallback<IList<TrackLite>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }


                _state.Metadata.GetAlbumTrackLites(albumid, QobuzContext, result =>
                {
                    clientcx.Post(() =>
                    {
                        cb_result(result);
                    });
                });
            });
        }

        /// <summary>
        /// Wraps the callback form, so it keeps the login check and the posting. The task completes
        /// when the posted result runs.
        /// </summary>
        public Task<Result<IList<TrackLite>>> GetAlbumTrackLitesAsync(long albumid)
        {
            TaskCompletionSource<Result<IList<TrackLite>>> tcs = new TaskCompletionSource<Result<IList<TrackLite>>>();

            GetAlbumTrackLites(albumid, result =>
            {
                tcs.SetResult(result);
            });

            return tcs.Task;
        }

        public void GetPerformanceTrackLites(long performanceid, ResultCallback<IList<TrackLite>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }


                _state.Metadata.GetPerformanceTrackLites(performanceid, QobuzContext, result =>
                {
                    clientcx.Post(() =>
                    {
                        cb_result(result);
                    });
                });
            });
        }

        public void GetAlbum(long albumid, ResultCallback<Zalsabex.Broker.Api.Album> cb_result)
        {
            GetAlbum(albumid, GetAlbumMode.Full, cb_result);
        }

        public void GetAlbum(long albumid, GetAlbumMode mode, ResultCallback<Zalsabex.Broker.Api.Album> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }


                _state.Metadata.GetAlbum(albumid, mode, QobuzContext, result =>
                {
                    clientcx.Post(() =>
                    {
                        cb_result(result);
                    });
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
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }


                _state.Metadata.GetPerformer(performerid, mode, QobuzContext, result =>
                {
                    clientcx.Post(() =>
                    {
                        cb_result(result);
                    });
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
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }


                _state.Metadata.GetWork(workid, mode, QobuzContext, result =>
                {
                    clientcx.Post(() =>
                    {
                        cb_result(result);
                    });
                });
            });
        }

        /// <summary>
        /// Child genres of the given parent, reduced to name and id. The other GetGenres overload
        /// makes the same call with a null parent.
        /// </summary>
        public void GetGenres(string parentGenreId, ResultCallback<IList<QobuzGenre>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                Proxy.GetGenreList(parent_genre_id : parentGenreId,null, null, new ResultCallback<Zalsabex.Qobuz.PartialList<Zalsabex.Qobuz.Genre>>(result =>
                {
                    if (result.IsSuccess)
                    {
                        List<QobuzGenre> genres = new List<QobuzGenre>(result.Value.Items.Select(x => new QobuzGenre { Name = x.Name, GenreId = x.GenreId }));

                        clientcx.Post(() => cb_result(genres));
                    }
                    else
                    {
                        clientcx.Post(() => cb_result(result.Status));
                    }
                }));
            });
        }

        /// <summary>
        /// Loads the work through GetWork, which supplies the login check and posting, then asks
        /// the work for its performances from this service. A failed work lookup is passed on with
        /// its status, and the performance query answers cb_result itself.
        /// </summary>
        public void WorkPerformanceQuery(long workid,System.Sooid profileid,GetPerformancesMode mode, WorkPerformanceQueryCriteria criteria, ResultCallback<Query<Performance>> cb_result)
        {
            GetWork(workid, new ResultCallback<Work>(result =>
            {
                if (result.IsSuccess)
                {
                    result.Value.GetPerformances(profileid, MediaSource.Qobuz, mode, criteria, cb_result);
                }
                else
                {
                    cb_result(new Result<Query<Performance>>(result));
                }
            }));
        }

        /// <summary>
        /// Fetches from the service rather than the metadata layer, then reuses or creates the
        /// stored wrapper, so the caller receives the shared playlist object.
        /// </summary>
        public void GetPlaylist(System.Sooid playlistid, ResultCallback<Zalsabex.Broker.Api.Playlist> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }
                
                _qobuzproxy.GetPlaylist(playlistid.StringData, result =>
                {
                    if (result.IsSuccess)
                    {
                        var ret = GetOrCreatePlaylist(result.Value);

                        clientcx.Post(() => cb_result(ret));
                    }
                    else
                    {
                        clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.Playlist>(result)));
                    }
                });
            });
        }

        public void GetPlaylistTrackLites(System.Sooid playlistid, ResultCallback<IList<TrackLite>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                // All tracks are requested in one call. The ids are then resolved in partitions so
                // a large playlist does not become one oversized metadata request.
                Proxy.GetPlaylistTracks(playlistid.StringData, 0, int.MaxValue, new ResultCallback<Zalsabex.Qobuz.PartialList<Zalsabex.Qobuz.Track>>(result =>
                {
                    if (result.IsSuccess)
                    {
                        var trackids = result.Value.Items.Select(x => x.TrackId.ToQobuzTrackId());

                        GetTrackLitesInternalPartitioned(trackids, new ResultCallback<IList<TrackLite>>(result2 => 
                        {
                            if(result2.IsSuccess)
                            {
                                clientcx.Post(() => cb_result(new Result<IList<TrackLite>>(result2.Value)));
                            }
                            else
                            {
                                clientcx.Post(() => cb_result(new Result<IList<TrackLite>>(result2)));
                            }
                        }));
                    }
                    else
                    {
                        clientcx.Post(() => cb_result(new Result<IList<TrackLite>>(result)));
                    }
                })); 
            });
        }

        /// <summary>
        /// Awaits the callback form, so the login check and posting still apply.
        /// </summary>
        public async Task<Result<IList<TrackLite>>> GetPlaylistTrackLitesAsync(System.Sooid playlistid)
        {
            TaskCompletionSource<Result<IList<TrackLite>>> tcs = new TaskCompletionSource<Result<IList<TrackLite>>>();
            this.GetPlaylistTrackLites(playlistid, result => tcs.SetResult(result));
            return await tcs.Task;
        }

        /// <summary>
        /// Unlike its neighbours, this is not queued and has no login check. The callback comes
        /// straight from the metadata layer.
        /// </summary>
        public void GetPerformerMainAlbumLites(long performerid, ResultCallback<IList<AlbumLite>> cb_result)
        {
            _state.Metadata.GetPerformerMainAlbumLites(new long[] { performerid }, QobuzContext, cb_result);
        }

        /// <summary>
        /// Fetches the album from the service and turns its goodies into aux files. The long id is
        /// converted back to the service's album id string first.
        /// </summary>
        public void GetAlbumAuxFiles(long album_id,ResultCallback<IList<AuxFile>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                _qobuzproxy.GetAlbum(TinySooid.Get(album_id).StringData,null,new ResultCallback<Zalsabex.Qobuz.Album>(result =>
                {
                    if (result.IsSuccess)
                    {
                        // Only goodies with format id "21" are shown as aux files. Every resulting
                        // item is reported as a PDF document.
                        var ret = result.Value.Goodies.Where(x => x.FileFormatId == "21").Select(x=>(AuxFile)new QobuzGoodyAuxFile(x)).ToList();

                        clientcx.Post(() => cb_result(new Result<IList<AuxFile>>(ret)));
                    }
                    else
                    {
                        clientcx.Post(() => cb_result(new Result<IList<AuxFile>>(result)));
                    }
                }));

            });
        }

        /// <summary>
        /// The three Translate methods share this shape and differ only in the metadata call. Only
        /// the album one passes the content preferences string.
        /// </summary>
        public void TranslateAlbumId(long id, ResultCallback<long?> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                _state.Metadata.TranslateAlbumId(id, QobuzContext, _state.Music.Library.LibraryApi.ContentPreferencesString, result =>
                {
                    clientcx.Post(() =>
                    {
                        cb_result(result);
                    });
                });
            });
        }

        public void TranslatePerformerId(long id, ResultCallback<long?> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                _state.Metadata.TranslatePerformerId(id, QobuzContext, result =>
                {
                    clientcx.Post(() =>
                    {
                        cb_result(result);
                    });
                });
            });
        }

        public void TranslateWorkId(long id, ResultCallback<long?> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                _state.Metadata.TranslateWorkId(id, QobuzContext, result =>
                {
                    clientcx.Post(() =>
                    {
                        cb_result(result);
                    });
                });
            });
        }

        // Proxy methods

        public void AddToLibrary(IList<long> objectids, ResultCallback cb_result)
        {
            // Ids are decoded from their long form before filtering. The backend call gets a null
            // callback, so the caller hears Success as soon as the request is handed over, before
            // the backend reports anything.
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                // Only tracks, albums and performers are kept. Other ids are dropped, and the call
                // still reports Success.
                List<System.Sooid> songids = objectids.Select(x => TinySooid.Get(x)).Where(x => x.Type == SooidType.QobuzTrack || x.Type == SooidType.QobuzAlbum || x.Type == SooidType.QobuzPerformer).ToList();

                _storagebackend.AddToLibrary(songids, null);

                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        /// <summary>
        /// Success is reported as soon as the backend call returns, and there is no login check on
        /// this path.
        /// </summary>
        public void DeletePlaylist(System.Sooid playlistid, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                _storagebackend.DeletePlaylist(playlistid);

                clientcx.Post(() =>
                {
                    cb_result(Status.Success);
                });
            });
        }

        /// <summary>
        /// Title-only update: it passes null for the description and the track list, and ignores
        /// the result.
        /// </summary>
        internal void UpdatePlaylistName(System.Sooid filekey, string title, bool should_sync)
        {
            Post(() => _storagebackend.UpdatePlaylist(filekey, title, null, null, should_sync, res => 
            {
            }));
        }

        internal void UpdatePlaylistDescription(System.Sooid filekey, string description, bool should_sync)
        {
            Post(() => _storagebackend.UpdatePlaylist(filekey, null, description, null, should_sync, res => 
            {
            }));
        }

        /// <summary>
        /// Replaces the whole track list. This is the only playlist update here whose result
        /// reaches a caller.
        /// </summary>
        internal void UpdatePlaylistTracks(System.Sooid filekey, IList<System.Sooid> newtrackids, bool should_sync, ResultCallback cb_result)
        {
            Post(clientcx => 
            {
                _storagebackend.UpdatePlaylist(filekey, null, null, newtrackids, should_sync, result => 
                {
                    clientcx.Post(() => 
                    {
                        cb_result(result);
                    });
                });
            });
        }

        internal void RemoveItemsFromPlaylist(System.Sooid filekey, IList<System.Sooid> existing_sooids,IList<int> indicestoremove)
        {
            // This is read directly, without Post, so it runs on the caller's thread. An unknown
            // playlist is ignored silently.
            CachedPlaylist p = _storagebackend.GetCachedLibraryPlaylist(filekey);

            if(p == null)
            {
                return;
            }

            // Removal is by position in the cached track list. For example, ids [a, b, c] with
            // indices [1] become [a, c], and the result is synced.
            UpdatePlaylistTracks(
                    filekey,
                    newtrackids: p.TrackIds.Where((id,index)=>!indicestoremove.Contains(index)).ToList(),
                    should_sync: true,
                    res => 
            {
            });
        }

        /// <summary>
        /// Featured albums go through the second proxy. The enum is converted by name from the
        /// service client's type to the proxy's type, so both must share member names. The delegate
        /// runs later inside AlbumsListRequest, after its login check, which is when the token is
        /// read.
        /// </summary>
        private void _get_featured_albums(Zalsabex.Qobuz.FeaturedAlbumsType type, int offset, int count, IList<string> filter_genre_ids, ResultCallback<Zalsabex.Broker.Api.PartialList<AlbumLite>> cb_result)
        {
            AlbumsListRequest(() => this._roonqobuzproxy.FeaturedAlbums(this._accountdata.UserToken, Base.Utils.Parse<Zalsabex.ServiceProxies.QobuzService.FeaturedAlbumsType>(type.ToString()), QobuzContext.Collection, null, filter_genre_ids, offset, count, default(CancellationToken)), cb_result);
        }

        public void GetNewAlbums(int offset, int count, IList<string> filter_genre_ids, ResultCallback<Zalsabex.Broker.Api.PartialList<AlbumLite>> cb_result)
        {
            Base.Log.WriteInfo(@"[client/qobuz] GenresProblem: GetNewAlbums filter_genre_ids: {0}",string.Join(", ", filter_genre_ids));
            _get_featured_albums(Zalsabex.Qobuz.FeaturedAlbumsType.NewReleases, offset, count, filter_genre_ids, cb_result);
        }
        public void GetStillTrendingAlbums(int offset, int count, IList<string> filter_genre_ids, ResultCallback<Zalsabex.Broker.Api.PartialList<AlbumLite>> cb_result)
        {
            _get_featured_albums(Zalsabex.Qobuz.FeaturedAlbumsType.Trending, offset, count, filter_genre_ids, cb_result);
        }
        public void GetPressAwardsAlbums(int offset, int count, IList<string> filter_genre_ids, ResultCallback<Zalsabex.Broker.Api.PartialList<AlbumLite>> cb_result)
        {
            _get_featured_albums(Zalsabex.Qobuz.FeaturedAlbumsType.PressAwards, offset, count, filter_genre_ids, cb_result);
        }
        public void GetTopAlbums(int offset, int count, IList<string> filter_genre_ids, ResultCallback<Zalsabex.Broker.Api.PartialList<AlbumLite>> cb_result)
        {
            _get_featured_albums(Zalsabex.Qobuz.FeaturedAlbumsType.Top, offset, count, filter_genre_ids, cb_result);
        }
        public void GetQobuzissimesAlbums(int offset, int count, IList<string> filter_genre_ids, ResultCallback<Zalsabex.Broker.Api.PartialList<AlbumLite>> cb_result)
        {
            _get_featured_albums(Zalsabex.Qobuz.FeaturedAlbumsType.Qobuzissimes, offset, count, filter_genre_ids, cb_result);
        }
        public void GetIdealDiscographyAlbums(int offset, int count, IList<string> filter_genre_ids, ResultCallback<Zalsabex.Broker.Api.PartialList<AlbumLite>> cb_result)
        {
            _get_featured_albums(Zalsabex.Qobuz.FeaturedAlbumsType.IdealDiscography, offset, count, filter_genre_ids, cb_result);
        }

        /// <summary>
        /// All curated playlist lists use the editor-pick type and differ only by tag, and a null
        /// tag is sent as a one-element array holding null. Playlists with zero tracks are dropped
        /// from Items while Offset and TotalCount keep the service's values, so a page can hold
        /// fewer items than were requested.
        /// </summary>
        private void _get_featured_playlists(int offset, int count, IList<string> filter_genre_ids, FeaturedPlaylistsType type, string tag, ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                _qobuzproxy.GetFeaturedPlaylists(type, new[] { tag }, filter_genre_ids, offset, count, new ResultCallback<Zalsabex.Qobuz.PartialList<Zalsabex.Qobuz.Playlist>>(result =>
                {
                    if (result.IsSuccess)
                    {
                        Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist> ret = new Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>
                        {
                            Items = result.Value.Items.Where(pl=>pl.TrackCount != 0).Select(x => (Zalsabex.Broker.Api.Playlist)GetOrCreatePlaylist(x)).ToList(),
                            Offset = result.Value.Offset,
                            TotalCount = result.Value.TotalCount,
                        };

                        clientcx.Post(() =>
                        {
                            cb_result(ret);
                        });
                    }
                    else
                    {
                        clientcx.Post(() =>
                        {
                            cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result));
                        });
                    }
                }));
            });
        }


        /// <summary>
        /// No tag, so every editor pick is listed.
        /// </summary>
        public void GetAllEditorPickPlaylists(int offset, int count, IList<string> filter_genre_ids, ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            _get_featured_playlists(offset, count, filter_genre_ids, FeaturedPlaylistsType.EditorPick, null, cb_result);
        }

        public void GetNewPlaylists(int offset, int count, IList<string> filter_genre_ids, ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            _get_featured_playlists(offset, count, filter_genre_ids, FeaturedPlaylistsType.EditorPick, "new", cb_result);
        }

        public void GetFocusPlaylists(int offset, int count, IList<string> filter_genre_ids, ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            _get_featured_playlists(offset, count, filter_genre_ids, FeaturedPlaylistsType.EditorPick, "focus", cb_result);
        }

        public void GetListeningWithPlaylists(int offset, int count, IList<string> filter_genre_ids, ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            _get_featured_playlists(offset, count, filter_genre_ids, FeaturedPlaylistsType.EditorPick, "danslecasque", cb_result);
        }

        public void GetLabelStoriesPlaylists(int offset, int count, IList<string> filter_genre_ids, ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            _get_featured_playlists(offset, count, filter_genre_ids, FeaturedPlaylistsType.EditorPick, "label", cb_result);
        }

        public void GetMoodPlaylists(int offset, int count, IList<string> filter_genre_ids, ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            _get_featured_playlists(offset, count, filter_genre_ids, FeaturedPlaylistsType.EditorPick, "mood", cb_result);
        }

        public void GetArtistPlaylists(int offset, int count, IList<string> filter_genre_ids, ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            _get_featured_playlists(offset, count, filter_genre_ids, FeaturedPlaylistsType.EditorPick, "artist", cb_result);
        }

        public void GetEventPlaylists(int offset, int count, IList<string> filter_genre_ids, ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            _get_featured_playlists(offset, count, filter_genre_ids, FeaturedPlaylistsType.EditorPick, "event", cb_result);
        }

        public void GetHiFiAudioPartnerPlaylists(int offset, int count, IList<string> filter_genre_ids, ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            _get_featured_playlists(offset, count, filter_genre_ids, FeaturedPlaylistsType.EditorPick, "partner", cb_result);
        }

        /// <summary>
        /// The account's own playlists, with no track-count filter and the same wrapper reuse as
        /// the featured lists.
        /// </summary>
        public void GetMyPlaylists(int offset, int count, ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                _qobuzproxy.GetUserPlaylists(null, null, null, offset, count, new ResultCallback<Zalsabex.Qobuz.PartialList<Zalsabex.Qobuz.Playlist>>(result =>
                {
                    if (result.IsSuccess)
                    {
                        Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist> ret = new Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>
                        {
                            Items = result.Value.Items.Select(x => (Zalsabex.Broker.Api.Playlist)GetOrCreatePlaylist(x)).ToList(),
                            Offset = result.Value.Offset,
                            TotalCount = result.Value.TotalCount,
                        };

                        clientcx.Post(() =>
                        {
                            cb_result(ret);
                        });
                    }
                    else
                    {
                        clientcx.Post(() =>
                        {
                            cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result));
                        });
                    }
                }));
            });
        }

        /// <summary>
        /// The delegate is only built here. It reads the account fields when TracksListRequest
        /// invokes it on the module thread, after the login check.
        /// </summary>
        public void GetFavoriteTracks(int offset, int count, ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>> cb_result)
        {
            Func<Task<Result<Zalsabex.ServiceProxies.MetadataService2.TracksContainer>>> cb_gettrackstask = () => _roonqobuzproxy.FavoriteTracks(_accountdata.LoginResult.UserId, _accountdata.UserToken, QobuzContext.Collection, offset, count, default(CancellationToken));
            TracksListRequest(cb_gettrackstask, cb_result);
        }

        public void GetFavoriteAlbums(int offset, int count, ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
        {
            Func<Task<Result<Zalsabex.ServiceProxies.MetadataService2.AlbumsContainer>>> cb_getalbumstask = () => _roonqobuzproxy.FavoriteAlbums(_accountdata.LoginResult.UserId, _accountdata.UserToken, QobuzContext.Collection, offset, count, default(CancellationToken));
            AlbumsListRequest(cb_getalbumstask, cb_result);
        }


        /// <summary>
        /// Runs on the media thread through PostAsync and awaits the proxy there. The request
        /// cancels through ctok.
        /// </summary>
        internal Task<Result<int>> GetFavoriteTracksTotalAsync(CancellationToken ctok)
        {
            return SharedState<MediaThread>.PostAsync(async () => 
            {
                if (!IsLoggedIn)
                {
                    return new Result<int>(Status.NotLoggedIn);
                }

                // Asking for zero items returns only the totals, so the favourites count can be
                // fetched without downloading any entries.
                Result<Zalsabex.ServiceProxies.MetadataService2.TracksContainer> result = await _roonqobuzproxy.FavoriteTracks(_accountdata.LoginResult.UserId, _accountdata.UserToken, QobuzContext.Collection, 0, 0, ctok);

                return result.IsSuccess ? new Result<int>(result.Value.totalCount) : new Result<int>(result);
            });
        }

        internal Task<Result<int>> GetFavoriteAlbumsTotalAsync(CancellationToken ctok)
        {
            return SharedState<MediaThread>.PostAsync(async () =>
            {
                if (!IsLoggedIn)
                {
                    return new Result<int>(Status.NotLoggedIn);
                }

                Result<Zalsabex.ServiceProxies.MetadataService2.AlbumsContainer> result = await _roonqobuzproxy.FavoriteAlbums(_accountdata.LoginResult.UserId, _accountdata.UserToken, QobuzContext.Collection, 0, 0, ctok);

                return result.IsSuccess ? new Result<int>(result.Value.totalCount) : new Result<int>(result);
            });
        }

        public void GetFavoriteArtists(int offset, int count, ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.PerformerLite>> cb_result)
        {
            Func<Task<Result<Zalsabex.ServiceProxies.MetadataService2.PerformersContainer>>> cb_getperformerstask = () => _roonqobuzproxy.FavoriteArtists(_accountdata.LoginResult.UserId, _accountdata.UserToken, QobuzContext.Collection, offset, count, default(CancellationToken));
            PerformersListRequest(cb_getperformerstask, cb_result);
        }

        /// <summary>
        /// Shared driver for album list requests. It checks the login, awaits the delegate, checks
        /// the login again, then converts the container into album lites with the offset and total
        /// from the response.
        /// </summary>
        public void AlbumsListRequest(Func<Task<Result<Zalsabex.ServiceProxies.MetadataService2.AlbumsContainer>>> cb_getalbumstask, ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
        {
            Post(async clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                Result<Zalsabex.ServiceProxies.MetadataService2.AlbumsContainer> result = await cb_getalbumstask();

                // Checked again after the await. A logout during the request must not return data
                // tied to the old account.
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                if (result.IsSuccess)
                {
                    Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite> ret = new Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>
                    {
                        Items = _state.Metadata.GetAlbumLites(QobuzContext, result.Value),
                        Offset = result.Value.offset,
                        TotalCount = result.Value.totalCount,
                    };

                    // The id logging is wrapped, so a failure while formatting ids cannot stop the
                    // result from being posted.
                    try
                    {
                        var albumIdsAfterMapping = ret.Items?.Select(a => a != null ? a.AlbumIdForMobile().TinySooidToApi() : "<null>").ToList() ?? new List<string>();
                        Base.Log.WriteInfo("[client/qobuz] GenresProblem Broker: AlbumsListRequest returned albums count={0} ids={1}", albumIdsAfterMapping.Count, string.Join(", ", albumIdsAfterMapping));
                    }
                    catch (Exception ex)
                    {
                        Base.Log.WriteWarning("[client/qobuz] GenresProblem Broker: AlbumsListRequest logging failed: {0}", ex.Message);
                    }

                    clientcx.Post(() =>
                    {
                        cb_result(ret);
                    });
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
        /// Same flow as AlbumsListRequest, for tracks and without the id logging.
        /// </summary>
        public void TracksListRequest(Func<Task<Result<Zalsabex.ServiceProxies.MetadataService2.TracksContainer>>> cb_gettrackstask, ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>> cb_result)
        {
            Post(async clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                Result<Zalsabex.ServiceProxies.MetadataService2.TracksContainer> result = await cb_gettrackstask();

                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                if (result.IsSuccess)
                {
                    Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite> ret = new Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>
                    {
                        Items = _state.Metadata.GetTrackLites(QobuzContext, result.Value),
                        Offset = result.Value.offset,
                        TotalCount = result.Value.totalCount,
                    };

                    clientcx.Post(() =>
                    {
                        cb_result(ret);
                    });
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

        /// <summary>
        /// Same flow again, for performers.
        /// </summary>
        public void PerformersListRequest(Func<Task<Result<Zalsabex.ServiceProxies.MetadataService2.PerformersContainer>>> cb_getperformerstask, ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.PerformerLite>> cb_result)
        {
            Post(async clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                Result<Zalsabex.ServiceProxies.MetadataService2.PerformersContainer> result = await cb_getperformerstask();

                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                if (result.IsSuccess)
                {
                    Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.PerformerLite> ret = new Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.PerformerLite>
                    {
                        Items = _state.Metadata.GetPerformerLites(QobuzContext, result.Value),
                        Offset = result.Value.offset,
                        TotalCount = result.Value.totalCount,
                    };

                    clientcx.Post(() =>
                    {
                        cb_result(ret);
                    });
                }
                else
                {
                    clientcx.Post(() =>
                    {
                        cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.PerformerLite>>(result));
                    });
                }
            });
        }

        /// <summary>
        /// Reports a playback start to the service and keeps the event under the zone for
        /// NotifyPlaybackEnded to finish. It runs on the caller's thread with no Post. The track id
        /// comes from info.ContentSooid and is null when that is null, and the start time is local
        /// time.
        /// </summary>
        public void NotifyPlaybackStarted(System.Sooid zone_id, Eldelin.Broker.IPlayable media, System.Sooid? profileid, AudioPlaybackInfo info)
        {
            if (_accountdata?.LoginResult?.User != null)
            {
                System.Sooid media_id = TinySooid.Get(media.MediaId);
                StreamEvent se = new StreamEvent
                {
                    UserId = _accountdata.LoginResult.UserId,
                    CredentialId = _accountdata.LoginResult.User.Credential.CredentialId,
                    DeviceId = _accountdata.LoginResult.User.Device.DeviceId,
                    TrackId = info.ContentSooid?.StringData,
                    Duration = 0,
                    Intent = FileIntent.Stream,
                    IsOnline = true,
                    IsSample = false,
                    IsLocal = false,
                    StartTime = DateTime.Now,
                };

                // Start events are kept per zone. A new start in the same zone replaces the old
                // one, so the old one never gets an end report.
                _streamevents[zone_id] = se;

                List<StreamEvent> events = new List<StreamEvent> { se };
                // Report failures are ignored, and only success is logged.
                _qobuzproxy.ReportStreamingStart(events, res =>
                {
                    if (res.IsSuccess)
                    {
                        Log.WriteDebug("streaming start result: {0}", res.Value);
                    }
                });
            }
        }

        /// <summary>
        /// Sends the matching start event again with the played duration filled in. Nothing is sent
        /// when no start was kept for the zone.
        /// </summary>
        public void NotifyPlaybackEnded(System.Sooid zone_id, Eldelin.Broker.IPlayable media, System.Sooid? profileid, int accountingseconds, int accountingmaxpos, AudioPlaybackInfo info)
        {
            // find matching start event
            if (_streamevents.TryGetValue(zone_id ,out StreamEvent se))
            {
                if (_accountdata?.LoginResult?.User != null)
                {
                    List<StreamEvent> events = new List<StreamEvent> { se };

                    // The stored event object itself is updated, so the end report carries the
                    // start's ids and start time.
                    se.Duration = accountingseconds;
                    _qobuzproxy.ReportStreamingEnd(events, res =>
                    {
                        if (res.IsSuccess)
                        {
                            Log.WriteDebug("streaming end result: {0}", res.Value);
                        }
                    });
                }

                // The entry is removed even if the user logged out, so an unmatched start is not
                // reported later against another play.
                _streamevents.Remove(zone_id);
            }
        }

        /// <summary>
        /// This uses a weak table keyed by slot, so starts that never end disappear with their slot
        /// instead of building up.
        /// </summary>
        readonly ConditionalWeakTable<DropsLicensingPairing.Slot,StreamEvent>/*!*/ _dropstreamevents = new ConditionalWeakTable<DropsLicensingPairing.Slot, StreamEvent>();

        /// <summary>
        /// Slot-keyed form of the start report. It is queued on the module thread, and skipped or
        /// failed reports are logged.
        /// </summary>
        public void NotifyDropPlaybackStarted(DropsLicensingPairing.Slot play, string trackid)
        {
            Post(clientcx =>
            {
                if (_accountdata?.LoginResult?.User == null)
                {
                    Log.WriteWarning("[Drops][licensing] qobuz start for '{0}' not reported: not logged in", trackid);
                    return;
                }

                StreamEvent se = new StreamEvent
                {
                    UserId = _accountdata.LoginResult.UserId,
                    CredentialId = _accountdata.LoginResult.User.Credential.CredentialId,
                    DeviceId = _accountdata.LoginResult.User.Device.DeviceId,
                    TrackId = trackid,
                    Duration = 0,
                    Intent = FileIntent.Stream,
                    IsOnline = true,
                    IsSample = false,
                    IsLocal = false,
                    StartTime = DateTime.Now,
                };

                // AddOrUpdate replaces any earlier start for the same slot, so only the latest
                // start can be ended.
                _dropstreamevents.AddOrUpdate(play, se);

                Log.WriteInfo("[Drops][licensing] qobuz START trackid={0}", trackid);
                _qobuzproxy.ReportStreamingStart(new List<StreamEvent> { se }, res =>
                {
                    if (res.IsSuccess)
                    {
                        Log.WriteDebug("[Drops][licensing] qobuz start result: {0}", res.Value);
                    }
                    else
                    {
                        Log.WriteWarning("[Drops][licensing] qobuz start failed for '{0}': {1}", trackid, res.Status);
                    }
                });
            });
        }

        public void NotifyDropPlaybackEnded(DropsLicensingPairing.Slot play, string trackid, int accountingseconds)
        {
            Post(clientcx =>
            {
                // An end with no recorded start for the slot is logged and not reported.
                if (!_dropstreamevents.TryGetValue(play, out StreamEvent se))
                {
                    Log.WriteWarning("[Drops][licensing] qobuz end for '{0}' not reported: no matching start", trackid);
                    return;
                }
                // The entry is removed before the login check, so each start is matched at most
                // once.
                _dropstreamevents.Remove(play);

                if (_accountdata?.LoginResult?.User == null)
                {
                    Log.WriteWarning("[Drops][licensing] qobuz end for '{0}' not reported: not logged in", trackid);
                    return;
                }

                // The same event object as the start, now carrying the played duration.
                se.Duration = accountingseconds;

                Log.WriteInfo("[Drops][licensing] qobuz END trackid={0} seconds={1}", trackid, accountingseconds);
                _qobuzproxy.ReportStreamingEnd(new List<StreamEvent> { se }, res =>
                {
                    if (res.IsSuccess)
                    {
                        Log.WriteDebug("[Drops][licensing] qobuz end result: {0}", res.Value);
                    }
                    else
                    {
                        Log.WriteWarning("[Drops][licensing] qobuz end failed for '{0}': {1}", trackid, res.Status);
                    }
                });
            });
        }

        /// <summary>
        /// Start events for zone playback, keyed by zone id. The Notify methods use it directly,
        /// not through Post.
        /// </summary>
        private readonly Dictionary<System.Sooid, StreamEvent> _streamevents = new Dictionary<System.Sooid, StreamEvent>();

        /// <summary>
        /// Read-only aux file built from one album goody. The URL, name and description are copied,
        /// and every other property is fixed. The Changed event ignores its handlers, because the
        /// object never changes.
        /// </summary>
        public class QobuzGoodyAuxFile : AuxFile, AuxFileBase, FolderItem
        {
            public QobuzGoodyAuxFile(Goody g)
            {
                this._url = g.Url;
                this._title = g.Name;
                this._subtitle = g.Description;
            }

            private readonly string _url;
            private readonly string _title;
            private readonly string _subtitle;

            public long AuxFileId 
            {
                get 
                {
                    // Goodies are not stored locally, so they have no file id and use -1.
                    return -1;
                }
            }

            public Zalsabex.Broker.Api.Broker Broker
            {
                get
                {
                    return Zalsabex.Broker.Modules.Core.Api;
                }
            }

            public MediaSource Source
            {
                get
                {
                    return MediaSource.Qobuz;
                }
            }

            public string Type
            {
                get
                {
                    return "Document";
                }
            }

            /// <summary>
            /// A new location value on every read, pointing at the main service location.
            /// </summary>
            public ContentLocation ContentLocation 
            {
                get 
                {
                    return new ContentLocation(Locations.Qobuz);
                }
            }

            public long? FileKey 
            {
                get 
                {
                    return null;
                }
            }

            public string Url 
            {
                get 
                {
                    return _url;
                }
            }

            public string Title
            {
                get 
                {
                    return _title;
                }
            }

            public string Subtitle
            {
                get 
                {
                    return _subtitle;
                }
            }

            public long? FileSize 
            {
                get 
                {
                    return null;
                }
            }

            public DateTime? ModificationTime { get { return null; } }
            public DateTime? CreationTime { get { return null; } }

            public AuxFileImageProperties ImageProperties 
            {
                get 
                {
                    return null;
                }
            }

            public AuxFileDocumentProperties DocumentProperties
            {
                get 
                {
                    return new AuxFileDocumentProperties{Format=Zalsabex.Broker.Api.DocumentFormat.Pdf};
                }
            }

            /// <summary>
            /// FolderItem members are explicit implementations. The folder view sees no path, size,
            /// count or times, and the same location as the aux file view.
            /// </summary>
            string FolderItem.PathName {get {return null;}}
            long? FolderItem.FileSize { get {return null;} }
            int? FolderItem.TrackCount {get {return null;}}
            DateTime? FolderItem.ModificationTime {get {return null;}}
            DateTime? FolderItem.AddedTime {get {return null;}}
            ContentLocation FolderItem.ContentLocation {get {return this.ContentLocation;}}

            public event Action<AuxFile> Changed
            {
                add { }
                remove { }
            }
        }


    }

}
