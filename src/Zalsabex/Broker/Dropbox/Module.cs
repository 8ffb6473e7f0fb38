/*
 * Keeps the broker's Dropbox login: it loads an encrypted account record from the registry, checks
 * it with the service, runs OAuth sign-in and sign-out, and renews the access token on a timer.
 * Public calls post their work to the misc thread and hand results back on the caller's context
 * through clientcx.Post. Login state, user name and credentials are private fields read through
 * Read. Each state change ends with OnChanged, so Changed listeners see it. Credential changes are
 * written back by _SaveAccountData.
 */
using Base;
using Eldelin;
using Zalsabex.Concurrency;
using System;
using System.Threading;

using Zalsabex.BitsManagement;
using System.Collections.Generic;

using Zalsabex.Broker.Api;
using Zalsabex.Analytics;
using Zalsabex.FileSystem;
using Zalsabex.JSONExtensions;
using Zalsabex;
using System.Threading.Tasks;

namespace Zalsabex.Broker.Dropbox
{
    public class Module : SharedRequestProcessor<Module, MiscThread>, global::Zalsabex.Broker.Api.Dropbox, IDropboxTokenRefreshHelper
    {
        /// <summary>
        /// Starts with no account and registers this module as the file system's token-refresh
        /// helper; the stored account is read later, in Init.
        /// </summary>
        internal Module(State state)
        {
            _state = state;
            _loginstatus = LoginStatus.NoAccountConfigured;

            var dropbox_FS = DropboxFileSystemProvider.InitInstance(this);
            _dropbox = dropbox_FS.Use("broker/dropbox");
        }

        /// <summary>
        /// A missing record, or one that fails to decrypt or parse, ends in NoAccountConfigured
        /// with cleared fields. Otherwise the credentials go to the file system and _Refresh sets
        /// the final state.
        /// </summary>
        public override async void Init()
        {
            string auth_data = _reg_account.String;
            if (string.IsNullOrEmpty(auth_data))
            {
                Log.WriteInfo("[broker/dropbox] no account configured");
                WriteBarrier();
                _loginstatus = LoginStatus.NoAccountConfigured;
                _username = null;
                _authentication = null;
                OnChanged();
                return;
            }

            WriteBarrier();
            try
            {
                auth_data = EncryptedAccountHelper.DecryptString(auth_data);
                var dict = (JDictionary)JSON.JsonDecode(auth_data);
                _username = dict.GetOptString("username");
                _authentication = dict.GetString("authentication");
            }
            catch (Exception ex)
            {
                // The unreadable record stays in the registry; only the in-memory fields are
                // cleared.
                Log.WriteWarning("[broker/dropbox] failed to load Core/dropbox_account regkey: {0}", ex.ToString());
                _loginstatus = LoginStatus.NoAccountConfigured;
                _username = null;
                _authentication = null;
                OnChanged();
                return;
            }
            // AttemptingLogin is reported before the network check, so listeners see that an account
            // exists while authentication is still pending.
            _loginstatus = LoginStatus.AttemptingLogin;
            Log.WriteInfo("[broker/dropbox] account configured, attempting to authenticate");
            OnChanged();
            _dropbox.Init(_authentication);
            await _Refresh();
        }
        
        /// <summary>
        /// Only an Unauthorized answer signs out and deletes the stored record; any other result,
        /// including a failed check, leaves LoginSucceeded. After a successful check the email
        /// becomes the user name and the token is renewed, and the caller then gets the renewal
        /// status instead of the check status.
        /// </summary>
        async Task<Result> _Refresh()
        {
            Log.WriteInfo("[broker/dropbox] checking account authentication");
            var res_auth = await ((DropboxFileSystem)_dropbox).CheckAuthExtendedInfo(CancellationToken.None);
            Log.WriteInfo("[broker/dropbox] account authentication check result: {0}", res_auth);

            var status = res_auth.Status;
            if (res_auth.Status == Status.Unauthorized)
            {
                WriteBarrier();
                _loginstatus = LoginStatus.NoAccountConfigured;
                _username = null;
                _authentication = null;
                _SaveAccountData();
                OnChanged();
                return status;
            }

            WriteBarrier();
            _loginstatus = LoginStatus.LoginSucceeded;
            // We still report login state even if the broker is currently offline in case
            // we serve other files
            if (res_auth.IsSuccess)
            {
                var email = res_auth.Value.GetString("email");
                // Saves only when the email differs, so an unchanged account causes no registry
                // write.
                if (_username != email)
                {
                    _username = email;
                    _SaveAccountData();
                }
                var res_refresh = await RefreshToken(new());
                status = res_refresh.Status;
            }

            OnChanged();
            return status;
        }

