/*
 * Tracks extensions connected over the API, decides which services each client may call, and
 * persists the granted authorizations as encrypted JSON in a registry entry. A client registers
 * through one of three requests. A full register builds an Extension and then restores a saved
 * token, auto-enables it, or leaves it awaiting authorization. Two token requests grant
 * entitlements directly without creating an Extension. The per-client maps are filled at
 * registration and emptied by Disconnected handlers. Changes to the extension map or the
 * authorization list are followed by _UpdateClientLists so the shared lists stay in step.
 */
using Zalsabex.JSONExtensions;
using Eldelin;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Zalsabex.Broker.ZalsabexApi {
public class Registry : ApiService
{
	/// <summary>
	/// Maps each service id to the service that answers it; a later registration of the same id
	/// replaces the earlier one. Its keys are the local services checked during registration and
	/// echoed in replies.
	/// </summary>
	private readonly Dictionary<string, ApiService> _services = new Dictionary<string, ApiService>();
	/// <summary>
	/// Clients that completed a full register request, one Extension each; entries are removed by
	/// the Disconnected handler added in req_register.
	/// </summary>
	private readonly Dictionary<ApiClient, Extension> _client_to_extension = new Dictionary<ApiClient, Extension>();
	/// <summary>
	/// Clients admitted by a token request, with the entitlements they were granted; any client
	/// present here passes CheckAuthorization for every service.
	/// </summary>
	private readonly Dictionary<ApiClient,string[]> _client_to_entitlements = new Dictionary<ApiClient, string[]>();
	/// <summary>
	/// All known authorizations, loaded at start and written back whole by _SaveAuthorizations;
	/// auto-auth entries are kept here but filtered out of the shared list.
	/// </summary>
	private readonly List<Authorization> _authorizations = new List<Authorization>();
	private readonly EldelinRegistry _reg_authorizedextensions = new EldelinRegistry("Core", "authorizedextensions_v1");
	/// <summary>
	/// Snapshots of visible extensions and non-auto authorizations, rebuilt wholesale by
	/// _UpdateClientLists and exposed through the DataList properties below.
	/// </summary>
	private readonly SharedList<Zalsabex.Broker.Api.ZalsabexApiExtension, ZalsabexApiThread> _api_extensions = new SharedList<Zalsabex.Broker.Api.ZalsabexApiExtension, ZalsabexApiThread>();
	private readonly SharedList<Zalsabex.Broker.Api.ZalsabexApiAuthorization, ZalsabexApiThread> _api_authorizations = new SharedList<Zalsabex.Broker.Api.ZalsabexApiAuthorization, ZalsabexApiThread>();
	internal readonly State _state;
	internal readonly Module _module;
	
	public IList<string> ServiceIds { get { return new[] { "com.roonlabs.registry:1" }; } }
	internal Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ZalsabexApiExtension> ApiExtensions { get { return _api_extensions; } }
	internal Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ZalsabexApiAuthorization> ApiAuthorizations { get { return _api_authorizations; } }
	
	public Registry(State state, Module module)
	{
		_state = state;
		_module = module;
		// Authorizations are loaded first so the first _UpdateClientLists call already reflects
		// the saved list.
		_LoadAuthorizations();
		// Registering itself puts the registry's own id into _services.Keys, so it counts as a
		// local service in replies.
		RegisterService(this);
		_UpdateClientLists();
	}
	void _UpdateClientLists()
	{
		// Replace swaps the whole contents, so callers never track individual additions or
		// removals; hidden extensions and auto-auth authorizations are left out.
		_api_extensions.Replace(_client_to_extension.Values.Where(x=>!x.IsHidden).Select(x=>(Zalsabex.Broker.Api.ZalsabexApiExtension)x));
		_api_authorizations.Replace(_authorizations.Where(x=>!x.IsAutoAuth).Select(x=>(Zalsabex.Broker.Api.ZalsabexApiAuthorization)x));
	}

	internal Dictionary<string, ApiService> LocalServices => _services;

	public void RegisterService(ApiService service)
	{
		foreach (var id in service.ServiceIds)
			_services[id] = service;
	}

	public void RegisterServiceConsumer(IList<string> service_ids, Action<Extension,string> handler, Func<string[],bool> check_entitlements = null)
	{
		// Consumers are only invoked from OnRegistered, so a consumer added later is not told
		// about extensions that registered before it.
		_service_consumers.Add(new ServiceConsumer { ServiceIds = service_ids.ToList(), Handler = handler, CheckEntitlements = check_entitlements });
	}
	/// <summary>
	/// Pairs the service ids a consumer wants with its callback and an optional entitlement filter;
	/// a null filter accepts every client.
	/// </summary>
	class ServiceConsumer
	{
		public List<string> ServiceIds;
		public Action<Extension,string> Handler;
		public Func<string[],bool> CheckEntitlements;
	}
	private readonly List<ServiceConsumer> _service_consumers = new List<ServiceConsumer>();

	void _LoadAuthorizations()
	{
		// Clearing first means a missing entry or a failed load leaves only what was read before
		// the failure, never stale entries.
		_authorizations.Clear();
		try
		{
			if (_reg_authorizedextensions.Exists)
			{
				var o = Base.JSON.JsonDecode(EncryptedAccountHelper.DecryptString(_reg_authorizedextensions.String)) as Base.JDictionary;
				// Only version 1 is understood; any other version throws before any entry is added
				// and is logged as a warning.
				if (o.GetInt("version") != 1)
					throw new InvalidOperationException("I don't know how to read authorizedextensions version "+o.GetInt("version"));
				foreach (var e in o.GetList("extensions").Cast<Base.JDictionary>())
				{
					_authorizations.Add(new Authorization(this, e));
				}
			}
		}
		catch (Exception ex)
		{
			Base.Log.WriteWarning("[roonapi/registry] error loading authorized extension list: " + ex);
		}
	}
	void _SaveAuthorizations()
	{
		// Always writes the full list in the same version 1 shape that _LoadAuthorizations reads
		// back.
		var o = new Base.JDictionary
		{
			{ "extensions", new Base.JList(_authorizations.Select(x=>x.ToJson()))},
			{ "version", 1}
		};
		_reg_authorizedextensions.String = EncryptedAccountHelper.EncryptString(Base.JSON.JsonEncode(o));
	}

	/// <summary>
	/// Checks run from broadest to narrowest: the registry and ping services are open to all, the
	/// bits service only while its setting is on, and token-admitted clients may call anything.
	/// Otherwise the client must have registered, hold an authorization, and that authorization
	/// must list the service, so an extension authorized for A and B gets false for C.
	/// </summary>
	public bool CheckAuthorization(ApiRequestContext rcx, string svcname, string reqname, Base.JDictionary request)
	{
		if (ServiceIds.Contains(svcname)) return true;
		if (svcname == "com.roonlabs.ping:1") return true;
		if (svcname == "com.roonlabs.bits:1" && _state.Settings.BitsEditorEnabled) return true;
		if (_client_to_entitlements.ContainsKey(rcx.Client)) return true;

		if (!_client_to_extension.TryGetValue(rcx.Client, out var ext)) return false;
		if (ext.Authorization == null) return false;
		return ext.Authorization.Services.Contains(svcname);
	}

	public void OnRequestReceived(ApiRequestContext rcx, string svcname, string reqname, Base.JDictionary request)
	{
		// Each handler completes or continues the request itself; unknown names answer
		// InvalidRequest.
		switch (reqname)
		{
			case "register":
				req_register(rcx, request);
				break;
			case "register_one_time_token":
				req_register_one_time_token(rcx, request);
				break;
			case "register_radiance_token":
				req_register_radiance_token(rcx, request);
				break;
			case "info":
				req_info(rcx, request);
				break;
			default:
				rcx.Complete("InvalidRequest");
				break;
		}
	}

	void req_info(ApiRequestContext rcx, Base.JDictionary request)
	{
		// Needs no registration, since the registry service passes CheckAuthorization for every
		// client.
		rcx.Complete("Success", new Base.JDictionary
		{
			{"core_id", _state.BrokerId.ToString()},
			{"display_name", _state.Settings.MachineName},
			{"display_version", Debug.Version.DisplayValue}
		});
	}

	/// <summary>
	/// Admits a client holding the module's fixed token with a single entitlement; no Extension is
	/// created, so the client never appears in the shared lists.
	/// </summary>
	void req_register_radiance_token(ApiRequestContext rcx, Base.JDictionary request)
	{
		ApiUtils.RequireJsonObject(request);

		var token = request.GetOptString("token");
		var required_services = request.GetStringList("required_services");
		var optional_services = request.GetStringList("optional_services");
		var provided_services = request.GetStringList("provided_services");

		// On a mismatch the request completes here, before any entitlement or disconnect handler
		// is set.
		if (_module.RadianceToken != token)
		{
			rcx.Complete("InvalidToken");
			return;
		}

		// Entitlements are stored both on the client and in the map CheckAuthorization consults;
		// the Disconnected handler removes only the map entry.
		_client_to_entitlements[rcx.Client] = rcx.Client.Entitlements = new[] { "radiance" };
		rcx.Client.Disconnected += () =>
		{
			Base.Log.WriteTrace("[roonapi/registry] removing {0} => [radiance-token]", rcx.Client);
			_client_to_entitlements.Remove(rcx.Client);
		};

		// Pings start only when the client says it answers the ping service itself.
		if (provided_services.Contains("com.roonlabs.ping:1"))
			rcx.Client.BeginPings(5);

		var eh = rcx.Client.IPAddress.Contains(":") ? "[" + rcx.Client.IPAddress + "]" : rcx.Client.IPAddress;
		var local_services = new Base.JList(_services.Keys);

		// provided_services lists the requested ids that exist locally: asking for A and Z when
		// only A is registered returns [A].
		rcx.Continue("Registered", new Base.JDictionary
		{
			{"core_id", _state.BrokerId.ToString()},
			{"display_name", _state.Settings.MachineName},
			{"display_version", Debug.Version.DisplayValue},
			{"http_port", _state.Server.HttpPort},
			{"extension_host", eh},
			{"provided_services", new Base.JList(local_services.Intersect(required_services.Concat(optional_services)))}
		});
	}
	/// <summary>
	/// Same flow as the fixed-token path, but the module must accept the token and supplies the
	/// entitlements itself.
	/// </summary>
	void req_register_one_time_token(ApiRequestContext rcx, Base.JDictionary request)
	{
		ApiUtils.RequireJsonObject(request);

		var token = request.GetOptString("token");
		var required_services = request.GetStringList("required_services");
		var optional_services = request.GetStringList("optional_services");
		var provided_services = request.GetStringList("provided_services");

		if (!_module.ConsumeOneTimeToken(token, out var entitlements))
		{
			rcx.Complete("InvalidToken");
			return;
		}

		_client_to_entitlements[rcx.Client] = rcx.Client.Entitlements = entitlements;
		rcx.Client.Disconnected += () =>
		{
			Base.Log.WriteTrace("[roonapi/registry] removing {0} => [one-time-token]", rcx.Client);
			_client_to_entitlements.Remove(rcx.Client);
		};

		if (provided_services.Contains("com.roonlabs.ping:1"))
			rcx.Client.BeginPings(5);

		var eh = rcx.Client.IPAddress.Contains(":") ? "[" + rcx.Client.IPAddress + "]" : rcx.Client.IPAddress;
		var local_services = new Base.JList(_services.Keys);

		rcx.Continue("Registered", new Base.JDictionary
		{
			{"core_id", _state.BrokerId.ToString()},
			{"display_name", _state.Settings.MachineName},
			{"display_version", Debug.Version.DisplayValue},
			{"http_port", _state.Server.HttpPort},
			{"extension_host", eh},
			{"provided_services", new Base.JList(local_services.Intersect(required_services.Concat(optional_services)))}
		});
	}

	/// <summary>
	/// Both ids match only an exact required-service set: the count check plus the Contains checks
	/// make any extra, missing or different service, e.g. a third required service on the first id,
	/// return false.
	/// </summary>
	public static bool IsWebDisplayZone(string extension_id, IList<string> required_services)
	{
		var is_legacy_web_display_zone =
			extension_id == "com.roonlabs.display_zone" &&
			required_services.Count == 2 &&
			required_services.Contains("com.roonlabs.transport:2") &&
			required_services.Contains("com.roonlabs.image:1");
		var is_web_display_zone =
			extension_id == "com.roonlabs.display_zone_2" &&
			required_services.Count == 5 &&
			required_services.Contains("com.roonlabs.transport:3") &&
			required_services.Contains("com.roonlabs.image:1") &&
			required_services.Contains("com.roonlabs.browse:2") &&
			required_services.Contains("com.roonlabs.profiles:1") &&
			required_services.Contains("com.roonlabs.analytics:1");
		return is_legacy_web_display_zone || is_web_display_zone;
	}

	/// <summary>
	/// Builds an Extension for the client and picks one outcome: incompatible when a required
	/// service has no local provider, restored when a saved authorization matches, auto-enabled, or
	/// left awaiting authorization.
	/// </summary>
	void req_register(ApiRequestContext rcx, Base.JDictionary request)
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

		// Required services with no local provider; a non-empty list makes the registration
		// NotCompatible even when a saved token matches.
		var unauthorized_services = required_services.Except(_services.Keys).ToList();

		// Any connected extension whose authorization has this token is disconnected, so a token
		// maps to at most one live client; iterating a ToList copy keeps the loop valid if
		// disposing edits the map.
		foreach (var r in _client_to_extension.ToList())
		{
			var o = r.Value;
			if (o.Authorization != null && o.Authorization.Token == token)
			{
				Base.Log.WriteWarning("[roonapi/registry] booting client with duplicate token {0}", token);
				r.Key.Dispose();
			}
		}

		Authorization auth = null;
		// A saved authorization is reused only when both extension id and token match; its details
		// are refreshed and saved at once, and if several match the last one wins.
		if (token != null)
		{
			foreach (var a in _authorizations)
			{
				if (a.ExtensionId == extension_id && a.Token == token)
				{
					a.Update(display_name, display_version, publisher, email, website, DateTime.UtcNow, rcx.Client.IPAddress);
					auth = a;
					_SaveAuthorizations();
				}
			}
		}

		var is_web_display_zone = IsWebDisplayZone(extension_id, required_services);
		if (is_web_display_zone)
		{
			// The display_zone entitlement is what consumer filters in OnRegistered see for this
			// client.
			rcx.Client.Entitlements = new[] { "display_zone" };
		}

		var extension = new Extension(this, rcx.Client, extension_id, display_name, display_version, publisher, email, website, unauthorized_services, required_services, optional_services, provided_services, is_web_display_zone, auth, rcx);
		// The extension is stored before an outcome is chosen, so Enable's membership check passes
		// and incompatible or unauthorized clients stay tracked until they disconnect.
		_client_to_extension[rcx.Client] = extension;
		rcx.Client.Extension = extension;
		var registeredClient = rcx.Client;
		if (is_web_display_zone)
		{
			AnalyticsContextManager.Instance?.OpenAppContext(registeredClient, AnalyticsSurface.App);
		}
		// If this extension still owns its authorization, the link is cleared and its
		// extension_id:token id handed to the device map; the authorization stays saved for the
		// next register with the same token.
		rcx.Client.Disconnected += () =>
		{
			Base.Log.WriteTrace("[roonapi/registry] removing {0} => {1}", rcx.Client, extension);
			if (is_web_display_zone)
			{
				AnalyticsContextManager.Instance?.CloseAppContext(registeredClient, "disconnect");
			}
			_client_to_extension.Remove(rcx.Client);
			if (extension.Authorization != null && extension.Authorization.Extension == extension)
			{
				extension.Authorization.SetExtension(null);
				Zalsabex.DeviceMap.Instance.ChangeNeighborhood(null, null, null, null, extension_id + ":" + extension.Authorization.Token);
			}
			_UpdateClientLists();
		};

		if (provided_services.Contains("com.roonlabs.ping:1"))
		{
			// Web display zones read their keepalive from a bits setting, defaulting to 20; every
			// other extension uses 5.
			var keepaliveSeconds = is_web_display_zone ? Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.roonapi.display_keepalive_seconds").GetInt(20) : 5;
			rcx.Client.BeginPings(keepaliveSeconds);
		}

		// Branches are tried in order, so incompatibility beats a matching token and a token match
		// beats auto-enable.
		if (unauthorized_services.Count > 0)
		{
			Base.Log.WriteTrace("[roonapi/registry] {0} is incompatible", extension_id);
			rcx.Complete("NotCompatible", new Base.JDictionary
			{ 
				{ "required_services_missing", new Base.JList(unauthorized_services) }  
			});
		}
		else if (auth != null && extension.UnauthorizedServices.Count == 0)
		{
			// Restoring reuses the saved authorization and token instead of minting a new one
			// through Enable.
			Base.Log.WriteTrace("[roonapi/registry] {0} was re-enabled based on token", extension);
			extension.SetAuthorization(auth);
			auth.SetExtension(extension);
			OnRegistered(extension, token);
			AddToNeighborhood(extension);
		}
		else if (extension.IsAutoAuth || is_web_display_zone)
		{
			// Auto-auth authorizations are saved but hidden from the shared list and ignored by
			// Disable and Remove.
			Base.Log.WriteTrace("[roonapi/registry] auto-enabled {0}", extension);
			Enable(extension, true);
		}
		else if (extension_id == "com.pelvilio.stream_zalsabex_connect" &&
			required_services.Count == 2 &&
			required_services.Contains("com.roonlabs.transport:2") &&
			required_services.Contains("com.roonlabs.audioinput:1"))
		{
			// This extension id with exactly these two required services is also enabled as
			// auto-auth.
			Enable(extension, true);
		}
		else
		{
			Base.Log.WriteTrace("[roonapi/registry] {0} is awaiting authorization", extension);
			// Without the command-line switch the extension stays registered with no reply until
			// Enable is called; the switch creates a normal, removable authorization.
			if (CommandLine.Get("authextensions") != null)
			{
				Base.Log.WriteTrace("[roonapi/registry] auto-enabled {0} because of -authextensions argument", extension);
				Enable(extension, false);
			}
		}

		if (extension_id == "com.roonlabs.display_zone" && provided_services.Contains("com.roonlabs.settings:1"))
		{
			// Settings are read once when the subscription succeeds and again on each change, both
			// routed to OnSettingsChanged.
			var settings_service = new ExtensionSettings(extension, "com.roonlabs.settings:1");
			settings_service.Subscribe(result =>
				{
					if (result.IsSuccess)
						OnSettingsChanged(settings_service);
				}
			);
			settings_service.Changed += settings =>
			{
				OnSettingsChanged(settings);
			};
		}

		// Runs for every outcome, so awaiting and incompatible extensions also appear in the
		// shared list unless hidden.
		_UpdateClientLists();
	}

	/// <summary>
	/// Reads tv_device.raat_device_id from the settings and enables each matching audio device
	/// once; a missing object or key yields null and nothing happens, and any error is logged and
	/// ignored.
	/// </summary>
	void OnSettingsChanged(Zalsabex.Broker.Api.ZalsabexApiSettings settings)
	{
		try
		{
			var raatDeviceId = settings.SettingsJson?.GetObject("tv_device")?.GetString("raat_device_id");
			if (raatDeviceId != null)
			{
				_state.Transport.RaatAudioDevices.Where(device => device?.RaatUniqueId == raatDeviceId).ToList().ForEach(device =>
				{
					if (device is Transport.RaatAudioDevice raatDevice)
						raatDevice.EnableOnce(dont_care => { });
				});
			}
		}
		catch (Exception ex)
		{
			Base.Log.WriteWarning("[roonapi/registry] unable to decode settings: {0}", ex.Message);
		}
	}

	/// <summary>
	/// Replies with the token the client must present next time, then hands each consumer whose
	/// filter accepts the client's entitlements the first provided service it wants, in the
	/// extension's order: a consumer watching X and Y, for an extension providing Y then X, gets Y.
	/// </summary>
	void OnRegistered(Extension ext, string token)
	{
		var eh = ext.RegisterCx.Client.IPAddress.Contains(":") ? "[" + ext.RegisterCx.Client.IPAddress + "]" : ext.RegisterCx.Client.IPAddress;
		var local_services = new Base.JList(_services.Keys);

		ext.RegisterCx.Continue("Registered", new Base.JDictionary
		{
			{"core_id", _state.BrokerId.ToString()},
			{"display_name", _state.Settings.MachineName},
			{"display_version", Debug.Version.DisplayValue},
			{"token", token},
			{"provided_services", new Base.JList(local_services.Intersect(ext.RequiredServices.Concat(ext.OptionalServices)))},
			{"http_port", _state.Server.HttpPort},
			{"extension_host", eh}
		});

		// Notify consumers
		foreach (var consumer in _service_consumers)
		{
			if (consumer.CheckEntitlements == null || consumer.CheckEntitlements(ext.RegisterCx.Client.Entitlements))
			{
				var id = ext.ProvidedServices.Where(x=>consumer.ServiceIds.Contains(x)).FirstOrDefault();
				if (id != null) consumer.Handler(ext, id);
			}
		}

		// Runs last, after every consumer has been handed the extension.
		ext.NotifyRegistered();
	}

	/// <summary>
	/// Publishes the extension to the device map under extension_id:token, the same id the
	/// disconnect handler hands back.
	/// </summary>
	void AddToNeighborhood(Extension extension)
	{
		var nb = DeviceMap.Instance;
		var id = new DeviceMap.Device
		{
			Type = "extension",
			Id = extension.ExtensionId + ":" + extension.Token,
			Information = new Base.JDictionary
			{
				{ "display_name", extension.DisplayName },
				{ "display_version", extension.DisplayVersion },
				{ "publisher", extension.Publisher },
				{ "email", extension.Email },
				{ "website", extension.Website },
				{ "required_services", new Base.JList(extension.RequiredServices) },
				{ "optional_services", new Base.JList(extension.OptionalServices) },
				{ "provided_services", new Base.JList(extension.ProvidedServices) },
				{ "ips", new Base.JList { extension.Client.IPAddress } }
			}
		};

		nb.ChangeNeighborhood(null, null, null, id, null);
	}

	/// <summary>
	/// Disabling means removing the authorization; auto-auth extensions are left as they are.
	/// </summary>
	internal void Disable(Extension ext)
	{
		if (ext.IsAutoAuth) return;
		if (ext.Authorization != null)
			Remove(ext.Authorization);
	}

	/// <summary>
	/// Ignores unknown or auto-auth authorizations; otherwise drops and saves it, then disconnects
	/// every client still using it, so its token no longer restores access.
	/// </summary>
	internal void Remove(Authorization auth)
	{
		if (!_authorizations.Contains(auth)) return;
		if (auth.IsAutoAuth) return;
		auth.SetExtension(null);

		_authorizations.Remove(auth);
		_SaveAuthorizations();

		foreach (var r in _client_to_extension.Values.ToList())
		{
			if (r.Authorization == auth)
			{
				r.SetAuthorization(null);
				r.Client.Dispose();
			}
		}
		_UpdateClientLists();
	}

	internal void Enable(Extension ext, bool is_auto_auth = false)
	{
		if (ext.IsEnabled) return;
		if (!_client_to_extension.ContainsValue(ext)) return;
		// A fresh random token is minted, granting the required plus optional services; the checks
		// above return early for an already enabled extension or one no longer registered.
		var auth = new Authorization(this, ext.ExtensionId, Guid.NewGuid().ToString(), ext.DisplayName, ext.DisplayVersion, ext.Publisher, ext.Email, ext.Website, DateTime.UtcNow, ext.IPAddress, ext.RequiredServices.Concat(ext.OptionalServices).ToList(), is_auto_auth);
		_authorizations.Add(auth);
		_SaveAuthorizations();
		ext.SetAuthorization(auth);
		auth.SetExtension(ext);
		OnRegistered(ext, auth.Token);
		AddToNeighborhood(ext);
		_UpdateClientLists();
	}
}
}
