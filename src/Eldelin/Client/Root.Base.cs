using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.IO;
using System.Net;

using Base;
using Zendazo;
using QuameRio;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.DB.Client;
using Zalsabex.Client.Models;
using Eldelin.Client.Models;
using Zalsabex.JSONExtensions;

namespace Eldelin.Client
{
	public abstract partial class RootBase
	{
		readonly Engine _engine;
		readonly Window _window;
		readonly LoadContext _loadcontext;
		readonly CallingThread _cx;

		readonly IRunnableScope _globalscope;

		readonly string _locale;

		Zalsabex.Broker.Api.Root _localbroker;
		BrokerImageHelper _imagehelper;

		// This is the currently selected core/broker object that we are controling
		// If this is a local client, we will set this to LocalBroker and we'll be in LocalControl mode
		// If we are remote, we'll set this to a tracked broker
		Zalsabex.Broker.Api.Broker _broker;

		bool _brokerready;
		int _libraryseq;

		private readonly OneShotActionGate _postNotificationsWarningGate = new OneShotActionGate();
		private string _lastQuillBindError = "";

		public Zalsabex.Broker.Api.Root LocalBroker
		{
			get { return _localbroker; }
		}

		public Zalsabex.Broker.Api.Broker Broker
		{
			get { return _broker; }
		}

		public event Action<Zalsabex.Broker.Api.Broker, Zalsabex.Broker.Api.Broker> BrokerChanged;
		public event Action BrokerReadyChanged;

		public void method_set_broker(Zalsabex.Broker.Api.Broker broker)
		{
			// Setting the same broker again is a no-op, so listeners are not subscribed twice and
			// no change events are raised.
			if (_broker == broker)
				return;

			var oldbroker = _broker;
			var newbroker = broker;
			var oldready = _brokerready;
			var newready = false;

			// Handlers are detached from the old broker before being attached to the new one, so
			// account and library events from a broker no longer in use do not change ready state.
			if (oldbroker != null)
			{
				oldbroker.Accounts.Changed -= ev_accountschanged;
				oldbroker.Library.Changed -= ev_librarychanged;
				oldbroker.Accounts.Changed -= ev_userid_accountschanged;
				var remotebroker = _localbroker.DistributedBroker.AllRemoteBrokers.FirstOrDefault(x => x.Broker == oldbroker);
				if (remotebroker != null)
				{
					remotebroker.ConnectionStatusChanged -= ev_broker_connection_status_changed;
				}
			}

			if (newbroker != null)
			{
				newbroker.Accounts.Changed += ev_accountschanged;
				newbroker.Library.Changed += ev_librarychanged;

				// A broker counts as ready only once it has an account; ev_accountschanged and the
				// connection status handler keep this flag current later.
				if (newbroker.Accounts.Account != null)
					newready = true;
			}

			// Local zones are suspended whenever control moves away from the local broker,
			// including when it moves to null.
			if (newbroker != _localbroker)
			{
				if (_localbroker.Transport != null)
					_localbroker.Transport.SuspendZones();
			}

			_broker = newbroker;
			_brokerready = newready;

			// The script engine reads "broker" from the global scope, so it is updated before
			// BrokerChanged fires and before scripts can react.
			_globalscope.Set("broker", _broker);

			if (_broker != null)
			{
				if (_broker.Accounts?.Account?.UserId != null)
				{
					Zalsabex.Analytics.EventManager.Instance.AddUserId("zalsabex:" + _broker.Accounts?.Account?.UserId);
					Zalsabex.Updates.Instance.UserId = _broker.Accounts?.Account?.UserId;
					UpdateMessagingRegistrationIfNeeded();
				}
				else
				{
					// This handler is added when a broker without a user id is selected and is
					// removed when another broker is selected. The _userid_reported flag keeps it
					// from reporting the user id more than once for that selection.
					_userid_reported = false;
					_broker.Accounts.Changed += ev_userid_accountschanged;
				}

				var remotebroker = _localbroker.DistributedBroker.AllRemoteBrokers.FirstOrDefault(x => x.Broker == _broker);
				if (remotebroker != null)
				{
					remotebroker.ConnectionStatusChanged += ev_broker_connection_status_changed;
				}
			}

			// Note when the local broker is a client, we'll disable auto updates since it's not needed 
			// since the core will update itself.  We only want auto updates if the
			// core doesn't update itself.
			Zalsabex.Updates.Instance.IsDisabled = _broker != null && _broker.MachineId == LocalBroker.MachineId;
			if (Zalsabex.Updates.Instance.IsDisabled)
				Log.WriteDebug("broker and local broker share machine id, updates for client disabled");
			Zalsabex.Updates.Instance.CoreDeviceId = _broker?.BrokerId.ToString();

			Eldelin.Debug.UserId = _broker?.Accounts?.Account?.UserId;

			Log.WriteInfo("[client/root] Broker changed {0} => {1}", BrokerToLogString(oldbroker), BrokerToLogString(newbroker));
			if (newbroker != LocalBroker)
				Log.WriteInfo("[client/root] Client is acting as a remote");
			else
				Log.WriteInfo("[client/root] Client is controlling the local broker");

			if (BrokerChanged != null)
				BrokerChanged(oldbroker, newbroker);

			// BrokerReadyChanged fires only on a real change of the flag and always after
			// BrokerChanged.
			if (newready != oldready)
			{
				Log.WriteInfo("[client/root] Broker ready changed {0} => {1}", oldready, newready);
				if (BrokerReadyChanged != null)
					BrokerReadyChanged();
			}

			SetBitsUserToken();
			Zalsabex.DeviceMap.Instance.ChangeMyInfo("is_remote", _broker != null && _broker.IsRemote() ? (object) true : null);

			InitMediaKeys();
		}