        /// <summary>
        /// MemberwiseClone is shallow, so a copy shares the callback list, timer, file system
        /// object and registry handle with the original.
        /// </summary>
        protected override Module Copy() { return (Module)MemberwiseClone(); }

        /// <summary>
        /// Hops onto the misc thread, then back to the caller's context, where the OAuth URL is
        /// built and passed to cb_result.
        /// </summary>
        public void GetAuthenticationUrl(ResultCallback<string> cb_result)
        {
            Post(clientcx =>
            {                
                clientcx.Post(() =>
                {
                    cb_result(_dropbox.RequestOAuthUrl());
                });
            });
        }
        /// <summary>
        /// A failed code exchange reports its status and leaves the current login untouched. A
        /// successful one stores and saves the credentials, reports an analytics event and runs
        /// _Refresh, whose status the caller receives.
        /// </summary>
        public void Authenticate(string code, ResultCallback cb_result)
        {
            Post(async clientcx =>
            {
                Log.WriteInfo("[broker/dropbox] authenticating");
                var res = await _dropbox.FinishOAuth(code, CancellationToken.None);
                Log.WriteInfo("[broker/dropbox] authenticating result: {0}", res);
                if (!res.IsSuccess)
                {
                    clientcx.Post(() =>
                    {
                        cb_result(res.Status);
                    });
                    return;
                }

                _authentication = _dropbox.Credentials;
                EventManager.Instance.Report(new Zalsabex.Analytics.Event()
                {
                    Type = "core.dropbox.logged_in"
                });
                _SaveAccountData();
                var res2 = await _Refresh();
                clientcx.Post(() =>
                {
                    cb_result(res2.Status);
                });
            });
        }
        /// <summary>
        /// Runs _Refresh without awaiting it, so the outcome shows only through Changed and the
        /// properties.
        /// </summary>
        public void RetryAuthentication()
        {
            Post(clientcx =>
            {
                _Refresh();
            });
        }
        /// <summary>
        /// The logged_out event fires only when an account was known, so clearing twice reports
        /// once. Stopping the timer ends further renewal ticks.
        /// </summary>
        public void ClearAuthentication()
        {
            Post(clientcx =>
            {
                WriteBarrier();
                if (_loginstatus != LoginStatus.NoAccountConfigured)
                {
                    EventManager.Instance.Report(new Zalsabex.Analytics.Event()
                    {
                        Type = "core.dropbox.logged_out"
                    });
                }
                _loginstatus = LoginStatus.NoAccountConfigured;
                _dropbox.Init(null);

                _username = null;
                _authentication = null;
                _SaveAccountData();
                if (_refresh_timer != null)
                {
                    _refresh_timer.Dispose();
                    _refresh_timer = null;
                }
                OnChanged();
            });
        }

        /// <summary>
        /// This is the inverse of the decoding in Init. Null credentials delete the record instead,
        /// which is how sign-out and an Unauthorized check forget the account.
        /// </summary>
        private void _SaveAccountData()
        {
            if (_authentication == null)
            {
                _reg_account.Delete();
                return;
            }

            var dict = new JDictionary();
            dict.Add("username", _username);
            dict.Add("authentication", _authentication);
            string str = JSON.JsonEncode(dict, indent: false, allow_private_fields: false);

            str = EncryptedAccountHelper.EncryptString(str);
            _reg_account.String = str;
        }

#region IDropboxTokenRefreshHelper    
        /// <summary>
        /// Turns the callback-based _RefreshToken into a Task by completing a TaskCompletionSource
        /// from the shared result callback.
        /// </summary>
        public async Task<Base.Result> RefreshToken(CancellationToken canceltoken)
        {
            var tcs = new TaskCompletionSource<Base.Result>();
            Post(clientcx =>
            {
                _RefreshToken((res) =>
                {
                    tcs.SetResult(res);
                },
                canceltoken);
            });
            return await tcs.Task;
        }
#endregion

