/*
 * Runs app self-update as a process-wide state machine over Updater.Instance: a check leads to
 * Available, Downloading, Installing and Pending (installed, awaiting relaunch), with UpToDate and
 * Error as resting states. Go reads the current status and starts the next step. Updater events,
 * attached once by StartWatching, move the status through _Update, which raises Changed and for
 * most states calls Go again, so the chain continues. _autodownload and _autorelaunch decide
 * whether Available goes on to download and Pending to relaunch; both clear on UpToDate or Error.
 */
using Eldelin;
using System;
using System.IO;
using System.Net;
using Version = Eldelin.Version;

namespace Zalsabex
{
    public class Updates
    {
        public enum UpdateMode
        {
            /// <summary>
            /// Auto-downloads only Low-priority updates; High and Required priorities download
            /// regardless of mode.
            /// </summary>
            AutoCompatible,
            /// <summary>
            /// Auto-downloads every offered update.
            /// </summary>
            AutoAlways,
            // check for update, ask the user before proceeding
            AskAlways
        }
        public enum UpdateStatus
        {
            /// <summary>
            /// The default value, so a new instance is UpToDate and its first Go starts a check.
            /// </summary>
            UpToDate,
            Checking,
            Downloading,
            Installing,
            /// <summary>
            /// An update was offered but no download has started.
            /// </summary>
            Available,
            /// <summary>
            /// An update is installed and waits for a relaunch; its version is in
            /// _pendingupdateversion.
            /// </summary>
            Pending,
            Error,
        }

        private string _branding = "";
        private Action _relaunch = null;
        private bool _autorelaunch = false;
        private bool _autodownload = false;
        private int? _updateprogress;
        private Update _availableupdate;
        private Version _pendingupdateversion;
        private UpdateMode _mode;
        private UpdateStatus _updatestatus;
        private bool _issupported;
        private bool _isdisabled;
        private string _userid;
        private string _coredeviceid;
        private string _deviceid;
        /// <summary>
        /// Volatile so that the unlocked null check in Instance sees a fully published object.
        /// </summary>
        private static volatile Updates __instance;
        private static object __singletonlock = new object();

        public static Updates Instance
        {
            get
            {
                // Double-checked locking: the lock is taken only while no instance exists yet.
                if (__instance == null)
                {
                    lock (__singletonlock)
                    {
                        if (__instance == null)
                            __instance = new Updates();
                    }
                }
                return __instance;
            }
        }

        public event Action<Updates> Changed;
        /// <summary>
        /// This setter, like IsDisabled and Mode, raises Changed only on an actual change.
        /// </summary>
        public bool IsSupported
        {
            get { return _issupported; }
            set
            {
                if (_issupported != value)
                {
                    _issupported = value;
                    OnChanged();
                }
            }
        }
        public bool IsDisabled
        {
            get { return _isdisabled; }
            set
            {
                if (_isdisabled != value)
                {
                    _isdisabled = value;
                    OnChanged();
                }
            }
        }
        public UpdateStatus Status { get { return _updatestatus; } }
        public int? Progress { get { return _updateprogress; } }
        public Version AvailableVersion { get { return _availableupdate == null ? null : _availableupdate.Version; } }
        public Version PendingVersion { get { return _pendingupdateversion; } }
        public UpdateMode Mode
        {
            get { return _mode; }
            set
            {
                if (_mode != value)
                {
                    _mode = value;
                    OnChanged();
                }
            }
        }
        /// <summary>
        /// Write-only; Go and GetAppInfo read these, with UserId falling back to Debug.UserId when
        /// null.
        /// </summary>
        public string UserId { set { _userid = value; } }
        public string CoreDeviceId { set { _coredeviceid = value; } }
        public string DeviceId { set { _deviceid = value; } }

        private Updates() { }
        public void SetRelaunch(Action cb)
        {
            _relaunch = cb;
        }

        public void SetBranding(string branding)
        {
            _branding = branding;
        }

        /// <summary>
        /// Forcing re-checks even from Available or Pending; during Checking, Downloading or
        /// Installing the call does nothing.
        /// </summary>
        public void CheckForUpdates()
        {
            Go(true);
        }

        /// <summary>
        /// From UpToDate or Error this starts a check first; the flag then makes the
        /// UpdateAvailable handler download the offer.
        /// </summary>
        public void DownloadAndInstall()
        {
            _autodownload = true;
            Go();
        }
        public void DownloadAndInstallAndRelaunch()
        {
            _autodownload = true;
            _autorelaunch = true;
            Go();
        }

        /// <summary>
        /// From Pending this relaunches at once; from UpToDate or Error it runs check, download and
        /// install first.
        /// </summary>
        public void Relaunch()
        {
            DownloadAndInstallAndRelaunch();
        }

