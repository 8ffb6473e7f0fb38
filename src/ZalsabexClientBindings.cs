/*
 * Exposes several broker API types to a Zendazo runtime Binding through one static adapter class
 * per type, with the target always passed in as a plain Object. Property getters cast that object
 * to its concrete type and read a value, either from a property or through a static helper in
 * Zalsabex.Client. They hand the value to Binding.MakeDynamic to get a runtime Value. Method
 * entries return MethodBase arrays found by reflection, for the runtime to invoke later. The
 * subscribe and unsubscribe pairs attach and detach Binding.Handler1 on each type's Changed event,
 * and should be called in matching numbers for the same binding and object.
 */
using System;

using Zendazo;
using Zendazo.Runtime;

/// <summary>
/// Adapter for Zalsabex.Broker.Api.KKBox. Two getters go through static helpers on
/// Zalsabex.Client.BROKERKKBox and the rest read properties directly. Most method entries are
/// static helpers on that same class, which take the KKBox instance first and report back through
/// Action callbacks. The last three are parameterless instance methods of KKBox itself.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_KKBox {
  /// <summary>
  /// The value comes from the static helper BROKERKKBox.property_get_has_error, not a KKBox
  /// property, so the cast instance is passed as its argument. An object of any other type throws
  /// InvalidCastException at the cast.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_has_error(Binding binding, Object o) {
    return binding.MakeDynamic(Zalsabex.Client.BROKERKKBox.property_get_has_error((Zalsabex.Broker.Api.KKBox)o));
  }
  /// <summary>
  /// Like has_error, this value comes from a BROKERKKBox static helper that receives the cast
  /// instance as its argument.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_is_logged_in(Binding binding, Object o) {
    return binding.MakeDynamic(Zalsabex.Client.BROKERKKBox.property_get_is_logged_in((Zalsabex.Broker.Api.KKBox)o));
  }
  /// <summary>
  /// Reads Username directly. As in every direct getter here, a null o passes the cast and then
  /// throws NullReferenceException on the member access.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_username(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.KKBox)o).Username);
  }
  public static Zendazo.Runtime.Value property_get_supports_desired_stream_format(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.KKBox)o).SupportsDesiredStreamFormat);
  }
  public static Zendazo.Runtime.Value property_get_login_status(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.KKBox)o).LoginStatus);
  }
  /// <summary>
  /// Reads DesiredStreamFormat at call time. method_set_desired_stream_format below is looked up
  /// with a KKBoxStreamFormat parameter, so the two refer to the same format type only if this
  /// property has that type.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_desired_stream_format(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.KKBox)o).DesiredStreamFormat);
  }
  public static Zendazo.Runtime.Value property_get_available_desired_stream_format(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.KKBox)o).AvailableDesiredStreamFormat);
  }
  /// <summary>
  /// Finds one static method by name among public and non-public members, matching the parameter
  /// list exactly: the KKBox instance, two ints, and a callback taking a string and a PartialList
  /// of Playlist. GetMethod returns null when nothing has that exact signature, so the one-element
  /// array would then hold null rather than being empty.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get_radio_categories() {
    return new System.Reflection.MethodBase[] { typeof(global::Zalsabex.Client.BROKERKKBox).GetMethod("method_get_radio_categories", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Broker.Api.KKBox), typeof(int), typeof(int), typeof(Action<string, Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>) }, null) };
  }
  /// <summary>
  /// Same four-parameter shape as method_get_radio_categories, and only the looked-up name differs.
  /// Any change to the helper's signature in BROKERKKBox must be mirrored in this Type array, or
  /// the lookup yields null.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get_recommended_seeds() {
    return new System.Reflection.MethodBase[] { typeof(global::Zalsabex.Client.BROKERKKBox).GetMethod("method_get_recommended_seeds", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Broker.Api.KKBox), typeof(int), typeof(int), typeof(Action<string, Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>) }, null) };
  }
  public static System.Reflection.MethodBase[] method_get_mood_playlists() {
    return new System.Reflection.MethodBase[] { typeof(global::Zalsabex.Client.BROKERKKBox).GetMethod("method_get_mood_playlists", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Broker.Api.KKBox), typeof(int), typeof(int), typeof(Action<string, Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>) }, null) };
  }
  public static System.Reflection.MethodBase[] method_get_genre_playlists() {
    return new System.Reflection.MethodBase[] { typeof(global::Zalsabex.Client.BROKERKKBox).GetMethod("method_get_genre_playlists", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Broker.Api.KKBox), typeof(int), typeof(int), typeof(Action<string, Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>) }, null) };
  }
  public static System.Reflection.MethodBase[] method_get_featured_playlists() {
    return new System.Reflection.MethodBase[] { typeof(global::Zalsabex.Client.BROKERKKBox).GetMethod("method_get_featured_playlists", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Broker.Api.KKBox), typeof(int), typeof(int), typeof(Action<string, Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>) }, null) };
  }
  public static System.Reflection.MethodBase[] method_get_session_playlists() {
    return new System.Reflection.MethodBase[] { typeof(global::Zalsabex.Client.BROKERKKBox).GetMethod("method_get_session_playlists", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Broker.Api.KKBox), typeof(int), typeof(int), typeof(Action<string, Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>) }, null) };
  }
  public static System.Reflection.MethodBase[] method_get_new_hits_playlists() {
    return new System.Reflection.MethodBase[] { typeof(global::Zalsabex.Client.BROKERKKBox).GetMethod("method_get_new_hits_playlists", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Broker.Api.KKBox), typeof(int), typeof(int), typeof(Action<string, Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>) }, null) };
  }
  public static System.Reflection.MethodBase[] method_get_favorite_playlists() {
    return new System.Reflection.MethodBase[] { typeof(global::Zalsabex.Client.BROKERKKBox).GetMethod("method_get_favorite_playlists", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Broker.Api.KKBox), typeof(int), typeof(int), typeof(Action<string, Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>) }, null) };
  }
  /// <summary>
  /// Same lookup as the playlist entries, but the callback carries a PartialList of AlbumLite. That
  /// element type is part of the exact signature match, so a Playlist-typed callback would not
  /// match.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get_favorite_albums() {
    return new System.Reflection.MethodBase[] { typeof(global::Zalsabex.Client.BROKERKKBox).GetMethod("method_get_favorite_albums", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Broker.Api.KKBox), typeof(int), typeof(int), typeof(Action<string, Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>) }, null) };
  }
  /// <summary>
  /// As for favorite albums, except that the callback's PartialList holds TrackLite.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get_favorite_tracks() {
    return new System.Reflection.MethodBase[] { typeof(global::Zalsabex.Client.BROKERKKBox).GetMethod("method_get_favorite_tracks", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Broker.Api.KKBox), typeof(int), typeof(int), typeof(Action<string, Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>>) }, null) };
  }
  /// <summary>
  /// Looks up a helper that takes the instance, a bool and a callback with one string. The bool is
  /// the only value argument.
  /// </summary>
  public static System.Reflection.MethodBase[] method_set_disabled() {
    return new System.Reflection.MethodBase[] { typeof(global::Zalsabex.Client.BROKERKKBox).GetMethod("method_set_disabled", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Broker.Api.KKBox), typeof(bool), typeof(Action<string>) }, null) };
  }
  /// <summary>
  /// The value argument here is a KKBoxStreamFormat, between the instance and the single-string
  /// callback.
  /// </summary>
  public static System.Reflection.MethodBase[] method_set_desired_stream_format() {
    return new System.Reflection.MethodBase[] { typeof(global::Zalsabex.Client.BROKERKKBox).GetMethod("method_set_desired_stream_format", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Broker.Api.KKBox), typeof(Zalsabex.Broker.Api.KKBoxStreamFormat), typeof(Action<string>) }, null) };
  }
  /// <summary>
  /// Takes only the instance and one single-string callback, so its Type array has two entries.
  /// </summary>
  public static System.Reflection.MethodBase[] method_retry_oauth() {
    return new System.Reflection.MethodBase[] { typeof(global::Zalsabex.Client.BROKERKKBox).GetMethod("method_retry_oauth", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Broker.Api.KKBox), typeof(Action<string>) }, null) };
  }
  /// <summary>
  /// The only KKBox helper with two callbacks: an Action&lt;string, string&gt; followed by an
  /// Action&lt;string&gt;. GetMethod matches them in that order after the instance and a string.
  /// </summary>
  public static System.Reflection.MethodBase[] method_start_oauth() {
    return new System.Reflection.MethodBase[] { typeof(global::Zalsabex.Client.BROKERKKBox).GetMethod("method_start_oauth", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Broker.Api.KKBox), typeof(string), typeof(Action<string, string>), typeof(Action<string>) }, null) };
  }
  
  /// <summary>
  /// Unlike the entries above, this looks up an instance method on KKBox itself, with the Instance
  /// flag and an empty Type array. Only a parameterless SyncPlaylists matches, and the caller must
  /// supply the KKBox object as the invocation target.
  /// </summary>
  public static System.Reflection.MethodBase[] method_sync_playlists() {
    return new System.Reflection.MethodBase[] { typeof(Zalsabex.Broker.Api.KKBox).GetMethod("SyncPlaylists", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {  }, null) };
  }
  /// <summary>
  /// Parameterless instance lookup of SyncLibrary on KKBox, invoked with the KKBox object as its
  /// target.
  /// </summary>
  public static System.Reflection.MethodBase[] method_sync_library() {
    return new System.Reflection.MethodBase[] { typeof(Zalsabex.Broker.Api.KKBox).GetMethod("SyncLibrary", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {  }, null) };
  }
  /// <summary>
  /// Parameterless instance lookup of ClearLogin. It carries no callback, unlike the static helpers
  /// above.
  /// </summary>
  public static System.Reflection.MethodBase[] method_clear_login() {
    return new System.Reflection.MethodBase[] { typeof(Zalsabex.Broker.Api.KKBox).GetMethod("ClearLogin", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {  }, null) };
  }
  
  /// <summary>
  /// Builds an Action&lt;KKBox&gt; bound to this binding and its Handler1(object) method, then adds
  /// it to Changed. A KKBox argument fits the object parameter because delegate creation accepts a
  /// reference-type argument flowing into a less specific parameter. Each call adds one more
  /// handler, so subscribing twice makes Handler1 run twice per change.
  /// </summary>
  public static void subscribe(Binding binding, Object o) {
    ((Zalsabex.Broker.Api.KKBox)o).Changed += (System.Action<Zalsabex.Broker.Api.KKBox>)Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.KKBox>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }
  /// <summary>
  /// Removes a handler by building a fresh delegate with the same target and method. Delegate
  /// equality compares target and method, so it matches the one added by subscribe even though it
  /// is a different delegate object. Passing a different Binding instance leaves the earlier
  /// handler attached.
  /// </summary>
  public static void unsubscribe(Binding binding, Object o) {
    ((Zalsabex.Broker.Api.KKBox)o).Changed -= (System.Action<Zalsabex.Broker.Api.KKBox>)Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.KKBox>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }
}
/// <summary>
/// Adapter for Zalsabex.Broker.Api.Dropbox, with three direct getters and two static helpers on
/// brooexposure_BROKERDropbox. Those helpers take the Dropbox instance first and answer through a
/// single-string callback. It also has two parameterless instance methods of Dropbox itself.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_Dropbox {
  public static Zendazo.Runtime.Value property_get_username(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Dropbox)o).Username);
  }
  public static Zendazo.Runtime.Value property_get_login_status(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Dropbox)o).LoginStatus);
  }
  /// <summary>
  /// Reads Authentication directly. As with the other direct getters, the value is wrapped as-is by
  /// MakeDynamic.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_authentication(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Dropbox)o).Authentication);
  }
  /// <summary>
  /// Looks up a helper taking the Dropbox instance, one string argument and a callback. As with the
  /// other static lookups, a signature mismatch yields an array holding null.
  /// </summary>
  public static System.Reflection.MethodBase[] method_authenticate() {
    return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.brooexposure_BROKERDropbox).GetMethod("method_authenticate", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Broker.Api.Dropbox), typeof(string), typeof(Action<string>) }, null) };
  }
  /// <summary>
  /// Has no value argument between the instance and the callback, so its Type array has only two
  /// entries.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get_authentication_url() {
    return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.brooexposure_BROKERDropbox).GetMethod("method_get_authentication_url", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new Type[] { typeof(Zalsabex.Broker.Api.Dropbox), typeof(Action<string>) }, null) };
  }
  
  /// <summary>
  /// Instance-method lookup on Dropbox itself. The caller supplies the Dropbox object as the target
  /// when invoking it.
  /// </summary>
  public static System.Reflection.MethodBase[] method_retry_authentication() {
    return new System.Reflection.MethodBase[] { typeof(Zalsabex.Broker.Api.Dropbox).GetMethod("RetryAuthentication", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {  }, null) };
  }
  /// <summary>
  /// Parameterless instance lookup of ClearAuthentication. It is invoked on the Dropbox object like
  /// RetryAuthentication.
  /// </summary>
  public static System.Reflection.MethodBase[] method_clear_authentication() {
    return new System.Reflection.MethodBase[] { typeof(Zalsabex.Broker.Api.Dropbox).GetMethod("ClearAuthentication", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {  }, null) };
  }
  
  /// <summary>
  /// Same wiring as the KKBox subscribe, with Action&lt;Dropbox&gt; as the delegate type so it
  /// matches the handler type that Changed accepts.
  /// </summary>
  public static void subscribe(Binding binding, Object o) {
    ((Zalsabex.Broker.Api.Dropbox)o).Changed += (System.Action<Zalsabex.Broker.Api.Dropbox>)Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.Dropbox>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }
  /// <summary>
  /// Rebuilds the same target-and-method delegate so that the removal matches the one subscribe
  /// added.
  /// </summary>
  public static void unsubscribe(Binding binding, Object o) {
    ((Zalsabex.Broker.Api.Dropbox)o).Changed -= (System.Action<Zalsabex.Broker.Api.Dropbox>)Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.Dropbox>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }
}
/// <summary>
/// Adapter for Zalsabex.Broker.Api.ClientData, the only type here with a subscript getter. Count
/// and keyed reads go through static helpers on brooexposure_BROKERBrokerClientData, while Data is
/// read directly.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ClientData {
  /// <summary>
  /// Count comes from a static helper, not a property, so the cast instance is passed to it as an
  /// argument.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_count(Binding binding, Object o) {
    return binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERBrokerClientData.property_get_count((Zalsabex.Broker.Api.ClientData)o));
  }
  public static Zendazo.Runtime.Value property_get_data(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.ClientData)o).Data);
  }
  /// <summary>
  /// Looks up an instance Put with exactly two string parameters. The caller passes the ClientData
  /// object as the target and both strings as arguments.
  /// </summary>
  public static System.Reflection.MethodBase[] method_put() {
    return new System.Reflection.MethodBase[] { typeof(Zalsabex.Broker.Api.ClientData).GetMethod("Put", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(string), typeof(string) }, null) };
  }
  /// <summary>
  /// Delete must take exactly one string to be found by this Type array.
  /// </summary>
  public static System.Reflection.MethodBase[] method_delete() {
    return new System.Reflection.MethodBase[] { typeof(Zalsabex.Broker.Api.ClientData).GetMethod("Delete", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(string) }, null) };
  }
  
  /// <summary>
  /// Converts the runtime key a0 with binding.CoerceValue toward string, casts the result to
  /// string, and passes it with the cast instance to the static subscript helper. The helper's
  /// result is wrapped by MakeDynamic like any getter. A coerced value that is not a string throws
  /// InvalidCastException at the cast, while a null result passes through as a null key.
  /// </summary>
  public static Zendazo.Runtime.Value subscript_get(Binding binding, Object o, Zendazo.Runtime.Value a0) {
    return binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERBrokerClientData.subscript_get((Zalsabex.Broker.Api.ClientData)o, (string)binding.CoerceValue(a0, typeof(string))));
  }
  /// <summary>
  /// Same Handler1 wiring as the other subscribe methods, typed as Action&lt;ClientData&gt;.
  /// </summary>
  public static void subscribe(Binding binding, Object o) {
    ((Zalsabex.Broker.Api.ClientData)o).Changed += (System.Action<Zalsabex.Broker.Api.ClientData>)Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.ClientData>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }
  /// <summary>
  /// Removes the handler by delegate equality on binding and Handler1, which mirrors subscribe.
  /// </summary>
  public static void unsubscribe(Binding binding, Object o) {
    ((Zalsabex.Broker.Api.ClientData)o).Changed -= (System.Action<Zalsabex.Broker.Api.ClientData>)Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.ClientData>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }
}
/// <summary>
/// Adapter for the closed generic DataDictionary&lt;string, string&gt;, which offers only change
/// notification here. The target must cast to that exact constructed type.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_DataDictionary_bt_2l_System_String_c_System_String_l {
  /// <summary>
  /// Attaches Handler1 through an Action&lt;DataDictionary&lt;string, string&gt;&gt;, so each
  /// change reaches the binding with the dictionary as the object argument.
  /// </summary>
  public static void subscribe(Binding binding, Object o) {
    ((Zalsabex.Broker.Api.DataDictionary<string, string>)o).Changed += (System.Action<Zalsabex.Broker.Api.DataDictionary<string, string>>)Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.DataDictionary<string, string>>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }
  /// <summary>
  /// Detaches the matching Handler1 delegate, found by equal target and method.
  /// </summary>
  public static void unsubscribe(Binding binding, Object o) {
    ((Zalsabex.Broker.Api.DataDictionary<string, string>)o).Changed -= (System.Action<Zalsabex.Broker.Api.DataDictionary<string, string>>)Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.DataDictionary<string, string>>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }
}
/// <summary>
/// Adapter for Zalsabex.Broker.Api.BackgroundWork. It reads every property directly and exposes
/// SnoozeAlert as its only method.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_BackgroundWork {
  
  public static Zendazo.Runtime.Value property_get_tidal_library_sync(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.BackgroundWork)o).TidalLibrarySync);
  }
  /// <summary>
  /// Reads SnoozeUntil at call time, independently of IsAlertSnoozed below. Two separate reads may
  /// reflect different moments if the object changes between them.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_snooze_until(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.BackgroundWork)o).SnoozeUntil);
  }
  
  public static Zendazo.Runtime.Value property_get_retagextract(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.BackgroundWork)o).ReTagExtract);
  }
  public static Zendazo.Runtime.Value property_get_reidentify(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.BackgroundWork)o).ReIdentify);
  }
  public static Zendazo.Runtime.Value property_get_qobuz_library_sync(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.BackgroundWork)o).QobuzLibrarySync);
  }
  public static Zendazo.Runtime.Value property_get_metadata_update(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.BackgroundWork)o).MetadataUpdate);
  }
  public static Zendazo.Runtime.Value property_get_metadata_improvement(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.BackgroundWork)o).MetadataImprovement);
  }
  /// <summary>
  /// Reads LastSuccessfulMaintenanceRun directly. Like every getter here, it does no conversion of
  /// its own before MakeDynamic.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_last_successful_maintenance_run(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.BackgroundWork)o).LastSuccessfulMaintenanceRun);
  }
  public static Zendazo.Runtime.Value property_get_kkbox_library_sync(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.BackgroundWork)o).KKBoxLibrarySync);
  }
  /// <summary>
  /// Reads IsWithinMaintenanceWindow at the moment of the call. The value is not cached by this
  /// adapter.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_is_within_maintenance_window(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.BackgroundWork)o).IsWithinMaintenanceWindow);
  }
  public static Zendazo.Runtime.Value property_get_is_alert_snoozed(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.BackgroundWork)o).IsAlertSnoozed);
  }
  public static Zendazo.Runtime.Value property_get_import(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.BackgroundWork)o).Import);
  }
  public static Zendazo.Runtime.Value property_get_background_work_scheduling_enabled(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.BackgroundWork)o).BackgroundWorkSchedulingEnabled);
  }
  /// <summary>
  /// Reads BackgroundOperations directly and returns whatever object the property holds, wrapped by
  /// MakeDynamic.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_background_operations(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.BackgroundWork)o).BackgroundOperations);
  }
  public static Zendazo.Runtime.Value property_get_audio_analysis(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.BackgroundWork)o).AudioAnalysis);
  }
  public static Zendazo.Runtime.Value property_get_additional_image_retrieval(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.BackgroundWork)o).AdditionalImageRetrieval);
  }
  /// <summary>
  /// Instance-method lookup with an empty Type array, so only a parameterless SnoozeAlert on
  /// BackgroundWork is found.
  /// </summary>
  public static System.Reflection.MethodBase[] method_snooze_alert() {
    return new System.Reflection.MethodBase[] { typeof(Zalsabex.Broker.Api.BackgroundWork).GetMethod("SnoozeAlert", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {  }, null) };
  }
  
  /// <summary>
  /// Typed as Action&lt;BackgroundWork&gt;. Of the status adapters below, only BackgroundStatus has
  /// its own subscribe pair.
  /// </summary>
  public static void subscribe(Binding binding, Object o) {
    ((Zalsabex.Broker.Api.BackgroundWork)o).Changed += (System.Action<Zalsabex.Broker.Api.BackgroundWork>)Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.BackgroundWork>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }
  /// <summary>
  /// Detaches the handler by rebuilding an equal delegate on the same binding.
  /// </summary>
  public static void unsubscribe(Binding binding, Object o) {
    ((Zalsabex.Broker.Api.BackgroundWork)o).Changed -= (System.Action<Zalsabex.Broker.Api.BackgroundWork>)Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.BackgroundWork>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }
}
/// <summary>
/// Adapter with two direct getters and no subscribe pair, so changes to these values are not pushed
/// through this adapter.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_MetadataImprovementStatus {
  public static Zendazo.Runtime.Value property_get_state(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.MetadataImprovementStatus)o).State);
  }
  public static Zendazo.Runtime.Value property_get_is_stalled_on_network(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.MetadataImprovementStatus)o).IsStalledOnNetwork);
  }
}
/// <summary>
/// Reads the last sync time only through the static helper on
/// brooexposure_BROKERServiceLibrarySyncStatus, passing the cast instance.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ServiceLibrarySyncStatus {
  public static Zendazo.Runtime.Value property_get_last_sync_time(Binding binding, Object o) {
    return binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERServiceLibrarySyncStatus.property_get_last_sync_time((Zalsabex.Broker.Api.ServiceLibrarySyncStatus)o));
  }
}
/// <summary>
/// Three direct item-count getters. Each wraps one raw property value with MakeDynamic, with no
/// combining or ratio computed here.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ImportStatus {
  public static Zendazo.Runtime.Value property_get_total_items(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.ImportStatus)o).TotalItems);
  }
  public static Zendazo.Runtime.Value property_get_imported_items(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.ImportStatus)o).ImportedItems);
  }
  public static Zendazo.Runtime.Value property_get_identified_items(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.ImportStatus)o).IdentifiedItems);
  }
}
/// <summary>
/// Single getter adapter with no methods or subscription.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_AdditionalImageRetrievalStatus {
  public static Zendazo.Runtime.Value property_get_is_stalled_on_network(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.AdditionalImageRetrievalStatus)o).IsStalledOnNetwork);
  }
}
/// <summary>
/// Two direct progress getters. Any ratio of CompletedItems to TotalItems is left to the caller.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_BackgroundStatusWithProgress {
  public static Zendazo.Runtime.Value property_get_total_items(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.BackgroundStatusWithProgress)o).TotalItems);
  }
  public static Zendazo.Runtime.Value property_get_completed_items(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.BackgroundStatusWithProgress)o).CompletedItems);
  }
}
/// <summary>
/// Has both getters and a subscribe pair, unlike the other status adapters above it.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_BackgroundStatus {
  public static Zendazo.Runtime.Value property_get_is_working(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.BackgroundStatus)o).IsWorking);
  }
  public static Zendazo.Runtime.Value property_get_is_initializing(Binding binding, Object o) {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.BackgroundStatus)o).IsInitializing);
  }
  /// <summary>
  /// Adds Handler1 on Changed through an Action&lt;BackgroundStatus&gt;, one handler per call.
  /// </summary>
  public static void subscribe(Binding binding, Object o) {
    ((Zalsabex.Broker.Api.BackgroundStatus)o).Changed += (System.Action<Zalsabex.Broker.Api.BackgroundStatus>)Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.BackgroundStatus>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }
  /// <summary>
  /// Removes one matching Handler1 delegate, which balances a single earlier subscribe call.
  /// </summary>
  public static void unsubscribe(Binding binding, Object o) {
    ((Zalsabex.Broker.Api.BackgroundStatus)o).Changed -= (System.Action<Zalsabex.Broker.Api.BackgroundStatus>)Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.BackgroundStatus>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }
}
