/*
 * Keeps the broker's account session and machine licence. It loads and saves account data on disk,
 * logs in by email and password or by SSO with a PKCE code, refreshes the token and auth on a
 * heartbeat timer, and allocates this machine against the account server. Most changes to the
 * stored AccountsData pass through _DataUpdated, which saves the data, rebuilds the Account object
 * and the status mirrors, and raises the Changed, IsLoggedInChanged and IsLicensedChanged events.
 * Server callbacks hold the AccountsData they started with. Through ticket and token gates, they
 * drop their result when a login, logout or newer refresh has replaced that data. A login in
 * flight is tracked in _pending_login, so refreshes and new logins wait for it or step aside.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Eldelin;
using Zalsabex.BitsManagement;
using Zalsabex.Concurrency;
using Zalsabex.Media;
using Zalsabex.ServiceProxies.SSOLoginServer;
using AccountStatus = Zalsabex.Broker.Api.AccountStatus;
using MachineStatus = Zalsabex.Broker.Api.MachineStatus;
using Status = Base.Status;

namespace Zalsabex.Broker
{
    public sealed partial class Accounts : SharedObject<Accounts, MiscThread>, Zalsabex.Broker.Api.Accounts
    {
        /// <summary>
        /// Fixed at true; SSO login goes through LoginSSOGenerateUrl and then LoginSSOConfirm.
        /// </summary>
        public bool IsSSOSupported
        {
            get { return true; }
        }

        public unsafe bool IsLicensed
        {
            // Both conditions must hold: the stored flag, which _DataUpdated sets from
            // MachineStatus.Licensed, and the value at _seq, which must equal this object's hash
            // code as an IntPtr. When the constructor fell back to a zeroed cell, the second test
            // fails for any nonzero hash code, so IsLicensed reads false.
            get { return Read(self => self._is_licensed) && (new IntPtr(GetHashCode()) == *(nint*)_seq.ToPointer()); }
        }

        /// <summary>
        /// Raised from _DataUpdated only when the combined IsLicensed value flips, not on every
        /// change of _is_licensed.
        /// </summary>
        internal void OnIsLicensedChanged(bool b) { FireEvent(IsLicensedChangedEvent, h => h(this, b)); }
        /// <summary>
        /// A static field shared by all instances; the event accessors below register and remove
        /// handlers against it through AddHandler and RemoveHandler.
        /// </summary>
        static Event<Action<Zalsabex.Broker.Api.Accounts, bool>> IsLicensedChangedEvent = new Event<Action<Zalsabex.Broker.Api.Accounts, bool>>();
        public event Action<Zalsabex.Broker.Api.Accounts, bool> IsLicensedChanged
        {
            add { AddHandler(IsLicensedChangedEvent, value); }
            remove { RemoveHandler(IsLicensedChangedEvent, value); }
        }

        public bool IsLoggedIn
        {
            get { return Read(self => self._is_loggedin); }
        }

        /// <summary>
        /// Null when no account data is loaded.
        /// </summary>
        internal string AuthToken
        {
            get { return Read(self => self._data?.Token); }
        }

        /// <summary>
        /// Raised by _DataUpdated when the derived logged-in flag changes, before the state object
        /// is notified.
        /// </summary>
        internal void OnIsLoggedInChanged(bool b) { FireEvent(IsLoggedInChangedEvent, h => h(this, b)); }
        static Event<Action<Zalsabex.Broker.Api.Accounts, bool>> IsLoggedInChangedEvent = new Event<Action<Zalsabex.Broker.Api.Accounts, bool>>();

        public event Action<Zalsabex.Broker.Api.Accounts, bool> IsLoggedInChanged
        {
            add { AddHandler(IsLoggedInChangedEvent, value); }
            remove { RemoveHandler(IsLoggedInChangedEvent, value); }
        }

        /// <summary>
        /// Raised at the end of every _DataUpdated and by _Clear, so listeners see each rewrite of
        /// the status fields.
        /// </summary>
        internal void OnChanged() { FireEvent(ChangedEvent, h => h(this)); }
        static Event<Action<Zalsabex.Broker.Api.Accounts>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.Accounts>>();

        public event Action<Zalsabex.Broker.Api.Accounts> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        /// <summary>
        /// Shallow copy for the SharedObject base: the clone shares the proxies, slots, bump list
        /// and the AccountsData instance with the original.
        /// </summary>
        protected override Accounts Copy()
        {
            return (Accounts)MemberwiseClone();
        }

        /// <summary>
        /// Proxy for the SSO login service, used to build the login URL and to trade the returned
        /// code and verifier for a token.
        /// </summary>
        internal readonly Zalsabex.ServiceProxies.SSOLoginServer.Proxy _ssoproxy = new Zalsabex.ServiceProxies.SSOLoginServer.Proxy("https://login.example/app");
        private readonly AuthServiceProxy _authproxy = new AuthServiceProxy(null);
        /// <summary>
        /// Machines offered for bumping when allocation reports NeedsBump. _UpdateMachineAllocation
        /// and BumpMachine refill it, and the licensed, expired, needs-license, account-issue and
        /// token-expiry outcomes empty it.
        /// </summary>
        private SharedList<Zalsabex.Broker.Api.BumpMachine, MiscThread> _bumpmachines = new SharedList<Zalsabex.Broker.Api.BumpMachine, MiscThread>();
        private readonly AuthRefreshSchedule _authschedule = new AuthRefreshSchedule();
        /// <summary>
        /// Minimum spacing between heartbeat-driven allocations. Login and auth refresh also push
        /// _nextmachineallocate this far ahead after they allocate.
        /// </summary>
        private readonly TimeSpan MachineAllocateInterval = TimeSpan.FromHours(4);
        /// <summary>
        /// Per-thread flag set by _StartAuthApp around the AuthApp call; EnsureAuthReady checks it
        /// first.
        /// </summary>
        private ThreadLocal<bool> _in_auth_app = new ThreadLocal<bool>(() => false);
        private readonly AuthRefreshSlot _authslot = new AuthRefreshSlot();
        /// <summary>
        /// Holds the task of the login in flight, if any. The login methods Begin and Clear it,
        /// _LogoutInternal cancels it, and EnsureAuthReady and _DataUpdated read it.
        /// </summary>
        private readonly GenerationSlot<Task<Result>> _pending_login = new GenerationSlot<Task<Result>>();
        /// <summary>
        /// Holds the PKCE verifier of the last generated SSO URL until LoginSSOConfirm uses it.
        /// </summary>
        private readonly GenerationSlot<string> _pkce_verifier = new GenerationSlot<string>();
        internal readonly State _state;
        /// <summary>
        /// Built on _pending_login and given to the account-server proxy. Logins install tokens
        /// into it, and refreshes take tickets from it that later callbacks test with IsCurrent and
        /// IsHeld.
        /// </summary>
        private readonly AccountToken<Task<Result>> _accounttoken;
        internal readonly FiveAccountServer.Proxy _proxy;

        private const string AppId = "00000000-0000-0000-0000-000000000000";
        /// <summary>
        /// Legacy account file: _Load reads it, and it is deleted once the data is saved in the v3
        /// form.
        /// </summary>
        private readonly string _accountdatapath_v2;
        /// <summary>
        /// Current account file: the JSON of AccountsData passed through ObscureHelper.
        /// </summary>
        private readonly string _accountdatapath_v3;
        /// <summary>
        /// Plain-text file holding the user id as a 32-digit hex GUID, written beside the v3 file.
        /// </summary>
        private readonly string _useridpath;
        private readonly Guid _machineid;
        /// <summary>
        /// Pointer set by the platform call in the constructor; IsLicensed and _UpdatePush compare
        /// the value it points at with GetHashCode().
        /// </summary>
        private IntPtr _seq;
        private AccountsData _data;
        private string _userid;
        private AccountStatus _accountstatus;
        private Account _account;
        private MachineStatus _machinestatus;
        private bool _is_loggedin;
        private bool _is_licensed;
        /// <summary>
        /// UTC time of the next heartbeat-driven allocation. DateTime.MinValue after InitSync makes
        /// the first eligible heartbeat allocate.
        /// </summary>
        private DateTime _nextmachineallocate;
        /// <summary>
        /// Watchdog for one auth refresh: EnsureAuthReadyCore fails an attempt with UnexpectedError
        /// if it has not completed after five minutes.
        /// </summary>
        private static readonly TimeSpan AuthRefreshTimeLimit = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Width of the random spread on retry times; _AuthRefreshFailed turns it into a factor in
        /// [-0.15, 0.15).
        /// </summary>
        private const double AuthRetryJitterFraction = 0.3;

        /// <summary>
        /// The machine GUID in its default hyphenated form, as sent with allocation, user-info and
        /// auth requests.
        /// </summary>
        public string MachineId
        {
            get
            {
                return _machineid.ToString();
            }
        }

        /// <summary>
        /// Wires the account-server proxy to the token holder, subscribes to logout, ban,
        /// reachability and machine-name events, and obtains _seq. Loading the saved account
        /// happens later, in InitSync.
        /// </summary>
        public Accounts(State state)
        {
            Bits.AddRequestPrefix("zalsabex.dsp.");

            _state = state;
            _machineid = Eldelin.MachineId.GetMachineId();
            // All three account files live in the configured database directory.
            _accountdatapath_v2 = System.IO.Path.Combine(state.Config.DatabaseLocation, "account_v2");
            _accountdatapath_v3 = System.IO.Path.Combine(state.Config.DatabaseLocation, "account_v3");
            _useridpath = System.IO.Path.Combine(state.Config.DatabaseLocation, "userid");
            _accounttoken = new AccountToken<Task<Result>>(_pending_login);
            _proxy = new FiveAccountServer.Proxy(_accounttoken);
            _proxy.LoggedOut += ev_loggedout;
            _proxy.Banned += ev_banned;
            _state.NetworkReachability.ReachabilityChanged += ev_network_changed;
            _state.Settings.MachineNameChanged += ev_machinenamechanged;
            try
            {
                // Passes this object's hash code to the platform, which returns the pointer that
                // IsLicensed later reads.
                _seq = ZalsabexPlatform.Invoke(48, 0, new IntPtr(GetHashCode()));
            }
            catch (EntryPointNotFoundException e)
            {
                // The platform routine is not in this build's native library: _seq points at no
                // sequence (zero), so IsLicensed stays false, and the broker goes on unlicensed.
                Log.WriteWarning("[accounts] platform routine not available: {0}", e.Message);
                _seq = Marshal.AllocHGlobal(IntPtr.Size);
                Marshal.WriteIntPtr(_seq, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Exposed live, so callers see each Replace and Clear made by allocation and bumping.
        /// </summary>
        public Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.BumpMachine> BumpMachines => _bumpmachines;

        /// <summary>
        /// Renames the machine on the server only while account data is loaded; the result is
        /// ignored.
        /// </summary>
        private void ev_machinenamechanged(Settings _) {
            if (_data != null) {
                _proxy.MachineSetName(MachineId, _state.Settings.MachineName, result => {
                });
            }
        }

        /// <summary>
        /// A ban reported by the proxy marks the account Banned and the machine Indeterminate, then
        /// saves and republishes through _DataUpdated. With no data it does nothing.
        /// </summary>
        private void ev_banned(FiveAccountServer.Proxy proxy)
        {
            if (_data != null)
            {
                _data.AccountStatus = AccountStatus.Banned;
                _data.MachineStatus = MachineStatus.Indeterminate;
                _DataUpdated();
            }
        }

        /// <summary>
        /// A server-side logout keeps the stored data but marks both statuses Unauthorized, so
        /// _DataUpdated turns both IsLoggedIn and the licence flag false.
        /// </summary>
        private void ev_loggedout(FiveAccountServer.Proxy proxy)
        {
            if (_data != null)
            {
                Log.WriteWarning("[broker/accounts] session logged out by server");
                _data.AccountStatus = AccountStatus.Unauthorized;
                _data.MachineStatus = MachineStatus.Unauthorized;
                _DataUpdated();
            }
        }


        /// <summary>
        /// Writes the current data to disk. With no data it removes the v3 and user-id files
        /// instead, swallowing any delete failure.
        /// </summary>
        private void _Save()
        {
            if (_data == null) {
                try {
                    File.Delete(_accountdatapath_v3);
                }
                catch {
                }
                try {
                    File.Delete(_useridpath);
                }
                catch {
                }
                return;
            }

            // JSON-encode, UTF-8, then obscure; _Load reverses these steps in the opposite order.
            byte[] obscured = ObscureHelper.Obscure(Encoding.UTF8.GetBytes(JSON.JsonEncode(_data.ToJSON(), false, false)));
            File.WriteAllBytes(_accountdatapath_v3, obscured);
            // Guid.Parse throws on a user id that is not a GUID, and by then the v3 file has
            // already been written. The "n" format gives 32 hex digits without hyphens.
            File.WriteAllText(_useridpath, Guid.Parse(_data.UserId).ToString("n"));
            // Removing the legacy file here completes the move from v2 to v3 that _Load starts.
            try {
                File.Delete(_accountdatapath_v2);
            }
            catch {
            }
        }

        /// <summary>
        /// Resets the data, the account object and the account status, and raises Changed without
        /// saving.
        /// </summary>
        private void _Clear()
        {
            WriteBarrier();

            _data = null;
            _account = null;
            _accountstatus = AccountStatus.NoAccountConfigured;
            OnChanged();
        }

        /// <summary>
        /// Reloads each profile's image from the photo cache; does nothing while no account is
        /// loaded.
        /// </summary>
        public void ReloadProfileImages()
        {
            if (_data != null && _account != null) {
                foreach (Profile p in _account.Profiles) {
                    ((Zalsabex.Broker.Profile)p).ReloadImage(_data.PhotoCache);
                }
            }
        }

        /// <summary>
        /// Downloads an image, stores it in the image store, and records its id in PhotoCache under
        /// the key from PhotoUrlToKey. It then saves through _DataUpdated.
        /// </summary>
        public async void CacheImage(string url, ResultCallback<Image> cb_result)
        {
            EasyHttp.Params p = new EasyHttp.Params() { Url = url };
            using (IHttpResult hres = await EasyHttp.GetAsync(p)) {
                if (hres.StatusCode == (int)HttpStatusCode.OK) {
                    ByteBuffer image_data;
                    try {
                        image_data = await hres.GetByteBufferAsync();
                    }
                    catch (Exception e) {
                        Log.WriteWarning("[broker/accounts] failed to save profile image '" + url + "': " + e.Message);
                        cb_result(Status.UnexpectedError);
                        return;
                    }

                    _state.Images.AddImage(image_data, (Result<Image> imageresult) => {
                        if (imageresult.IsSuccess) {
                            Image image = imageresult.Value;
                            // The cache entry and the success callback happen only while account
                            // data exists.
                            if (_data != null) {
                                _data.PhotoCache[AccountsData.PhotoUrlToKey(url)] = image.ImageId;
                                _DataUpdated();
                                cb_result(image);
                                return;
                            }
                        }
                        else {
                            Log.WriteWarning("[broker/accounts] failed to save image for url {0}", url);
                            cb_result(Status.UnexpectedError);
                        }
                    });
                }
                else {
                    // Non-OK responses log the status code and the response body before failing
                    // with UnexpectedError.
                    Log.WriteWarning("[music/storage] failed to fetch image url '{0}' ({1}): {2}",
                        url, hres.StatusCode, await hres.GetStringAsync());
                    cb_result(Status.UnexpectedError);
                }
            }
        }

        /// <summary>
        /// Central update. It saves first, then rebuilds the Account object and the status mirrors
        /// from _data, recomputes the login and licence flags, raises their events on change, and
        /// finally raises Changed.
        /// </summary>
        private void _DataUpdated()
        {
            _Save();

            WriteBarrier();

            // With data, an existing Account is reloaded in place rather than replaced, so the
            // same object stays in use.
            if (_data != null) {
                if (_account == null) {
                    _account = new Account(this, _data.Token, _data.User, _data.Profiles, _data.PhotoCache);
                }
                else {
                    _account.Load(_data.Token, _data.User, _data.Profiles, _data.PhotoCache);
                }
                _accountstatus = _data.AccountStatus;
                _machinestatus = _data.MachineStatus;
                _userid = _data.UserId;
                // Eldelin.Debug carries the token, user id and licence id; both branches set or
                // clear these together.
                Eldelin.Debug.Token = _data.Token;
                Eldelin.Debug.UserId = _data.UserId;
                Eldelin.Debug.LicenseId = _data.LicenseId;
                // Publishes the user id as a "roonaccount" device under the "roonaccount/"
                // neighbourhood; the no-data branch clears that neighbourhood.
                DeviceMap.Instance.ChangeNeighborhood(new[] {
                    new DeviceMap.Device {
                        Type = "roonaccount",
                        Id = Eldelin.Debug.UserId
                    }
                }, null, "roonaccount/", null, null);
            }
            else {
                // Without data, the Account object is dropped and every mirror is cleared.
                _account = null;
                // With no data but a login in flight, the status reads PendingLogin rather than
                // NoAccountConfigured.
                _accountstatus = !_pending_login.IsPending ? AccountStatus.NoAccountConfigured : AccountStatus.PendingLogin;
                _machinestatus = MachineStatus.NeedsAccount;
                _userid = null;
                Eldelin.Debug.Token = null;
                Eldelin.Debug.UserId = null;
                Eldelin.Debug.LicenseId = null;
                // Loading is marked finished here, since no allocation will run without data.
                _state.LoadStatus.NotifyAccountLoaded();
                DeviceMap.Instance.ChangeNeighborhood(null, null, "roonaccount/", null, null);
            }

            // old_licensed is the full IsLicensed value, including the _seq test, and the event
            // fires only if that combined value changes. For example, if MachineStatus becomes
            // Licensed while the _seq test fails, _is_licensed turns true but IsLicensed stays
            // false and no event is raised.
            bool old_licensed = IsLicensed;
            bool new_licensed = _machinestatus == MachineStatus.Licensed;
            if (new_licensed != _is_licensed) {
                _is_licensed = new_licensed;
            }
            if (IsLicensed != old_licensed) {
                OnIsLicensedChanged(IsLicensed);
            }

            // Logged in means exactly AccountStatus.LoggedIn; TokenExpired, Banned, PendingLogin
            // and every other status count as logged out.
            bool new_isloggedin = _accountstatus == AccountStatus.LoggedIn;
            if (new_isloggedin != this._is_loggedin) {
                _is_loggedin = new_isloggedin;
                OnIsLoggedInChanged(new_isloggedin);

                // _account is non-null here, because a LoggedIn status only comes from loaded
                // data, and that branch always builds the account.
                if (new_isloggedin) {
                    _state.NotifyIsLoggedIn(_account.UserId);
                    if (_userid != null) {
                        // Media services receive the account GUID; Guid.Parse throws on a
                        // malformed id.
                        Zalsabex.Media.ServiceManager.SetAccountId(Guid.Parse(_userid));
                    }
                }
                else {
                    _state.NotifyIsLoggedIn(null);
                }
            }
            Debug.WriteTrace("[broker/accounts] Data updated. AccountStatus={0} MachineStatus={1} UserId={2}", _accountstatus, _machinestatus, new_isloggedin ? _account.UserId : "<none>");
            OnChanged();
        }

        /// <summary>
        /// Reads the saved account, preferring the legacy v2 file, and republishes it. Any read or
        /// parse error leaves the class with no data.
        /// </summary>
        private void _Load()
        {
            try {
                // A v2 file is decrypted and passed straight through _DataUpdated, whose _Save
                // writes it as v3 and deletes v2, so the next start reads v3.
                if (File.Exists(_accountdatapath_v2)) {
                    byte[] decrypted = EncryptedAccountHelper.Decrypt(File.ReadAllBytes(_accountdatapath_v2));
                    object json = JSON.JsonDecode(Encoding.UTF8.GetString(decrypted));
                    _data = AccountsData.FromJSON(json);
                    _DataUpdated();
                }
                else if (File.Exists(_accountdatapath_v3)) {
                    // The v3 file only needs unobscuring, the reverse of _Save.
                    byte[] unobscured = ObscureHelper.Unobscure(File.ReadAllBytes(_accountdatapath_v3));
                    object json = JSON.JsonDecode(Encoding.UTF8.GetString(unobscured));
                    _data = AccountsData.FromJSON(json);
                    // A stored entitlement and client key are handed back to the platform before
                    // _DataUpdated computes licence state.
                    if (_data.AppEntitlementClientKey != null && _data.AppEntitlement != null) {
                        ZalsabexPlatform.Invoke(-2, 0, _data.AppEntitlementClientKey, _data.AppEntitlementClientKey.Length, _data.AppEntitlement, _data.AppEntitlement.Length);
                        ZalsabexPlatform.Invoke(-414, 0);
                    }
                    _DataUpdated();
                    if (_data.AppEntitlementClientKey != null && _data.AppEntitlement != null) {
                        // Reads the issued and expiry values the platform now holds. If either is
                        // zero, or they lie more than 3024000 apart, a logout is posted rather
                        // than run inline.
                        ZalsabexPlatform.Invoke(123, 0, out nint issuedptr, out nint expiresptr);
                        long issued = Marshal.ReadInt64(issuedptr);
                        long expires = Marshal.ReadInt64(expiresptr);
                        if (expires == 0 || issued == 0 || expires - issued > 3024000) {
                            Post(async clientcx => {
                                await _LogoutInternal();
                            });
                        }
                    }
                }
                // Publishes the licence flags to DeviceMap after a successful read.
                _UpdatePush();
            }
            catch (FileNotFoundException) {
                Log.WriteTrace("[broker/accounts] account data file file not found");
                _data = null;
            }
            catch (Exception e) {
                Log.WriteWarning("[broker/accounts] error loading account data: " + e?.ToString());
                _data = null;
            }

            // Runs in every case, so a successful load calls _DataUpdated twice and a failed one
            // publishes the empty state.
            _DataUpdated();

            // Each profile's third-party tokens are checked once the data is in place.
            if (_account != null) {
                foreach (Profile p in _account.Profiles) {
                    p.ValidateLastFmToken(false);
                    p.ValidateListenBrainzToken(false);
                }
            }
        }

        public void Init()
        {
        }

        /// <summary>
        /// Publishes two flags: "autha" is the stored licence flag, and "authc" is the same _seq
        /// comparison that IsLicensed makes.
        /// </summary>
        private unsafe void _UpdatePush()
        {
            DeviceMap.Instance.ChangeMyInfo("autha", _is_licensed);
            DeviceMap.Instance.ChangeMyInfo("authc", new IntPtr(GetHashCode()) == *(nint*)_seq.ToPointer());
        }


        /// <summary>
        /// Seconds read from Bits; GetInt receives 300 and the range 1 to int.MaxValue.
        /// </summary>
        private TimeSpan HeartbeatInterval => TimeSpan.FromSeconds(Bits.Get("zalsabex.broker.account.heartbeat_interval").GetInt(300, 1, int.MaxValue));
        /// <summary>
        /// Spacing between auth refreshes: 3600 seconds unless Bits sets another value in
        /// 1..int.MaxValue.
        /// </summary>
        private TimeSpan AuthInterval => TimeSpan.FromSeconds(Bits.Get("zalsabex.broker.account.auth_interval").GetInt(3600, 1, int.MaxValue));

        /// <summary>
        /// Smallest retry delay given to the schedule after a failed refresh: 30 seconds unless
        /// Bits overrides it.
        /// </summary>
        private TimeSpan AuthRetryFloor => TimeSpan.FromSeconds(Bits.Get("zalsabex.broker.account.auth_retry_floor").GetInt(30, 1, int.MaxValue));
        /// <summary>
        /// Largest retry delay; unlike the other intervals, the lower bound passed to GetInt is 0.
        /// </summary>
        private TimeSpan AuthRetryMax => TimeSpan.FromSeconds(Bits.Get("zalsabex.broker.account.auth_retry_max").GetInt(3600, 0, int.MaxValue));

        /// <summary>
        /// Startup: loads the saved account, seeds the schedules and starts the heartbeat timer.
        /// Each call adds another periodic timer.
        /// </summary>
        public void InitSync()
        {
            _Load();

            DateTime now = RealTime.UtcNow;

            // The auth schedule is reset to one heartbeat interval in the past.
            _authschedule.Reset(now - HeartbeatInterval);
            _nextmachineallocate = DateTime.MinValue;

            // The heartbeat runs on the calling thread's timer every HeartbeatInterval and once
            // immediately.
            CallingThread.Current.AddPeriodicTimer(HeartbeatInterval, () => _Heartbeat(false), null);
            _Heartbeat(false);
        }

        /// <summary>
        /// Runs every heartbeat interval and on a network change (forced): acts on an expired
        /// token, refreshes the auth when it is due, and reallocates the machine every
        /// MachineAllocateInterval. Returns false so the periodic timer keeps running.
        /// </summary>
        private bool _Heartbeat(bool forceauth)
        {
            // Expiry is checked first, so a stale token's status is set before the schedule
            // decides anything.
            _CheckExpiration();

            DateTime now = RealTime.UtcNow;
            // When the schedule asks for an auth refresh, allocation is skipped this beat; the
            // refresh path allocates on its own and moves _nextmachineallocate.
            AuthRefreshSchedule.HeartbeatAction action = _authschedule.OnHeartbeat(now, forceauth);
            if (action != AuthRefreshSchedule.HeartbeatAction.None) {
                // The returned task is discarded; the heartbeat does not wait for the refresh.
                _ = EnsureAuthReady(force: action == AuthRefreshSchedule.HeartbeatAction.Forced);
            }
            else if (_data != null && now >= _nextmachineallocate) {
                // Timer-driven allocation happens at most once per MachineAllocateInterval, and
                // only with account data.
                _nextmachineallocate = now + MachineAllocateInterval;
                _UpdateMachineAllocation();
            }

            _UpdatePush();
            return false;
        }

        /// <summary>
        /// Sends the AuthApp request with product, machine id, core id, token, user id and the
        /// base64 public key, and returns the pending task.
        /// </summary>
        private Task<Result<AuthAppResponse>> _StartAuthApp(string token, string userid, byte[] pk)
        {
            _in_auth_app.Value = true;
            Task<Result<AuthAppResponse>> res = _authproxy.AuthApp(new AuthAppRequest {
                product = _state.Config.Product,
                machineId = MachineId,
                coreId = _state.Config.UniqueId.ToString(),
                token = token,
                userId = userid,
                publicKey = Convert.ToBase64String(pk)
            });
            _in_auth_app.Value = false;
            return res;
        }

        /// <summary>
        /// Entry for auth refresh from the heartbeat, network changes and RefreshAccountData. A
        /// pending login is awaited first, and StillForced decides from its result whether a forced
        /// request stays forced. Forced runs go through _authslot.Forced with a due check, and
        /// others through _authslot.Join. Settle produces the final result from the run, the
        /// current pending login and whether data exists.
        /// </summary>
        internal async Task<Result> EnsureAuthReady(bool force = false)
        {
            if (_in_auth_app.Value) {
                _in_auth_app.Value = false;
                return new Result(Status.Success);
            }

            // Snapshot of the login in flight; waiting on it keeps a refresh from running against
            // a token that the login is about to replace.
            Task<Result> pending = _pending_login.Current;
            Result result;
            if (pending != null) {
                bool forced = force;
                result = await pending;
                force = AuthRefreshSchedule.StillForced(forced, result);
            }

            if (force) {
                result = await _authslot.Forced(() => EnsureAuthReadyCore(true), () => _authschedule.IsDue(RealTime.UtcNow));
            }
            else {
                result = await _authslot.Join(() => EnsureAuthReadyCore(false));
            }

            return await AuthRefreshSchedule.Settle(result, _pending_login.Current, _data != null);
        }

        /// <summary>
        /// Returns a task that completes when the refresh finishes, or at once with Success when
        /// the refresh is neither forced nor due. The work runs inside a Post, with now taken
        /// before posting.
        /// </summary>
        private Task<Result> EnsureAuthReadyCore(bool force)
        {
            var tcs = new TaskCompletionSource<Result>();
            DateTime now = RealTime.UtcNow;
            if (force || _authschedule.IsDue(now)) {
                Post(() => {
                    // Begin records this attempt and returns the handle that its success or
                    // failure is later reported against.
                    AuthRefreshSchedule.Attempt attempt = _authschedule.Begin(now, AuthInterval);
                    Debug.WriteTrace($" [broker/accounts]   doing auth refresh in EnsureAuthReady, next={_authschedule.Next}");
                    // Every outcome goes through complete, which hands
                    // AuthRefreshSchedule.Complete the task source and _AuthRefreshFailed bound to
                    // this attempt.
                    ResultCallback complete = result => AuthRefreshSchedule.Complete(tcs, result, failure => _AuthRefreshFailed(failure, attempt));
                    // Watchdog: after AuthRefreshTimeLimit, an attempt that has not finished is
                    // completed as UnexpectedError on this object's thread.
                    Task.Delay(AuthRefreshTimeLimit).ContinueWith(a => Post(() => {
                        if (tcs.Task.IsCompleted) {
                            return;
                        }

                        Debug.WriteWarning("[broker/accounts] auth refresh did not finish; counting it as failed");
                        complete(Status.UnexpectedError);
                    }));

                    // One retry: a NetworkTimeout or NetworkError waits five seconds and refreshes
                    // again, and the second result goes to complete whatever it is.
                    _RefreshAccountInfo(attempt, async result => {
                        if (result.Status == Status.NetworkTimeout || result.Status == Status.NetworkError) {
                            await Task.Delay(5000);
                            _RefreshAccountInfo(attempt, complete);
                        }
                        else {
                            complete(result);
                        }
                    });
                });
            }
            else {
                // Not due: nothing runs and the schedule is not touched.
                tcs.SetResult(new Result(Status.Success));
            }

            return tcs.Task;
        }

        /// <summary>
        /// Records a failed attempt and asks the schedule for the next try. It passes whether the
        /// proxy has no token, the retry floor and cap, and a jitter factor.
        /// </summary>
        private void _AuthRefreshFailed(Result result, AuthRefreshSchedule.Attempt attempt)
        {
            // NextDouble is in [0, 1), so the factor lies in [-0.15, 0.15). For example, a draw of
            // 0.9 gives (0.9 - 0.5) * 0.3 = 0.12.
            double _factor = (Random.Shared.NextDouble() - 0.5) * AuthRetryJitterFraction;
            DateTime? next = _authschedule.Failed(attempt, result.Status, _proxy.Token == null, RealTime.UtcNow, AuthRetryFloor, AuthRetryMax, _factor);
            // A trace is logged only when the schedule returns a time.
            if (next.HasValue)
            {
                Debug.WriteTrace($" [broker/accounts]   auth refresh failed ({result.Status}), retrying at next={next}");
            }
        }

        /// <summary>
        /// Public entry with no refresh ticket, so only the account-snapshot gate applies.
        /// </summary>
        public void RefreshMachineStatus(Base.ResultCallback cb_result)
        {
            RefreshMachineStatus(cb_result, null);
        }

        /// <summary>
        /// Runs the allocation on this object's thread and hands the result back through clientcx.
        /// </summary>
        private void RefreshMachineStatus(Base.ResultCallback cb_result, AccountToken<Task<Result>>.RefreshTicket ticket)
        {
            Post(clientcx => {
                _UpdateMachineAllocation(result => clientcx.Post(() => cb_result(result)), ticket);
            });
        }

        // Does this (machinestatus, bumpcount, failure) triple mean "the allocate call
        // itself failed AND we have no bump candidates to offer"? When it does, the
        // surfaced status goes to MachineStatus.Indeterminate.
        internal static bool ShouldSurfaceIndeterminate(MachineStatus machinestatus, int bumpcount, Base.Status failure)
        {
            // For example, NeedsBump with 0 candidates and NetworkTimeout gives true. NeedsBump
            // with 2 candidates gives false, and so does Licensed with any failure, or NeedsBump
            // and 0 with a status outside the four listed.
            if (machinestatus != MachineStatus.NeedsBump || bumpcount != 0) {
                return false;
            }
            return failure == Base.Status.NetworkError
                || failure == Base.Status.NetworkTimeout
                || failure == Base.Status.UnexpectedError
                || failure == Base.Status.InvalidRemoteData;
        }

        /// <summary>
        /// Allocates this machine against the account and maps the server's answer to a
        /// MachineStatus. Each callback works on the AccountsData snapshot taken at the start and
        /// first rechecks AllocationStillCurrent. If a login, logout or newer refresh has taken
        /// over, it answers with StatusWhenRefused instead.
        /// </summary>
        private void _UpdateMachineAllocation(Base.ResultCallback cb_result = null, AccountToken<Task<Result>>.RefreshTicket ticket = null)
        {
            // A null callback becomes a no-op, so later steps can call it without checks.
            if (cb_result == null) {
                cb_result = _ => {
                };
            }

            AccountsData account = _data;
            if (account == null) {
                // With no data, loading is marked finished and there is nothing to allocate.
                _state.LoadStatus.NotifyAccountLoaded();
                // No account data, no allocation
                cb_result(Status.Success);
                return;
            }

            // Also checked before the request, so a refresh that is already abandoned never
            // reaches the server.
            if (!AllocationStillCurrent(account, ticket)) {
                cb_result(AllocationStillCurrentGate.StatusWhenRefused(_data));
                return;
            }


            Debug.WriteTrace("[broker/accounts] Updating Machine Allocation machineid={0} hwserial={1} machinename={2} machinetype={3}",
                MachineId, _state.Config.HardwareSerialNumber, _state.Settings.MachineName, _state.Config.BrokerMachineType);
            // Passing null as the machine to bump asks for a plain allocation; the first callback
            // receives bump candidates, the second the result.
            _proxy.MachineAllocate(MachineId, _state.Config.HardwareSerialNumber, _state.Settings.MachineName, _state.Config.BrokerMachineType, null, bumps => {
                if (!AllocationStillCurrent(account, ticket)) {
                    cb_result(AllocationStillCurrentGate.StatusWhenRefused(_data));
                    return;
                }

                // If GetLastMachineId returns one of the candidate ids, that machine is bumped
                // without asking, and the caller gets Success whatever the bump returns.
                Guid? lastmachineid = Eldelin.MachineId.GetLastMachineId();
                if (bumps.Any(x => lastmachineid.HasValue && x.MachineId == lastmachineid.Value.ToString())) {
                    BumpMachine(lastmachineid.Value.ToString(), _ => {
                        cb_result(Status.Success);
                    });
                }
                else {
                    // Otherwise the user must choose: the status becomes NeedsBump and the
                    // candidates are published.
                    account.MachineStatus = MachineStatus.NeedsBump;
                    Debug.WriteTrace("[broker/accounts] Machine Allocation Needs Bump (candidates={0})", bumps.Count);
                    _bumpmachines.Replace(from x in bumps select new Zalsabex.Broker.Api.BumpMachine() { MachineId = x.MachineId, MachineName = x.MachineName });
                    _state.LoadStatus.NotifyAccountLoaded();
                    _DataUpdated();
                    cb_result(Status.Success);
                }
            }, async result => {
                if (!AllocationStillCurrent(account, ticket)) {
                    cb_result(AllocationStillCurrentGate.StatusWhenRefused(_data));
                    return;
                }

                _state.LoadStatus.NotifyAccountLoaded();
                if (result.IsSuccess) {
                    // Success still needs an auth: MachineStatus becomes Licensed only after
                    // AuthCore succeeds and the gate passes again.
                    var authresult = await AuthCore(ticket);
                    if (!AllocationStillCurrent(account, ticket)) {
                        cb_result(AllocationStillCurrentGate.StatusWhenRefused(_data));
                        return;
                    }
                    if (!authresult.IsSuccess) {
                        cb_result(authresult);
                    }
                    else {
                        account.MachineStatus = MachineStatus.Licensed;
                        _bumpmachines.Clear();
                        _DataUpdated();
                        Debug.WriteTrace("[broker/accounts] Machine Allocation Succeeded");
                        cb_result(Status.Success);
                    }
                }
                else if (result.Status == "LicenseExpired") {
                    // LicenseExpired, NeedsLicense and AccountIssue are final outcomes: the status
                    // is stored, candidates are cleared, and the callback gets Success.
                    account.MachineStatus = MachineStatus.LicenseExpired;
                    _bumpmachines.Clear();
                    Debug.WriteTrace("[broker/accounts] Machine Allocation License Expired");
                    _DataUpdated();
                    cb_result(Status.Success);
                }
                else if (result.Status == "NeedsLicense") {
                    account.MachineStatus = MachineStatus.NeedsLicense;
                    _bumpmachines.Clear();
                    Debug.WriteTrace("[broker/accounts] Machine Allocation Needs License");
                    _DataUpdated();
                    cb_result(Status.Success);
                }
                else if (result.Status == "AccountIssue") {
                    account.MachineStatus = MachineStatus.AccountIssue;
                    _bumpmachines.Clear();
                    Debug.WriteTrace("[broker/accounts] Machine Allocation Account Issue");
                    _DataUpdated();
                    cb_result(Status.Success);
                }
                else {
                    // Any other failure keeps the previous machine status, except for the
                    // NeedsBump case with no candidates, and the failure is passed to the
                    // callback.
                    Debug.WriteWarning("[broker/accounts] failed to update machine allocation: {0}", result);

                    if (ShouldSurfaceIndeterminate(account.MachineStatus, _bumpmachines.Count, result.Status)) {
                        account.MachineStatus = MachineStatus.Indeterminate;
                        Debug.WriteTrace("[broker/accounts] NeedsBump with no bump candidates after failed allocate ({0}), surfacing Indeterminate", result);
                        _DataUpdated();
                    }
                    cb_result(result);
                }
            });
        }

        /// <summary>
        /// Runs from the heartbeat and from refresh. A token past its expiry sets both statuses to
        /// TokenExpired. A token whose expiry lies more than 35 days ahead discards the account
        /// entirely.
        /// </summary>
        private void _CheckExpiration()
        {
            if (_data != null && _data.TokenExpiration < RealTime.Now) {
                // Rewrites only when a status differs, so repeated heartbeats do not save again.
                if (_data.AccountStatus != AccountStatus.TokenExpired || _data.MachineStatus != MachineStatus.TokenExpired) {
                    Debug.WriteInfo("[broker/accounts] token is expired. Updating status accordingly");
                    _data.AccountStatus = AccountStatus.TokenExpired;
                    _data.MachineStatus = MachineStatus.TokenExpired;
                    _bumpmachines.Clear();
                    _DataUpdated();
                    _UpdatePush();
                    return;
                }
            }

            if (_data != null && _data.TokenExpiration > RealTime.Now.AddDays(35)) {
                // An expiration this far out is not plausible, so the token is not trusted.
                if (_data.AccountStatus != AccountStatus.Unauthorized || _data.MachineStatus != MachineStatus.Unauthorized) {
                    Debug.WriteInfo("[broker/accounts] token is unauthorized. Updating status accordingly");
                    // Both account files are removed; the _Save inside _DataUpdated then also
                    // removes the user-id file, since _data is null.
                    try {
                        File.Delete(_accountdatapath_v2);
                    }
                    catch {
                    }
                    try {
                        File.Delete(_accountdatapath_v3);
                    }
                    catch {
                    }
                    // Clearing _data first makes _DataUpdated publish the no-account state.
                    _data = null;
                    _account = null;
                    _accountstatus = AccountStatus.NoAccountConfigured;
                    _bumpmachines.Clear();
                    _DataUpdated();
                    _UpdatePush();
                }
            }
        }

        /// <summary>
        /// A reachability change runs a heartbeat with forceauth set and rechecks each profile's
        /// third-party tokens.
        /// </summary>
        private void ev_network_changed(NetworkReachability _)
        {
            Debug.WriteTrace("[broker/accounts] network reachability changed. refreshing");
            Post(() => {
                _Heartbeat(true);
                if (_account != null) {
                    foreach (Profile profile in _account.Profiles) {
                        profile.ValidateLastFmToken(false);
                        profile.ValidateListenBrainzToken(false);
                    }
                }
            });
        }

        /// <summary>
        /// User-triggered refresh: always forced, with the result delivered through clientcx.
        /// </summary>
        public void RefreshAccountData(Base.ResultCallback cb_result)
        {
            Post(async clientcx => {
                Result result = await EnsureAuthReady(force: true);
                clientcx.Post(() => cb_result(result));
            });
        }

        /// <summary>
        /// Publishes the token to Bits and waits at most five seconds for the update. A slower
        /// update keeps running, and an exception is logged, not thrown.
        /// </summary>
        private async Task SetBitsUserToken(string token)
        {
            Bits.SetMyInfo("zalsabex_auth_token", token);

            System.Diagnostics.Stopwatch.StartNew();
            try {
                Task t = Bits.Update();
                if (await Task.WhenAny(t, Task.Delay(5000)) != t) {
                    Debug.WriteWarning("[broker/accounts] timed out after 5s when updating bits. Update will continue in background");
                }
            }
            catch (Exception e) {
                Log.WriteException("[broker/accounts] failed to load bits", e);
            }
        }

        /// <summary>
        /// A refresh counts as abandoned once its ticket is no longer current or the account data
        /// is gone.
        /// </summary>
        private bool RefreshAbandoned(AccountToken<Task<Result>>.RefreshTicket ticket) =>
            !_accounttoken.IsCurrent(ticket) || _data == null;

        /// <summary>
        /// With no ticket, only the snapshot comparison in MayApply counts; with a ticket, an
        /// abandoned refresh also refuses.
        /// </summary>
        private bool AllocationStillCurrent(AccountsData account, AccountToken<Task<Result>>.RefreshTicket ticket) =>
            AllocationStillCurrentGate.MayApply(account, _data, ticket != null && RefreshAbandoned(ticket));

        /// <summary>
        /// Wraps a callback so only its first call gets through. Interlocked.Exchange makes the
        /// check and set atomic across threads: of two racing calls, one sees 0 and runs, and the
        /// other sees 1 and is dropped.
        /// </summary>
        private static ResultCallback _CallOnce(ResultCallback cb)
        {
            int called = 0;
            return _ => {
                if (Interlocked.Exchange(ref called, 1) == 0) {
                    cb(_);
                }
            };
        }

        /// <summary>
        /// Tells the schedule this attempt changed nothing and reports NothingRefreshed to the
        /// caller.
        /// </summary>
        private void _RefreshedNothing(AuthRefreshSchedule.Attempt attempt, ResultCallback cb_result)
        {
            _authschedule.RefreshedNothing(attempt);
            cb_result(AuthRefreshSchedule.NothingRefreshed);
        }

        /// <summary>
        /// Starts one token refresh. A login in flight yields no ticket, so the attempt refreshes
        /// nothing. With data, the current token is reinstalled under the ticket and sent to the
        /// account server's Login; without data it reports NotLoggedIn.
        /// </summary>
        private void _RefreshAccountInfo(AuthRefreshSchedule.Attempt attempt, ResultCallback cb_result)
        {
            // From here on, cb_result runs at most once.
            cb_result = _CallOnce(cb_result);

            // Expiry is rechecked first; this can clear _data, which the branches below then see.
            _CheckExpiration();

            var ticket = _accounttoken.BeginRefresh();
            if (ticket == null) {
                Debug.WriteTrace("[broker/accounts] skipping account refresh: a login is in flight");
                _RefreshedNothing(attempt, cb_result);
            }
            else if (_data != null) {
                Debug.WriteTrace("[broker/accounts] refreshing account info for userid={0}", _data.UserId);
                _accounttoken.Reinstall(ticket, _data.Token);
                _proxy.Login(_data.Token, result => _RefreshAccountFinish(ticket, attempt, cb_result, result));
            }
            else {
                cb_result(Status.NotLoggedIn);
            }
        }

        /// <summary>
        /// Finisher for the token login of an auth refresh: a refresh that was overtaken changes
        /// nothing; otherwise the renewed token is kept, user info and profiles are reloaded and
        /// the machine allocation (with its entitlement) is renewed under the same ticket.
        /// </summary>
        private void _RefreshAccountFinish(AccountToken<Task<Result>>.RefreshTicket ticket, AuthRefreshSchedule.Attempt attempt, ResultCallback cb_result, Result<FiveAccountServer.LoginResult> result)
        {
            if (RefreshAbandoned(ticket)) {
                _RefreshedNothing(attempt, cb_result);
                return;
            }
            if (!result.IsSuccess) {
                cb_result(result);
                return;
            }
            if (!_accounttoken.Reinstall(ticket, result.Value.Token)) {
                _RefreshedNothing(attempt, cb_result);
                return;
            }

            // The server's Expiration is a count of days from now.
            _data.Token = result.Value.Token;
            _data.TokenExpiration = RealTime.Now.AddDays(result.Value.Expiration);
            _DataUpdated();

            // User info, then profiles, then allocation, all under the same ticket; a failure at
            // any step ends the chain with that result.
            RefreshUserInfo(userinforesult => {
                if (!userinforesult.IsSuccess) {
                    cb_result(userinforesult);
                    return;
                }
                RefreshProfiles(profilesresult => {
                    if (!profilesresult.IsSuccess) {
                        cb_result(profilesresult);
                        return;
                    }
                    // Moves the heartbeat allocation ahead, since one is done right here.
                    _nextmachineallocate = RealTime.UtcNow + MachineAllocateInterval;
                    _UpdateMachineAllocation(cb_result, ticket);
                }, ticket);
            }, ticket);
        }

        /// <summary>
        /// Reloads the profile list with the current token. When the answer arrives, the account
        /// snapshot and the token actually sent are checked with AccountResponseGate. A refused
        /// answer is dropped and reports NotLoggedIn if the data is gone, otherwise Success.
        /// </summary>
        internal void RefreshProfiles(ResultCallback cb_result, AccountToken<Task<Result>>.RefreshTicket ticket = null)
        {
            if (_proxy.Token == null) {
                cb_result(Status.NotLoggedIn);
            }
            else {
                AccountsData account = _data;
                string sent = _proxy.Token;
                _proxy.ProfilesList(profileslistresult => {
                    if (!profileslistresult.IsSuccess) {
                        cb_result(profileslistresult);
                        return;
                    }
                    if (!AccountResponseGate.MayApply(account, _data, _accounttoken.IsHeld(sent),
                            ticket != null && RefreshAbandoned(ticket))) {
                        cb_result(_data == null ? Status.NotLoggedIn : Status.Success);
                        return;
                    }
                    _data.Profiles = profileslistresult.Value;
                    // Each profile photo is fetched and cached in the background, and those
                    // results are ignored.
                    foreach (var profile in profileslistresult.Value) {
                        if (profile.PhotoUrl != null) {
                            CacheImage(profile.PhotoUrl, result => {
                            });
                        }
                    }
                    _DataUpdated();
                    cb_result(Status.Success);
                });
            }
        }

        /// <summary>
        /// Same pattern as RefreshProfiles, for user info, with the machine id passed along.
        /// </summary>
        internal void RefreshUserInfo(ResultCallback cb_result, AccountToken<Task<Result>>.RefreshTicket ticket = null)
        {
            if (_proxy.Token == null) {
                cb_result(Status.NotLoggedIn);
            }
            else {
                AccountsData account = _data;
                string sent = _proxy.Token;
                _proxy.UserInfo(userinforesult => {
                    if (!userinforesult.IsSuccess) {
                        cb_result(userinforesult);
                        return;
                    }
                    if (!AccountResponseGate.MayApply(account, _data, _accounttoken.IsHeld(sent),
                            ticket != null && RefreshAbandoned(ticket))) {
                        cb_result(_data == null ? Status.NotLoggedIn : Status.Success);
                        return;
                    }
                    _data.User = userinforesult.Value;
                    _DataUpdated();
                    cb_result(Status.Success);
                }, MachineId);
            }
        }

        /// <summary>
        /// A copied list of the account's profiles, or an empty array when no account is loaded.
        /// </summary>
        internal IReadOnlyList<Zalsabex.Broker.Api.Profile> CurrentProfiles => (IReadOnlyList<Zalsabex.Broker.Api.Profile>)_account?.Profiles.ToList<Zalsabex.Broker.Api.Profile>() ?? Array.Empty<Zalsabex.Broker.Api.Profile>();

        /// <summary>
        /// Null when no account is loaded or no profile has that id.
        /// </summary>
        public Zalsabex.Broker.Api.Profile GetProfile(Sooid profileid)
        {
            return _account?.Profiles.Where(x => x.ProfileId == profileid).FirstOrDefault();
        }

        // Finisher for the email-login path.
        private void _FinishLogin(FiveAccountServer.LoginResult tokendata, Task<Result> mine, ResultCallback cb_result)
        {
            // Email login: fetches user info and then profiles, rechecking the proxy token after
            // each round trip; a null token ends the login with NotLoggedIn.
            if (_proxy.Token == null) {
                cb_result(Status.NotLoggedIn);
                return;
            }

            _proxy.UserInfo(userinforesult => {
                if (_proxy.Token == null) {
                    cb_result(Status.NotLoggedIn);
                }
                else if (userinforesult.IsSuccess) {
                    _proxy.ProfilesList(profileslistresult => _FinishLoginProfiles(tokendata, mine, userinforesult, profileslistresult, cb_result));
                }
                else {
                    cb_result(userinforesult);
                }
            }, MachineId);
        }

        // Finisher for the SSO path.
        private void _FinishSSOLogin(SSOLoginResult logindata, Task<Result> mine, ResultCallback cb_result)
        {
            // Same flow as _FinishLogin for SSO; only the SSO result also carries a logout token.
            if (_proxy.Token == null) {
                cb_result(Status.NotLoggedIn);
                return;
            }

            _proxy.UserInfo(userinforesult => {
                if (_proxy.Token == null) {
                    cb_result(Status.NotLoggedIn);
                }
                else if (userinforesult.IsSuccess) {
                    _proxy.ProfilesList(profileslistresult => _FinishSSOLoginProfiles(logindata, mine, userinforesult, profileslistresult, cb_result));
                }
                else {
                    cb_result(userinforesult);
                }
            }, MachineId);
        }

        private void _FinishLoginProfiles(FiveAccountServer.LoginResult tokendata, Task<Result> mine, Result<FiveAccountServer.User> userinforesult, Result<IList<FiveAccountServer.Profile>> profileslistresult, ResultCallback cb_result)
        {
            // Email login has no logout token, so null is passed.
            _FinishLoginData(tokendata.Token, tokendata.UserId, tokendata.Expiration, null, mine, userinforesult, profileslistresult, cb_result);
        }

        private void _FinishSSOLoginProfiles(SSOLoginResult logindata, Task<Result> mine, Result<FiveAccountServer.User> userinforesult, Result<IList<FiveAccountServer.Profile>> profileslistresult, ResultCallback cb_result)
        {
            _FinishLoginData(logindata.Token, logindata.UserId, logindata.Expiration, logindata.LogoutToken, mine, userinforesult, profileslistresult, cb_result);
        }

        /// <summary>
        /// Shared end of both login paths: a login that was superseded or logged out stores
        /// nothing; otherwise the new account data is stored, profile photos are cached and the
        /// machine is allocated, which licenses it only when the account server grants it.
        /// </summary>
        private void _FinishLoginData(string token, string userid, int expirationdays, string logouttoken, Task<Result> mine, Result<FiveAccountServer.User> userinforesult, Result<IList<FiveAccountServer.Profile>> profileslistresult, ResultCallback cb_result)
        {
            // The checks repeat here because the profiles arrive in a separate round trip after
            // user info.
            if (_proxy.Token == null) {
                cb_result(Status.NotLoggedIn);
                return;
            }
            if (!userinforesult.IsSuccess) {
                cb_result(userinforesult);
                return;
            }
            if (!profileslistresult.IsSuccess) {
                cb_result(profileslistresult);
                return;
            }
            // A login replaced by another, or whose token is no longer held, stores nothing and
            // reports Success.
            if (!IsCurrentLogin(mine) || !_accounttoken.IsHeld(token)) {
                Log.WriteInfo("[broker/accounts] login superseded before its data was stored; discarding this result");
                cb_result(Status.Success);
                return;
            }

            // Machine status starts as Indeterminate; only the allocation below can make it
            // Licensed.
            _data = new AccountsData {
                Token = token,
                LogoutToken = logouttoken,
                UserId = userid,
                TokenExpiration = RealTime.Now.AddDays(expirationdays),
                User = userinforesult.Value,
                Profiles = profileslistresult.Value,
                AccountStatus = AccountStatus.LoggedIn,
                MachineStatus = MachineStatus.Indeterminate,
            };
            // Saves the data and makes IsLoggedIn true before allocation starts.
            _DataUpdated();

            foreach (var profile in profileslistresult.Value) {
                if (profile.PhotoUrl != null) {
                    CacheImage(profile.PhotoUrl, result => {
                    });
                }
            }

            _nextmachineallocate = RealTime.UtcNow + MachineAllocateInterval;
            // No ticket is passed, so only the snapshot gate protects this allocation.
            _UpdateMachineAllocation(cb_result);
        }

        /// <summary>
        /// Pass-through to the account server, with the callback delivered through clientcx.
        /// </summary>
        public void UserCreate(string branding, string firstname, string lastname, string email, string password, string source, string referredby, bool joinmailinglist, string birthdate, bool? sendemail, ResultCallback cb_result)
        {
            Post(clientcx => {
                _proxy.UserCreate(branding, firstname, lastname, email, password, source, referredby, joinmailinglist, birthdate, sendemail, result => {
                    clientcx.Post(() => cb_result(result));
                });
            });
        }

        public void ResetPassword(string email, ResultCallback cb_result)
        {
            Post(clientcx => {
                _proxy.ResetPassword(email, result => {
                    clientcx.Post(() => cb_result(result));
                });
            });
        }

        private void ClearPendingLogin(Task<Result> mine)
        {
            _pending_login.Clear(mine);
        }

        private bool IsCurrentLogin(Task<Result> mine) => _pending_login.IsCurrent(mine);

        /// <summary>
        /// Email and password login. It logs out any session and any login in flight, registers
        /// loginTcs as the pending login, and logs in. It then installs the token and finishes
        /// through _FinishLogin. Each path that reaches a completion completes loginTcs, clears the
        /// pending entry and posts _DataUpdated.
        /// </summary>
        public void Login(string email, string password, ResultCallback<Zalsabex.Broker.Api.Account> cb_result)
        {
            var loginTcs = new TaskCompletionSource<Result>();

            // Queued ahead of the login work.
            Post(_DataUpdated);
            Post(async clientcx => {
                // The logout awaits any earlier pending login before this one is registered.
                await _LogoutInternal();
                _pending_login.Begin(loginTcs.Task);
                _proxy.Login(email, password, loginresult => {
                    if (loginresult.IsSuccess) {
                        // Shared completion: reports to the caller and to analytics, enables the
                        // server when ServerAlways is false, and then releases the pending login.
                        ResultCallback onfinished = result => {
                            if (result.IsSuccess) {
                                if (_account != null) {
                                    if (_state.Config.ServerAlways == false) {
                                        _state.Settings.SetEnableServer(true);
                                    }
                                    clientcx.Post(() => cb_result(_account));
                                    Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event { Type = "core.login" });
                                    Log.WriteInfo("[broker/accounts] login successful");
                                }
                                else {
                                    Log.WriteError("[broker/accounts] _account should be non-null. Something went wrong");
                                    clientcx.Post(() => cb_result(Status.UnexpectedError));
                                }
                            }
                            else {
                                Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event { Type = "core.login_failed", Properties = { ["error"] = $"{result.Status}" } });
                                Log.WriteWarning($"[broker/accounts] login failed: {result.Status}");
                                clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.Account>(result)));
                            }
                            // loginTcs is completed and the pending slot released on the client
                            // context. _DataUpdated is posted again so the status leaves
                            // PendingLogin.
                            clientcx.Post(() => {
                                loginTcs.TrySetResult(result);
                                this.ClearPendingLogin(loginTcs.Task);
                                Post(_DataUpdated);
                            });
                        };

                        // Install fails when this login has been superseded; the result is then
                        // dropped as Success.
                        if (_accounttoken.Install(loginTcs.Task, loginresult.Value.Token)) {
                            _FinishLogin(loginresult.Value, loginTcs.Task, onfinished);
                            return;
                        }
                        Log.WriteInfo("[broker/accounts] login superseded before the token install; discarding this result");
                        onfinished(Status.Success);
                        return;
                    }

                    // Failed login: the caller receives the server's status.
                    clientcx.Post(() => {
                        cb_result(new Result<Zalsabex.Broker.Api.Account>(loginresult));
                        loginTcs.TrySetResult(loginresult);
                        this.ClearPendingLogin(loginTcs.Task);
                        Post(_DataUpdated);
                    });
                });
            });
        }

        private void ClearPKCE(string mine)
        {
            _pkce_verifier.Clear(mine);
        }

        /// <summary>
        /// Finishes SSO: trades the code and the stored PKCE verifier for a token, then runs the
        /// same finish as email login. The pending login is registered before posting, so the
        /// status can read PendingLogin at once.
        /// </summary>
        public void LoginSSOConfirm(string code)
        {
            var loginTcs = new TaskCompletionSource<Result>();
            _pending_login.Begin(loginTcs.Task);
            Post(async clientcx => {
                _DataUpdated();
                // Null when no URL has been generated; it is still passed to GetLogin.
                string verifier = _pkce_verifier.Current;
                Log.WriteInfo($"[accounts - LoginSSOConfirm] starting SSO confirm, codeLen={code?.Length ?? 0}, hasVerifier={verifier != null}");
                Result<SSOLoginResult> res;
                // A throw from GetLogin becomes NetworkError, and the logged message goes through
                // SanitizeUrl.
                try {
                    res = await _ssoproxy.GetLogin(verifier, code);
                }
                catch (Exception e) {
                    Log.WriteError($"[accounts - LoginSSOConfirm] GetLogin threw: {e.GetType().Name}: {EasyHttp.SanitizeUrl(e.Message ?? "")}");
                    clientcx.Post(() => {
                        loginTcs.TrySetResult(new Result(Status.NetworkError));
                        this.ClearPendingLogin(loginTcs.Task);
                        Post(_DataUpdated);
                    });
                    return;
                }
                Log.WriteInfo($"[accounts - LoginSSOConfirm] GetLogin result: {res.Status}, IsSuccess={res.IsSuccess}");
                if (res.IsSuccess) {
                    if (!_accounttoken.Install(loginTcs.Task, res.Value.Token)) {
                        Log.WriteInfo($"[accounts - LoginSSOConfirm] superseded before the token install; discarding this result");
                        loginTcs.TrySetResult(new Result(Status.Success));
                        this.ClearPendingLogin(loginTcs.Task);
                        return;
                    }
                    // Outcomes are logged and reported to analytics. There is no caller callback
                    // here, so results surface only through state and events.
                    _FinishSSOLogin(res.Value, loginTcs.Task, result => {
                        Log.WriteInfo($"[accounts - FinishSSOLogin] result: {result}, user id: {_account?.UserId}");
                        if (result.IsSuccess) {
                            if (_account != null) {
                                if (_state.Config.ServerAlways == false) {
                                    _state.Settings.SetEnableServer(true);
                                }
                                Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event { Type = "core.login" });
                                Log.WriteInfo($"[broker/accounts] SSO login successful");
                            }
                            else {
                                Log.WriteError($"[broker/accounts] _account should be non-null. Something went wrong");
                            }
                        }
                        else {
                            Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event { Type = "core.login_failed", Properties = { ["error"] = $"{result.Status}" } });
                            Log.WriteWarning($"[broker/accounts] SSO login failed: {result.Status}");
                        }
                        clientcx.Post(() => {
                            loginTcs.TrySetResult(result);
                            this.ClearPendingLogin(loginTcs.Task);
                            Post(_DataUpdated);
                        });
                    });
                    Debug.WriteDebug($"[accounts - LoginSSOConfirm] successful login");

                    // The verifier is released once the finish has started.
                    this.ClearPKCE(verifier);
                }
                else {
                    Log.WriteWarning($"[accounts - LoginSSOConfirm] failed to login: {res.Status}");
                    clientcx.Post(() => {
                        loginTcs.TrySetResult(res);
                        this.ClearPendingLogin(loginTcs.Task);
                        Post(_DataUpdated);
                    });
                }
            });
        }

        /// <summary>
        /// Makes a fresh PKCE verifier, stores it for LoginSSOConfirm, and builds the login URL
        /// with its challenge. A state parameter is added only when AppNameModifier is non-empty,
        /// and each call replaces the previous verifier.
        /// </summary>
        public void LoginSSOGenerateUrl(ResultCallback<string> cb_url)
        {
            Post(clientcx => {
                string codeVerifier = GetPKCECodeVerifier();
                _pkce_verifier.Begin(codeVerifier);
                string challenge = GetPKCECodeChallenge(codeVerifier);
                string state = AppEnvironment.AppNameModifier != "" ? $"&state={AppEnvironment.AppNameModifier}" : "";
                string url = _ssoproxy.GetAccountLoginUrl(AppId, challenge, state);
                clientcx.Post(() => cb_url(url));
            });
        }

        /// <summary>
        /// A new GUID in hyphenated form, 36 characters long.
        /// </summary>
        static string GetPKCECodeVerifier() => Guid.NewGuid().ToString();

        /// <summary>
        /// Base64url form of the SHA-256 hash of the verifier, with padding removed.
        /// </summary>
        static string GetPKCECodeChallenge(string verifier)
        {
            var raw = SHA256.HashData(Encoding.UTF8.GetBytes(verifier));

            // Example: the 32-byte hash encodes to 44 base64 characters ending in one '='.
            // Removing it leaves 43, and each '+' and '/' becomes '-' and '_'.
            var sb = new StringBuilder(Convert.ToBase64String(raw));
            for (int i = 0; i < sb.Length; ++i) {
                if (sb[i] == '=') {
                    // After a removal, i steps back so the character that moved into slot i is
                    // examined.
                    sb.Remove(i, 1);
                    --i;
                }
                else if (sb[i] == '+') {
                    sb[i] = '-';
                }
                else if (sb[i] == '/') {
                    sb[i] = '_';
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Explicit interface logout, run on this object's thread.
        /// </summary>
        void Zalsabex.Broker.Api.Accounts.Logout()
        {
            Post(async clientcx => await _LogoutInternal());
        }

        /// <summary>
        /// Cancels and awaits any login in flight, then clears account state.
        /// </summary>
        private async Task _LogoutInternal()
        {
            var pending = _pending_login.Current;
            _pending_login.Cancel();
            if (pending != null)
                await pending;
            WriteBarrier();

            _Clear();
        }

        /// <summary>
        /// Obtains the app and services entitlements. The platform supplies the buffer sizes and
        /// fills pk and sk; pk is sent with AuthApp, and sk is kept as the client key. The answers
        /// go to the platform, and the schedule gets the next refresh time. The entitlement and key
        /// are then stored on the account snapshot.
        /// </summary>
        private async Task<Result> AuthCore(AccountToken<Task<Result>>.RefreshTicket ticket = null)
        {
            AccountsData account = _data;
            // Refuses before any platform or network work when the snapshot is no longer current.
            if (!AllocationStillCurrent(account, ticket)) {
                return new Result(Status.NotLoggedIn);
            }

            string token = account.Token;
            string userid = account.UserId;
            ZalsabexPlatform.Invoke(94, 0, out nint pklength, out nint sklength);
            byte[] pk = new byte[pklength.ToInt32()];
            byte[] sk = new byte[sklength.ToInt32()];
            ZalsabexPlatform.Invoke(12, 0, pk, sk);

            Result<AuthAppResponse> authresult = await _StartAuthApp(token, userid, pk);
            if (!authresult.IsSuccess) {
                Debug.WriteWarning("[broker/accounts] failed to auth: " + authresult);
                return authresult;
            }

            // Rechecked after the round trip, so entitlements for a replaced account are not
            // handed to the platform.
            if (!AllocationStillCurrent(account, ticket)) {
                return new Result(Status.NotLoggedIn);
            }

            byte[] appentitlement = Convert.FromBase64String(authresult.Value.appEntitlement);
            byte[] servicesentitlement = Convert.FromBase64String(authresult.Value.servicesEntitlement);
            ZalsabexPlatform.Invoke(218, 0, servicesentitlement, servicesentitlement.Length);
            ZalsabexPlatform.Invoke(-2, 0, sk, sk.Length, appentitlement, appentitlement.Length);
            ZalsabexPlatform.Invoke(-414, 0);

            // The next refresh is set one heartbeat before the server's refreshTime. For example,
            // a refreshTime of 12:00 UTC with a 300-second heartbeat gives 11:55.
            DateTime refresh = DateTime.Parse(authresult.Value.refreshTime).ToUniversalTime() - HeartbeatInterval;
            _authschedule.Succeeded(RealTime.UtcNow, AuthInterval, refresh);
            // These reach disk only when a later _DataUpdated saves the snapshot; both allocation
            // paths call it after a successful AuthCore.
            account.AppEntitlement = appentitlement;
            account.AppEntitlementClientKey = sk;
            return authresult;
        }

        /// <summary>
        /// Allocates this machine while bumping the chosen one. Instead of tickets, each callback
        /// checks that _data is still the same object it started with.
        /// </summary>
        public void BumpMachine(string machine_id_to_bump, ResultCallback cb_result)
        {
            Post(clientcx => {
                if (_proxy.Token == null) {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                AccountsData account = _data;
                if (account == null) {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                _proxy.MachineAllocate(MachineId, _state.Config.HardwareSerialNumber, _state.Settings.MachineName, _state.Config.BrokerMachineType, machine_id_to_bump, bumps => {
                    if (!ReferenceEquals(_data, account)) {
                        clientcx.Post(() => cb_result(AllocationStillCurrentGate.StatusWhenRefused(_data)));
                        return;
                    }

                    // The server still wants a bump: the new candidate list is published and the
                    // caller gets a "NeedsBump" status.
                    _bumpmachines.Replace((from x in bumps select new Zalsabex.Broker.Api.BumpMachine() { MachineId = x.MachineId, MachineName = x.MachineName }).ToList());
                    clientcx.Post(() => cb_result(new Status("NeedsBump")));
                }, async result => {
                    if (!ReferenceEquals(_data, account)) {
                        clientcx.Post(() => cb_result(AllocationStillCurrentGate.StatusWhenRefused(_data)));
                        return;
                    }

                    if (result.IsSuccess) {
                        // AuthCore runs without a ticket, so only its snapshot gate applies.
                        var authresult = await AuthCore();
                        if (!ReferenceEquals(_data, account)) {
                            clientcx.Post(() => cb_result(AllocationStillCurrentGate.StatusWhenRefused(_data)));
                            return;
                        }
                        if (!authresult.IsSuccess) {
                            clientcx.Post(() => cb_result(authresult));
                            return;
                        }

                        // A successful bump and auth license the machine and save through
                        // _DataUpdated.
                        account.MachineStatus = MachineStatus.Licensed;
                        _DataUpdated();
                        clientcx.Post(() => cb_result(Status.Success));
                    }
                    else {
                        clientcx.Post(() => cb_result(result));
                    }
                });
            });
        }

        public bool SupportsFacebook
        {
            get { return true; }
        }

        /// <summary>
        /// Reads _account directly, unlike the interface property below, which goes through Read.
        /// </summary>
        internal Zalsabex.Broker.Api.Account Account => _account;

        /// <summary>
        /// Read through Read from fields kept by _DataUpdated; _Clear and _CheckExpiration also
        /// reset _accountstatus.
        /// </summary>
        public AccountStatus AccountStatus => Read(self => self._accountstatus);
        public MachineStatus MachineStatus => Read(self => self._machinestatus);
        public string UserId => Read(self => self._userid);

        Zalsabex.Broker.Api.Account Zalsabex.Broker.Api.Accounts.Account => Read(self => self._account);
    }
}