        private void Go(bool forcecheck = false)
        {
            // _Update(Checking) itself calls Go, which finds Checking and does nothing, before
            // ScanOnce runs.
            if (
                (forcecheck && (_updatestatus == UpdateStatus.Available || _updatestatus == UpdateStatus.Pending)) ||
                _updatestatus == UpdateStatus.UpToDate ||
                _updatestatus == UpdateStatus.Error
            )
            {
                _Update(UpdateStatus.Checking, null);
                // Reports the installed-but-not-relaunched version when there is one, else the
                // running Debug.Version.
                Updater.Instance.ScanOnce(
                    Debug.SerialNumber, 
                    _userid ?? Debug.UserId,
                    _coredeviceid,
                    _deviceid,
                    _branding,
                    Debug.Version.Branch,
                    _pendingupdateversion ?? Debug.Version);
            }
            else if (_updatestatus == UpdateStatus.Available)
            {
                // Without a download request an Available update waits here, because _Update does
                // not call Go for Available.
                if (_autodownload && _availableupdate != null)
                {
                    _Update(UpdateStatus.Downloading, 0);
                    Updater.Instance.DownloadUpdate(_availableupdate);
                }
            }
            else if (_updatestatus == UpdateStatus.Pending)
            {
                if (_autorelaunch)
                {
                    // Throws when SetRelaunch was never given a callback.
                    if (_relaunch != null)
                        _relaunch();
                    else
                        throw new Exception("No one initialized Updates class to have a relaunch function");
                }
            }
        }

        private bool _iswatching;
        public void StartWatching()
        {
            // Handlers are attached at most once. With IsSupported false nothing happens and a
            // later call can retry. In a dev environment the flag is set but nothing is attached.
            if (!_iswatching && _issupported)
            {
                _iswatching = true;

                if (!AppEnvironment.IsDevEnvironment)
                {
                    Updater.Instance.UpdateAvailable += delegate(Update update)
                    {
                        // While disabled, offers are ignored and a running check just resolves to
                        // UpToDate or Pending.
                        if (_isdisabled)
                        {
                            if (_updatestatus == UpdateStatus.Checking)
                                _Update(_pendingupdateversion == null ? UpdateStatus.UpToDate : UpdateStatus.Pending, null);
                        }
                        else
                        {
                            if (_updatestatus == UpdateStatus.Checking)
                            {
                                // An offer for the build already installed goes straight to
                                // Pending instead of being offered again.
                                if (_pendingupdateversion != null && UpdateOffer.IsTheBuildAlreadyPending(update.Version.MachineValue, update.Version.Branch, _pendingupdateversion.MachineValue, _pendingupdateversion.Branch)) {
                                    _Update(UpdateStatus.Pending, null);
                                } else {
                                    Debug.WriteDebug("[appupdater] Update is available: {0}, {1}", update.Version, update.Priority);
                                    _availableupdate = update;                                    
                                    _Update(UpdateStatus.Available, null);
                                    // Required leads to download, install and relaunch. High,
                                    // AutoAlways, AutoCompatible with Low priority, or an earlier
                                    // download request lead to download and install only.
                                    // Otherwise the update stays Available until
                                    // DownloadAndInstall or Relaunch is called.
                                    if (update.Priority == UpdatePriority.Required)
                                    {
                                        DownloadAndInstallAndRelaunch();
                                    }
                                    else if (update.Priority == UpdatePriority.High || _mode == UpdateMode.AutoAlways || (_mode == UpdateMode.AutoCompatible && update.Priority == UpdatePriority.Low) || _autodownload)
                                    {
                                        DownloadAndInstall();
                                    }
                                }
                            }
                        }
                    };
                    Updater.Instance.UpdateNotNeeded += delegate()
                    {
                        Debug.WriteDebug("[appupdater] Update not needed");
                        // Resolves to Pending if an install already finished, otherwise UpToDate.
                        _Update(_pendingupdateversion == null ? UpdateStatus.UpToDate : UpdateStatus.Pending, null);
                    };
                    Updater.Instance.ScanFailed += delegate(Exception error)
                    {
                        Debug.WriteDebug("[appupdater] Update failed");
                        // Timeouts only log a warning. Other web errors log the HTTP status and
                        // body when a response exists; the catch logs just the error if reading
                        // fails. Every failure ends in Error.
                        if (error is WebException)
                        {
                            if (((WebException)error).Status == WebExceptionStatus.Timeout)
                            {
                                Debug.WriteWarning("[appupdater] Timed out while scanning for update");
                            }
                            else
                            {
                                try
                                {
                                    if (((WebException)error).Response is HttpWebResponse)
                                    {
                                        using (StreamReader s = new StreamReader(((WebException)error).Response.GetResponseStream()))
                                        {
                                            string responseText = s.ReadToEnd();

                                            Debug.WriteWarning("[appupdater] Couldn't connect to update server.  Status Code: {0}, response text: {1}, error string: {2}", ((HttpWebResponse) ((WebException) error).Response).StatusCode, responseText, error.ToString());
                                        }
                                    }
                                    else {
                                        Debug.WriteWarning("[appupdater] Couldn't connect to update server: " + error.ToString());
                                    }
                                }
                                catch
                                {
                                    Debug.WriteWarning("[appupdater] Couldn't connect to update server: " + error.ToString());
                                }
                            }
                        }
                        else
                        {
                            Debug.WriteError("[appupdater] While scanning for update: " + error);
                        }
                        _Update(UpdateStatus.Error, null);
                    };
                    Updater.Instance.DownloadCompleted += delegate(Update update)
                    {
                        Debug.WriteDebug("[appupdater] Update downloaded: " + (string)update.Version + " " + update.PathOnDisk);
                        // Set before InstallUpdate, so the Go call inside _Update finds a busy
                        // state and does nothing.
                        _Update(UpdateStatus.Installing, null);
                        Updater.Instance.InstallUpdate(update);
                    };
                    Updater.Instance.DownloadProgressChanged += delegate(Update update, int progressPercentage)
                    {
                        Debug.WriteDebug("[appupdater] Update download progress: " + progressPercentage.ToString());
                        _Update(UpdateStatus.Downloading, progressPercentage);
                    };
                    Updater.Instance.DownloadFailed += delegate(Update update, Exception error)
                    {
                        // A failed download cancels any requested relaunch.
                        _autorelaunch = false;
                        Debug.WriteError("[appupdater] While downloading update: " + error);
                        _Update(UpdateStatus.Error, null);
                    };
                    Updater.Instance.InstallCompleted += delegate(Update update)
                    {
                        Debug.WriteDebug("[appupdater] Update installed: " + (string)update.Version);
                        // Stored before Pending is set, so later checks report it and
                        // UpdateNotNeeded resolves to Pending; Changed fires here and again from
                        // _Update.
                        _pendingupdateversion = update.Version;
                        if (Changed != null)
                            Changed(this);
                        // Pending goes through Go, which relaunches when _autorelaunch is set.
                        _Update(UpdateStatus.Pending, null);
                    };
                    Updater.Instance.InstallFailed += delegate(Update update, Exception error)
                    {
                        Debug.WriteError("[appupdater] While installing update: " + error);
                        _Update(UpdateStatus.Error, null);
                    };

                    // After the one-shot delay, Go starts a first check if idle and a background
                    // scan is scheduled every 24 hours with GetAppInfo; errors are logged instead
                    // of escaping the timer.
                    CallingThread.Current.AddOneShotTimer(30 * 1000, delegate()
                    {
                        try
                        {
                            Debug.WriteTrace("[appupdater] initial check for updates");
                            Go();
                            Updater.Instance.ScanInBackground(GetAppInfo, new TimeSpan(24, 0, 0));
                        }
                        catch (Exception ex)
                        {
                            Debug.WriteCritical("[appupdater] While preparing initial update check: " + ex);
                        }
                    });
                }
            }
        }

