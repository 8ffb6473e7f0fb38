/*
 * Represents one discovered CIFS server: its address, its credentials and the list of shares it
 * exposes, plus login and share-list statuses that listeners follow through Changed. Login stores
 * new credentials and runs Refresh, which asks CIFSScanner for the host's shares and replaces the
 * share list on success. Login, Refresh and GetCIFSConfigForShare queue their work with Post and
 * hand their result back through the caller's context. Update, called by CIFSWatcher, writes
 * directly and then starts a Refresh.
 */
using System;
using System.Linq;
using Zalsabex;
using Eldelin.Concurrency;

namespace Eldelin.Broker.FileBrowser
{
    public class CIFSServer : SharedObject<CIFSServer,MiscThread>, Api.CIFSServer
    {
        public Api.DataList<Api.CIFSShare> ShareList
        {
            get { return _shares; }
        }

        string _name;
        string _username;
        string _password;
        string _workgroup;
        string _ipaddress;
        bool _isguest;

        Api.CIFSLoginStatus _login_status;
        Api.ShareListStatus _list_status;

        public string ServerName
        {
            get { return _name; }
        }

        public Api.CIFSLoginStatus LoginStatus
        {
            get { return Read( self => self._login_status ); }
        }

        public Api.ShareListStatus ListStatus
        {
            get { return Read( self => self._list_status ); }
        }

        public event Action<Api.CIFSServer> Changed
        {
            add { AddHandler( ChangedEvent, value ); }
            remove { RemoveHandler( ChangedEvent, value ); }
        }

        private static Event<Action<Api.CIFSServer>> ChangedEvent = new Event<Action<Api.CIFSServer>>();

        private Logger Log = new Logger( null, "cifswatcherdebug", "zalsabex.broker.filebrowser.cifs_watcher_debug", new[]{"broker/filebrowser","cifswatcher"});

        private SharedList<Api.CIFSShare, MiscThread> _shares = new SharedList<Api.CIFSShare, MiscThread>();

        public CIFSServer()
        {
            // Without command-line overrides the server starts with the Guest account; that exact
            // name also decides which of the two invalid-login statuses a later Unauthorized
            // result maps to.
            var username = CommandLine.Get("cifsdefaultusername") ?? "Guest";
            var password = CommandLine.Get("cifsdefaultpassword") ?? "Password";
            Login( username, password, null, _ => {});
        }

        public void Login( string username, string password, string workgroup, Base.ResultCallback cb_result )
        {
            Post( clientcx =>
            {
                WriteBarrier();
                // Empty or null arguments leave the stored value in place, so a caller can change
                // only the password, for example.
                if( !String.IsNullOrEmpty(username) ) _username = username;
                if( !String.IsNullOrEmpty(password) ) _password = password;
                if( !String.IsNullOrEmpty(workgroup) ) _workgroup = workgroup;

                _login_status = Api.CIFSLoginStatus.Validating;
                OnChanged();

                Refresh( res =>
                {
                    WriteBarrier();
                    // Login status is derived from the same scan result that set the list status
                    // inside Refresh.
                    _login_status = _ToLoginStatus(res.Status);
                    OnChanged();
                    // The callback runs on the caller's context, not inside the posted work.
                    clientcx.Post(()=>{ cb_result(res.Status); });
                });
            });
        }

        public void GetCIFSConfigForShare( Api.CIFSShare share, Base.ResultCallback<Api.CIFSConfig> cb_result )
        {
            Post( clientcx =>
            {
                var config = new Api.CIFSConfig
                {
                    NetworkPath = $"smb://{_name}/{share.ShareName}/",
                    Username = _username,
                    Password = _password,
                    Workgroup = _workgroup
                };
                clientcx.Post(() => { cb_result( config ); } );
            });
        }

        public void Refresh( Base.ResultCallback cb_result )
        {
            Post( clientcx =>
            {
                WriteBarrier();
                _list_status = Api.ShareListStatus.Loading;
                OnChanged();

                CIFSScanner.ScanHostForShares( _name, _ipaddress, _username, _password, _workgroup, res =>
                {
                    WriteBarrier();
                    _list_status = _ToListStatus(res.Status);
                    // On failure the previous share list and guest flag are kept; only the status
                    // changes.
                    if (res.IsSuccess)
                    {
                        _shares.Replace( res.Value.Shares.Select( x => new Api.CIFSShare{ ShareName = x.ShareName } ) );
                        _isguest = res.Value.IsGuest;
                    }
                    OnChanged();
                    clientcx.Post(()=>{ cb_result(res.Status); });
                });
            });
        }

        public void Update( string workgroup, string servername, string ipaddress )
        {
            WriteBarrier();
            // Name and address are always overwritten, but an empty workgroup keeps the one
            // already stored.
            if( !String.IsNullOrEmpty(workgroup) ) _workgroup = workgroup;
            _name = servername;
            _ipaddress = ipaddress;
            // Changed fires here for the new name and address, and again from Refresh as the list
            // status moves to loading and then to its result.
            Refresh( _ => {} );

            OnChanged();
        }

        /// <summary>
        /// Unauthorized becomes InvalidGuestLogin only when the stored user name is exactly Guest;
        /// statuses not listed map to UnexpectedError.
        /// </summary>
        Api.CIFSLoginStatus _ToLoginStatus( Base.Status s )
        {
            if( s == Base.Status.Success ) return Api.CIFSLoginStatus.Valid;
            else if( s == Base.Status.InvalidArgument ) return Api.CIFSLoginStatus.UnexpectedError;
            else if( s == Base.Status.UnexpectedError ) return Api.CIFSLoginStatus.UnexpectedError;
            else if( s == Base.Status.Unauthorized ) return _username != "Guest" ? Api.CIFSLoginStatus.InvalidLogin : Api.CIFSLoginStatus.InvalidGuestLogin;
            else if( s == Base.Status.NetworkError ) return Api.CIFSLoginStatus.NoConnection;
            else if( s == Base.Status.NotFound ) return Api.CIFSLoginStatus.NoSuchShare;
            else if( s == Base.Status.InvalidProtocolVersion ) return Api.CIFSLoginStatus.ProtocolError;
            else return Api.CIFSLoginStatus.UnexpectedError;
        }

        /// <summary>
        /// Unlike the login mapping, NotFound and InvalidProtocolVersion have no case here and fall
        /// through to UnexpectedError.
        /// </summary>
        Api.ShareListStatus _ToListStatus( Base.Status s )
        {
            if( s == Base.Status.Success ) return Api.ShareListStatus.Valid;
            else if( s == Base.Status.InvalidArgument ) return Api.ShareListStatus.UnexpectedError;
            else if( s == Base.Status.UnexpectedError ) return Api.ShareListStatus.UnexpectedError;
            else if( s == Base.Status.Unauthorized ) return _username != "Guest" ? Api.ShareListStatus.InvalidLogin : Api.ShareListStatus.InvalidGuestLogin;
            else if( s == Base.Status.NetworkError ) return Api.ShareListStatus.NetworkError;
            else return Api.ShareListStatus.UnexpectedError;
        }

        protected void OnChanged()
        {
            FireEvent( ChangedEvent, h => h( this ) );
        }
   }
}
