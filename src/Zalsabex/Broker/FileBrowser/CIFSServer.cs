/*
 * Represents one discovered SMB host: it holds the host's name, address and credentials, scans it
 * for shares through CIFSScanner, and publishes the share list with separate login and list
 * statuses. Login stores new credentials and runs Refresh. Refresh runs the scan and fills the
 * shared share list. Update changes the host name and address and also starts a Refresh. Work
 * inside Post receives a client context, and that context's own Post delivers the caller's result
 * callback. Each status change fires Changed, so listeners see InProgress first and the final
 * status after the scan completes.
 */
using System;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Eldelin;
using Zalsabex.Logging;
using System.Linq;

namespace Zalsabex.Broker.FileBrowser
{
    public class CIFSServer : SharedObject<CIFSServer, MiscThread>, Broker.Api.CIFSServer
    {
        /*
            Implemented CIFSWatcher interface
        */
        public Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.CIFSShare> ShareList { get { return _shares; } }
        public string ServerName { get { return _name; } }
        public Zalsabex.Broker.Api.CIFSLoginStatus LoginStatus { get { return Read(self => self._login_status); } }
        public Zalsabex.Broker.Api.ShareListStatus ListStatus { get { return Read(self => self._list_status); } }

        public event Action<Zalsabex.Broker.Api.CIFSServer> Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }
        /// <summary>
        /// One Event object is shared by every CIFSServer and is passed to the instance methods
        /// AddHandler, RemoveHandler and FireEvent.
        /// </summary>
        private static Event<Action<Zalsabex.Broker.Api.CIFSServer>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.CIFSServer>>();
        private string _name;
        private string _username;
        private string _password;
        private string _workgroup;
        private string _ipaddress;
        private bool _isguest = false;
        private Zalsabex.Broker.Api.CIFSLoginStatus _login_status;
        private Zalsabex.Broker.Api.ShareListStatus _list_status;
        Logger Log = new Logger(null, "cifswatcherdebug", Zalsabex.BitsManagement.Bits.Gate("zalsabex.broker.filebrowser.cifs_watcher_debug"), new[] { "broker/filebrowser", "cifswatcher" });

        private SharedList<Zalsabex.Broker.Api.CIFSShare, MiscThread> _shares = new SharedList<Zalsabex.Broker.Api.CIFSShare, MiscThread>();

        public CIFSServer() : base()
        {
            // Command-line values, when present, replace the fallback credentials "Guest" and
            // "Password". A recorded username of exactly "Guest" later selects the guest error
            // statuses.
            string defaultuser = Zalsabex.CommandLine.Get("cifsdefaultusername") ?? "Guest";
            string defaultpass = Zalsabex.CommandLine.Get("cifsdefaultpassword") ?? "Password";
            // The constructor starts a login at once with no workgroup and discards its result.
            // Later Login calls can change the credentials.
            Login(defaultuser, defaultpass, null, delegate(Base.Result res) {});
        }

