/*
 * Tracks which services exist locally, which client registered which extension, which clients hold
 * token-granted entitlements, and which extensions are authorized. Registration requests arrive
 * through OnRequestReceived. The token paths record entitlements directly, while a full
 * registration builds an Extension and may revive a saved Authorization by token, enable it at
 * once, or leave it waiting for Enable. Authorizations are stored encrypted in a registry entry,
 * loaded at construction and rewritten after each add, update or removal. Disconnect handlers undo
 * each client's map entries, and _UpdateClientLists republishes the shared lists after changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Eldelin.Broker.Api;
using Eldelin.JSONExtensions;
using Zalsabex.JSONExtensions;

namespace Eldelin.Broker.ZalsabexApi
{
    /// <summary>
    /// Tracks registered ZalsabexApi extensions and their authorization state.
    /// </summary>
    public class Registry : ApiService
    {
        internal readonly State _state;
        internal readonly Module _module;

        public IList<string> ServiceIds => ["com.roonlabs.registry:1"];

        /// <summary>
        /// Maps each service id to the service that handles it; registering the same id again
        /// replaces the earlier handler.
        /// </summary>
        readonly Dictionary<string, ApiService> _services = new Dictionary<string, ApiService>();
        /// <summary>
        /// Holds an entry for each client that sent a full register request; the client's
        /// Disconnected handler removes it.
        /// </summary>
        readonly Dictionary<ApiClient, Extension> _client_to_extension = new Dictionary<ApiClient, Extension>();
        /// <summary>
        /// Holds clients registered with a radiance or one-time token and the entitlements they
        /// were granted; being present here is enough for CheckAuthorization to accept any service
        /// from that client.
        /// </summary>
        readonly Dictionary<ApiClient, string[]> _client_to_entitlements = new Dictionary<ApiClient, string[]>();

        /// <summary>
        /// Describes a subscriber that is told when a registered extension provides one of its
        /// ServiceIds; when CheckEntitlements is set, it filters extensions by their client's
        /// entitlements.
        /// </summary>
        class ServiceConsumer
        {
            public IList<string> ServiceIds;
            public Action<Extension, string> Handler;
            public Func<string[], bool> CheckEntitlements;
        }

        /// <summary>
        /// Holds every known authorization, including auto-auth ones, and is exactly what
        /// _SaveAuthorizations writes out.
        /// </summary>
        readonly List<Authorization> _authorizations = new List<Authorization>();
        readonly EldelinRegistry _reg_authorizedextensions = new EldelinRegistry("Core", "authorizedextensions_v1");

        /// <summary>
        /// Holds the published copy of the non-hidden extensions, which _UpdateClientLists rebuilds
        /// wholesale.
        /// </summary>
        readonly SharedList<Eldelin.Broker.Api.ZalsabexApiExtension, ZalsabexApiThread> _api_extensions = new SharedList<Eldelin.Broker.Api.ZalsabexApiExtension, ZalsabexApiThread>();
        internal DataList<Eldelin.Broker.Api.ZalsabexApiExtension> ApiExtensions { get { return _api_extensions; } }

        /// <summary>
        /// Holds the published copy of the authorizations, which leaves out auto-auth entries.
        /// </summary>
        readonly SharedList<Eldelin.Broker.Api.ZalsabexApiAuthorization, ZalsabexApiThread> _api_authorizations = new SharedList<Eldelin.Broker.Api.ZalsabexApiAuthorization, ZalsabexApiThread>();
        internal DataList<Eldelin.Broker.Api.ZalsabexApiAuthorization> ApiAuthorizations { get { return _api_authorizations; } }


        /// <summary>
        /// OnRegistered visits these consumers in the order they were registered.
        /// </summary>
        readonly List<ServiceConsumer> _service_consumers = new List<ServiceConsumer>();

        public Registry(State state, Module module)
        {
            _state = state;
            _module = module;

            // Authorizations are loaded first so that the first _UpdateClientLists call below
            // publishes them.
            _LoadAuthorizations();

            // Registering the registry as a service makes its own service id routable like any
            // other.
            RegisterService(this);
            _UpdateClientLists();
        }

        public void RegisterService(ApiService service)
        {
            // Each id the service lists is pointed at it, overwriting any previous owner of that
            // id.
            foreach (var svcid in service.ServiceIds)
                _services[svcid] = service;
        }

        public void RegisterServiceConsumer(IList<string> service_ids, Action<Extension, string> handler, Func<string[], bool> check_entitlements = null)
        {
            // ServiceIds is copied with ToList, so later changes to the caller's list do not
            // affect matching; a null check_entitlements lets every client qualify.
            _service_consumers.Add(new ServiceConsumer() {
                ServiceIds = service_ids.ToList(),
                Handler = handler,
                CheckEntitlements = check_entitlements,
            });
        }

        void _UpdateClientLists()
        {
            // Replace swaps out the whole published contents, so this must run after any change to
            // the extension map or the authorization list.
            _api_extensions.Replace(_client_to_extension.Values.Where(x => !x.IsHidden).Select(x => x));
            _api_authorizations.Replace(_authorizations.Where(x => !x.IsAutoAuth).Select(x => x));
        }

        #region zalsabex api messages

        #region extension helpers

        internal Dictionary<string, ApiService> LocalServices => _services;

        void _LoadAuthorizations()
        {
            // Loading starts from an empty list; if a failure happens partway, the entries added
            // before it stay.
            _authorizations.Clear();

            try
            {
                if (_reg_authorizedextensions.Exists)
                {
                    // A payload that is not a JSON object makes d null, and the failure lands in
                    // the catch below.
                    var d = JSON.JsonDecode(EncryptedAccountHelper.DecryptString(_reg_authorizedextensions.String)) as JDictionary;
                    // Only format version 1 can be read; any other version throws into the catch,
                    // which logs the error and lets construction continue.
                    if (d.GetInt("version") != 1)
                        throw new InvalidOperationException("I don't know how to read authorizedextensions version " + d.GetInt("version"));
                    foreach (JDictionary x in d.GetList("extensions"))
                        _authorizations.Add(new Authorization(this, x));
                }
            }
            catch (Exception e)
            {
                Log.WriteWarning("[roonapi/registry] error loading authorized extension list: " + e);
            }
        }

        void _SaveAuthorizations()
        {
            // Writes the full list, auto-auth entries included, under version 1, encrypted into
            // the same entry that _LoadAuthorizations reads.
            var y = new JDictionary {
                { "extensions", new JList(_authorizations.Select(x => x.ToJson())) },
                { "version", 1 },
            };
            _reg_authorizedextensions.String = EncryptedAccountHelper.EncryptString(JSON.JsonEncode(y));
        }

        public bool CheckAuthorization(ApiRequestContext rcx, string svcname, string reqname, JDictionary request)
        {
            // The checks run in order: the registry's own service and ping are open to anyone,
            // token-registered clients may call anything, and otherwise the client's extension
            // needs an Authorization listing svcname. For example, a client that never registered
            // and asks for a transport service gets false at the TryGetValue step.
            if (ServiceIds.Contains(svcname))
                return true;
            if (svcname == "com.roonlabs.ping:1")
                return true;
            if (_client_to_entitlements.ContainsKey(rcx.Client))
                return true;
            Extension e;
            if (!_client_to_extension.TryGetValue(rcx.Client, out e))
                return false;
            if (e.Authorization == null)
                return false;
            return e.Authorization.Services.Contains(svcname);
        }

        #endregion

        public void OnRequestReceived(ApiRequestContext rcx, string svcname, string reqname, JDictionary request)
        {
            // Requests are dispatched by request name alone; svcname is not consulted.
            switch (reqname)
            {
                case "register": req_register(rcx, request); break;
                case "register_one_time_token": req_register_one_time_token(rcx, request); break;
                case "register_radiance_token": req_register_radiance_token(rcx, request); break;

                case "info": req_info(rcx, request); break;

                default:
                    rcx.Complete("InvalidRequest");
                    break;
            }
        }

        /// <summary>
        /// Answers with this core's identity and version, without looking at any authorization
        /// state.
        /// </summary>
        void req_info(ApiRequestContext rcx, JDictionary request) =>
            rcx.Complete("Success", new JDictionary {
                    { "core_id", _state.BrokerId.ToString() },
                    { "display_name", _state.Settings.MachineName },
                    { "display_version", Debug.Version.DisplayValue },
            });

        void req_register_radiance_token(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);
            var token = request.GetOptString("token");
            var required_services = request.GetStringList("required_services");
            var optional_services = request.GetStringList("optional_services");
            var provided_services = request.GetStringList("provided_services");

            // The token must equal the module's radiance token exactly, or the request ends with
            // InvalidToken.
            if (_module.RadianceToken != token)
            {
                rcx.Complete("InvalidToken");
                return;
            }

            // The single entitlement "radiance" is stored both on the client and in the
            // entitlements map, and the map entry lasts until the client disconnects.
            _client_to_entitlements[rcx.Client] = rcx.Client.Entitlements = ["radiance"];
            rcx.Client.Disconnected += () =>
            {
                Log.WriteTrace("[roonapi/registry] removing {0} => [radiance-token]", rcx.Client);
                _client_to_entitlements.Remove(rcx.Client);
            };

            // A client that itself provides the ping service is pinged with the value 5, the same
            // value ordinary extensions get.
            if (provided_services.Contains("com.roonlabs.ping:1"))
                rcx.Client.BeginPings(5);

            string extension_host = rcx.Client.IPAddress.Contains(':') ? "[" + rcx.Client.IPAddress + "]" : rcx.Client.IPAddress;
            // Only services that exist locally and were requested as required or optional are
            // reported; for example, requesting a and x when only a is registered reports [a].
            JList actually_provided_services = new JList(_services.Keys.Intersect(required_services.Concat(optional_services)));
            rcx.Continue("Registered", new JDictionary {
                { "core_id", _state.BrokerId.ToString() },
                { "display_name", _state.Settings.MachineName },
                { "display_version", Debug.Version.DisplayValue },
                { "http_port", _state.Server.HttpPort },
                { "extension_host", extension_host },
                { "provided_services", actually_provided_services },
            }, true);
        }

        void req_register_one_time_token(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);
            var token = request.GetOptString("token");
            var required_services = request.GetStringList("required_services");
            var optional_services = request.GetStringList("optional_services");
            var provided_services = request.GetStringList("provided_services");

            string[] entitlements;
            // This path is the same as the radiance path, except that the module checks the token
            // and supplies the entitlements; a token the module rejects yields InvalidToken.
            if (!_module.ConsumeOneTimeToken(token, out entitlements))
            {
                rcx.Complete("InvalidToken");
                return;
            }

            _client_to_entitlements[rcx.Client] = rcx.Client.Entitlements = entitlements;
            rcx.Client.Disconnected += () =>
            {
                Log.WriteTrace("[roonapi/registry] removing {0} => [one-time-token]", rcx.Client);
                _client_to_entitlements.Remove(rcx.Client);
            };

            if (provided_services.Contains("com.roonlabs.ping:1"))
                rcx.Client.BeginPings(5);

            string extension_host = rcx.Client.IPAddress.Contains(':') ? "[" + rcx.Client.IPAddress + "]" : rcx.Client.IPAddress;
            JList actually_provided_services = new JList(_services.Keys.Intersect(required_services.Concat(optional_services)));
            rcx.Continue("Registered", new JDictionary {
                { "core_id", _state.BrokerId.ToString() },
                { "display_name", _state.Settings.MachineName },
                { "display_version", Debug.Version.DisplayValue },
                { "http_port", _state.Server.HttpPort },
                { "extension_host", extension_host },
                { "provided_services", actually_provided_services },
            }, true);
        }

        public static bool IsWebDisplayZone(string extension_id, IList<string> required_services)
        {
            // The result is true only for the exact service sets of the two display zone ids: the
            // older id with precisely its two services, or the newer id with precisely its five.
            // For example, the older id asking for transport:2, image:1 and browse:2 has a Count
            // of 3 and fails.
            bool old_display_zone = (extension_id == "com.roonlabs.display_zone") && (required_services.Count == 2) && required_services.Contains("com.roonlabs.transport:2") && required_services.Contains("com.roonlabs.image:1");
            bool new_display_zone = (extension_id == "com.roonlabs.display_zone_2") && (required_services.Count == 5) && required_services.Contains("com.roonlabs.transport:3") && required_services.Contains("com.roonlabs.image:1") && required_services.Contains("com.roonlabs.browse:2") && required_services.Contains("com.roonlabs.profiles:1") && required_services.Contains("com.roonlabs.analytics:1");
            return old_display_zone || new_display_zone;
        }

        /// <summary>
        /// After storing an Extension for the client, one outcome is chosen in order: not
        /// compatible, revived by its saved token, auto-enabled, the one named extension with its
        /// two exact services, or left waiting for Enable.
        /// </summary>
        void req_register(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);
            var token = request.GetOptString("token");
            var extension_id = request.GetString("extension_id");
            var display_name = request.GetString("display_name");
            var display_version = request.GetString("display_version");
            var publisher = request.GetString("publisher");
            var email = request.GetString("email");
            var website = request.GetOptString("website");
            var required_services = request.GetStringList("required_services");
            var optional_services = request.GetStringList("optional_services");
            var provided_services = request.GetStringList("provided_services");

            // These are the required services with no local handler; any entry here ends the
            // registration with NotCompatible.
            List<string> unauthorized_services = required_services.Except(_services.Keys).ToList();

            // Connected extensions already holding this token are disposed, so the new
            // registration does not share its token with an older client; looping over a copy
            // keeps iteration valid if disposal changes the map.
            foreach (var pair in _client_to_extension.ToList())
            {
                if (pair.Value.Authorization != null && pair.Value.Authorization.Token == token)
                {
                    Log.WriteWarning("[roonapi/registry] booting client with duplicate token");
                    pair.Key.Dispose();
                }
            }

            Authorization resurrected_auth = null;
            // A saved authorization is revived only when both the extension id and the token
            // match; it is refreshed with the new details, time and IP address, and the list is
            // saved.
            if (token != null)
            {
                foreach (var auth in _authorizations)
                {
                    if (auth.ExtensionId == extension_id && auth.Token == token)
                    {
                        auth.Update(display_name, display_version, publisher, email, website, DateTime.UtcNow, rcx.Client.IPAddress);
                        resurrected_auth = auth;
                        _SaveAuthorizations();
                    }
                }
            }

            var use_display_zone_entitlements = IsWebDisplayZone(extension_id, required_services);
            // The display_zone entitlement is set before the Extension is built and before
            // consumers check entitlements in OnRegistered.
            if (use_display_zone_entitlements)
            {
                rcx.Client.Entitlements = ["display_zone"];
            }

            var ext = new Extension(this, rcx.Client, extension_id, display_name, display_version, publisher, email, website, unauthorized_services, required_services, optional_services, provided_services, use_display_zone_entitlements, resurrected_auth, rcx);
            _client_to_extension[rcx.Client] = ext;
            rcx.Client.Extension = ext;
            // On disconnect the extension is dropped; if its authorization still points at it, the
            // link is cleared and the device with id extension_id:token is removed from the
            // neighborhood.
            rcx.Client.Disconnected += () =>
            {
                Log.WriteTrace("[roonapi/registry] removing {0} => {1}", rcx.Client, ext);
                _client_to_extension.Remove(rcx.Client);
                if (ext.Authorization != null && ext.Authorization.Extension == ext)
                {
                    ext.Authorization.SetExtension(null);
                    DeviceMap.Instance.ChangeNeighborhood(exclude_component: extension_id + ":" + ext.Authorization.Token);
                }
                _UpdateClientLists();
            };

            if (provided_services.Contains("com.roonlabs.ping:1"))
            {
                // Display zones use the configured keepalive value, which defaults to 20; other
                // extensions use 5.
                int ping_time = use_display_zone_entitlements ? Bits.Get("zalsabex.broker.roonapi.display_keepalive_seconds").GetInt(20) : 5;
                rcx.Client.BeginPings(ping_time);
            }

            if (unauthorized_services.Count > 0)
            {
                Log.WriteTrace("[roonapi/registry] {0} is incompatible", extension_id);
                rcx.Complete("NotCompatible", new JDictionary
                {
                    {"required_services_missing", new JList(unauthorized_services)},
                });
            }
            else if (resurrected_auth != null && ext.UnauthorizedServices.Count == 0)
            {
                // Revival needs an empty unauthorized list; the saved authorization is linked in
                // both directions before OnRegistered answers the pending register request.
                Log.WriteTrace("[roonapi/registry] {0} was re-enabled based on token", ext);
                ext.SetAuthorization(resurrected_auth);
                resurrected_auth.SetExtension(ext);
                OnRegistered(ext, token);
                AddToNeighborhood(ext);
            }
            else if (ext.IsAutoAuth || use_display_zone_entitlements)
            {
                // These extensions get a new authorization marked auto-auth, which Disable and
                // Remove later ignore.
                Log.WriteTrace("[roonapi/registry] auto-enabled {0}", ext);
                Enable(ext, is_auto_auth: true);
            }
            else if (extension_id == "com.pelvilio.stream_zalsabex_connect" && required_services.Count == 2 && required_services.Contains("com.roonlabs.transport:2") && required_services.Contains("com.roonlabs.audioinput:1"))
            {
                // Only this one extension id, with exactly these two required services, is
                // auto-enabled here.
                Enable(ext, is_auto_auth: true);
            }
            else
            {
                // Unless the authextensions flag is set, the register request stays open until
                // Enable answers it through OnRegistered.
                Log.WriteTrace("[roonapi/registry] {0} is awaiting authorization", ext);
                if (EldelinCommandLine.Get("authextensions") != null)
                {
                    Log.WriteTrace("[roonapi/registry] auto-enabled {0} because of -authextensions argument", ext);
                    Enable(ext);
                }
            }

            // Only the older display zone id that provides settings gets a subscription; each
            // successful load and each change runs OnSettingsChanged.
            if (extension_id == "com.roonlabs.display_zone" && provided_services.Contains("com.roonlabs.settings:1"))
            {
                var settings_service = new ExtensionSettings(ext, "com.roonlabs.settings:1");
                settings_service.Subscribe(s => { if (s.IsSuccess) OnSettingsChanged(settings_service); });
                settings_service.Changed += (settings) => OnSettingsChanged(settings);
            }

            _UpdateClientLists();
        }

        /// <summary>
        /// Reads tv_device.raat_device_id and calls EnableOnce on each RaatAudioDevice with that
        /// unique id; a missing field does nothing, and errors are logged rather than rethrown.
        /// </summary>
        void OnSettingsChanged(ZalsabexApiSettings settings)
        {
            try
            {
                var raatDeviceId = settings.SettingsJson?.GetObject("tv_device")?.GetString("raat_device_id");
                if (raatDeviceId != null)
                    _state.Transport.RaatAudioDevices.Where(device => device?.RaatUniqueId == raatDeviceId)
                        .ToList()
                        .ForEach(device => {
                            if (device is Eldelin.Broker.Transport.RaatAudioDevice raatAudioDevice)
                                raatAudioDevice.EnableOnce(_ => { });
                        });
            }
            catch (Exception e)
            {
                Log.WriteWarning("[roonapi/registry] unable to decode settings: {0}", e.Message);
            }
        }

        /// <summary>
        /// Answers the register request held in ext.RegisterCx with the core's identity, the token
        /// and the matched services, computed the same way as on the token paths.
        /// </summary>
        void OnRegistered(Extension ext, string token)
        {
            string extension_host = ext.RegisterCx.Client.IPAddress.Contains(':') ? "[" + ext.RegisterCx.Client.IPAddress + "]" : ext.RegisterCx.Client.IPAddress;
            JList actually_provided_services = new JList(_services.Keys.Intersect(ext.RequiredServices.Concat(ext.OptionalServices)));
            ext.RegisterCx.Continue("Registered", new JDictionary {
                { "core_id", _state.BrokerId.ToString() },
                { "display_name", _state.Settings.MachineName },
                { "display_version", Debug.Version.DisplayValue },
                { "token", token },
                { "provided_services", actually_provided_services },
                { "http_port", _state.Server.HttpPort },
                { "extension_host", extension_host },
            }, true);

            // Each consumer that passes its entitlement check is called at most once, with the
            // first of the extension's provided services that the consumer lists.
            foreach (var consumer in _service_consumers)
            {
                if (consumer.CheckEntitlements == null || consumer.CheckEntitlements(ext.RegisterCx.Client.Entitlements))
                {
                    string svcname = ext.ProvidedServices.Where(x => consumer.ServiceIds.Contains(x)).FirstOrDefault();
                    if (svcname != null)
                        consumer.Handler(ext, svcname);
                }
            }

            // The extension is notified only after the reply has been sent and every matching
            // consumer has run.
            ext.NotifyRegistered();
        }

        void AddToNeighborhood(Extension extension)
        {
            var map = DeviceMap.Instance;
            // The device id extension_id:token matches the id that the disconnect handler excludes
            // from the neighborhood.
            var device = new DeviceMap.Device {
                Type = "extension",
                Id = extension.ExtensionId + ":" + extension.Token,
                Information = new JDictionary(
                    "display_name", extension.DisplayName,
                    "display_version", extension.DisplayVersion,
                    "publisher", extension.Publisher,
                    "email", extension.Email,
                    "website", extension.Website,
                    "required_services", new JList(extension.RequiredServices),
                    "optional_services", new JList(extension.OptionalServices),
                    "provided_services", new JList(extension.ProvidedServices),
                    "ips", new JList() { extension.Client.IPAddress })
            };
            map.ChangeNeighborhood(add: device);
        }

        internal void Disable(Extension ext)
        {
            // Disabling an extension that is not auto-auth means removing its authorization, which
            // also disconnects its client.
            if (ext.IsAutoAuth) // can only disable non-auto-auth extensions
                return;

            if (ext.Authorization != null)
                Remove(ext.Authorization);
        }

        internal void Remove(Authorization auth)
        {
            // Unknown authorizations and auto-auth authorizations are left untouched.
            if (!_authorizations.Contains(auth))
                return;

            if (auth.IsAutoAuth) // can't remove auto-auth extensions
                return;

            auth.SetExtension(null);
            _authorizations.Remove(auth);
            _SaveAuthorizations();

            // Every extension still holding this authorization loses it and has its client
            // disposed; iterating over a copy keeps the loop valid if disposal changes the map.
            foreach (var ext in _client_to_extension.Values.ToList())
            {
                if (ext.Authorization == auth)
                {
                    ext.SetAuthorization(null);
                    ext.Client.Dispose();
                }
            }

            _UpdateClientLists();
        }

        internal void Enable(Extension ext, bool is_auto_auth = false)
        {
            // Nothing happens if the extension is already enabled or if its client is no longer in
            // the map.
            if (ext.IsEnabled)
                return;

            if (!_client_to_extension.Values.Contains(ext))
                return; // ignore outdated requests

            // A new GUID becomes the token, and the granted services are the required plus
            // optional services, which is the set CheckAuthorization later accepts.
            var auth = new Authorization(
                this,
                ext.ExtensionId,
                Guid.NewGuid().ToString(),
                ext.DisplayName,
                ext.DisplayVersion,
                ext.Publisher,
                ext.Email,
                ext.Website,
                DateTime.UtcNow,
                ext.IPAddress,
                ext.RequiredServices.Concat(ext.OptionalServices).ToList(),
                is_auto_auth);

            _authorizations.Add(auth);
            _SaveAuthorizations();

            // The authorization is linked in both directions before the pending register request
            // is answered and the extension is added to the neighborhood.
            ext.SetAuthorization(auth);
            auth.SetExtension(ext);
            OnRegistered(ext, auth.Token);
            AddToNeighborhood(ext);

            _UpdateClientLists();
        }

        #endregion
    }
}
