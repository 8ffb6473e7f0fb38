/*
 * Keeps the broker's Dropbox login. At start it loads encrypted credentials from the registry and
 * verifies them against the Dropbox API; it also runs the OAuth login and logout requests and
 * keeps the access token fresh with a timer. Work is posted through the SharedRequestProcessor
 * base, and results go back to callers through the client context handed to each job. State
 * changes follow WriteBarrier and are announced with OnChanged, while the public properties go
 * through Read. _SaveAccountData persists the username and credentials, or deletes the record when
 * the credentials are null, and Init reads that same format back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Base;
using Zalsabex.FileSystem;
using Eldelin.Concurrency;
using Zalsabex.JSONExtensions;
using Zalsabex.Analytics;

namespace Eldelin.Broker.Dropbox
{
    public class Module : SharedRequestProcessor<Module,MiscThread>, Eldelin.Broker.Api.Dropbox, IDropboxTokenRefreshHelper
    {
        internal readonly State _state;


        // Dropbox interface - should not called outside of Dropbox.Module
        //
        private IFileSystemOAuthService _dropbox;


        // Member state - available from anywhere
        //
        Eldelin.Broker.Api.LoginStatus  _loginstatus;
        string                          _username;
        string                          _authentication;

        /// <summary>
        /// Drives periodic token refresh. It is created after each successful refresh, disposed
        /// before being replaced, and disposed on logout.
        /// </summary>
        System.Threading.Timer          _refresh_timer;

        /// <summary>
        /// Registry value holding the encrypted JSON written by _SaveAccountData and read back by
        /// Init.
        /// </summary>
        EldelinRegistry                 _reg_account = new EldelinRegistry( "Core", "dropbox_account" );

        private void _SaveAccountData()
        {
            JDictionary dict = new JDictionary();

            // A null credential is the logout signal: the stored record is removed instead of
            // saved, so callers clear _authentication first and then call this.
            if( _authentication == null )
            {
                _reg_account.Delete();

                return;
            }

            dict.Add( "username", _username );
            dict.Add( "authentication", _authentication );

            string json = JSON.JsonEncode( dict );

            json = EncryptedAccountHelper.EncryptString( json );

            _reg_account.String = json;
        }


        internal Module( State state )
        {
            _state = state;
            _loginstatus = Eldelin.Broker.Api.LoginStatus.NotLoggedIn;

            // The provider is given this module, and _dropbox is what it hands out under the
            // "broker/dropbox" key.
            var provider = DropboxFileSystemProvider.InitInstance( this );
            _dropbox = provider.Use( "broker/dropbox" );
        }

        public override async void Init()
        {
            var authentication = _reg_account.String;

            // No stored value means no account, so the module settles on NotLoggedIn without
            // contacting Dropbox.
            if( string.IsNullOrEmpty( authentication ) )
            {
                Log.WriteInfo( "[broker/dropbox] no account configured" );

                WriteBarrier();

                // State.
                _loginstatus = Eldelin.Broker.Api.LoginStatus.NotLoggedIn;
                _username = null;
                _authentication = null;

                OnChanged();

                return;
            }

            WriteBarrier();

            // Any exception while decrypting or decoding the stored value lands in the catch,
            // which falls back to NotLoggedIn. The registry value itself is left as it is.
            try
            {
                authentication = EncryptedAccountHelper.DecryptString(authentication);

                // Get json object from loaded string
                JDictionary dict = (JDictionary)JSON.JsonDecode( authentication );

                // State.
                _username = dict.GetOptString( "username" );
                _authentication = dict.GetString( "authentication" );
            }
            catch( Exception ex )
            {
                Log.WriteWarning( "[broker/dropbox] failed to load Core/dropbox_account regkey: {0}", ex.ToString() );

                _loginstatus = Eldelin.Broker.Api.LoginStatus.NotLoggedIn;
                _username = null;
                _authentication = null;

                OnChanged();

                return;
            }

            // Credentials are loaded but not yet verified, so listeners see WaitingForStatus until
            // _Refresh settles the state.
            _loginstatus = Eldelin.Broker.Api.LoginStatus.WaitingForStatus;

            Log.WriteInfo( "[broker/dropbox] account configured ({0}), attempting to authenticate", _username );
            
            OnChanged();

            _dropbox.Init( _authentication );

            await _Refresh();
        }

        /// <summary>
        /// This function checks the Dropbox API for the authentication status of
        /// the current dropbox credentials.
        /// </summary>
        private async Task<Result> _Refresh()
        {
            Log.WriteInfo( "[broker/dropbox] checking account authentication" );

            var result = await ((DropboxFileSystem)_dropbox).CheckAuthExtendedInfo(System.Threading.CancellationToken.None);
            Log.WriteInfo( "[broker/dropbox] account authentication check result: {0}", result );
            // The returned status starts as the check's own status and is replaced by the token
            // refresh status when the check succeeds.
            Status status = result.Status;

            // Only an Unauthorized answer logs out and deletes the stored credentials. Any other
            // failed check still sets LoggedIn and keeps the credentials, so RetryAuthentication
            // can check again later.
            if( result.Status == Status.Unauthorized )
            {
                WriteBarrier();

                _loginstatus = Eldelin.Broker.Api.LoginStatus.NotLoggedIn;

                // Clearing _authentication makes this delete the stored credentials.
                _username = null;
                _authentication = null;
                _SaveAccountData();

                OnChanged();

                return status;
            }

            WriteBarrier();

            _loginstatus = Eldelin.Broker.Api.LoginStatus.LoggedIn;

            if( result.IsSuccess )
            {
                // The account email from the check becomes the username, and the record is
                // rewritten only when it differs from the current one.
                var email = result.Value.GetString( "email" );

                if( _username != email )
                {
                    _username = email;

                    _SaveAccountData();
                }

                // A successful refresh here also starts the periodic refresh timer.
                var res = await RefreshToken(System.Threading.CancellationToken.None);
                status = res.Status;
            }

            OnChanged();

            return status;
        }


        protected override Module Copy()
        {
            return (Module)MemberwiseClone();
        }


        // - Api Serves -
        //


        /// <summary>
        /// Requests a URL for the user to visit to login to Dropbox.
        /// </summary>
        public void GetAuthenticationUrl( ResultCallback<string> cb_result )
        {
            Post( clientcx => {

                clientcx.Post( () => {

                    cb_result( _dropbox.RequestOAuthUrl() );
                } );
            } );
        }

        /// <summary>
        /// Completes a user's login to Dropbox with the provided authentication code.
        /// </summary>
        /// <param name="code">The authentication code to finish the login with. The user will be provided<br/>
        /// this from Dropbox after performing the browser authentication.</param>
        public void Authenticate( string code, ResultCallback cb_result )
        {
            Post( async clientcx => {

                Log.WriteInfo( "[broker/dropbox] authenticating" );

                var res = await _dropbox.FinishOAuth( code, System.Threading.CancellationToken.None );

                Log.WriteInfo( "[broker/dropbox] authenticating result: {0}", res );

                // On failure nothing is stored, and the caller gets FinishOAuth's status.
                if( !res.IsSuccess )
                {
                    clientcx.Post( () => cb_result( res.Status ) );
                    return;
                }

                // Credentials are saved before _Refresh runs, so the caller's result is the
                // verification status rather than the OAuth one. If that check returns
                // Unauthorized, _Refresh deletes what was just saved.
                _authentication = _dropbox.Credentials;

                var ev = new Zalsabex.Analytics.Event { Type = "core.dropbox.logged_in" };
                EventManager.Instance.Report( new [] { ev } );

                _SaveAccountData();

                res = await _Refresh();

                clientcx.Post( () => cb_result( res.Status ) );
            } );
        }

        /// <summary>
        /// Requests an API check of the authentication stored in this Dropbox.
        /// 
        /// This can be called to recover from a broken state with the module (e.g. some<br/>
        /// server-side error) by polling until this method returns successfully.
        /// </summary>
        public void RetryAuthentication()
        {
            Post( async clientcx => await _Refresh() );
        }

        /// <summary>
        /// Clears any saved authentication information with the Dropbox module.
        /// </summary>
        public void ClearAuthentication()
        {
            Post( clientcx => {

                WriteBarrier();

                // The logout analytics event is sent only when the module was not already logged
                // out, so repeated calls report it once.
                if( _loginstatus != Eldelin.Broker.Api.LoginStatus.NotLoggedIn )
                {
                    var ev = new Zalsabex.Analytics.Event { Type = "core.dropbox.logged_out" };
                    EventManager.Instance.Report( new [] { ev } );
                }

                // State.
                _loginstatus = Eldelin.Broker.Api.LoginStatus.NotLoggedIn;

                _dropbox.Init( null );
                _username = null;
                _authentication = null;

                _SaveAccountData();

                // Disposing the timer stops the scheduled refreshes for the cleared account.
                if( _refresh_timer != null )
                {
                    _refresh_timer.Dispose();
                    _refresh_timer = null;
                }

                OnChanged();
            } );
        }

        // This function is called from inside the Dropbox.Module when
        // it's trying to make Api calls and gets a response that the token is invalid.
        //
        public async Task<Result> RefreshToken( System.Threading.CancellationToken canceltoken )
        {
            // Turns the callback-based _RefreshToken into an awaitable Task: the job is posted,
            // and the task completes when the callback sets the result.
            var tcs = new TaskCompletionSource<Result>();

            Post( clientcx => {

                _RefreshToken( res => {
                    tcs.SetResult( res );
                }, canceltoken );
            } );

            return await tcs.Task;
        }


        /// <summary>
        /// Callbacks waiting on the one refresh in flight. A non-empty list means a refresh is
        /// running.
        /// </summary>
        List<ResultCallback> _refresh_token_result_cbs = new List<ResultCallback>();

        private async void _RefreshToken( ResultCallback old_cb_result, System.Threading.CancellationToken canceltoken )
        {
            // The first caller starts the refresh; a caller arriving while the list is non-empty
            // only queues its callback and returns. For example, three calls during one refresh
            // give one Dropbox request and three callbacks that receive the same result.
            _refresh_token_result_cbs.Add( old_cb_result );

            if( _refresh_token_result_cbs.Count > 1 )
            {
                Log.WriteDebug( "[broker/dropbox] RefreshToken, returning because in progress, cbs count: {0}", _refresh_token_result_cbs.Count );
                return;
            }

            // Copies and clears the list before invoking the callbacks, so a callback that
            // requests another refresh starts a fresh round instead of joining the finished one.
            ResultCallback cb_result = dropbox_res => {

                var cbs = _refresh_token_result_cbs.ToArray();
                _refresh_token_result_cbs.Clear();

                foreach( var cb in cbs )
                {
                    cb( dropbox_res );
                }
            };

            try
            {
                var result = await _dropbox.RefreshToken(canceltoken);
                WriteBarrier();

                if( result.IsSuccess )
                {
                    _authentication = _dropbox.Credentials;
                    _SaveAccountData();

                    // The seconds between refreshes come from the bits setting, which defaults to
                    // half of expires_in. For example, expires_in of 14400 gives 7200 s, so
                    // delta_ms is 7,200,000, used as both the first delay and the period.
                    int delta_ms = Bits.Get( "zalsabex.broker.core.dropbox.token_refresh_seconds" ).GetInt( result.Value.GetInt("expires_in") / 2 ) * 1000;

                    if( _refresh_timer != null )
                    {
                        _refresh_timer.Dispose();
                        _refresh_timer = null;
                    }

                    // Timer callbacks run on a pool thread, so the job is posted to the MiscThread
                    // shared state before calling _RefreshToken. The empty callback discards the
                    // result.
                    _refresh_timer = new System.Threading.Timer( _ => {

                        SharedState<MiscThread>.Post( () => {

                            _RefreshToken( __ => { }, System.Threading.CancellationToken.None );

                        } );

                    }, null, delta_ms, delta_ms );
                }

                // OnChanged and the callbacks run for failed refreshes too. Only success updates
                // and saves the credentials and reschedules the timer.
                OnChanged();

                cb_result( result );
            }
            catch( Exception ex )
            {
                Log.WriteException( "While refreshing Dropbox oauth token", ex );
                // An exception still releases every waiting caller with UnexpectedError, which
                // empties the callback list so later refreshes can start.
                cb_result( Status.UnexpectedError );
            }
        } 


        // Properties
        //

        public Eldelin.Broker.Api.LoginStatus LoginStatus
        {
            get { return Read( self => _loginstatus ); }
        }

        public string Username
        {
            get { return Read( self => _username ); }
        }

        public string Authentication
        {
            get { return Read( self => _authentication ); }
        }


        // Events
        //

        internal void OnChanged()
        {
            FireEvent<Action<Eldelin.Broker.Api.Dropbox>>( ChangedEvent,
                h => h( this ) );
        }

        /// <summary>
        /// Static, so the handler list is shared by every Module instance, including copies made by
        /// Copy.
        /// </summary>
        private static Event<Action<Eldelin.Broker.Api.Dropbox>> ChangedEvent = new Event<Action<Eldelin.Broker.Api.Dropbox>>();
        public  event Action<Eldelin.Broker.Api.Dropbox> Changed
        {
            add    { AddHandler( ChangedEvent, value ); }
            remove { RemoveHandler( ChangedEvent, value ); }
        }
    }
}