		string BrokerToLogString(Broker broker)
		{
			if (broker == null)
				return "null";
			return string.Format("{0} ({1} {2})", broker.Name, (broker == LocalBroker ? "Local Broker " : "Remote Broker"), broker.BrokerId);
		}

		public string method_get_local_server_id()
		{
			string id = null;
			try
			{
				// The server's data folder is a sibling of this client's local app data folder and
				// shares the same app name modifier.
				var server_appdata = Path.Combine(Path.GetDirectoryName(Utils.GetLocalApplicationDataDirectory()), $"VelneNia{Utils.AppNameModifier}");
				var registryfilename = Path.Combine(server_appdata, "Database", "Registry", "Core", "uniqueid");
				if (File.Exists(registryfilename))
				{
					id = File.ReadAllText(registryfilename).TrimEnd();
				}
			}
			catch (Exception ex)
			{
				Log.WriteException("failed attempting to get local server id from registry: ", ex);
			}

			// A missing file, a read failure, or a file that is empty after trimming all give
			// null, never an empty string.
			if (!string.IsNullOrEmpty(id))
				return id;

			return null;
		}

		public void method_start_velnenia()
		{
			Log.WriteDebug("method_start_velnenia");
			Zalsabex.VelneNiaRunner.Start();
		}

		public bool BrokerReady
		{
			get { return _brokerready; }
		}

		void ev_librarychanged(Library l)
		{
			// The sequence number lets script bindings detect a library change through a single
			// changing value.
			++_libraryseq;
			NotifyChanged(this);
		}

		public int property_libraryseq { get { return _libraryseq; } }

		bool _userid_reported;

		void ev_userid_accountschanged(Accounts a)
		{
			// It reads the accounts that raised the event, which belong to the selected broker.
			if (_userid_reported)
				return;

			if (a?.Account?.UserId != null)
			{
				Zalsabex.Analytics.EventManager.Instance.AddUserId("zalsabex:" + a.Account.UserId);
				Zalsabex.Updates.Instance.UserId = a.Account.UserId;
				UpdateMessagingRegistrationIfNeeded();
				_userid_reported = true;
			}
		}