        private void _Update(UpdateStatus status, int? progress)
        {
            // Unchanged status and progress do nothing, so a repeated progress value raises no
            // event.
            if (_updatestatus != status || _updateprogress != progress)
            {
                _updatestatus = status;
                _updateprogress = progress;
                // UpToDate and Error end the chain and clear both flags, and Available only
                // notifies. Other statuses notify and call Go; for example, Pending with
                // _autorelaunch set relaunches.
                if (_updatestatus == UpdateStatus.UpToDate || _updatestatus == UpdateStatus.Error)
                {
                    _autorelaunch = false;
                    _autodownload = false;
                    OnChanged();
                }
                else if (_updatestatus == UpdateStatus.Available)
                {
                    OnChanged();
                }
                else
                {
                    OnChanged();
                    Go();
                }
            }
        }

        private void OnChanged() 
        {
            if (Changed != null)
                Changed(this);
        }

        /// <summary>
        /// Background-scan callback; fills every out value even when it declines.
        /// </summary>
        bool GetAppInfo(
            out string serial,
            out string userid,
            out string coredeviceid,
            out string deviceid,
            out string product,
            out string branding,
            out string desired_branch,
            out Version version)
        {
            serial = Debug.SerialNumber;
            userid = _userid ?? Debug.UserId;
            coredeviceid = _coredeviceid;
            deviceid = _deviceid;
            product = Debug.Product;
            branding = _branding;
            desired_branch = Debug.Version.Branch;
            version = Debug.Version;

            if (_isdisabled)
                return false;

            // Accepts only UpToDate, Pending or Error, moving to Checking first so the
            // UpdateAvailable handler, which acts only in Checking, handles the result; busy or
            // Available states decline.
            if (_updatestatus == UpdateStatus.UpToDate || _updatestatus == UpdateStatus.Pending || _updatestatus == UpdateStatus.Error)
            {
                _Update(UpdateStatus.Checking, null);
                return true;
            }
            return false;
        }
    }
}
