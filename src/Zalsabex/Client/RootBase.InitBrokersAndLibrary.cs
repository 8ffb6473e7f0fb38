/*
 * Connects the client root to its local broker and gives the platform layer helpers for brokers,
 * box discovery, the library, detail links and genres. Init expects the platform's pre-init and
 * init callbacks to be set first. It runs pre-init once, stores the local broker, starts the
 * bridges a second later and subscribes to the remote-broker list. That subscription keeps
 * _remotebrokerincompatibilityexists up to date, and a property reads it back. The other members
 * read LocalBroker.DistributedBroker lists, match brokers by GUID, run a SOOD and internet box
 * scan, pass library adds to Broker.Library, split "type:id" links and sort genres.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

using Base;
using Zendazo;
using QuameRio;
using QuameRio.WebView;
using QuameRio.WebView.Integrations.DropsCreate;
using QuameRio.WebView.Integrations.DropsPlayer;
using QuameRio.WebView.BitsEditor;

using Zalsabex;
using Zalsabex.BitsManagement;
using Zalsabex.BitsManagement.Contracts;
using Zalsabex.BitsManagement.Editor;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using Zalsabex.Client.Models;
using Zalsabex.Client;

using Eldelin;

#endregion // Using Directives
namespace Zalsabex.Client
{
    public abstract partial class RootBase
    {
#region Properties

        // For displaying the display url in the zone view. Needs to be the first ip on the broker machine that is seable from all other connected brokers + sood peers
        public string property_display_zone_url
        {
            get
            {
                // An empty string, not null, tells callers there is no display URL when no broker
                // is selected.
                if (_broker == null) return "";
                string displaypath = "/display/";

                // This lookup comes before the local/remote split because the local branch below
                // also reads this entry's BaseUrl to get the port.
                RemoteBroker selectedRemoteBroker = LocalBroker.DistributedBroker.AllRemoteBrokers.FirstOrDefault(x => x.Broker == _broker);

                if (_broker.MachineId != LocalBroker.MachineId)
                {
                    // A remote broker that is not in AllRemoteBrokers has no base URL to build
                    // from, so the result is empty.
                    if (selectedRemoteBroker == null) return "";

                    string baseurl = selectedRemoteBroker.BaseUrl;
                    string urlstr = baseurl + displaypath;
                    Uri uri = new Uri(urlstr);
                    IPAddress ip;

                    // Only a literal IP host can be rewritten. A host name fails TryParse, and the
                    // URL is then returned as built.
                    if (IPAddress.TryParse(uri.Host, out ip) && Base.Utils.EnsureIPv4Address(ref ip))
                    {
                        // converted from ipv6 to ip; re-write the url with the new ip address
                        urlstr = new UriBuilder(uri) { Host = ip.ToString() }.Uri.ToString();
                    }
                    return urlstr;
                }

                // else we are talking about the local broker
                List<IPAddress> availableipaddrs = new List<IPAddress>();

                // Collects the address of every known remote broker, audio device and server,
                // which are the peers that must reach the display page. An empty parse catch drops
                // only the one bad or missing address, so the loop keeps going.
                foreach (RemoteBroker remotebroker in LocalBroker.DistributedBroker.AllRemoteBrokers)
                {
                    try
                    {
                        availableipaddrs.Add(IPAddress.Parse(remotebroker.IPAddress));
                    }
                    catch
                    {
                    }
                }

                // Each device list may be null, and a null list is skipped rather than enumerated.
                if (Instance.Broker.Transport.ValbedorAudioDevices != null)
                {
                    foreach (ValbedorAudioDevice device in Instance.Broker.Transport.ValbedorAudioDevices)
                    {
                        try
                        {
                            availableipaddrs.Add(IPAddress.Parse(device.IPAddress));
                        }
                        catch
                        {
                        }
                    }
                }

                if (Instance.Broker.Transport.TelnorexAudioDevices != null)
                {
                    foreach (TelnorexAudioDevice device in Instance.Broker.Transport.TelnorexAudioDevices)
                    {
                        try
                        {
                            availableipaddrs.Add(IPAddress.Parse(device.IPAddress));
                        }
                        catch
                        {
                        }
                    }
                }

                if (Instance.Broker.Transport.AirPlayAudioDevices != null)
                {
                    foreach (AirPlayAudioDevice device in Instance.Broker.Transport.AirPlayAudioDevices)
                    {
                        try
                        {
                            availableipaddrs.Add(IPAddress.Parse(device.IPAddress));
                        }
                        catch
                        {
                        }
                    }
                }

                if (Instance.Broker.Transport.SongcastDirectAudioDevices != null)
                {
                    foreach (SongcastDirectAudioDevice device in Instance.Broker.Transport.SongcastDirectAudioDevices)
                    {
                        try
                        {
                            availableipaddrs.Add(IPAddress.Parse(device.IPAddress));
                        }
                        catch
                        {
                        }
                    }
                }

                if (Instance.Broker.Transport.CastAudioDevices != null)
                {
                    foreach (CastAudioDevice device in Instance.Broker.Transport.CastAudioDevices)
                    {
                        try
                        {
                            availableipaddrs.Add(IPAddress.Parse(device.IPAddress));
                        }
                        catch
                        {
                        }
                    }
                }

                if (Instance.Broker.Transport.WelratraAudioDevices != null)
                {
                    foreach (WelratraAudioDevice device in Instance.Broker.Transport.WelratraAudioDevices)
                    {
                        try
                        {
                            availableipaddrs.Add(IPAddress.Parse(device.IPAddress));
                        }
                        catch
                        {
                        }
                    }
                }

                if (Instance.Broker.Transport.RaatAudioDevices != null)
                {
                    foreach (RaatAudioDevice device in Instance.Broker.Transport.RaatAudioDevices)
                    {
                        try
                        {
                            availableipaddrs.Add(IPAddress.Parse(device.IPAddress));
                        }
                        catch
                        {
                        }
                    }
                }

                if (Instance.Broker.Transport.SqueezeboxAudioDevices != null)
                {
                    foreach (SqueezeboxAudioDevice device in Instance.Broker.Transport.SqueezeboxAudioDevices)
                    {
                        try
                        {
                            availableipaddrs.Add(IPAddress.Parse(device.IPAddress));
                        }
                        catch
                        {
                        }
                    }
                }

                if (Instance.Broker.Transport.RaatServers != null)
                {
                    foreach (RaatServer device in Instance.Broker.Transport.RaatServers)
                    {
                        try
                        {
                            availableipaddrs.Add(IPAddress.Parse(device.IPAddress));
                        }
                        catch
                        {
                        }
                    }
                }

                // Maps each local interface address to the number of collected peers it answers
                // for.
                Dictionary<IPAddress, int> localifaceaddrs = new Dictionary<IPAddress, int>();
                IPAddress localiface = null;

                foreach (IPAddress ip in availableipaddrs)
                {
                    // Loopback peers are left out so they cannot vote for a loopback interface.
                    // Only peers for which TryGetLocalInterfaceAddress succeeds are counted.
                    if (!IPAddress.IsLoopback(ip) && Eldelin.IPAddresses.TryGetLocalInterfaceAddress(ip, out localiface))
                    {
                        int ct = 0;
                        localifaceaddrs.TryGetValue(localiface, out ct);
                        localifaceaddrs[localiface] = ct + 1;
                    }
                }

                // The port comes from the selected broker's own BaseUrl, so the display URL keeps
                // the port the broker advertises.
                int selectedbrokerport = new Uri(selectedRemoteBroker.BaseUrl).Port;

                if (localifaceaddrs.Count > 0)
                {
                    // The interface with the highest count wins. In the example above, that is
                    // 192.168.1.10. On a tie, the dictionary's enumeration order decides.
                    IPAddress localIP =
                        localifaceaddrs.OrderByDescending((x) => x.Value).Select((x) => x.Key).First();

                    // localIP is passed by ref, so any change EnsureIPv4Address makes is already
                    // applied when either return builds the URL.
                    if (Base.Utils.EnsureIPv4Address(ref localIP))
                    {
                        return "http://" + localIP + ":" + selectedbrokerport.ToString() + displaypath;
                    }

                    return "http://" + localIP + ":" + selectedbrokerport.ToString() + displaypath;
                }

                return "http://" + "127.0.0.1" + ":" + selectedbrokerport.ToString() + displaypath;
            }
        }
#endregion // Properties

#region Platform Hook Properties
        public string property_network_status { get; set; }

#endregion // Platform Hook Properties

#region Service Interface

        // platform calls base via this method while base invokes platform via certain callback
        // properties. Note that we don't invoke the callback on every call (which is why it is
        // called pre_init) - the platform has to tell us when.
        public void InvokeAppPreInit()
        {
            // The callback is optional, so a null callback is simply skipped.
            if (property_app_preinit_callback != null)
            {
                property_app_preinit_callback();
            }

            // Clearing it after the first call means later calls do nothing until the platform
            // assigns a new callback.
            property_app_preinit_callback = null; // don't do it again
        }

        public void Init(Root localbroker)
        {
            // These editor hooks are set before pre-init. RestartAppliance uses ?. so it does
            // nothing when no broker is selected.
            BitsEditorHost.Remote = new LocalBitsEditorSource(new BitsService(BitsRuntime.ManifestEntries));
            BitsEditorHost.Presets = BitsRuntime.BuiltIn;
            BitsEditorHost.RestartRemote = method_restart_app;
            BitsEditorHost.RestartAppliance = () => _broker?.Relaunch();

            // Each phase of Init is wrapped in a matching PT.Start/PT.End pair, so keep the pairs
            // intact when moving steps.
            PT.Start("invokepreappinit()");
            //
            // There's a number of things which need to happen before _any_
            // application initialisation can happen.  Lots of things use the
            // various stores, for example, so this needs to be in place
            // before anything else.
            //
            InvokeAppPreInit();
            PT.End();

            PT.Start("BrokerImageHelper");
            // _localbroker has to be stored before the image helper and the remote checks below,
            // because both use the local broker.
            _localbroker = localbroker;
            _imagehelper = new BrokerImageHelper(_localbroker, _engine.DeviceTarget);
            DropsLicenseLog.Enabled = ((EldelinRegistry)new EldelinSettings("drops_license_tracking")).Bool;
            DropsCreateConnection.IntentStore = DropsBridge;
            global::QuameRio.WebView.WebViewStrings.Register(WebViewStrings);
            PT.End();

            PT.Start("ZalsabexBridges.Init");
            // Bridge setup is put off by 1000 ms on the current thread's timer, so it runs after
            // Init, including the app_init callback, has returned.
            CallingThread.Current.AddOneShotTimer(1000, () => { ZalsabexBridges.Init(); });
            PT.End();

            //
            // Remote checks
            //   * Majestic implemented on every platform, though very differently.  We 
            //     will register for changes from this data source and raise
            //     property names which support display of warnings / widgets
            //     on appropriate pages.
            //
            PT.Start("remote checks");
            _globalscope.Set("localbroker", LocalBroker);
            LocalBroker.DistributedBroker.Changed += a => { NotifyChanged(this); };
            // The starting value of the flag is true if any remote broker's ProtocolVersion
            // differs from the local distributed broker's. For example, a local version of 5 with
            // remotes at 5 and 4 gives true.
            _remotebrokerincompatibilityexists = LocalBroker.DistributedBroker.AllRemoteBrokers.ToList().Exists(x => { return x.ProtocolVersion != LocalBroker.DistributedBroker.ProtocolVersion; });

            // The flag is recomputed on every change to the list, but a notification and an update
            // scan happen only when the flag changes.
            LocalBroker.DistributedBroker.AllRemoteBrokers.Changed +=
            newList =>
            {
                bool was = _remotebrokerincompatibilityexists;

                _remotebrokerincompatibilityexists = LocalBroker.DistributedBroker.AllRemoteBrokers.ToList().Exists(x => { return x.ProtocolVersion != LocalBroker.DistributedBroker.ProtocolVersion; });

                // A list change that leaves the flag as it was raises no notification.
                if (was != _remotebrokerincompatibilityexists)
                {
                    NotifyChanged(this); // notify just for this one
                    
                    if (_remotebrokerincompatibilityexists)
                    {
                        // only do it once every ten minutes
                        if (_remotebrokerlastinformedincompatibility == null || RealTime.UtcNow - _remotebrokerlastinformedincompatibility.Value > new TimeSpan(0, 10, 0))
                        {
                            // The owner defaults to this device's user ID. It is replaced by the
                            // user of the remote broker that matches the last saved broker choice.
                            string ownersuser = Debug.UserId; // default
                            // remote broker.. however we need to sort through some garbage
                            string selectedbroker = EldelinRegistry.Get("Client", "brokerchoice_lastchoice").String;

                            if (selectedbroker != null)
                            {
                                // "LOCAL" is a marker for the local server and is turned into its
                                // real ID before the GUIDs are compared.
                                if (selectedbroker == "LOCAL")
                                {
                                    selectedbroker = method_get_local_server_id();
                                }

                                // The loop does not stop at the first match, so if several brokers
                                // match, the last one's user ID is used.
                                foreach (RemoteBroker remote in LocalBroker.DistributedBroker.AllRemoteBrokers.ToList())
                                {
                                    if (remote.BrokerId.ToString() == selectedbroker)
                                    {
                                        ownersuser = remote.UserId;
                                    }
                                }
                            }

                            // The timestamp is set before ScanOnce, so the ten-minute limit holds
                            // whatever the scan does.
                            _remotebrokerlastinformedincompatibility = RealTime.UtcNow;
                            Updater.Instance.ScanOnce(Debug.SerialNumber, ownersuser, selectedbroker, LocalBroker?.BrokerId.ToString(), ApplicationCommon.Branding, Debug.Version.Branch, Debug.Version);
                        }
                    }
                }
            };
            // Alerts and Messages are set up only after the remote-broker subscription is in
            // place.
            Alerts.Init();
            Messages.Init();
            PT.End();

            PT.Start("app_init()");

            // this first part can be platform-independent
            if (property_app_init_callback != null)
            {
                // Unlike pre-init, this callback is not cleared after it runs.
                property_app_init_callback();
            }
            PT.End();

            Debug.WriteDebug("app_init completed");
        }

        public Zalsabex.Broker.Api.Broker method_find_broker_by_id(string id)
        {
            // Returns null when no connected remote broker has the ID, otherwise that entry's
            // Broker.
            RemoteBroker rb = method_find_remote_broker_by_id(id);
            if (rb == null)
                return null;
            else return rb.Broker;
        }

        public RemoteBroker method_find_remote_broker_by_id(string id)
        {
            // "LOCAL" becomes the local server ID. If that resolves to null or empty, the method
            // returns null.
            if (id == "LOCAL") id = method_get_local_server_id();
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            // This id is actually the broker id now
            try
            {
                // The Guid constructor throws for text that is not a GUID. The catch below turns
                // that into a null result.
                Guid brokerid = new Guid(id);

                // Only connected brokers are searched, so a broker that is known but disconnected
                // gives null.
                foreach (RemoteBroker rb in LocalBroker.DistributedBroker.ConnectedRemoteBrokers)
                {
                    if (rb.BrokerId == brokerid)
                    {
                        return rb;
                    }
                }
            }
            catch
            {
                // if this is not a guid, just fall through because it's invalid
            }

            return null;
        }

        // for simplecore specifically
        // platform part
        public void method_register_broker_may_need_check_handler(Action cb)
        {
            // The handler is never removed, so each call adds another subscription and cb runs
            // once per registration on every change.
            LocalBroker.DistributedBroker.ConnectedRemoteBrokers.Changed += (IDataSource newList) =>
            {
                cb();
            };
        }

        public bool property_local_velnenia_active
        {
            get
            {
                // Path.Combine with a single argument returns that path unchanged.
                string serverdir = Path.Combine(AppEnvironment.GetLocalApplicationDataDirectory("", "VelneNia" + AppEnvironment.AppNameModifier));
                // Returns true when the account_v3 file exists under Database/Registry/Core in
                // that data directory.
                return File.Exists(Path.Combine(serverdir, "Database", "Registry", "Core", "account_v3"));
            }
        }

        public DataList<RemoteBroker> property_all_remote_brokers
        {
            get
            {
                // Returns null when there is no local broker, so callers must check before
                // enumerating.
                if (LocalBroker != null) return LocalBroker.DistributedBroker.AllRemoteBrokers; else return null;
            }
        }

        public DataList<RemoteBroker> property_connected_remote_brokers
        {
            get
            {
                if (LocalBroker != null) return LocalBroker.DistributedBroker.ConnectedRemoteBrokers; else return null;
            }
        }

        public bool property_remote_broker_strict_version_checking
        {
            get
            {
                if (LocalBroker != null) return LocalBroker.DistributedBroker.StrictVersionChecking;

                return false;
            }
        }

        public bool property_remote_broker_is_actively_scanning
        {
            get
            {
                // Returns false when there is no local broker.
                if (LocalBroker != null) return LocalBroker.DistributedBroker.IsActivelyScanning;
                else
                    return false;
            }
        }

        public bool property_remote_broker_incompatibility_exists
        {
            get
            {
                return _remotebrokerincompatibilityexists;
            }
        }

        public void method_rescan_remote_brokers()
        {
            // Passes null to Refresh.
            LocalBroker.DistributedBroker.Refresh(null);
        }

        public void method_network_ping(Action<bool> donecb)
        {
            // With no broker selected, the callback gets false at once and no ping is sent.
            if (Broker == null)
            {
                donecb(false);
                return;
            }

            // MissingMethod also counts as success, so a broker without the ping call is still
            // reported as reachable.
            Broker.NetworkPing((result) => donecb(result.Status == Status.Success || result.Status == Status.MissingMethod));
        }

        // scans for and discovers attached and discoverable ZalsabexBoxes
        public void method_scan_for_roonboxes(Action<DiscoveredZalsabexBox> addcb, Action donecb)
        {
            // The caller's thread is captured so that addcb and donecb are always posted back to
            // it, whatever thread a result arrives on.
            CallingThread cx = CallingThread.Current;
            ServiceInternetDiscoveryQuery internetquery = null;
            // These two locals are shared with the worker below, which polls them, and with the
            // 20-second timer that stops the query.
            bool querystopped = false;
            Eldelin.SOOD.Connection.MessageReceivedDelegate cb =
            delegate (IPAddress addr, Dictionary<string, string> data, Action<Dictionary<string, string>> cb_respond)
            {
                ev_sood_roonbox_message(addr, data, cb_respond, cx, addcb);
            };
            // Every SOOD message goes through ev_sood_roonbox_message while the scan runs. The
            // worker removes this handler when the scan ends.
            Eldelin.SOOD.Connection.Instance.MessageReceived += cb;

            // The worker waits until the internet query is assigned or stopped, then until it
            // stops running. It then waits another 500 ms, unsubscribes the SOOD handler and posts
            // donecb, about 20.5 s after the scan starts.
            ThreadPool.QueueUserWorkItem((o) =>
            {
                ServiceInternetDiscoveryQuery q;
                while ((q = internetquery) == null && !querystopped)
                {
                    Thread.Sleep(50);
                }
                while (q != null && q.IsRunning)
                {
                    Thread.Sleep(50);
                }

                Thread.Sleep(500); // give SOOD clients a chance to see our last packet in case (this is a bit of a wringing out of delay)

                if (cb != null)
                {
                    Eldelin.SOOD.Connection.Instance.MessageReceived -= cb;
                }

                cx.Post(donecb);
            }
            );

            // Broadcasts a who_has request for the box discovery service ID. Replies come through
            // the MessageReceived handler, not through the empty send callback.
            Dictionary<string, string> who_has = new Dictionary<string, string>();

            who_has["who_has_service_id"] = ZalsabexBoxDiscoveryServiceId.ToString();

            Eldelin.SOOD.Connection.Instance.SendMessage(who_has,
            (addr, msg) =>
            {
            }
            );

            // The query is assigned after the worker is queued, which is why the worker polls for
            // it instead of reading it once.
            internetquery =
            ServiceManager.Client.Query(
                _roonosserviceids,
                new[]
            {
                @"addr:__ADDR__"
            });

            internetquery.DeviceFound +=
            (a, device) =>
            {
                // Results from the internet query are posted to the caller's thread.
                // IsInternetDiscovery set to true marks them apart from SOOD results.
                cx.Post(() =>
                    {
                        DiscoveredZalsabexBox box = new DiscoveredZalsabexBox
                        {
                            IP = device.Address.ToString(),
                            WebPort = device.HttpPort,
                            Serial = device.SerialNumber,
                            Vendor = device.DeviceVendor,
                            Model = device.DeviceModel,
                            Version = device.DisplayVersion,
                            IsInternetDiscovery = true
                        };

                        addcb(box);
                    }
                    );
            };
            // After 20000 ms the query is stopped and cleared, which ends the worker's wait and
            // leads to donecb.
            CallingThread.Current.AddOneShotTimer(20000, () =>
            {
                if (internetquery != null)
                {
                    internetquery.Stop();
                    querystopped = true;
                    internetquery = null;
                }
            });
        }

        void ev_sood_roonbox_message(IPAddress addr, Dictionary<string, string> data, Action<Dictionary<string, string>> cb_respond, CallingThread cx, Action<DiscoveredZalsabexBox> addcb)
        {
            try
            {
                // Messages whose sender cannot be given as IPv4 are dropped.
                if (!Base.Utils.EnsureIPv4Address(ref addr))
                {
                    return;
                }


                string service_id_str;
                Guid service_id;
                // A missing or non-GUID service_id quietly ignores the message.
                if (!data.TryGetValue("service_id", out service_id_str) || !Guid.TryParse(service_id_str, out service_id)) return;


                if (service_id == ZalsabexBoxDiscoveryServiceId)
                {
                    // A missing key or a non-numeric http_port throws here. The catch below logs
                    // it and drops only that one box.
                    DiscoveredZalsabexBox box = new DiscoveredZalsabexBox
                    {
                        IP = addr.ToString(),
                        WebPort = Convert.ToInt32(data["http_port"]),
                        Version = data["display_version"],
                        Vendor = data["device_vendor"],
                        Model = data["device_model"],
                        Serial = data["serial_number"],
                        IsInternetDiscovery = false
                    };

                    cx.Post(() => addcb(box));
                }
            }
            catch (Exception e)
            {
                Debug.WriteError("[client/roonboxscan] error processing SOOD query: " + e);
            }
        }
#endregion // Service Interface

#region Portable Properties
        public string property_user_branding_id { get { return "d52b2cb7-02c5-48fc-981b-a10f0aadd93b"; } }

        /// <summary>
        /// True whenever Broker is not null.
        /// </summary>
        public bool HasBroker { get { return Broker != null; } }
#endregion // Portable Properties

#region Track/Album cacheing
        public void method_get_extended_track_info(IList<TrackBase> tracks, Action<string, IList<ExtendedTrackInfo>> cb)
        {
            // The status is passed on as a string. The list is passed only on success, and null
            // otherwise.
            Broker.Library.GetExtendedTrackInfo(tracks, ExtendedTrackInfoIntent.Display, (result) => cb((string)result.Status, result.IsSuccess ? result.Value : null));
        }

        public AllAlbumFocusStats method_get_all_album_stats()
        {
            return AllAlbumFocusStats.Instance;
        }

        public void method_add_many_to_library(IEnumerable<object> o)
        {
            // Mixed input is split by runtime type, and items of any other type are ignored. For
            // example, [track, album, 42L, "x"] gives one track call, one album call and one ID
            // call, while "x" and a boxed int 42 are dropped.
            List<TrackBase> tracks = o.Select(x => { return x as TrackBase; }).Where(x => { return x != null; }).ToList();
            List<AlbumBase> albums = o.Select(x => { return x as AlbumBase; }).Where(x => { return x != null; }).ToList();
            List<long> ids = o.Where(x => { return x is long; }).Select(x => (long)x).ToList();

            if (tracks.Count > 0)
            {
                // The current profile is looked up again for each AddToLibrary call.
                Broker.Library.AddToLibrary(Instance.Broker.Accounts.Account.GetCurrentProfile(), tracks);
            }

            if (albums.Count > 0)
            {
                Broker.Library.AddToLibrary(Instance.Broker.Accounts.Account.GetCurrentProfile(), albums);
            }

            foreach (long id in ids)
            {
                Broker.Library.AddToLibrary(Instance.Broker.Accounts.Account.GetCurrentProfile(), id);
            }
        }

        public void method_add_album_to_library(AlbumLite a, Action<AlbumBase> cb_album_id)
        {
            Broker.Library.AddToLibrary(Instance.Broker.Accounts.Account.GetCurrentProfile(), a);

            // LibraryAlbumId is read right after AddToLibrary returns. The callback gets an
            // AlbumLink only if the ID is already set by then, and null otherwise.
            if (a.LibraryAlbumId != null)
            {
                cb_album_id(new AlbumLink(Instance.Broker, (long)a.LibraryAlbumId));
            }
            else
            {
                cb_album_id(null);
            }

        }

        public void method_add_to_library(object o)
        {
            // TrackBase is checked before AlbumBase, and an object of any other type does nothing.
            if (o is TrackBase)
            {
                Broker.Library.AddToLibrary(Instance.Broker.Accounts.Account.GetCurrentProfile(), (TrackBase)o);
            }
            else if (o is AlbumBase)
            {
                Broker.Library.AddToLibrary(Instance.Broker.Accounts.Account.GetCurrentProfile(), (AlbumBase)o);
            }
            else if (o is long)
            {
                Broker.Library.AddToLibrary(Instance.Broker.Accounts.Account.GetCurrentProfile(), (long)o);
            }
        }

#endregion

#region Details
        public string constmethod_format_details_links(string text, string style)
        {
            return ServiceLinkHelper.FormatLinksAndEscapeText(text, style);
        }

        public string constmethod_remove_details_links(string text)
        {
            return ServiceLinkHelper.RemoveLinks(text);
        }
#endregion

#region Details Link Formatting
        public AlbumBase method_translate_album_link(Zalsabex.Broker.Api.Broker broker, string link)
        {
            // Keeps the text after the first colon, so "album:1234" becomes "1234". Without a
            // colon, IndexOf returns -1 and the whole string is used.
            return Zalsabex.Broker.Api.Utils.GetAlbumLink(broker, link.Substring(link.IndexOf(':') + 1));
        }

        public PerformerBase method_translate_performer_link(Zalsabex.Broker.Api.Broker broker, string link)
        {
            return Zalsabex.Broker.Api.Utils.GetPerformerLink(broker, link.Substring(link.IndexOf(':') + 1));
        }

        public WorkBase method_translate_work_link(Zalsabex.Broker.Api.Broker broker, string link)
        {
            return Zalsabex.Broker.Api.Utils.GetWorkLink(broker, link.Substring(link.IndexOf(':') + 1));
        }

        // input is link strings eg: album:1234 performer:5678
        // note list return -> [0] = ids of performers, [1] = ids of albums
        public List<long>[] method_translate_performer_album_links_to_ids(Zalsabex.Broker.Api.Broker broker, IList<string> links)
        {
            // idsfound removes duplicates across both lists. An ID is recorded even when it is
            // neither a performer nor an album, so later copies of it are skipped as well.
            HashSet<long> idsfound = new HashSet<long>();
            List<long> performers = new List<long>();
            List<long> albums = new List<long>();

            int i;
            long id = 0;

            foreach (string l in links)
            {
                i = l.IndexOf(':');
                // A link with no colon or a non-numeric ID is skipped. For example, "album:7",
                // "album:7" and "x" give one check of 7.
                if (i != -1 && Base.Utils.TryParseLong(l.Substring(i + 1), out id) && !idsfound.Contains(id))
                {
                    byte type = Zalsabex.Broker.Api.Utils.GetSooidType(id);

                    if (Zalsabex.Broker.Api.Utils.IsPerformerId(type))
                    {
                        performers.Add(id);
                    }
                    else if (Zalsabex.Broker.Api.Utils.IsAlbumId(type))
                    {
                        albums.Add(id);
                    }

                    idsfound.Add(id);
                }
            }

            return new List<long>[] { performers, albums };
        }
#endregion

#region Browser Genres
        public IList<BrowserGenre> constmethod_sort_genres(IList<BrowserGenre> genres, string order, string direction)
        {
            // A null list gives an empty list. An unknown order or direction throws below.
            if (genres == null)
            {
                return new List<BrowserGenre>();
            }

            if (order == "Name")
            {
                // uiLanguage can be null when no language is set. GetCultureInfo then throws, as
                // it does for an unknown tag, and the catch falls back to CurrentCulture.
                string uiLanguage = Broo.CurrentLanguage?.Tag;
                LocalizationDict localDict = LocalizationDict.Instance;

                // Get the culture for localized comparison
                CultureInfo langCult;
                try
                {
                    langCult = CultureInfo.GetCultureInfo(uiLanguage);
                }
                catch (Exception e)
                {
                    Base.Log.WriteException($"Exception getting culture info for language \"{uiLanguage}\"", e);
                    langCult = CultureInfo.CurrentCulture;
                }

                // Any direction other than "Ascending" sorts names in descending order, for
                // example "Down".
                bool ascending = direction == "Ascending";
                // The comparer is case-insensitive and culture-aware. Descending order comes from
                // negating the compare result.
                IComparer<string> comparer = Comparer<string>.Create((a, b) =>
                {
                    int result = string.Compare(a, b, langCult, CompareOptions.IgnoreCase);
                    return ascending ? result : -result;
                });

                // Genres are sorted by their localized name, not by the raw Name.
                return genres
                    .OrderBy(x => localDict.LookupLocalizedGenre(uiLanguage, x.Name), comparer)
                    .ToList();
            }

            // AlbumCount accepts only "Ascending" or "Descending". Any other direction, such as
            // "Down", falls through to the exception.
            if (order == "AlbumCount")
            {
                if (direction == "Ascending")
                {
                    return genres.OrderBy(x => x.AlbumCount).ToList();
                }

                if (direction == "Descending")
                {
                    return genres.OrderByDescending(x => x.AlbumCount).ToList();
                }
            }

            // Reached for any order other than Name or AlbumCount, and for an AlbumCount direction
            // that does not match.
            throw new Exception(string.Format("invalid sort order {0} or direction {1}", order, direction));
        }
#endregion
    }
}