		void ev_accountschanged(Accounts a)
		{
			var oldstate = _brokerready;

			// Ready follows whether an account is present, whatever the connection state is.
			if (a.Account == null)
				_brokerready = false;
			else
				_brokerready = true;

			SetBitsUserToken();

			if (_brokerready != oldstate && BrokerReadyChanged != null)
				BrokerReadyChanged();
		}

		void ev_broker_connection_status_changed(RemoteBroker broker, ConnectionStatus oldstatus, ConnectionStatus newstatus)
		{
			if (oldstatus == newstatus)
				return;

			// Leaving Open always clears ready, even if an account exists. Ready is set again only
			// on a move into Open while an account exists.
			if (oldstatus == ConnectionStatus.Open) // when the connection leaves the open state, we want to mark this as false so we can properly inform the user to refresh their pages to attempt a reconnect
			{
				_brokerready = false;

				if (BrokerReadyChanged != null)
					BrokerReadyChanged();
			} else if (newstatus == ConnectionStatus.Open && broker.Broker.Accounts.Account != null)
			{
				_brokerready = true;

				if (BrokerReadyChanged != null)
					BrokerReadyChanged();
			}

		}

		/// <summary>
		/// The auth token is only published for a remote broker. The local broker and a null broker
		/// leave the current value untouched, and a broker that is not logged in clears it.
		/// </summary>
		void SetBitsUserToken()
		{
			if (_broker == _localbroker)
				return;
			else if (_broker == null)
				return;
			else if (_broker.Accounts.AccountStatus == Zalsabex.Broker.Api.AccountStatus.LoggedIn)
			{
				Eldelin.Bits.SetMyInfo("zalsabex_auth_token", _broker.Accounts.Account.Token);
				Eldelin.Bits.Update().Forget();
			}
			else
				Eldelin.Bits.SetMyInfo("zalsabex_auth_token", null);
		}

		public Engine Broo { get { return _engine; } }
		public BrokerImageHelper ImageHelper { get { return _imagehelper; } }
		public Window Window { get { return _window; } }
		public LoadContext LoadContext { get { return _loadcontext; } }

		public Settings Settings { get; private set; }
		public Registry Registry { get; private set; }
		public Zones Zones { get; private set; }
		public Playlists Playlists { get; private set; }

