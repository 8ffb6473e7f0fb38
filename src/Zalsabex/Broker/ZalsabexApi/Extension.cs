/*
 * Tracks one connected extension's live registration: its identity, its service lists, its
 * authorization, its pairing and its reported status. The constructor fixes up the website,
 * records which of three known services the extension provides, and then derives the state flags
 * through _Update. _Update recomputes unauthorized services, needs-authorization, needs-pairing,
 * incompatibility and enabled, then raises Changed. It runs from the constructor, from
 * SetAuthorization, from a successful Pair and from each status or pairing subscription update.
 * NotifyRegistered opens those subscriptions. Pair, Authorize, Deauthorize and GetSettings run
 * through Post and hand their results back through the client context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Concurrency;
using System;
using Zalsabex.JSONExtensions;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.ZalsabexApi;

public class Extension : SharedObject<Extension,ZalsabexApiThread>, ZalsabexApiExtension {
   
   
   /// <summary>
   /// A shallow copy, so service lists, the client and the authorization are shared with the
   /// original.
   /// </summary>
   override protected Extension Copy() { return (Extension) MemberwiseClone(); }

   readonly ApiClient _client;
   readonly ApiRequestContext _register_cx;
   readonly Registry _registry;

   string _extension_id;
   string _display_name;
   string _display_version;
   string _publisher;
   string _email;
   string _website;
   Authorization _auth;
   DataList<string> _missing_services;
   DataList<string> _required_services;
   DataList<string> _optional_services;
   DataList<string> _provided_services;
   DataList<string> _unauthorized_services;

   string _settings_service;
   string _status_service;
   string _status_message;
   bool _status_is_error;
   Guid? _paired_core_id;
   string _pairing_service;

   bool _is_hidden;
   bool _isenabled;
   bool _needs_pairing;
   bool _needs_authorization;
   bool _isincompatible;

   public Extension( Registry registry, ApiClient client, string extension_id, string display_name, string display_version, string publisher, string email, string website, IList<string> missing_services, IList<string> required_services, IList<string> optional_services, IList<string> provided_services, bool is_hidden, Authorization auth, ApiRequestContext register_cx ) {
      _registry = registry;
      _client = client;
      _extension_id = extension_id;
      _display_name = display_name;
      _display_version = display_version;
      _publisher = publisher;
      _email = email;
      _website = website;
      _auth = auth;
      _missing_services = missing_services.ToDataList();
      _required_services = required_services.ToDataList();
      _optional_services = optional_services.ToDataList();
      _provided_services = provided_services.ToDataList();
      _register_cx = register_cx;
      _is_hidden = is_hidden;

      if (_website != null && !_website.StartsWith( "http", StringComparison.OrdinalIgnoreCase )) {
         _website = "http://" + _website;
      }
      
      // Each service field stays null unless the extension lists that exact service name;
      // SupportsSettings, Pair, GetSettings and NotifyRegistered test these fields for null.
      if (_provided_services.Contains( "com.roonlabs.settings:1" )) {
         _settings_service = "com.roonlabs.settings:1";
      }

      if (_provided_services.Contains( "com.roonlabs.pairing:1" )) {
         _pairing_service = "com.roonlabs.pairing:1";
      }

      if (_provided_services.Contains( "com.roonlabs.status:1" )) {
         _status_service = "com.roonlabs.status:1";
      }

      _Update();   
   }

   public override string ToString() {
      return $"[{ _extension_id }, { _display_name } v{_display_version} by { _publisher } <{ _email }>]";
   }

   /// <summary>
   /// There is no sameness check, so every call recomputes the flags and raises Changed.
   /// </summary>
   internal void SetAuthorization( Authorization auth ) {
      _auth = auth;
      _Update();
   }

   /// <summary>
   /// Example: required [a,b], optional [b,c] and granted [a] give unauthorized [b,c]; with no
   /// authorization the result is [a,b,c].
   /// </summary>
   void _Update() {
      WriteBarrier( false );

      if (_auth == null) {
         _unauthorized_services = _required_services.Concat( _optional_services ).Distinct().ToDataList();
      } else {
         _unauthorized_services = _required_services.Concat( _optional_services ).Except( _auth.Services ).Distinct().ToDataList();
      }

      _needs_authorization = _unauthorized_services.Count > 0;
      // Pairing is needed only when the extension provides the pairing service and its reported
      // core differs from the broker id; before any pairing report arrives, the stored id is null.
      _needs_pairing = _pairing_service != null && _paired_core_id != _registry._state.BrokerId;
      _isincompatible = _missing_services.Count > 0;
     
      // Enabled needs all four conditions at once: no missing services, an authorization, nothing
      // left unauthorized and no pairing outstanding.
      _isenabled = !_isincompatible && _auth != null && !_needs_authorization && !_needs_pairing;
      OnChanged();
   }

   /// <summary>
   /// Computed live from the requested service lists, so an extension that asks for no services
   /// counts as auto-auth.
   /// </summary>
   public bool IsAutoAuth {
      get {
         return _required_services.Count == 0 && _optional_services.Count == 0;
      }
   }

   /// <summary>
   /// NeedsPairing is false when there is no pairing service, so such extensions get NotSupported.
   /// On "Success" the paired id is set to the broker id and the flags are recomputed before the
   /// callback, so the caller sees the new state; any other reply name becomes the failure status.
   /// </summary>
   public void Pair( Base.ResultCallback cb_result ) {
      Post( (ClientContext clientcx) => {
         if (!NeedsPairing) {
            clientcx.Post( () => cb_result( Base.Status.NotSupported ) );
            return;
         }
         
         _client.SendRequest( _pairing_service, "pair", (name,response,isfinal) => {
            if (name == "Success") {
               _paired_core_id = _registry._state.BrokerId;
               _Update();
               clientcx.Post( () => cb_result( Base.Status.Success ) );
            } else {
               clientcx.Post( () => cb_result( new Base.Status( name ) ) );
            }
         } );
      } );
   }

   /// <summary>
   /// Hands enabling to the registry with false as its second argument and reports Success without
   /// waiting for another result.
   /// </summary>
   public void Authorize( Base.ResultCallback cb_result ) {
      Post( (ClientContext clientcx) => {
         _registry.Enable( this, false );
         clientcx.Post( () => cb_result( Base.Status.Success ) );
      } );
   }

   public void Deauthorize( Base.ResultCallback cb_result ) {
      Post( (ClientContext clientcx) => {
         _registry.Disable( this );
         clientcx.Post( () => cb_result( Base.Status.Success ) );
      } );
   }

   /// <summary>
   /// Each subscription gets a new key. Only "Subscribed" and "Changed" replies update state, and
   /// each reply recomputes the flags through _Update.
   /// </summary>
   internal void NotifyRegistered() {
      if (_status_service != null) {
         _client.SendRequest( _status_service, "subscribe_status", new Base.JDictionary { { "subscription_key",ApiUtils.GenerateSubscriptionKey() } }, (name,response,isfinal) => {
            if (name == "Subscribed" || name == "Changed") {
               WriteBarrier( false );
               ApiUtils.RequireJsonObject( response );
               _status_message = response.GetOptString( "message" );
               // A missing is_error is treated as false.
               _status_is_error = response.GetOptBool( "is_error" ) != null ? response.GetOptBool( "is_error")!.Value : false;
               _Update();
            }
         } );
      }
        
      if (_pairing_service != null) {
         _client.SendRequest( _pairing_service, "subscribe_pairing", new Base.JDictionary { { "subscription_key", ApiUtils.GenerateSubscriptionKey() } }, (name,response,isfinal) => {
            if (name == "Subscribed" || name == "Changed") {
               WriteBarrier( false );
               ApiUtils.RequireJsonObject( response );
               var paired_core_id = response.GetOptString( "paired_core_id" );
               // A missing paired_core_id means the extension is unpaired; Guid.Parse throws on
               // text that is not a GUID.
               _paired_core_id = paired_core_id == null ? null : Guid.Parse( paired_core_id );
               _Update();
            }
         } );
      }
   }

   public bool NeedsAuthorization { get { return Read( (Extension self) => self._needs_authorization ); } }
   public bool NeedsPairing { get { return Read( (Extension self) => self._needs_pairing ); } }
   public bool IsEnabled { get { return Read( (Extension self) => self._isenabled ); } }
   public bool IsIncompatible { get { return Read( (Extension self) => self._isincompatible ); } }
  
   public string ExtensionId { get { return Read( (Extension self) => self._extension_id ); } }
   /// <summary>
   /// Null while no authorization is attached.
   /// </summary>
   public string Token { get { return Read( (Extension self) => self._auth == null ? null : self._auth.Token ); } }
   public string DisplayName { get { return Read( (Extension self) => self._display_name ); } }
   public string DisplayVersion { get { return Read( (Extension self) => self._display_version ); } }
   public string Publisher { get { return Read( (Extension self) => self._publisher ); } }
   public string Email { get { return Read( (Extension self) => self._email ); } }
   public string Website { get { return Read( (Extension self) => self._website ); } }
   /// <summary>
   /// Taken from the client on each read rather than stored.
   /// </summary>
   public string IPAddress { get { return Read( (Extension self) => self._client.IPAddress ); } }
   public DataList<string> MissingServices { get { return Read( (Extension self) => self._missing_services ); } }
   public DataList<string> RequiredServices { get { return Read( (Extension self) => self._required_services ); } }
   public DataList<string> OptionalServices { get { return Read( (Extension self) => self._optional_services ); } }
   public DataList<string> ProvidedServices { get { return Read( (Extension self) => self._provided_services ); } }
   public DataList<string> UnauthorizedServices { get { return Read( (Extension self) => self._unauthorized_services ); } }
   public bool IsHidden { get { return Read( (Extension self) => self._is_hidden ); } }
  
   /// <summary>
   /// These internal accessors return fields directly without going through Read.
   /// </summary>
   internal Authorization Authorization { get { return _auth; } }
   internal ApiClient Client { get { return _client; } }
   internal ApiRequestContext RegisterCx { get { return _register_cx; } }

   public void NotifyUnregistered() {
      // The null check prevents an exception when nothing is subscribed.
      if (Unregistered != null) Unregistered();
   }

   public event Action Unregistered;
    
   public bool SupportsSettings { get { return Read( (Extension self) => self._settings_service != null ); } }
   /// <summary>
   /// Each call creates a new ExtensionSettings and subscribes it. On success the callback receives
   /// that settings object; on failure it gets a Result that wraps the failed status.
   /// </summary>
   public void GetSettings( Base.ResultCallback<ZalsabexApiSettings> cb_result ) {
      Post( (ClientContext clientcx) => {
         if (_settings_service == null) {
            clientcx.Post( () => cb_result( Base.Status.NotSupported ) );
            return;
         }
         
         var settings = new ExtensionSettings( this, _settings_service );         
         settings.Subscribe( (result) => {
            if (result.IsSuccess) {
               clientcx.Post( () => cb_result( settings ) );
            } else {
               clientcx.Post( () => cb_result( new Base.Result<ZalsabexApiSettings>( result ) ) );
            }
         } );
      } );
   }

   public string StatusMessage { get { return Read( (Extension self) => self._status_message ); } }
   public bool StatusIsError { get { return Read( (Extension self) => self._status_is_error ); } }

   /// <summary>
   /// One static Event shared by all Extension instances; handlers get the instance that fired.
   /// </summary>
   static Event<Action<ZalsabexApiExtension>> ChangedEvent = new Event<Action<ZalsabexApiExtension>>();
   public void OnChanged() {
      FireEvent( ChangedEvent, (h) => h( this ) );
   }

   public event Action<ZalsabexApiExtension> Changed {
      add    { AddHandler   ( ChangedEvent, value ); }
      remove { RemoveHandler( ChangedEvent, value ); }
   }
}