        /// <summary>
        /// Merges concurrent renewals: each caller's callback joins the list, and only the caller
        /// that finds the list empty sends the request. For example, if two calls arrive while one
        /// is pending, the count reaches 3, they return at once, and all three callbacks get the
        /// single result.
        /// </summary>
        async void _RefreshToken(ResultCallback old_cb_result, CancellationToken canceltoken)
        {
            _refresh_token_result_cbs.Add(old_cb_result);
            if (_refresh_token_result_cbs.Count > 1)
            {
                Log.WriteDebug("[broker/dropbox] RefreshToken, returning because in progress, cbs count: {0}", _refresh_token_result_cbs.Count);
                return;
            }

            var cb_result = (Result dropbox_res) =>
            {
                // Copying and clearing before invoking means a callback that starts a new renewal
                // sends a fresh request instead of waiting.
                var tmp = _refresh_token_result_cbs.ToArray();
                _refresh_token_result_cbs.Clear();
                
                foreach (var it in tmp)
                {
                    it(dropbox_res);
                }
            };
            
            try
            {
                var res_refresh = await _dropbox.RefreshToken(canceltoken);

                WriteBarrier();
                if (res_refresh.IsSuccess)
                {
                    _authentication = _dropbox.Credentials;
                    _SaveAccountData();

                    // A configured setting overrides the interval; otherwise it is half the token
                    // lifetime. For example, expires_in 14400 gives 7200 seconds, so the timer
                    // first fires after 7,200,000 ms and then repeats at that period.
                    var refresh_secs = Bits.Get("zalsabex.broker.core.dropbox.token_refresh_seconds").GetInt(res_refresh.Value.GetInt("expires_in")/2);
                    var refresh_ms = refresh_secs * 1000;

                    // Disposing the previous timer keeps a single renewal schedule.
                    if (_refresh_timer != null) 
                    {
                        _refresh_timer.Dispose();
                        _refresh_timer = null;
                    }
                    // Each timer tick posts the renewal to the misc thread, so it does not run on
                    // the timer thread. The tick passes an empty callback because nothing waits on
                    // the result.
                    _refresh_timer = new Timer(_ => SharedState<MiscThread>.Post(() => { _RefreshToken((_) => { }, new()); }), null, refresh_ms, refresh_ms);
                }
                // A failed renewal keeps the old timer and credentials, but still notifies
                // listeners and passes the failure to every waiting callback.
                OnChanged();
                cb_result(res_refresh);
            }
            catch (Exception ex)
            {
                Log.WriteException("While refreshing Dropbox oauth token", ex);
                // Even on an exception the waiting list is emptied, so the next call sends a new
                // request.
                cb_result(Status.UnexpectedError);
            }
        }
        public LoginStatus LoginStatus { get { return Read(self => _loginstatus); } }
        public string Username { get { return Read(self => _username); } }
        public string Authentication { get { return Read(self => _authentication); } }

        internal void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }
        public event Action<global::Zalsabex.Broker.Api.Dropbox> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }
        /// <summary>
        /// Static, so one Event object serves every Module instance and copy.
        /// </summary>
        static Event<Action<global::Zalsabex.Broker.Api.Dropbox>> ChangedEvent = new Event<Action<global::Zalsabex.Broker.Api.Dropbox>>();

        internal readonly State _state;
        private IFileSystemOAuthService _dropbox;
        private LoginStatus _loginstatus;
        private string _username;
        private string _authentication;
        private Timer _refresh_timer;

        private EldelinRegistry _reg_account = new EldelinRegistry("Core", "dropbox_account");
        /// <summary>
        /// Non-empty while a renewal is in progress.
        /// </summary>
        private List<ResultCallback> _refresh_token_result_cbs = new();
    }
}