		public RootBase(string branding, Window w, Engine e, LoadContext lc)
		{
			{
				// Only one instance may exist because the static Instance is used elsewhere,
				// including inside property_display_zone_url.
				if (__instance != null)
					throw new System.InvalidOperationException();
				__instance = this;

				Eldelin.Bits.AddRequestPrefix("zalsabex.client.");
				this.Branding = branding;

				_cx = CallingThread.Current;
				_engine = e;
				_window = w;
				_loadcontext = lc;

				_locale = Zalsabex.Client.Models.ApplicationCommon.GetLocale();

				Settings = new Settings(this);
				Zones = new Zones(this, w.NativeHandle);
				Checks = new Checks(this);
				Languages = new Languages(this);
				Themes = new Themes(this);
				GenericImages = new GenericImages(this);
				ZalsabexBridges = new ZalsabexBridges(this);
				Messages = new Messages(this);
				Localization = new MetadataLocalization(this);

				// Assigning the property to itself runs its setter, so the stored wake-screen
				// preference takes effect at startup.
				property_wake_screen = property_wake_screen;
				if (property_hide_cursor)
				{
					Window.ShowCursor = false;
				}

				_engine.TooltipsEnabledGlobally = property_show_hover_tooltips;

				Zalsabex.Updates.Instance.SetRelaunch(method_restart_app);

				var cx = CallingThread.Current;
				foreach (var ip in GetSoodUserIPs())
				{
					SOOD.Connection.Instance.AddUserIP(ip);
				}

				// The old "showduplicates" setting is moved to "showhidden" once and then removed,
				// so the migration does not run again.
				if (Settings.Get("showduplicates") == "1")
				{
					Settings.Set("showhidden", "1");
					Settings.Remove("showduplicates");
				}

				_show_hidden = Settings.Get("showhidden") == "1";
				_show_album_covers_for_folders = Settings.Get("showalbumcoversforfolders") != "0";
				_composer_verbosity = Settings.Get("composer_verbosity") ?? "";
				_globalscope = lc.BrooContext.GlobalScope;

				_globalscope.Set("app", this);
				_globalscope.Set("themes", Themes);
				_globalscope.Set("genericimages", GenericImages);
				_globalscope.Set("settings", Settings);
				// These entries are factories: each call from script builds a new model and
				// replaces the stored field with it.
				_globalscope.Set("registry", new Func<object>(() => Registry = new Registry(this)));
				_globalscope.Set("zones", Zones);
				_globalscope.Set("checks", Checks);
				_globalscope.Set("allcomposerfocusstats", AllComposerFocusStats.Instance);
				_globalscope.Set("allperformerfocusstats", AllPerformerFocusStats.Instance);
				_globalscope.Set("allalbumfocusstats", AllAlbumFocusStats.Instance);
				_globalscope.Set("alltrackfocusstats", AllTrackFocusStats.Instance);
				_globalscope.Set("debug", new DebugScriptObject());
				_globalscope.Set("utils", new ScriptUtils());
				_globalscope.Set("searchutils", new SearchUtils());
				_globalscope.Set("sw", new StopwatchScriptObject());
				_globalscope.Set("imagehelper", new ImageHelperScriptObject(lc));
				_globalscope.Set("languages", Languages);
				_globalscope.Set("localization", Localization);
				_globalscope.Set("playlists", new Func<object>(() => Playlists = new Playlists(this)));
				_globalscope.Set("correction", new Func<object>(() => Correction = new Correction(this)));
				_globalscope.Set("alerts", new Func<object>(() => Alerts = new Alerts(this)));
				_globalscope.Set("analytics", new Func<object>(() => Analytics = new Analytics(this)));
				_globalscope.Set("messages", Messages);
				_globalscope.Set("notifications", new Func<object>(() => new Notifications(this)));
				_globalscope.Set("zalsabex_bridges", ZalsabexBridges);

				if (Settings.Exists("font_scale_user_preference"))
				{
					_engine.FontScaleUserPreference = Settings.Get("font_scale_user_preference");
				}

				// Reachability events may come on another thread; they are posted back to the
				// thread that created this object before the status is recomputed.
				NetworkReachability.Instance.ReachabilityChanged += (NetworkReachability status) =>
				{
					cx.Post(() => compute_network_status());
				};
			}

			// This runs once at startup so the status is set before any change event arrives.
			compute_network_status();
			_globalscope.Set("bits", new BitWrapper());
		}

		public void method_register_forward_back_gesture_handler(Action<string, double, double> cb)
		{
		}

		private void InitMediaKeys()
		{
		}

		public void method_update_media_keys()
		{
			// nothing to do
		}