        /// <summary>
        /// Changes recorded login details and then initiates a scan for available shares
        /// </summary>
        public void Login(string username, string password, string workgroup, Base.ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                WriteBarrier();
                // Null or empty arguments keep the previous value. For example, Login(null,
                // "secret", null, cb) changes only the password and reuses the stored username and
                // workgroup.
                if (username != null && username.Length > 0)
                {
                    _username = username;
                }
                if (password != null && password.Length > 0)
                {
                    _password = password;
                }
                if (workgroup != null && workgroup.Length > 0)
                {
                    _workgroup = workgroup;
                }
                // InProgress is published before the refresh starts, so listeners see the attempt in
                // progress.
                _login_status = Zalsabex.Broker.Api.CIFSLoginStatus.InProgress;
                OnChanged();

                // Refresh does the actual scan with the stored credentials. Its status is mapped
                // twice: to the login status here and to the list status inside Refresh.
                Refresh(delegate(Base.Result res)
                {
                    WriteBarrier();
                    _login_status = _ToLoginStatus(res.Status);
                    OnChanged();
                    // The caller gets the raw scan status rather than the mapped login status,
                    // posted through the client context.
                    clientcx.Post(() =>
                    {
                        cb_result(res.Status);
                    });
                });
            });
        }

        public void GetCIFSConfigForShare(Zalsabex.Broker.Api.CIFSShare share, Base.ResultCallback<Zalsabex.Broker.Api.CIFSConfig> cb_result)
        {
            Post(clientcx =>
            {
                var config = new Zalsabex.Broker.Api.CIFSConfig
                    {
                        NetworkPath = $"smb://{_name}/{share.ShareName}/",
                        Username = _username,
                        Password = _password,
                        Workgroup = _workgroup
                    };
                clientcx.Post(() =>
                        {
                            cb_result(config);
                        });
            });
        }

        public void Refresh(Base.ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                WriteBarrier();
                // The list status goes to InProgress and Changed fires before the scan starts,
                // while the old share list stays visible.
                _list_status = Zalsabex.Broker.Api.ShareListStatus.InProgress;
                OnChanged();
                CIFSScanner.ScanHostForShares(_name, _ipaddress, _username, _password, _workgroup, delegate(Base.Result<CIFSScanner.CIFSShareScanResult> res)
                {
                    WriteBarrier();
                    _list_status = _ToListStatus(res.Status);
                    // Only a successful scan replaces the share list, and it keeps just each
                    // share's name. On failure the previous shares remain and only the status
                    // shows the error.
                    if (res.IsSuccess)
                    {
                        _shares.Replace(from x in res.Value.Shares select new Zalsabex.Broker.Api.CIFSShare{ShareName = x.ShareName});
                        _isguest = res.Value.IsGuest;
                    }
                    OnChanged();
                    clientcx.Post(() =>
                    {
                        cb_result(res.Status);
                    });
                });
            });
        }

        public void Update(string workgroup, string servername, string ipaddress)
        {
            WriteBarrier();
            // An empty workgroup keeps the old one, but the name and address are always replaced,
            // even by null.
            if (workgroup != null && workgroup.Length > 0)
            {
                _workgroup = workgroup;
            }
            _name = servername;
            _ipaddress = ipaddress;
            // Refresh is started with an empty callback, so its outcome is seen only through the
            // list status and Changed events.
            Refresh(delegate(Base.Result res) { });
            OnChanged();
        }

        /// <summary>
        /// Unauthorized is split by the recorded username. Only the exact string "Guest" gives
        /// GuestAuthError, so "guest" gives AuthError. Unlisted statuses become UnexpectedError.
        /// </summary>
        private Zalsabex.Broker.Api.CIFSLoginStatus _ToLoginStatus(Status s)
        {
            if (s == Status.Success)
            {
                return Zalsabex.Broker.Api.CIFSLoginStatus.Success;
            }
            else if (s == Status.InvalidArgument)
            {
                return Zalsabex.Broker.Api.CIFSLoginStatus.UnexpectedError;
            }
            else if (s == Status.UnexpectedError)
            {
                return Zalsabex.Broker.Api.CIFSLoginStatus.UnexpectedError;
            }
            else if (s == Status.Unauthorized)
            {
                if (_username == "Guest")
                {
                    return Zalsabex.Broker.Api.CIFSLoginStatus.GuestAuthError;
                }
                else
                {
                    return Zalsabex.Broker.Api.CIFSLoginStatus.AuthError;
                }
            }
            else if (s == Status.NetworkError)
            {
                return Zalsabex.Broker.Api.CIFSLoginStatus.NetworkError;
            }
            else if (s == Status.NotFound)
            {
                return Zalsabex.Broker.Api.CIFSLoginStatus.ServerNotFoundError;
            }
            else if (s == Status.InvalidProtocolVersion)
            {
                return Zalsabex.Broker.Api.CIFSLoginStatus.ProtocolError;
            }
            return Zalsabex.Broker.Api.CIFSLoginStatus.UnexpectedError;
        }

        /// <summary>
        /// Same mapping as _ToLoginStatus, except that NotFound and InvalidProtocolVersion have no
        /// list status of their own and fall through to UnexpectedError.
        /// </summary>
        private Zalsabex.Broker.Api.ShareListStatus _ToListStatus(Status s)
        {
            if (s == Status.Success)
            {
                return Zalsabex.Broker.Api.ShareListStatus.Success;
            }
            else if (s == Status.InvalidArgument)
            {
                return Zalsabex.Broker.Api.ShareListStatus.UnexpectedError;
            }
            else if (s == Status.UnexpectedError)
            {
                return Zalsabex.Broker.Api.ShareListStatus.UnexpectedError;
            }
            else if (s == Status.Unauthorized)
            {
                if (_username == "Guest")
                {
                    return Zalsabex.Broker.Api.ShareListStatus.GuestAuthError;
                }
                else
                {
                    return Zalsabex.Broker.Api.ShareListStatus.AuthError;
                }
            }
            else if (s == Status.NetworkError)
            {
                return Zalsabex.Broker.Api.ShareListStatus.NetworkError;
            }
            return Zalsabex.Broker.Api.ShareListStatus.UnexpectedError;
        }

        /// <summary>
        /// Fired after every status or data change so handlers can read the new state through the
        /// public properties.
        /// </summary>
        protected void OnChanged()
        {
            FireEvent(ChangedEvent, h => { h(this); });
        }
    }
}
