/*
 * Builds the client's root object and lets it switch between brokers. The constructor allows only
 * one instance. It creates the settings, zones and other models, points the web-view developer
 * switches at bits, and publishes those objects by name in the load context's global scope.
 * method_set_broker changes which broker the client drives: it moves the account, library and
 * settings subscriptions from the old broker to the new one, records whether the new broker is
 * ready, and raises BrokerChanged followed by BrokerReadyChanged. _brokerready is shared by three
 * writers: method_set_broker, account changes, and connection-status changes of the matching
 * remote broker. Library changes bump a sequence number and mark disc-openable answers stale, and
 * messaging registration is debounced by a sequence counter and a five-second timer.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.IO;
using Zendazo;
using QuameRio;
using Zalsabex.Broker.Api;
using Zalsabex.BitsManagement;
using Zalsabex.Client.Models;
using Zalsabex.Client;
using System;
using Zalsabex;
using QuameRio.BitsBinding;
using Base;
using Zalsabex.JSONExtensions;
using Meltelio;
using Eldelin;
using QuameRio.WebView;
using QuameRio.WebView.Integrations.DropsPlayer;

namespace Zalsabex.Client
{
	public abstract partial class RootBase
	{
		private readonly Engine _engine;
		private readonly Window _window;
		private readonly LoadContext _loadcontext;
		/// <summary>
		/// Thread captured at construction. The messaging timer runs on it, and its
		/// SynchronizationContext is handed to the bits binding at the end of the constructor.
		/// </summary>
		private readonly CallingThread _cx;
		/// <summary>
		/// Shared scope from the load context. Each Set call in the constructor makes an object
		/// reachable by that name.
		/// </summary>
		private readonly IRunnableScope _globalscope;
		private readonly string _locale;

		/// <summary>
		/// Broker in this process. method_set_broker compares against it to tell local from remote
		/// use, and casts it to Broker to reach its Transport and MachineId.
		/// </summary>
		private Zalsabex.Broker.Api.Root _localbroker;
		private BrokerImageHelper _imagehelper;
		private Zalsabex.Broker.Api.Broker _broker;
		/// <summary>
		/// Remote-broker entry that wraps the current broker. It is kept only so its
		/// ConnectionStatusChanged subscription can be removed on the next broker change. It stays
		/// null when no remote entry matches.
		/// </summary>
		private Zalsabex.Broker.Api.RemoteBroker _statusbroker;
		/// <summary>
		/// True when the current broker has an account. Written by method_set_broker,
		/// ev_accountschanged and ev_broker_connection_status_changed.
		/// </summary>
		private bool _brokerready;
		/// <summary>
		/// Incremented on each library change and exposed through property_libraryseq, so watchers
		/// can notice a change by comparing numbers.
		/// </summary>
		private int _libraryseq;
        public Languages Languages;
        public AlbumBrowser AlbumBrowser;
        public PerformerBrowser PerformerBrowser;
        public ComposerBrowser ComposerBrowser;
        public HistoryBrowser HistoryBrowser;
		public TrackBrowser TrackBrowser;
        public Correction Correction;
        public Themes Themes;
		public GenericImages GenericImages;
		public ZalsabexBridges ZalsabexBridges;
		public Checks Checks;
		public MetadataLocalization Localization;

		Alerts Alerts;
        protected internal Zalsabex.Client.Models.Analytics Analytics;
		Messages Messages;
        /// <summary>
        /// Debounce counter for UpdateMessagingRegistrationIfNeeded. Each call increments it, and
        /// only the timer holding the latest value does any work.
        /// </summary>
        private int _update_messaging_seq;

		public System.Diagnostics.Stopwatch AppUptimeStopwatch;

        private bool _remotebrokerincompatibilityexists;
        private DateTime? _remotebrokerlastinformedincompatibility;

        /// <summary>
        /// Throws InvalidOperationException if a RootBase already exists, because __instance holds
        /// the only one. Settings is created before the settings reads further down, and the models
        /// are built before they are published to the global scope.
        /// </summary>
        public RootBase(string branding, QuameRio.Window w, QuameRio.Engine e, QuameRio.LoadContext lc)
		{
            {
                if (__instance != null)
                    throw new InvalidOperationException();
                __instance = this;
                Zalsabex.BitsManagement.Bits.AddRequestPrefix("zalsabex.client.");

                Branding = branding;

				_cx = CallingThread.Current;

                _engine = e;
                _window = w;
                _loadcontext = lc;
                _locale = ApplicationCommon.GetLocale();

                Settings = new Zalsabex.Client.Models.Settings(this);
                Zones = new Zones(this, w.NativeHandle);
                DropsZones.Register(new DropsZoneSource(this));

                // These sources are lambdas, so each bit is read again whenever the value is
                // requested. When a bit is unset, its value falls back to whether this is the
                // development environment.
                WebViewConsoleBridge.EnabledSource = () => Zalsabex.BitsManagement.Bits.Get("zalsabex.broo.webview_console").GetBool(AppEnvironment.IsDevEnvironment);
                WebViewConsoleBridge.VerboseSource = () => Zalsabex.BitsManagement.Bits.Get("zalsabex.broo.webview_console_verbose").GetBool(AppEnvironment.IsDevEnvironment);
                WebViewConnection.BringUpTraceInPageSource = () => Zalsabex.BitsManagement.Bits.Get("zalsabex.broo.webview_bringup_trace").GetBool(AppEnvironment.IsDevEnvironment);

                var uiPerfBit = Zalsabex.BitsManagement.Bits.Get("zalsabex.broo.ui_perf");
                global::QuameRio.UIPerf.Enabled = uiPerfBit.GetBool(false);
                // UIPerf is set once now and again on every change of the bit, and defaults to
                // off.
                uiPerfBit.Changed += bit => global::QuameRio.UIPerf.Enabled = bit.GetBool(false);
                WebViewDevUrlOverride.IsDevEnvironmentSource = () => AppEnvironment.IsDevEnvironment;
                WebViewConnection.BringUpIdleMsSource = () => WebViewBringUpSettings.BringUpIdleMs;
                Checks = new Checks(this);
                Languages = new Languages(this);
                Themes = new Themes(this);
                GenericImages = new GenericImages(this);
                ZalsabexBridges = new ZalsabexBridges(this);
                Messages = new Messages(this);
                Localization = new MetadataLocalization(this);


                property_wake_screen = property_wake_screen;

                if (this.property_hide_cursor)
                    Window.ShowCursor = false;

                _engine.TooltipsEnabledGlobally = this.property_show_hover_tooltips;

                Zalsabex.Updates.Instance.SetRelaunch(method_restart_app);
                CallingThread cx = CallingThread.Current;
                // Each address from GetSoodUserIPs is added to the SOOD connection before the
                // settings are read.
                foreach (System.Net.IPAddress ip in GetSoodUserIPs())
                    Eldelin.SOOD.Connection.Instance.AddUserIP(ip);
                // Converts the older showduplicates key: a value of "1" becomes showhidden "1" and
                // the old key is removed. A later start therefore finds nothing to convert.
                if (Settings.Get("showduplicates") == "1")
                {
                    Settings.Set("showhidden", "1");
                    Settings.Remove("showduplicates");
                }
                _show_hidden = Settings.Get("showhidden") == "1";
                // Any value other than "0" turns folder covers on, so an unset value leaves them
                // enabled.
                _show_album_covers_for_folders = Settings.Get("showalbumcoversforfolders") != "0";
                _composer_verbosity = Settings.Get("composer_verbosity") ?? "";

                _globalscope = lc.BrooContext.GlobalScope;

                _globalscope.Set("app", this);
                _globalscope.Set("themes", Themes);
                _globalscope.Set("genericimages", GenericImages);
                _globalscope.Set("settings", Settings);
                // Registry, Playlists, Correction, Alerts and Analytics are assigned only inside
                // these lambdas, so they stay null until their lambda runs. The notifications
                // lambda builds a new object on each call and does not store it.
                _globalscope.Set("registry", () => Registry = new Registry(this));
                _globalscope.Set("zones", Zones);
                _globalscope.Set("checks", Checks);
                _globalscope.Set("allcomposerfocusstats", AllComposerFocusStats.Instance);
                _globalscope.Set("allperformerfocusstats", AllPerformerFocusStats.Instance);
                _globalscope.Set("allalbumfocusstats", AllAlbumFocusStats.Instance);
                _globalscope.Set("alltrackfocusstats", AllTrackFocusStats.Instance);

                _globalscope.Set("drops", DropsBridge);

                _globalscope.Set("essentials", new EssentialsScript());
                _globalscope.Set("webui_strings", WebViewStrings);
                _globalscope.Set("debug", new DebugScriptObject());
                _globalscope.Set("utils", new ScriptUtils());
                _globalscope.Set("searchutils", new Zalsabex.Client.SearchUtils());
                _globalscope.Set("sw", new StopwatchScriptObject());
                _globalscope.Set("imagehelper", new ImageHelperScriptObject(LoadContext));
                _globalscope.Set("languages", Languages);
                _globalscope.Set("localization", Localization);
                _globalscope.Set("playlists", () => Playlists = new Zalsabex.Client.Models.Playlists(this));
                _globalscope.Set("correction", () => Correction = new Correction(this));
                _globalscope.Set("alerts", () => Alerts = new Alerts(this));
                _globalscope.Set("analytics", () => Analytics = new Zalsabex.Client.Models.Analytics(this));
                _globalscope.Set("messages", Messages);
				_globalscope.Set("notifications", () => new Notifications(this));
				_globalscope.Set("zalsabex_bridges", ZalsabexBridges);

                // The engine's font scale is overridden only when a user preference has been
                // saved.
                if (Settings.Exists("font_scale_user_preference"))
                    _engine.FontScaleUserPreference = Settings.Get("font_scale_user_preference");

                // The handler posts to the captured thread instead of recomputing inline, so
                // compute_network_status and NotifyChanged run on the thread that built this
                // object.
                NetworkReachability.Instance.ReachabilityChanged += status =>
                {
                    cx.Post(() => compute_network_status());
                };
            }
            // Computed once here so property_network_status has a value before any reachability
            // event arrives.
            compute_network_status();

            _globalscope.Set("bits", BitsBrooBinding.Install(_cx.SynchronizationContext));
		}

        public void method_register_forward_back_gesture_handler(Action<string, double, double> cb)
        {
        }

        private void InitMediaKeys()
        {
        }

        public void method_update_media_keys()
        {
        }

        public void method_enable_media_keys()
        {
        }

        public bool property_media_keys_enabled
        {
            get { return false; }
            set { }
        }

        public bool property_supports_enable_media_keys
        {
            get { return false; }
        }

        public Zalsabex.Broker.Api.Root LocalBroker { get { return this._localbroker; } }
        public Zalsabex.Broker.Api.Broker Broker { get { return this._broker; } }
        /// <summary>
        /// Raised with the old and new broker, after the new one is stored and the subscriptions
        /// have moved.
        /// </summary>
        public event Action<Zalsabex.Broker.Api.Broker, Zalsabex.Broker.Api.Broker> BrokerChanged;

        public event Action BrokerReadyChanged;

        /// <summary>
        /// Returns at once if the broker is unchanged. The new broker counts as ready only if it
        /// already has an account, and a null broker is never ready. Example: moving from a ready
        /// broker to one without an account raises BrokerChanged, then BrokerReadyChanged with
        /// readiness going from true to false.
        /// </summary>
        public void method_set_broker(Zalsabex.Broker.Api.Broker broker)
        {
            if (this._broker == broker)
                return;

            Zalsabex.Broker.Api.Broker obroker = this._broker;
            Zalsabex.Broker.Api.Broker nbroker = broker;

            bool obrokerready = this._brokerready;
            bool nbrokerready = false;

            if (obroker != null)
            {
                // Unsubscribing first stops the old broker's events from changing this root after
                // the switch.
                obroker.Accounts.Changed -= ev_accountschanged;
                obroker.Library.Changed -= ev_librarychanged;
                obroker.Settings.Changed -= ev_bits_editor_settings_changed;
            }

            if (this._statusbroker != null)
            {
                this._statusbroker.ConnectionStatusChanged -= ev_broker_connection_status_changed;
                this._statusbroker = null;
            }

            if (nbroker != null)
            {
                nbroker.Accounts.Changed += ev_accountschanged;
                nbroker.Library.Changed += ev_librarychanged;
                nbroker.Settings.Changed += ev_bits_editor_settings_changed;

                if (nbroker.Accounts.Account != null)
                    nbrokerready = true;
            }

            // When the client moves away from the local broker (including to null) and the local
            // broker has a transport, that transport's zones are suspended.
            if (nbroker != this._localbroker && ((Zalsabex.Broker.Api.Broker)this._localbroker).Transport != null)
                ((Zalsabex.Broker.Api.Broker)this._localbroker).Transport.SuspendZones();

            this._broker = nbroker;
            this._brokerready = nbrokerready;

            _ForgetDiscOpenable();
            // Scripts reading "broker" see the new broker, which may be null.
            _globalscope.Set("broker", this._broker);

            if (this._broker != null)
            {
                bool set_user_id = false;

                // If a user id is known now, it goes to analytics, updates and messaging at once.
                // Otherwise the handler below waits for an account change that supplies one. The
                // handler stays subscribed but does nothing once set_user_id is true or once the
                // client has moved to another broker.
                if (_broker.Accounts?.Account?.UserId != null)
                {
                    Zalsabex.Analytics.EventManager.Instance.AddUserId("zalsabex:" + _broker.Accounts?.Account?.UserId);
                    Updates.Instance.UserId = _broker.Accounts?.Account?.UserId;
                    this.UpdateMessagingRegistrationIfNeeded();
                    set_user_id = true;
                } else
                _broker.Accounts.Changed += a =>
                {
                    if (set_user_id || this._broker != nbroker)
                        return;

                    if (nbroker.Accounts?.Account?.UserId != null)
                    {
                        Zalsabex.Analytics.EventManager.Instance.AddUserId("zalsabex:" + nbroker.Accounts?.Account?.UserId);
                        Updates.Instance.UserId = nbroker.Accounts?.Account?.UserId;
                        this.UpdateMessagingRegistrationIfNeeded();
                        set_user_id = true;
                    }
                };

                // Finds the remote-broker entry for the new broker so that connection-status
                // changes can update readiness.
                var r0 = _localbroker.DistributedBroker.AllRemoteBrokers.FirstOrDefault(x => x.Broker == _broker);

                if (r0 != null)
                {
                    r0.ConnectionStatusChanged += ev_broker_connection_status_changed;
                    this._statusbroker = r0;
                }
            }

            // Client updates are disabled when the selected broker reports the same MachineId as
            // the local broker.
            Updates.Instance.IsDisabled = this._broker != null && this._broker.MachineId == ((Zalsabex.Broker.Api.Broker)this._localbroker).MachineId;
            if (Updates.Instance.IsDisabled)
                Log.WriteDebug("broker and local broker share machine id, updates for client disabled");

            // A null broker clears both the core device id and the debug user id.
            Updates.Instance.CoreDeviceId = this._broker?.BrokerId.ToString();
            Eldelin.Debug.UserId = this._broker?.Accounts?.Account?.UserId;

            _WireBitsEditorAppliance();

            Log.WriteInfo("[client/root] Broker changed {0} => {1}", BrokerToLogString(obroker), BrokerToLogString(nbroker));

            if (nbroker != this.LocalBroker)
                Log.WriteInfo("[client/root] Client is acting as a remote");
            else
                Log.WriteInfo("[client/root] Client is controlling the local broker");

            if (BrokerChanged != null)
                BrokerChanged(obroker, nbroker);

            // BrokerReadyChanged is raised only when readiness actually changed, not on every
            // switch.
            if (nbrokerready != obrokerready)
            {
                Log.WriteInfo("[client/root] Broker ready changed {0} => {1}", obrokerready, nbrokerready);
                if (BrokerReadyChanged != null)
                    BrokerReadyChanged();
            }

            // Runs after _broker is stored, because SetBitsUserToken reads it.
            SetBitsUserToken();

            // is_remote is set to true for a remote broker and to null otherwise.
            DeviceMap.Instance.ChangeMyInfo("is_remote", this._broker != null && this._broker.IsRemote() ? (object)true : null);

            InitMediaKeys();
        }

        private string BrokerToLogString(Zalsabex.Broker.Api.Broker broker)
        {
            if (broker == null)
                return "null";

            // Example: a remote broker named Den with id X formats as "Den (Remote Broker X)". A
            // null broker returns "null".
            return string.Format("{0} ({1} {2})", broker.Name, broker == this.LocalBroker ? "Local Broker " : "Remote Broker", broker.BrokerId);
        }

        /// <summary>
        /// Set once by the constructor; a second construction throws.
        /// </summary>
        private static RootBase __instance;

        /// <summary>
        /// Reads the uniqueid file under the parent of the local application data directory, in the
        /// VelneNia-plus-AppNameModifier Database/Registry/Core folder, and trims trailing
        /// whitespace. Returns null when the file is missing or empty, or when reading fails;
        /// failures are logged.
        /// </summary>
        public string method_get_local_server_id()
        {
            string server_id = null;

            try
            {
                string path = Path.Combine(
                    Path.GetDirectoryName(AppEnvironment.GetLocalApplicationDataDirectory()),
                    "VelneNia" + AppEnvironment.AppNameModifier, "Database", "Registry", "Core");
                path = Path.Combine(path, "uniqueid");

                if (File.Exists(path))
                    server_id = System.IO.File.ReadAllText(path).TrimEnd();
            }
            catch (Exception ex)
            {
                Log.WriteException("failed attempting to get local server id from registry: ", ex);
            }

            if (!string.IsNullOrEmpty(server_id))
                return server_id;

            return null;
        }

        public void method_start_velnenia()
        {
            Log.WriteDebug("method_start_velnenia");

            Zalsabex.VelneNiaRunner.Start();
        }

        public bool BrokerReady { get { return this._brokerready; } }

        /// <summary>
        /// Cached disc-openable answers. Every library change marks them stale so they are
        /// refreshed on the next request.
        /// </summary>
        private readonly RefreshingAnswers<DiscOpenableAlbums> _discopenable = new RefreshingAnswers<DiscOpenableAlbums>(1, () => new());
        private void ev_librarychanged(Zalsabex.Broker.Api.Library l)
        {
            _libraryseq += 1;
            _discopenable.MarkAllStale();
            NotifyChanged(this);
        }

        public int property_libraryseq { get { return this._libraryseq; } }

        /// <summary>
        /// Readiness follows whether the accounts object holds an account. The bits token is
        /// refreshed on every call, and BrokerReadyChanged is raised only when readiness flips.
        /// </summary>
        private void ev_accountschanged(Zalsabex.Broker.Api.Accounts a)
        {
            bool obrokerready = this._brokerready;

            if (a.Account == null)
                this._brokerready = false;
            else
                this._brokerready = true;

            SetBitsUserToken();

            if (this._brokerready != obrokerready && BrokerReadyChanged != null)
                BrokerReadyChanged();
        }

        private void ev_broker_connection_status_changed(Zalsabex.Broker.Api.RemoteBroker broker, Zalsabex.Broker.Api.ConnectionStatus oldstatus, Zalsabex.Broker.Api.ConnectionStatus newstatus)
        {
            // Leaving Connected always clears ready. Entering it sets ready only if the
            // remote broker already has an account.
            if (oldstatus == newstatus)
                return;

            // Raised on every move away from Connected, even when readiness was already false.
            if (oldstatus == Zalsabex.Broker.Api.ConnectionStatus.Connected)
            {
                this._brokerready = false;
                if (BrokerReadyChanged != null)
                    BrokerReadyChanged();
            }
            else if (newstatus == Zalsabex.Broker.Api.ConnectionStatus.Connected && broker.Broker.Accounts.Account != null)
            {
                this._brokerready = true;
                if (BrokerReadyChanged != null)
                    BrokerReadyChanged();
            }
        }

        string _lastQuillBindError = "";

        /// <summary>
        /// For a remote broker, publishes the logged-in account's token and starts a bits update
        /// without waiting for it; if not logged in, the token is cleared. For the local broker or
        /// a null broker nothing changes, so any earlier token value stays in place.
        /// </summary>
        void SetBitsUserToken()
        {
            if (this._broker == this.LocalBroker)
                return; // don't use client tokens with local server

            if (this._broker == null)
                return;

            if (this._broker.Accounts.AccountStatus == Zalsabex.Broker.Api.AccountStatus.LoggedIn)
            {
                Zalsabex.BitsManagement.Bits.SetMyInfo("zalsabex_auth_token", this._broker.Accounts.Account.Token);
                Zalsabex.BitsManagement.Bits.Update().Forget();
            }
            else
                Zalsabex.BitsManagement.Bits.SetMyInfo("zalsabex_auth_token", null);
        }

        public QuameRio.Engine Broo { get { return this._engine; } }
		public BrokerImageHelper ImageHelper { get { return this._imagehelper; } }
		public QuameRio.Window Window { get { return this._window;  } }
		public QuameRio.LoadContext LoadContext { get { return this._loadcontext; } }

		public Zalsabex.Client.Models.Settings Settings { get; private set; }
		public Zalsabex.Client.Models.Registry Registry { get; private set; }
        public Zalsabex.Client.Models.Zones Zones { get; private set; }
        public Zalsabex.Client.Models.Playlists Playlists { get; private set; }
        internal Zalsabex.Client.Models.Alerts AlertList { get { return this.Alerts; } }

        public WebViewStringTable WebViewStrings { get; } = new WebViewStringTable();

        /// <summary>
        /// Keeps its state in the registry flag post_notifications_warning_shown: the first
        /// delegate reads the flag and the second sets it to true.
        /// </summary>
        private readonly OneShotActionGate _postNotificationsWarningGate = new(
            () => EldelinRegistry.Get("Client", "post_notifications_warning_shown").Bool,
            () => EldelinRegistry.Get("Client", "post_notifications_warning_shown").Bool = true
        );

        public DropsClientBridge DropsBridge { get; } = new DropsClientBridge();

        List<byte[]> _leaks = new List<byte[]>();
        private const string PostNotificationsWarningShownKey = "post_notifications_warning_shown";

        private MooBitsTransport _bits_appliance_transport;

        private const int DEFAULT_QUILL_API_PORT = 9330;

        private bool _servermode;

        public const int EDITBATCHALBUMCOUNT = 10;
        public const int EDITBATCHTRACKCOUNT = 100;
        public const int EDITBATCHWORKCOUNT = 50;
        public const int EDITBATCHPERFORMANCECOUNT = 50;
        public const int EDITBATCHPERFORMERCOUNT = 10;

        /// <summary>
        /// Example: calls at 0 s and 2 s give seq 1 and 2. The timer firing at 5 s sees 1 != 2 and
        /// returns, so only the 7 s timer runs. That timer re-registers only if any stored value
        /// differs from the current broker id, token, user id, platform, version, product or
        /// language.
        /// </summary>
        public void UpdateMessagingRegistrationIfNeeded()
        {
            int seq = ++_update_messaging_seq;

            _cx.AddOneShotTimer(5000, () =>
            {
                if (seq != _update_messaging_seq)
                    return;
                if (this._broker == null)
                    return;
                // Stored data defaults to "{}", so on first use the broker_id comparison differs
                // from the current broker id and registration goes ahead.
                JDictionary metadata = (JDictionary)JSON.JsonDecode(EldelinRegistry.Get("Client", "messaging_service_data").String ?? "{}");
                string fcm_token = EldelinRegistry.Get("Client", "firebase_cloud_messaging_token").String;
                if (metadata.GetOptString("broker_id") != _broker.BrokerId.ToString() || metadata.GetOptString("fcm_token") != fcm_token || metadata.GetOptString("user_id") != _broker?.Accounts?.Account?.UserId || metadata.GetOptString("platform") != AppEnvironment.Platform || metadata.GetOptString("version") != Eldelin.Debug.Version.ToString() || metadata.GetOptString("product") != Eldelin.Debug.Product || metadata.GetOptString("language") != this.Broo.CurrentLanguage.KeyName)
                {
                    _broker.Messaging.RegisterDevice(_broker.BrokerId.ToString(), fcm_token, _broker?.Accounts?.Account?.UserId, AppEnvironment.Platform, Eldelin.Debug.Version.ToString(), Eldelin.Debug.Product, this.Broo.CurrentLanguage.KeyName, res =>
                    {
                        if (res.IsSuccess)
                        {
                            // On success, records the values just sent, leaving out a null token
                            // or user id, so the next check can skip registration when nothing has
                            // changed.
                            JDictionary new_metadata = new JDictionary();
                            if (fcm_token != null)
                                new_metadata["fcm_token"] = fcm_token;
                            if (_broker?.Accounts?.Account?.UserId != null)
                                new_metadata["user_id"] = _broker?.Accounts?.Account?.UserId;
                            new_metadata["broker_id"] = _broker.BrokerId.ToString();
                            new_metadata["platform"] = AppEnvironment.Platform;
                            new_metadata["version"] = Eldelin.Debug.Version.ToString();
                            new_metadata["product"] = Eldelin.Debug.Product;
                            new_metadata["language"] = this.Broo.CurrentLanguage.KeyName;
                            EldelinRegistry.Get("Client", "messaging_service_data").String = new_metadata.ToOneLine();
                        }
                        else
                            Log.WriteWarning("messagingservice registration failed: {0}", res);
                    });
                }
            });
        }

        /// <summary>
        /// Maps reachability to a string: NotReachable gives "NotReachable"; otherwise IsLAN true
        /// gives "LAN", false gives "WAN", and null gives "Other". NotifyChanged fires only when
        /// the string changes.
        /// </summary>
        private void compute_network_status()
        {
            var NR = NetworkReachability.Instance;
            var s = NR.Status == NetworkReachability.NetworkStatus.NotReachable ? "NotReachable" :
                NR.IsLAN == true ? "LAN" : NR.IsLAN == false ? "WAN" : "Other";
            if (this.property_network_status != s)
            {
                this.property_network_status = s;
                this.NotifyChanged(this);
            }
        }

        string _composer_verbosity;

        bool _show_hidden;
        bool _show_album_covers_for_folders;

        bool _victrola_opened;

        string _sharelink_status;
        string _sharelink_type;
        object _sharelink_link;
        object _sharelink_highlight;

        public Stopwatch ShareLinkReadyStopwatch;

        string _back_to_app_name;
        string _back_to_app_url;
        int    _back_to_app_timer;

        protected System.Action _gotoabouthandler;
        protected System.Action _gotopreferenceshandler;
        protected System.Action _gotohelphandler;
        protected System.Action _wmawarninghandler;
    };
}
