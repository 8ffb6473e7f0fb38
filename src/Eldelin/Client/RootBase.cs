/*
 * Connects the client root to a local broker and gives the UI thin entry points into it. Init
 * stores the broker, delays bridge setup with a timer and subscribes to distributed-broker changes
 * to track protocol mismatches between remote brokers. It then initialises alerts, messages and
 * the optional app-init callback. Other members look up brokers by id, discover devices on the LAN
 * and over internet discovery, add items to the library, translate links, sort genres, back UI
 * toggles with Settings and keep a list of user-supplied scan IPs. Results often come back through
 * callbacks posted to the CallingThread captured at call time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Zendazo;
using QuameRio;
using Zalsabex;
using Zalsabex.Broker.Api;
using Eldelin.Client.Models;
using Eldelin.SOOD;

namespace Eldelin.Client
{
	public abstract partial class RootBase
	{
		public void Init(Root localbroker)
		{
			PT.Start("invokepreappinit()");
			// InvokeAppPreInit runs before this method assigns _localbroker.
			this.InvokeAppPreInit();
			PT.End();
			PT.Start("BrokerImageHelper");
			this._localbroker = localbroker;
			// The image helper is built from the broker just stored and from _engine.DeviceTarget,
			// so _engine must already be set when Init is called.
			this._imagehelper = new BrokerImageHelper(this._localbroker, this._engine.DeviceTarget);
			PT.End();
			PT.Start("ZalsabexBridges.Init");
			Action action = delegate()
			{
				this.ZalsabexBridges.Init();
			};
			// Bridge setup runs from a one-shot timer with a delay of 1000 on the current calling
			// thread, so it happens after Init returns rather than inside it.
			CallingThread.Current.AddOneShotTimer(1000L, action, null);
			PT.End();
			PT.Start("remote checks");
			((IScope)this._globalscope).Set("localbroker", this.LocalBroker);
			// Any change of the distributed broker is passed on as a change of this root.
			this.LocalBroker.DistributedBroker.Changed += delegate(DistributedBroker a)
			{
				this.NotifyChanged(this);
			};
			// Seeds the flag: it is true when any entry of AllRemoteBrokers has a ProtocolVersion
			// different from the local one. For example, local 5 with remotes 5 and 4 gives true.
			this._remotebrokerincompatibilityexists = this._localbroker.DistributedBroker.AllRemoteBrokers.ToList<RemoteBroker>().Exists((RemoteBroker x) => x.ProtocolVersion != this._localbroker.DistributedBroker.ProtocolVersion);
			((IDataSource)this._localbroker.DistributedBroker.AllRemoteBrokers).Changed += delegate(IDataSource newList)
			{
				// Keeps the old value so the handler below acts only when the flag flips, not on
				// every list change.
				bool remotebrokerincompatibilityexists = this._remotebrokerincompatibilityexists;
				this._remotebrokerincompatibilityexists = this._localbroker.DistributedBroker.AllRemoteBrokers.ToList<RemoteBroker>().Exists((RemoteBroker x) => x.ProtocolVersion != this._localbroker.DistributedBroker.ProtocolVersion);
				if (remotebrokerincompatibilityexists != this._remotebrokerincompatibilityexists)
				{
					this.NotifyChanged(this);
					if (this._remotebrokerincompatibilityexists)
					{
						// Limits the update scan to once per 10 minutes. If the last notice was at
						// 12:00, a flip at 12:05 is skipped and a flip at 12:11 scans.
						if (this._remotebrokerlastinformedincompatibility == null || RealTime.UtcNow - this._remotebrokerlastinformedincompatibility.Value > new TimeSpan(0, 10, 0))
						{
							// Starts from Debug.UserId and replaces it with the UserId of the
							// remote broker whose id matches the stored last broker choice. If
							// several match, the last one wins.
							string userId = Debug.UserId;
							string text = EldelinRegistry.Get("Client", "brokerchoice_lastchoice").String;
							if (text != null)
							{
								// The stored choice may be the sentinel "LOCAL", which is turned
								// into the local server id before it is compared with broker ids.
								if (text == "LOCAL")
								{
									text = this.method_get_local_server_id();
								}
								foreach (RemoteBroker remoteBroker in this._localbroker.DistributedBroker.AllRemoteBrokers.ToList<RemoteBroker>())
								{
									if (remoteBroker.BrokerId.ToString() == text)
									{
										userId = remoteBroker.UserId;
									}
								}
							}
							// The timestamp is set before ScanOnce, so the 10-minute window starts
							// even if ScanOnce throws.
							this._remotebrokerlastinformedincompatibility = new DateTime?(RealTime.UtcNow);
							Updater.Instance.ScanOnce(Debug.SerialNumber, userId, text, this._localbroker?.BrokerId.ToString(), ApplicationCommon.Branding, Debug.Version.Branch, Debug.Version);
						}
					}
				}
			};
			// Alerts and Messages are initialised only after the broker handlers above are
			// attached.
			this.Alerts.Init();
			this.Messages.Init();
			PT.End();
			PT.Start("app_init()");
			// The callback is optional. Without it, Init still logs completion.
			if (this.property_app_init_callback != null)
			{
				this.property_app_init_callback();
			}
			PT.End();
			Debug.WriteDebug("app_init completed");
		}

		/// <summary>
		/// Returns null when the id is empty, malformed or not among the connected brokers.
		/// </summary>
		public Broker method_find_broker_by_id(string id)
		{
			RemoteBroker remoteBroker = this.method_find_remote_broker_by_id(id);
			if (remoteBroker == null)
			{
				return null;
			}
			return remoteBroker.Broker;
		}

		public RemoteBroker method_find_remote_broker_by_id(string id)
		{
			// Accepts the same "LOCAL" sentinel that is stored as the last broker choice.
			if (id == "LOCAL")
			{
				id = this.method_get_local_server_id();
			}
			if (string.IsNullOrEmpty(id))
			{
				return null;
			}
			RemoteBroker result;
			// new Guid throws on a malformed id such as "abc". The catch turns that, and any other
			// exception in the block, into a null result.
			try
			{
				Guid brokerid = new Guid(id);
				// Only ConnectedRemoteBrokers are searched, so a broker that is known but not
				// connected yields null.
				RemoteBroker remoteBroker = (from x in this._localbroker.DistributedBroker.ConnectedRemoteBrokers
					where x.BrokerId == brokerid
					select x).FirstOrDefault<RemoteBroker>();
				if (remoteBroker == null)
				{
					result = null;
				}
				else
				{
					result = remoteBroker;
				}
			}
			catch
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Each call adds a separate handler, so registering the same callback twice runs it twice
		/// on every change of the connected list.
		/// </summary>
		public void method_register_broker_may_need_check_handler(Action cb)
		{
			((IDataSource)this.LocalBroker.DistributedBroker.ConnectedRemoteBrokers).Changed += delegate(IDataSource _)
			{
				cb();
			};
		}

		public bool property_local_velnenia_active
		{
			get
			{
				// True when an account_v3 file exists under Database/Registry/Core in the local
				// app-data directory named VelneNia plus AppNameModifier.
				string a = Path.Combine(Base.Utils.GetLocalApplicationDataDirectory("", "VelneNia" + Base.Utils.AppNameModifier));
				return File.Exists(Path.Combine(a, "Database", "Registry", "Core", "account_v3"));
			}
		}

		public DataList<RemoteBroker> property_all_remote_brokers
		{
			get
			{
				// Null until Init has stored a local broker, so callers must handle null.
				if (this._localbroker != null)
				{
					return this._localbroker.DistributedBroker.AllRemoteBrokers;
				}
				return null;
			}
		}

		public DataList<RemoteBroker> property_connected_remote_brokers
		{
			get
			{
				if (this._localbroker != null)
				{
					return this._localbroker.DistributedBroker.ConnectedRemoteBrokers;
				}
				return null;
			}
		}

		public bool property_remote_broker_strict_version_checking
		{
			get
			{
				// Reads false before Init rather than throwing.
				return this._localbroker != null && this._localbroker.DistributedBroker.StrictVersionChecking;
			}
		}

		public bool property_remote_broker_is_actively_scanning
		{
			get
			{
				return this._localbroker != null && this._localbroker.DistributedBroker.IsActivelyScanning;
			}
		}

		public bool property_remote_broker_incompatibility_exists
		{
			get
			{
				// Cached value kept up to date by the handler attached in Init. It is not
				// recomputed on read.
				return this._remotebrokerincompatibilityexists;
			}
		}

		public void method_rescan_remote_brokers()
		{
			// Needs Init to have run, because _localbroker is dereferenced without a check.
			this._localbroker.DistributedBroker.Refresh(null);
		}

		public void method_network_ping(Action<bool> donecb)
		{
			// With no broker, donecb gets false at once. Otherwise both Success and MissingMethod
			// count as true.
			if (this.Broker == null)
			{
				donecb(false);
				return;
			}
			this.Broker.NetworkPing(delegate(Base.Result res)
			{
				donecb(res.Status == Base.Status.Success || res.Status == Base.Status.MissingMethod);
			});
		}

		/// <summary>
		/// Runs four discovery paths at once: a LAN message listener, a server-discover notice on a
		/// pool thread, a broadcast query and an internet discovery query. Each found device goes
		/// to addcb, and nothing removes duplicates, so a device seen by both LAN and internet can
		/// be reported twice.
		/// </summary>
		public void method_scan_for_roonboxes(Action<DiscoveredZalsabexBox> addcb, Action donecb)
		{
			// Captured so that LAN replies, which arrive on network threads, are posted back to
			// the caller's thread.
			CallingThread cx = CallingThread.Current;
			Connection.MessageReceivedDelegate handler = (addr, data, cb_respond) => this.ev_sood_roonbox_message(addr, data, cb_respond, cx, addcb);
			Connection.Instance.MessageReceived += handler;
			ThreadPool.QueueUserWorkItem(delegate(object state)
			{
				using (TimeoutRunnableScope.Create(null, null, 0, 23000, false, true))
				{
					try
					{
						using (HiResBlockCounter.Check(string.Format("Notifying SERVERDISCOVER {0} network", Base.Connection.Instance.LocalIP.AddressFamily)))
						{
							Base.Connection.Instance.NotifyServerDiscover();
						}
					}
					catch (Exception ex)
					{
						cx.Post(delegate()
						{
							donecb();
						}, null, null);
						Debug.WriteError(string.Format("Error while notifying zalsabex servers of presence: {0}", ex));
					}
				}
			});
			// The broadcast asks any peer holding the discovery service id to answer. Answers
			// arrive through the MessageReceived handler, which is why the send's own reply
			// callback is empty.
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary["who_has_service_id"] = RootBase.ZalsabexBoxDiscoveryServiceId.ToString();
			Connection.Instance.SendMessage(dictionary, delegate(IPAddress addr, Dictionary<string, string> data)
			{
			}, null);
			ServiceInternetDiscoveryQuery internetquery = Zalsabex.ServiceManager.Client.Query(new string[]
			{
				"com.torvolix.roonos.config.http"
			}, new string[]
			{
				"addr:__ADDR__"
			});
			internetquery.DeviceFound += delegate(ServiceInternetDiscoveryQuery a, ServiceInternetDiscoveryDevice b)
			{
				IPAddress pip;
				// Only IPv4 addresses are kept. WebPort comes from int.Parse of SecondaryAddress,
				// and these results call addcb directly instead of posting through cx.
				if (IPAddress.TryParse(b.ServiceAddress, out pip) && pip.AddressFamily == AddressFamily.InterNetwork)
				{
					addcb(new DiscoveredZalsabexBox
					{
						IP = pip.ToString(),
						WebPort = int.Parse(b.Application.SecondaryAddress),
						Model = b.Model,
						Serial = b.Serial,
						Version = b.Version,
						Vendor = b.Vendor,
						IsInternetDiscovery = true
					});
				}
			};
			// After 20000 the query is disposed and the LAN handler detached, and only then is
			// donecb called, if it was given.
			CallingThread.Current.AddOneShotTimer(20000L, delegate()
			{
				internetquery.Dispose();
				Connection.Instance.MessageReceived -= handler;
				if (donecb != null)
				{
					donecb();
				}
			}, null);
		}

		/// <summary>
		/// Handles one LAN reply. The sender address must pass EnsureIPv4Address, and service_id
		/// must parse to the discovery id. A missing http_port or other field raises
		/// KeyNotFoundException, which is caught and logged, so that reply is dropped.
		/// </summary>
		private void ev_sood_roonbox_message(IPAddress addr, Dictionary<string, string> data, Action<Dictionary<string, string>> cb_respond, CallingThread cx, Action<RootBase.DiscoveredZalsabexBox> addcb)
		{
			try
			{
				if (Base.Utils.EnsureIPv4Address(ref addr))
				{
					string text;
					Guid guid;
					if (data.TryGetValue("service_id", out text) && Guid.TryParse(text, out guid))
					{
						if (guid == RootBase.ZalsabexBoxDiscoveryServiceId)
						{
							RootBase.DiscoveredZalsabexBox box = new RootBase.DiscoveredZalsabexBox
							{
								IP = addr.ToString(),
								WebPort = Convert.ToInt32(data["http_port"]),
								Version = data["display_version"],
								Vendor = data["device_vendor"],
								Model = data["device_model"],
								Serial = data["serial_number"],
								IsInternetDiscovery = false
							};
							cx.Post(delegate()
							{
								addcb(box);
							}, null, null);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Debug.WriteError("[client/roonboxscan] error processing SOOD query: " + ((ex != null) ? ex.ToString() : null));
			}
		}

		public string property_user_branding_id
		{
			get
			{
				return "d52b2cb7-02c5-48fc-981b-a10f0aadd93b";
			}
		}

		public bool HasBroker
		{
			get
			{
				return this.Broker != null;
			}
		}

		public void method_get_extended_track_info(IList<TrackBase> tracks, Action<string, IList<ExtendedTrackInfo>> cb)
		{
			this.Broker.Library.GetExtendedTrackInfo(tracks, ExtendedTrackInfoIntent.AddToLibrary, delegate(Base.Result<IList<ExtendedTrackInfo>> result)
			{
				// cb always gets the status as a string, and the list only on success, null
				// otherwise.
				cb((string)result.Status, result.IsSuccess ? result.Value : null);
			});
		}

		public AllAlbumFocusStats method_get_all_album_stats()
		{
			return AllAlbumFocusStats.Instance;
		}

		/// <summary>
		/// Splits a mixed sequence by type. For example, [trackA, albumB, 42L, 7L, "x"] gives one
		/// track batch, one album batch and two single-id calls, and "x" is ignored. A boxed int 42
		/// is also ignored, because it fails the long test.
		/// </summary>
		public void method_add_many_to_library(IEnumerable<object> o)
		{
			List<TrackBase> list = (from x in (from x in o
				select x as TrackBase)
			where x != null
			select x).ToList<TrackBase>();
			List<AlbumBase> list2 = (from x in (from x in o
				select x as AlbumBase)
			where x != null
			select x).ToList<AlbumBase>();
			List<long> list3 = (from x in (from x in o
				where x is long
				select x).Cast<long>()
			select x).ToList<long>();
			if (list.Count > 0)
			{
				this.Broker.Library.AddToLibrary(Instance.Broker.Accounts.Account.GetCurrentProfile(), list);
			}
			if (list2.Count > 0)
			{
				this.Broker.Library.AddToLibrary(Instance.Broker.Accounts.Account.GetCurrentProfile(), list2);
			}
			if (list3.Count > 0)
			{
				foreach (long id in list3)
				{
					this.Broker.Library.AddToLibrary(Instance.Broker.Accounts.Account.GetCurrentProfile(), id);
				}
			}
		}

		public void method_add_album_to_library(AlbumLite a, Action<AlbumBase> cb_album_id)
		{
			this.Broker.Library.AddToLibrary(Instance.Broker.Accounts.Account.GetCurrentProfile(), (AlbumBase)a);
			// The callback gets a link only when a.LibraryAlbumId has a value after the add call,
			// and null otherwise.
			if (a.LibraryAlbumId != null)
			{
				cb_album_id(new AlbumLink(Instance.Broker, a.LibraryAlbumId.Value));
				return;
			}
			cb_album_id(null);
		}

		/// <summary>
		/// Single-object form of the same type dispatch. Any other type is silently ignored.
		/// </summary>
		public void method_add_to_library(object o)
		{
			if (o is TrackBase)
			{
				this.Broker.Library.AddToLibrary(Instance.Broker.Accounts.Account.GetCurrentProfile(), (TrackBase)o);
				return;
			}
			if (o is AlbumBase)
			{
				this.Broker.Library.AddToLibrary(Instance.Broker.Accounts.Account.GetCurrentProfile(), (AlbumBase)o);
				return;
			}
			if (o is long)
			{
				this.Broker.Library.AddToLibrary(Instance.Broker.Accounts.Account.GetCurrentProfile(), (long)o);
			}
		}

		public string constmethod_format_details_links(string text, string style)
		{
			return ServiceLinkHelper.FormatLinksAndEscapeText(text, style);
		}

		public string constmethod_remove_details_links(string text)
		{
			return ServiceLinkHelper.RemoveLinks(text);
		}

		public AlbumBase method_translate_album_link(Broker broker, string link)
		{
			// Keeps the text after the first colon, so "album:123" passes "123". With no colon,
			// IndexOf gives -1 and the whole string is passed.
			return Zalsabex.Broker.Api.Utils.GetAlbumLink(broker, link.Substring(link.IndexOf(":", StringComparison.Ordinal) + 1));
		}

		public PerformerBase method_translate_performer_link(Broker broker, string link)
		{
			return Zalsabex.Broker.Api.Utils.GetPerformerLink(broker, link.Substring(link.IndexOf(":", StringComparison.Ordinal) + 1));
		}

		public WorkBase method_translate_work_link(Broker broker, string link)
		{
			return Zalsabex.Broker.Api.Utils.GetWorkLink(broker, link.Substring(link.IndexOf(":", StringComparison.Ordinal) + 1));
		}

		/// <summary>
		/// Returns [performer ids, album ids] in input order, with duplicates dropped. For
		/// ["p:10","a:20","p:10","bad"], 10 and 20 each appear once and "bad" is skipped. Ids of
		/// any other type go into the set but into neither list.
		/// </summary>
		public List<long>[] method_translate_performer_album_links_to_ids(Broker broker, IList<string> links)
		{
			HashSet<long> hashSet = new HashSet<long>();
			List<long> list = new List<long>();
			List<long> list2 = new List<long>();
			foreach (string text in links)
			{
				int num = text.IndexOf(":", StringComparison.Ordinal);
				long num2;
				// A repeat of an id is skipped whatever its type, because every parsed id is
				// recorded in hashSet.
				if (num != -1 && Utils.TryParseLong(text.Substring(num + 1), out num2) && !hashSet.Contains(num2))
				{
					byte sooidType = Zalsabex.Broker.Api.Utils.GetSooidType(num2);
					if (Zalsabex.Broker.Api.Utils.IsPerformerId(sooidType))
					{
						list.Add(num2);
					}
					else if (Zalsabex.Broker.Api.Utils.IsAlbumId(sooidType))
					{
						list2.Add(num2);
					}
					hashSet.Add(num2);
				}
			}
			return new List<long>[]
			{
				list,
				list2
			};
		}

		public IList<BrowserGenre> constmethod_sort_genres(IList<BrowserGenre> genres, string order, string direction)
		{
			// A null input gives an empty list, not an exception.
			if (genres == null)
			{
				return new List<BrowserGenre>();
			}
			if (order == "Name")
			{
				string uiLanguage = this.Broo.CurrentLanguage?.Tag;
				Base.LocalizationDict localDict = Base.LocalizationDict.Instance;
				CultureInfo langCult;
				try
				{
					// A null tag (when CurrentLanguage is null) or an unknown tag makes
					// GetCultureInfo throw. The fallback is the current culture.
					langCult = CultureInfo.GetCultureInfo(uiLanguage);
				}
				catch (Exception ex)
				{
					Base.Log.WriteException("Exception getting culture info for language \"" + uiLanguage + "\"", ex);
					langCult = CultureInfo.CurrentCulture;
				}
				// For "Name", any direction other than exactly "Ascending" sorts descending.
				bool ascending = direction == "Ascending";
				IComparer<string> comparer = Comparer<string>.Create(delegate(string a, string b)
				{
					int num = string.Compare(a, b, langCult, CompareOptions.IgnoreCase);
					if (!ascending)
					{
						return -num;
					}
					return num;
				});
				// Sorts by the localized genre name for the UI language, not the raw Name, using a
				// culture-aware case-insensitive compare.
				return genres.OrderBy((BrowserGenre x) => localDict.LookupLocalizedGenre(uiLanguage, x.Name), comparer).ToList<BrowserGenre>();
			}
			// For "AlbumCount" the direction must be exactly "Ascending" or "Descending". For
			// example, "Up" falls through to the exception.
			if (order == "AlbumCount")
			{
				if (direction == "Ascending")
				{
					return genres.OrderBy((BrowserGenre x) => x.AlbumCount).ToList<BrowserGenre>();
				}
				if (direction == "Descending")
				{
					return genres.OrderByDescending((BrowserGenre x) => x.AlbumCount).ToList<BrowserGenre>();
				}
			}
			throw new Exception(string.Format("invalid sort order {0} or direction {1}", order, direction));
		}

		public void method_group_duplicates(IList<AlbumBase> albums, Action<string, AlbumLite> cb)
		{
			// With fewer than two albums the broker is not called and cb gets "TooFewAlbums".
			if (albums.Count <= 1)
			{
				cb("TooFewAlbums", null);
				return;
			}
			Instance.Broker.Library.GetAlternateAlbumVersions(albums, delegate(Base.Result<IList<AlternateAlbumVersion>> res)
			{
				if (res.IsSuccess)
				{
					// The first returned version becomes the master, with its DuplicateOf base
					// value and edits cleared. Every other version is marked as a duplicate of it,
					// all in one LibraryEdit. For versions [A,B,C], A is cleared and B and C point
					// to A.
					List<AlbumLite> list = (from x in res.Value
						select x.Album).ToList<AlbumLite>();
					AlbumLite first = list[0];
					LibraryEdit libraryEdit = new LibraryEdit();
					AlbumEdit albumEdit = new AlbumEdit
					{
						AlbumId = first.AlbumId
					};
					albumEdit.DuplicateOf.ClearBaseValue = true;
					albumEdit.DuplicateOf.ClearEdits = true;
					libraryEdit.Albums.Add(albumEdit);
					list.RemoveAt(0);
					foreach (AlbumLite album in list)
					{
						AlbumEdit albumEdit2 = new AlbumEdit
						{
							AlbumId = album.AlbumId
						};
						albumEdit2.DuplicateOf.EditValue = first;
						libraryEdit.Albums.Add(albumEdit2);
					}
					Instance.Broker.Library.Edit(libraryEdit, delegate(Base.Result r2)
					{
						// cb gets the status of the edit together with the chosen master album.
						cb((string)r2.Status, first);
					});
					return;
				}
				cb((string)res.Status, null);
			});
		}

		public void method_show_file_in_explorer(string path)
		{
			if (path == null)
			{
				return;
			}
			// Starts explorer with /e,/select,"path" so the folder opens with the file selected. A
			// null path does nothing.
			Process.Start(new ProcessStartInfo
			{
				FileName = "explorer",
				UseShellExecute = true,
				WindowStyle = ProcessWindowStyle.Normal,
				Arguments = string.Format("/e,/select,\"{0}\"", path)
			});
		}

		public bool property_wake_screen
		{
			get
			{
				return Settings.Get("wake_screen") != "";
			}
			set
			{
				// True stores "1" and false removes the key. Change is notified on every set, even
				// when the value is unchanged.
				if (value)
				{
					Settings.Set("wake_screen", "1");
				}
				else
				{
					Settings.Remove("wake_screen");
				}
				this.NotifyChanged(this);
			}
		}

		public bool property_hide_cursor
		{
			get
			{
				return Settings.Get("hide_mouse_pointer") == "1";
			}
			set
			{
				// Returns early when the value is unchanged, so the cursor and listeners are
				// touched only on a real change.
				if ((Settings.Get("hide_mouse_pointer") == "1") == value)
				{
					return;
				}
				if (value)
				{
					Settings.Set("hide_mouse_pointer", "1");
				}
				else
				{
					Settings.Remove("hide_mouse_pointer");
				}
				// The cursor is shown exactly when hiding is off.
				this.Window.ShowCursor = !value;
				this.NotifyChanged(this);
			}
		}

		public bool property_show_hover_tooltips
		{
			get
			{
				// The storage is inverted: an absent key means on, and only a stored "0" turns
				// tooltips off.
				return !(Settings.Get("show_hover_tooltips") == "0");
			}
			set
			{
				if ((Settings.Get("show_hover_tooltips") != "0") == value)
				{
					return;
				}
				if (value)
				{
					Settings.Remove("show_hover_tooltips");
				}
				else
				{
					Settings.Set("show_hover_tooltips", "0");
				}
				this._engine.TooltipsEnabledGlobally = value;
				if (!value)
				{
					// Turning tooltips off also hides any tooltip shown right now.
					Widget.HideToolTip();
				}
				this.NotifyChanged(this);
			}
		}

		public void method_clear_zalsabex_cache_dir()
		{
			// Only records the request in Settings. This method deletes nothing itself.
			Settings.Set("clear_cache_dir", "1");
		}

		public void method_restart_app()
		{
			// The restart is registered before ForceClose, so the app relaunches after it shuts
			// down.
			Restart.RestartAppAfterShutdown(Array.Empty<string>());
			this.ForceClose();
		}

		public void method_shutdown()
		{
			this.ForceClose();
		}

		private IEnumerable<IPAddress> GetSoodUserIPs()
		{
			IPAddress pip;
			return (from x in Settings.Get("core_ips_to_scan").Trim().Split(new char[]
				{
					','
				}, StringSplitOptions.RemoveEmptyEntries)
				select IPAddress.TryParse(x, out pip) ? pip : null into x
				where x != null
				select x).Distinct<IPAddress>();
		}

		private void SaveSoodUserIPs(IEnumerable<IPAddress> ips)
		{
			// Null removes the key. Otherwise the addresses are joined with commas, the same
			// format GetSoodUserIPs parses.
			if (ips == null)
			{
				Settings.Remove("core_ips_to_scan");
				return;
			}
			Settings.Set("core_ips_to_scan", string.Join<IPAddress>(",", ips));
		}

		public void method_add_sood_ip(string hostname, Action<bool> cb)
		{
			if (hostname == null)
			{
				cb(false);
				return;
			}
			hostname = hostname.Trim();
			if (hostname == "")
			{
				cb(false);
				return;
			}
			IPAddress item;
			// A literal IP is saved at once and cb gets true, even when the address was already in
			// the list.
			if (IPAddress.TryParse(hostname, out item))
			{
				List<IPAddress> soodUserIPs = this.GetSoodUserIPs().ToList<IPAddress>();
				if (!soodUserIPs.Contains(item))
				{
					soodUserIPs.Add(item);
					this.SaveSoodUserIPs(soodUserIPs);
					Connection.Instance.AddUserIP(item);
				}
				cb(true);
				return;
			}
			CallingThread cx = CallingThread.Current;
			// A hostname is resolved on a pool task. Only its IPv4 addresses are added, each new
			// one saved and registered with the connection.
			Task.Run(delegate()
			{
				bool result = false;
				try
				{
					IPAddress[] array = Dns.GetHostEntry(hostname).AddressList.Where((IPAddress a) => a.AddressFamily == AddressFamily.InterNetwork).ToArray<IPAddress>();
					if (array.Length != 0)
					{
						List<IPAddress> soodUserIPs2 = this.GetSoodUserIPs().ToList<IPAddress>();
						IPAddress[] array2 = array;
						for (int i = 0; i < array2.Length; i++)
						{
							IPAddress ipaddress = array2[i];
							if (!soodUserIPs2.Contains(ipaddress))
							{
								soodUserIPs2.Add(ipaddress);
								Connection.Instance.AddUserIP(ipaddress);
							}
						}
						result = true;
						this.SaveSoodUserIPs(soodUserIPs2);
					}
				}
				finally
				{
					// Posting from finally makes cb fire on the caller's thread even when the DNS
					// lookup throws. In that case result stays false.
					cx.Post(delegate()
					{
						cb(result);
					}, null, null);
				}
			});
		}

		public RootBase.FilterKey method_make_filter_key(string filter)
		{
			if (filter != null)
			{
				filter = filter.Trim();
			}
			// A null or blank filter yields a null key, which constmethod_filter_match treats as
			// matching everything.
			if (string.IsNullOrEmpty(filter))
			{
				return null;
			}
			return new RootBase.FilterKey
			{
				Key = TextFilterHelper.GenerateKeyTextFilter(filter)
			};
		}

		public bool constmethod_filter_match(RootBase.FilterKey key, string any_string)
		{
			// A null key matches any string, null included. A real key never matches a null
			// string.
			if (key == null || key.Key == null)
			{
				return true;
			}
			return any_string != null && TextFilterHelper.MatchKeyTextFilter(key.Key, any_string);
		}

		public void method_get_genres_tree(GenreFocus focus, RootBase.FilterKey filter, Action<IList<GenreLite>> cb)
		{
			Sooid profileId = this.Broker.Accounts.Account.GetCurrentProfile().ProfileId;
			string uiLanguage = Instance.Languages.CurrentLanguage.Tag;
			Base.LocalizationDict localDict = Base.LocalizationDict.Instance;
			CultureInfo langCult;
			try
			{
				langCult = CultureInfo.GetCultureInfo(uiLanguage);
			}
			catch (Exception ex)
			{
				Base.Log.WriteException("Couldn't get CultureInfo for \"" + uiLanguage + "\"", ex);
				langCult = CultureInfo.CurrentCulture;
			}
			// Asks for genres in tree-name order, limited by the focus settings. The result,
			// filter, language and culture go to querycb, with the same culture fallback as
			// constmethod_sort_genres.
			this.Broker.Library.GenreQuery(profileId, new GenreQueryCriteria
			{
				UiLanguage = uiLanguage,
				Ordering = new GenreQueryOrdering
				{
					Ordering = GenreOrdering.TreeName
				},
				LimitToParent = focus.LimitToParent,
				MaximumLevel = focus.MaximumLevel,
				RequireInUse = focus.RequireInUse,
				RequireDirectlyInUse = focus.RequireDirectlyInUse
			}, delegate(Base.Result<Query<GenreLite>> res)
			{
				this.querycb(res, cb, filter, uiLanguage, localDict, langCult);
			});
		}
	}
}
