/*
 * Holds one extension's stored grant: its identity, access token, granted services, auto-auth flag
 * and last connection details. It is built either from a JSON dictionary or from explicit values,
 * and ToJson writes the same keys the dictionary constructor reads, so a saved record can be
 * loaded again. Every change runs WriteBarrier, then assigns fields, then calls OnChanged to raise
 * Changed. Property reads go through Read with a lambda on the instance. Deauthorize posts work
 * that drops the record from the registry and then reports success on the caller's client context.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zalsabex.Concurrency;
using System;
using Zalsabex.JSONExtensions;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.ZalsabexApi {

public sealed class Authorization : SharedObject<Authorization,ZalsabexApiThread>, ZalsabexApiAuthorization {

   Registry _registry;
   string _extension_id;
   string _token;
   string _display_name;
   string _display_version;
   string _publisher;
   string _email;
   string _website;
   DateTime _last_connected;
   string _last_ip_address;
   Extension _extension;
   DataList<string> _services;
   bool _is_auto_auth;

   public Authorization( Registry registry, Base.JDictionary jd ) {
      _registry = registry;
      _extension_id = jd.GetString( "extension_id" );
      _token = jd.GetString( "token" );
      _display_name = jd.GetString( "display_name" );
      _display_version = jd.GetString( "display_version" );
      _publisher = jd.GetString( "publisher" );
      _email = jd.GetString( "email" );
      // Website and last IP address are read with the optional getters, so they may be null; the
      // other text fields use the plain getters.
      _website = jd.GetOptString( "website" );
      _last_connected = jd.GetDateTime( "last_connected" );
      _last_ip_address = jd.GetOptString( "last_ip_address" );
      _services = jd.GetStringList( "services" ).ToDataList();
      // A missing key makes GetOptBool return null, which is turned into false; only an explicit
      // true makes the grant auto-authorized.
      _is_auto_auth = jd.GetOptBool( "is_auto_auth" ) != null ? jd.GetOptBool( "is_auto_auth" )!.Value : false;
   }

   public Authorization( Registry registry, string extension_id, string token, string display_name, string display_version, string publisher, string email, string website, DateTime last_connected, string last_ip_address, IList<string> services, bool is_auto_auth ) {
      _registry = registry;
      _extension_id = extension_id;
      _token = token;
      _display_name = display_name;
      _display_version = display_version;
      _publisher = publisher;
      _email = email;
      _website = website;
      _last_connected = last_connected;
      _last_ip_address = last_ip_address;
      _services = services.ToDataList();
      _is_auto_auth = is_auto_auth;
   }

   /// <summary>
   /// The link to the live Extension is set on its own, separate from the stored fields; null
   /// clears it.
   /// </summary>
   internal void SetExtension( Extension ext ) {
      // Skips the write barrier and the Changed event when the same object, or null over null, is
      // set again.
      if (ReferenceEquals( ext, _extension )) return;
      WriteBarrier( false );
      _extension = ext;
      OnChanged();
   }

   /// <summary>
   /// Refreshes only descriptive and last-connection fields. The extension id, token, granted
   /// services and auto-auth flag keep their values.
   /// </summary>
   public void Update( string display_name, string display_version, string publisher, string email, string website, DateTime last_connected, string last_ip_address ) {
      WriteBarrier( false );
      _display_name = display_name;
      _display_version = display_version;
      _publisher = publisher;
      _email = email;
      _website = website;
      _last_connected = last_connected;
      _last_ip_address = last_ip_address;
      OnChanged();
   }

   /// <summary>
   /// MemberwiseClone makes a shallow copy, so the copy and the original share the same services
   /// list and Extension objects.
   /// </summary>
   override protected Authorization Copy() { return (Authorization) MemberwiseClone(); }
   
   public string ExtensionId { get { return Read( (Authorization self) => self._extension_id ); } }
   public string Token { get { return Read( (Authorization self) => self._token ); } }
   public string DisplayName { get { return Read( (Authorization self) => self._display_name ); } }
   public string DisplayVersion { get { return Read( (Authorization self) => self._display_version ); } }
   public string Publisher { get { return Read( (Authorization self) => self._publisher ); } }
   public string Email { get { return Read( (Authorization self) => self._email ); } }
   public string Website { get { return Read( (Authorization self) => self._website ); } }
   public DateTime LastConnected { get { return Read( (Authorization self) => self._last_connected ); } }
   public string LastIPAddress { get { return Read( (Authorization self) => self._last_ip_address ); } }
   public ZalsabexApiExtension Extension { get { return Read( (Authorization self) => (ZalsabexApiExtension) self._extension ); } }
   public DataList<string> Services { get { return Read( (Authorization self) => self._services ); } }
   public bool IsAutoAuth { get { return Read( (Authorization self) => self._is_auto_auth ); } }

   public Base.JDictionary ToJson() {
      var jd = new Base.JDictionary();
      jd.Add( "extension_id",  ExtensionId );
      jd.Add( "token", Token );
      jd.Add( "display_name", DisplayName );
      jd.Add( "display_version", DisplayVersion );
      jd.Add( "publisher", Publisher );
      jd.Add( "email", Email );
      jd.Add( "website", Website );
      // The "o" format keeps full precision and the DateTime kind, so the value can be read back
      // unchanged.
      jd.Add( "last_connected", LastConnected.ToString( "o" ) ); // ISO 8601
      jd.Add( "last_ip_address", LastIPAddress );
      jd.Add( "services", new Base.JList( _services ) ); // unmodified services
      jd.Add( "is_auto_auth", _is_auto_auth );
      return jd;
   }

   /// <summary>
   /// The result is always Success; the registry removal runs inside the posted work before the
   /// callback is queued on the client context.
   /// </summary>
   public void Deauthorize( Base.ResultCallback cb_result ) {
      Post( (ClientContext clientcx) => {
         _registry.Remove( this );
         clientcx.Post( () => cb_result( Base.Status.Success ) );
      } );
   }

   /// <summary>
   /// Static, so one Event object serves every Authorization; each handler gets the instance that
   /// fired.
   /// </summary>
   static Event<Action<ZalsabexApiAuthorization>> ChangedEvent = new Event<Action<ZalsabexApiAuthorization>>();
   public void OnChanged() {
      FireEvent( ChangedEvent, (h) => h( this ) );
   }

   public event Action<ZalsabexApiAuthorization> Changed {
      add    { AddHandler   ( ChangedEvent, value ); }
      remove { RemoveHandler( ChangedEvent, value ); }
   }   
}


} /// Zalsabex.Broker.ZalsabexApi