		public void method_enable_media_keys()
		{
			// nothing to do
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


		int _update_messaging_seq;
		public void UpdateMessagingRegistrationIfNeeded()
		{
			// Each call bumps the sequence and captures it; a timer whose captured value is no
			// longer current returns, so a burst of calls within the delay leads to at most one
			// registration attempt, from the last call.
			int seq = ++_update_messaging_seq;
			// delay this by no less than 5 seconds so that we register at least a few seconds after the broker connects, which avoid a common failure mode where we end up bouncing between device ids once the core gets accounts from quill
			_cx.AddOneShotTimer(5000, () =>
			{
				if (seq != _update_messaging_seq)
					return;

				if (_broker == null)
					return;

				var pref_data = Eldelin.EldelinRegistry.Get("Client", "messaging_service_data").String ?? "{}";
				JDictionary jdict = (JDictionary)JSON.JsonDecode(pref_data);

				// Get the variable and ensure it is a string if not null
				var stored_token = Eldelin.EldelinRegistry.Get("Client", "firebase_cloud_messaging_token").String;

				// Compare values and return if all match
				if (jdict.GetOptString("broker_id") == _broker.BrokerId.ToString() &&
					jdict.GetOptString("fcm_token") == stored_token &&
					jdict.GetOptString("user_id") == _broker?.Accounts?.Account?.UserId &&
					jdict.GetOptString("platform") == Utils.Platform &&
					jdict.GetOptString("version") == (string)Eldelin.Debug.Version &&
					jdict.GetOptString("product") == Eldelin.Debug.Product &&
					jdict.GetOptString("language") == Broo.CurrentLanguage.KeyName
					)
				{
					return;
				}

				_broker.Messaging.RegisterDevice(_broker.BrokerId.ToString(), stored_token, _broker?.Accounts?.Account?.UserId, Utils.Platform, Eldelin.Debug.Version.ToString(), Eldelin.Debug.Product, Broo.CurrentLanguage.KeyName, (Result res) =>
				{
					if (res.IsSuccess)
					{
						// The stored record is written only after a successful registration, so a
						// failed attempt is retried on the next call instead of being recorded as
						// done.
						var d = new JDictionary();
						// The push token and user id are left out when null; GetOptString on the
						// missing key must then match the null current value for the next
						// comparison to skip.
						if (stored_token != null)
							d["fcm_token"] = stored_token;
						if (_broker?.Accounts?.Account?.UserId != null)
							d["user_id"] = _broker?.Accounts?.Account?.UserId;
						d["broker_id"] = _broker.BrokerId.ToString();
						d["platform"] = Utils.Platform;
						d["version"] = Eldelin.Debug.Version.ToString();
						d["product"] = Eldelin.Debug.Product;
						d["language"] = Broo.CurrentLanguage.KeyName;

						Eldelin.EldelinRegistry.Get("Client", "messaging_service_data").String = d.ToOneLine();
					}
					else
						Log.WriteWarning("messagingservice registration failed: {0}", res);
				});
			});
		}

		void compute_network_status()
		{
			var reachability = NetworkReachability.Instance;
			string status;

			if (reachability.Status == NetworkReachability.NetworkStatus.NotReachable)
				status = "NotReachable";
			else if (reachability.IsLAN == true)
				status = "LAN";
			else if (reachability.IsLAN == false)
				status = "WAN";
			else
				status = "Other";

			// NotifyChanged is raised only when the status text actually changes.
			if (property_network_status != status)
			{
				property_network_status = status;
				NotifyChanged(this);
			}
		}

		public string property_display_zone_url
		{
			get
			{
				// With no broker, and with a remote-machine broker that is not tracked, the result
				// is an empty string rather than null.
				if (_broker == null)
					return "";

				string path = "/display/";
				var remotebroker = _localbroker.DistributedBroker.AllRemoteBrokers.FirstOrDefault(x => x.Broker == _broker);
				
				string url;
				if (_broker.MachineId != LocalBroker.MachineId)
				{
					// how taht we've cleared up the first entry logic in mirport, if using local host we should use the machine first, and fallback to a complete difference remote ip address
					// however, this also involves fixup in DisplayPage.cs

					// connection to a remote core
					if (remotebroker == null)
						return "";

					url = remotebroker.BaseUrl + path;

					// A literal IP host is turned into IPv4 when possible. Host names are kept as
					// they are.
					var uri = new Uri(url);
					// if the address is already an ipv4 address, return as-is, else attempt to resolve
					if (IPAddress.TryParse(uri.Host, out var uri_address))
					{
						if (Utils.EnsureIPv4Address(ref uri_address))
						{
							url = new UriBuilder(uri) { Host = uri_address.ToString() }.Uri.ToString();
						}
					}
				}
				else
				{
					// connection to local host
					List<IPAddress> all_addresses = new List<IPAddress>();

					foreach (var remote_broker in LocalBroker.DistributedBroker.AllRemoteBrokers)
					{
						try
						{
							all_addresses.Add(IPAddress.Parse(remote_broker.IPAddress));
						}
						catch { }
					}

					// cast is not currently covered by AllRemoteBrokers
					{
						if (RootBase.Instance.Broker.Transport.ValbedorAudioDevices != null)
						{
							foreach (var dev in RootBase.Instance.Broker.Transport.ValbedorAudioDevices)
							{
								try
								{
									all_addresses.Add(IPAddress.Parse(dev.IPAddress));
								}
								catch { }
							}
						}
						
						if (RootBase.Instance.Broker.Transport.TelnorexAudioDevices != null)
						{
							foreach (var dev in RootBase.Instance.Broker.Transport.TelnorexAudioDevices)
							{
								try
								{
									all_addresses.Add(IPAddress.Parse(dev.IPAddress));
								}
								catch { }
							}
						}
						
						if (RootBase.Instance.Broker.Transport.AirPlayAudioDevices != null)
						{
							foreach (var dev in RootBase.Instance.Broker.Transport.AirPlayAudioDevices)
							{
								try
								{
									all_addresses.Add(IPAddress.Parse(dev.IPAddress));
								}
								catch { }
							}
						}
						
						if (RootBase.Instance.Broker.Transport.SongcastDirectAudioDevices != null)
						{
							foreach (var dev in RootBase.Instance.Broker.Transport.SongcastDirectAudioDevices)
							{
								try
								{
									all_addresses.Add(IPAddress.Parse(dev.IPAddress));
								}
								catch { }
							}
						}

						if (RootBase.Instance.Broker.Transport.CastAudioDevices != null)
						{
							foreach (var dev in RootBase.Instance.Broker.Transport.CastAudioDevices)
							{
								try
								{
									all_addresses.Add(IPAddress.Parse(dev.IPAddress));
								}
								catch { }
							}
						}

						if (RootBase.Instance.Broker.Transport.WelratraAudioDevices != null)
						{
							foreach (var dev in RootBase.Instance.Broker.Transport.WelratraAudioDevices)
							{
								try
								{
									all_addresses.Add(IPAddress.Parse(dev.IPAddress));
								}
								catch { }
							}
						}

						if (RootBase.Instance.Broker.Transport.RaatAudioDevices != null)
						{
							foreach (var dev in RootBase.Instance.Broker.Transport.RaatAudioDevices)
							{
								try
								{
									all_addresses.Add(IPAddress.Parse(dev.IPAddress));
								}
								catch { }
							}
						}

						if (RootBase.Instance.Broker.Transport.SqueezeboxAudioDevices != null)
						{
							foreach (var dev in RootBase.Instance.Broker.Transport.SqueezeboxAudioDevices)
							{
								try
								{
									all_addresses.Add(IPAddress.Parse(dev.IPAddress));
								}
								catch { }
							}
						}

						if (RootBase.Instance.Broker.Transport.RaatServers != null)
						{
							foreach (var dev in RootBase.Instance.Broker.Transport.RaatServers)
							{
								try
								{
									all_addresses.Add(IPAddress.Parse(dev.IPAddress));
								}
								catch { }
							}
						}
					}

					// get all private addresses for known clients/devices and determine ip for by largest matching match
					var ipamap = new Dictionary<IPAddress, int>();
					IPAddress ipam = null;
					// Each device address is mapped to the local interface that reaches it, and
					// the votes are counted. For example, with two devices on 192.168.1.x and one
					// on 10.0.0.x, the interface on the 192.168.1.x network wins 2 to 1.
					foreach (var address in all_addresses)
					{
						if (IPAddress.IsLoopback(address))
							continue;
						
						if (IPAddresses.TryGetLocalInterfaceAddress(address, ref ipam))
						{
							int curlen = 0;
							ipamap.TryGetValue(ipam, out curlen);
							ipamap[ipam] = curlen + 1;
						}
					}

					// The port comes from the tracked remote broker's BaseUrl even in the local
					// case, so that broker must be present in AllRemoteBrokers here.
					int port = new Uri(remotebroker.BaseUrl).Port;
					if (ipamap.Count > 0)
					{
						var best = ipamap.OrderByDescending(x => x.Value).Select(x => x.Key).First();
						if (Utils.EnsureIPv4Address(ref best))
							url = "http://" + best + ":" + port + path;
						else
							url = "http://" + best + ":" + port + path;
					}
					else
					{
						// When no device maps to a local interface, the page is served on the
						// loopback address.
						url = "http://" + "127.0.0.1" + ":" + port + path;
					}
				}

				return url;
			}
		}

		public string property_network_status { get; set; }

		public void InvokeAppPreInit()
		{
			if (property_app_preinit_callback != null)
				property_app_preinit_callback();
			// The callback is cleared after it runs, so it is invoked at most once.
			property_app_preinit_callback = null;
		}

		const int DEFAULT_QUILL_API_PORT = 9330;
		static RootBase __instance;
		bool _servermode;

		public const int EDITBATCHALBUMCOUNT = 10;
		public const int EDITBATCHTRACKCOUNT = 100;
		public const int EDITBATCHWORKCOUNT = 50;
		public const int EDITBATCHPERFORMANCECOUNT = 50;
		public const int EDITBATCHPERFORMERCOUNT = 10;

		// Note: Only keep these models alive that are still actively used
		// Previously we were removing the models assuming that no code was holding a reference to that model
		//  that is incorrect as the model could be cached and not actively used, which caused us to create two
		//  copies of the model, one inside the script domain and one outside the script domain. So instead simply
		//  remove unused models.
		public Eldelin.Client.Models.Languages Languages;
		public Eldelin.Client.Models.AlbumBrowser AlbumBrowser;
		public Eldelin.Client.Models.PerformerBrowser PerformerBrowser;
		public Eldelin.Client.Models.ComposerBrowser ComposerBrowser;
		public Eldelin.Client.Models.HistoryBrowser HistoryBrowser;
		public Eldelin.Client.Models.TrackBrowser TrackBrowser;
		public Eldelin.Client.Models.Correction Correction;
		public Eldelin.Client.Models.Themes Themes;
		public Eldelin.Client.Models.GenericImages GenericImages;
		public Eldelin.Client.Models.ZalsabexBridges ZalsabexBridges;
		public Eldelin.Client.Models.Checks Checks;
		public Eldelin.Client.Models.MetadataLocalization Localization;

		Eldelin.Client.Models.Alerts Alerts;
		Eldelin.Client.Models.Analytics Analytics;
		Eldelin.Client.Models.Messages Messages;

		List<byte[]> _leaks = new List<byte[]>();

		// track app uptime
		public Stopwatch AppUptimeStopwatch;

		// identify if remote broker has an incompatibility that is preventing the user from using remote features
		bool _remotebrokerincompatibilityexists;

		// Keep track of if remote broker incompatibility was last informed via alert
		DateTime? _remotebrokerlastinformedincompatibility;

		// application state
		string _composer_verbosity;

		bool _show_hidden;
		bool _show_album_covers_for_folders;

		bool _victrola_opened;

		// share link test app controls
		String _sharelink_status;
		String _sharelink_type;
		object _sharelink_link;
		object _sharelink_highlight;

		// stopwatch that houses the amount of time it takes for the share links test to be funally
		// ready for use, by cachebusting the entire app and loading the share links page and waiting
		// for the final signal
		public Stopwatch ShareLinkReadyStopwatch;

		// back to app handler
		String _back_to_app_name;
		String _back_to_app_url;
		int _back_to_app_timer;

		// wmaw warning handler
		// Callback used to show the WMAW warning UI when on WMA Lossless files.
		// The UI (not Skia here) will call this callback when ready to show the UI.
		// the UI can pass in a no-op to remove the callback.
		protected System.Action _wmawarninghandler;

		protected System.Action _gotoabouthandler;
		protected System.Action _gotopreferenceshandler;
		protected System.Action _gotohelphandler;
	}
}
