/*
 * Connects a Zalsabex.Client.RootBase object to a script runtime through static entry points of
 * three kinds. Property getters read a RootBase member and pass it to binding.MakeDynamic.
 * Property setters convert a script Value with binding.CoerceValue, cast the result and assign it
 * to the same member the getter reads. The method_ and constmethod_ entries each return a
 * one-element MethodBase array, found by reflection on RootBase from a literal member name and a
 * Type array. The adapter has no fields and no cache, so each call works only on the object it is
 * given or repeats its lookup, and no call order is needed.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using QuameRio;
using Zendazo.Runtime;

/// <summary>
/// Adapter that exposes RootBase to the script engine. Every getter and setter casts obj straight
/// to RootBase, so passing any other object throws InvalidCastException rather than returning an
/// empty Value.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_RootBase {
  /// <summary>
  /// Read-only from script: there is no matching property_set_ entry for this one.
  /// </summary>
  public static Value property_get_max_cover_bytes(Binding binding, object obj) {
    // obj is cast before anything else. A null obj gets through the reference cast and then throws
    // NullReferenceException when the member is read. So only a RootBase, or an instance of a type
    // derived from it, ever reaches MakeDynamic.
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_max_cover_bytes);
  }
  /// <summary>
  /// This getter pairs with property_set_quill_api_token below. Properties without a setter entry
  /// (port status, LAN endpoints, bind error and so on) can only be read by script.
  /// </summary>
  public static Value property_get_quill_api_token(Binding binding, object obj) {
    // Reads the member that property_set_quill_api_token writes. A read after a script assignment
    // returns whatever RootBase now holds, which may differ from the coerced string if RootBase
    // changes it on the way in.
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_quill_api_token);
  }
  /// <summary>
  /// quill_api_enabled is one of four quill_api_* members that also have a setter in this adapter.
  /// The other three are token, port and lan_allowed.
  /// </summary>
  public static Value property_get_quill_api_enabled(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_quill_api_enabled);
  }
  /// <summary>
  /// bind_error has no setter here, so script can read it but cannot clear or overwrite it by
  /// assignment.
  /// </summary>
  public static Value property_get_quill_api_bind_error(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_quill_api_bind_error);
  }
  /// <summary>
  /// The setter for this member forwards the coerced int unchanged. If a script assigns 70000 and
  /// then reads the value back here, it sees whatever RootBase kept, because the adapter applies no
  /// clamping of its own.
  /// </summary>
  public static Value property_get_quill_api_port(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_quill_api_port);
  }
  /// <summary>
  /// lan_allowed can be written from script. The lan_endpoints and lan_status members next to it
  /// have getters only.
  /// </summary>
  public static Value property_get_quill_api_lan_allowed(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_quill_api_lan_allowed);
  }
  /// <summary>
  /// The adapter does no filtering or conversion before MakeDynamic. Turning the member's declared
  /// type into a script Value is left entirely to Binding.
  /// </summary>
  public static Value property_get_quill_api_lan_endpoints(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_quill_api_lan_endpoints);
  }
  /// <summary>
  /// lan_status has no setter and no method entry of the same name, so its value changes only
  /// inside RootBase.
  /// </summary>
  public static Value property_get_quill_api_lan_status(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_quill_api_lan_status);
  }
  /// <summary>
  /// The api_* getters are separate from the quill_api_* ones and have no setters here, so script
  /// can only observe them.
  /// </summary>
  public static Value property_get_api_lan_enabled(Binding binding, object obj) {
    // Reads property_api_lan_enabled, which is a different member from
    // property_quill_api_lan_allowed. Assigning the quill flag from script does not write this one
    // through the adapter.
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_api_lan_enabled);
  }
  /// <summary>
  /// api_port is a separate member from quill_api_port. Only the quill member has a property_set_
  /// entry.
  /// </summary>
  public static Value property_get_api_port(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_api_port);
  }
  /// <summary>
  /// api_running has neither a setter nor a method entry with a matching name in this adapter.
  /// </summary>
  public static Value property_get_api_running(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_api_running);
  }
  /// <summary>
  /// The value is read here but changed only through method_set_drops_license_tracking, not through
  /// a property setter.
  /// </summary>
  public static Value property_get_drops_license_tracking(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_drops_license_tracking);
  }
  /// <summary>
  /// machine_id, os, serial_number and os_version have getters only. None of them has a
  /// property_set_ entry.
  /// </summary>
  public static Value property_get_machine_id(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_machine_id);
  }
  public static Value property_get_os(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_os);
  }
  public static Value property_get_serial_number(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_serial_number);
  }
  /// <summary>
  /// The permission flag is read-only here. The related entry script can call is
  /// method_register_post_notifications_permission_handler, which takes a parameterless
  /// System.Action.
  /// </summary>
  public static Value property_get_has_post_notifications_permission(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_has_post_notifications_permission);
  }
  /// <summary>
  /// bits_override_count and bits_editor_allowed are read-only. The parameterless
  /// method_update_bits entry is the only method exposed under a bits name.
  /// </summary>
  public static Value property_get_bits_override_count(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_bits_override_count);
  }
  public static Value property_get_bits_editor_allowed(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_bits_editor_allowed);
  }
  /// <summary>
  /// Both mockup_* members are read-only from script. They are read in separate calls, so a script
  /// reading both can see them from two different moments.
  /// </summary>
  public static Value property_get_mockup_theme_name(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_mockup_theme_name);
  }
  public static Value property_get_mockup_name(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_mockup_name);
  }
  /// <summary>
  /// is_dev_environment has no setter, so script cannot change it through this adapter.
  /// </summary>
  public static Value property_get_is_dev_environment(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_is_dev_environment);
  }
  public static Value property_get_os_version(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_os_version);
  }
  /// <summary>
  /// branding, version_branch and display_version are read-only. user_branding_id further down is
  /// read-only as well.
  /// </summary>
  public static Value property_get_branding(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_branding);
  }
  public static Value property_get_version_branch(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_version_branch);
  }
  public static Value property_get_display_version(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_display_version);
  }
  /// <summary>
  /// This member can be read and written. Its setter coerces the new value to string, so a null
  /// result from coercion reaches RootBase as null.
  /// </summary>
  public static Value property_get_user_font_scale_preference(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_user_font_scale_preference);
  }
  /// <summary>
  /// back_to_app_url and back_to_app_name have getters only. The matching entries that act are
  /// method_activate_back_to_app and method_clear_back_to_app, and both take no parameters.
  /// </summary>
  public static Value property_get_back_to_app_url(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_back_to_app_url);
  }
  public static Value property_get_back_to_app_name(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_back_to_app_name);
  }
  /// <summary>
  /// The four sharelink_* getters are read-only. method_set_share_link, which takes two strings and
  /// two object arguments, is the nearby entry that accepts input.
  /// </summary>
  public static Value property_get_sharelink_highlight(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_sharelink_highlight);
  }
  public static Value property_get_sharelink_link(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_sharelink_link);
  }
  public static Value property_get_sharelink_type(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_sharelink_type);
  }
  public static Value property_get_sharelink_status(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_sharelink_status);
  }
  /// <summary>
  /// The value is read-only as a property. Script changes it through method_set_victrola_opened.
  /// </summary>
  public static Value property_get_victrola_opened(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_victrola_opened);
  }
  /// <summary>
  /// show_album_covers_for_folders and show_hidden each pair with a bool setter that writes the
  /// member read here.
  /// </summary>
  public static Value property_get_show_album_covers_for_folders(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_show_album_covers_for_folders);
  }
  public static Value property_get_show_hidden(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_show_hidden);
  }
  /// <summary>
  /// composer_verbosity pairs with a string setter that does not check the value against any list
  /// of allowed values.
  /// </summary>
  public static Value property_get_composer_verbosity(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_composer_verbosity);
  }
  /// <summary>
  /// has_own_fullscreen and, just below it, locale have getters only.
  /// </summary>
  public static Value property_get_has_own_fullscreen(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_has_own_fullscreen);
  }
  public static Value property_get_locale(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_locale);
  }
  /// <summary>
  /// show_hover_tooltips, hide_cursor and wake_screen each pair with a bool setter further down.
  /// </summary>
  public static Value property_get_show_hover_tooltips(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_show_hover_tooltips);
  }
  public static Value property_get_hide_cursor(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_hide_cursor);
  }
  public static Value property_get_wake_screen(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_wake_screen);
  }
  /// <summary>
  /// user_branding_id is read-only, like the other branding getters.
  /// </summary>
  public static Value property_get_user_branding_id(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_user_branding_id);
  }
  /// <summary>
  /// The three remote_broker_* flags have no setters. method_rescan_remote_brokers is a
  /// parameterless entry that script can call instead.
  /// </summary>
  public static Value property_get_remote_broker_incompatibility_exists(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_remote_broker_incompatibility_exists);
  }
  public static Value property_get_remote_broker_is_actively_scanning(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_remote_broker_is_actively_scanning);
  }
  public static Value property_get_remote_broker_strict_version_checking(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_remote_broker_strict_version_checking);
  }
  /// <summary>
  /// connected_remote_brokers and all_remote_brokers come from two separate RootBase members. The
  /// adapter does not derive either one from the other.
  /// </summary>
  public static Value property_get_connected_remote_brokers(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_connected_remote_brokers);
  }
  public static Value property_get_all_remote_brokers(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_all_remote_brokers);
  }
  /// <summary>
  /// local_velnenia_active is read-only. method_start_velnenia, which takes no parameters, is the
  /// entry with the matching name.
  /// </summary>
  public static Value property_get_local_velnenia_active(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_local_velnenia_active);
  }
  /// <summary>
  /// Reads the member that property_set_network_status writes after coercing to string. Whichever
  /// side wrote last, host or script, decides what is returned here.
  /// </summary>
  public static Value property_get_network_status(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_network_status);
  }
  /// <summary>
  /// The value is read-only as a property.
  /// </summary>
  public static Value property_get_display_zone_url(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_display_zone_url);
  }
  /// <summary>
  /// The supports flag is read-only. Only media_keys_enabled has a setter.
  /// </summary>
  public static Value property_get_supports_enable_media_keys(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_supports_enable_media_keys);
  }
  /// <summary>
  /// Reads the flag that property_set_media_keys_enabled writes. The supports flag above is a
  /// separate member.
  /// </summary>
  public static Value property_get_media_keys_enabled(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_media_keys_enabled);
  }
  /// <summary>
  /// Read-only counter exposed to script.
  /// </summary>
  public static Value property_get_libraryseq(Binding binding, object obj) {
    return binding.MakeDynamic(((global::Zalsabex.Client.RootBase)obj).property_libraryseq);
  }
  /// <summary>
  /// Setters first convert the script Value with CoerceValue and then cast. For bool and int the
  /// cast is an unbox, so CoerceValue must return exactly that boxed type; a boxed long, for
  /// example, would throw.
  /// </summary>
  public static void property_set_quill_api_token(Binding binding, object obj, Value val) { ((global::Zalsabex.Client.RootBase)obj).property_quill_api_token = (string)binding.CoerceValue(val, typeof(string)); }
  /// <summary>
  /// The steps run in order: cast obj, coerce val, unbox, then assign. A null from CoerceValue
  /// throws NullReferenceException at the unbox, so the assignment never happens and the flag keeps
  /// its previous value.
  /// </summary>
  public static void property_set_quill_api_enabled(Binding binding, object obj, Value val) { ((global::Zalsabex.Client.RootBase)obj).property_quill_api_enabled = (bool)binding.CoerceValue(val, typeof(bool)); }
  /// <summary>
  /// The port is coerced to int with no range check here. Any bounds must be enforced by RootBase
  /// itself.
  /// </summary>
  public static void property_set_quill_api_port(Binding binding, object obj, Value val) { ((global::Zalsabex.Client.RootBase)obj).property_quill_api_port = (int)binding.CoerceValue(val, typeof(int)); }
  /// <summary>
  /// Uses the same steps as the enabled flag: cast obj, coerce to bool, unbox, assign. Any failure
  /// before the assignment leaves the member as it was.
  /// </summary>
  public static void property_set_quill_api_lan_allowed(Binding binding, object obj, Value val) { ((global::Zalsabex.Client.RootBase)obj).property_quill_api_lan_allowed = (bool)binding.CoerceValue(val, typeof(bool)); }
  /// <summary>
  /// Callback setters coerce a script function to System.Action. A null result is assigned as is,
  /// so RootBase must tolerate a null callback.
  /// </summary>
  public static void property_set_app_preinit_callback(Binding binding, object obj, Value val) { ((global::Zalsabex.Client.RootBase)obj).property_app_preinit_callback = (System.Action)binding.CoerceValue(val, typeof(System.Action)); }
  /// <summary>
  /// app_init_callback and wake_handler use the same System.Action coercion as
  /// app_preinit_callback. None of these three callback members has a getter here, so script cannot
  /// read back a callback it stored.
  /// </summary>
  public static void property_set_app_init_callback(Binding binding, object obj, Value val) { ((global::Zalsabex.Client.RootBase)obj).property_app_init_callback = (System.Action)binding.CoerceValue(val, typeof(System.Action)); }
  /// <summary>
  /// This is a plain assignment, not +=, so it replaces any Action RootBase held. A second
  /// registration through this setter supersedes the first, and the adapter does not combine
  /// delegates.
  /// </summary>
  public static void property_set_wake_handler(Binding binding, object obj, Value val) { ((global::Zalsabex.Client.RootBase)obj).property_wake_handler = (System.Action)binding.CoerceValue(val, typeof(System.Action)); }
  /// <summary>
  /// The reference cast to string lets a null coercion result through. Unlike the bool and int
  /// setters, this one can store null without throwing.
  /// </summary>
  public static void property_set_user_font_scale_preference(Binding binding, object obj, Value val) { ((global::Zalsabex.Client.RootBase)obj).property_user_font_scale_preference = (string)binding.CoerceValue(val, typeof(string)); }
  /// <summary>
  /// Assigns the unboxed bool. The getter with the same name reads that member back.
  /// </summary>
  public static void property_set_show_album_covers_for_folders(Binding binding, object obj, Value val) { ((global::Zalsabex.Client.RootBase)obj).property_show_album_covers_for_folders = (bool)binding.CoerceValue(val, typeof(bool)); }
  /// <summary>
  /// show_hidden goes through the same coerce, unbox and assign steps as the other flag setters.
  /// </summary>
  public static void property_set_show_hidden(Binding binding, object obj, Value val) { ((global::Zalsabex.Client.RootBase)obj).property_show_hidden = (bool)binding.CoerceValue(val, typeof(bool)); }
  /// <summary>
  /// composer_verbosity accepts any string that CoerceValue returns, null included. This adapter
  /// checks it against no set of allowed values.
  /// </summary>
  public static void property_set_composer_verbosity(Binding binding, object obj, Value val) { ((global::Zalsabex.Client.RootBase)obj).property_composer_verbosity = (string)binding.CoerceValue(val, typeof(string)); }
  /// <summary>
  /// The setter throws before RootBase is touched if coercion fails or gives anything other than a
  /// boxed bool.
  /// </summary>
  public static void property_set_show_hover_tooltips(Binding binding, object obj, Value val) { ((global::Zalsabex.Client.RootBase)obj).property_show_hover_tooltips = (bool)binding.CoerceValue(val, typeof(bool)); }
  /// <summary>
  /// obj is cast before val is coerced. Passing the wrong object therefore throws
  /// InvalidCastException even when val would also have been unusable.
  /// </summary>
  public static void property_set_hide_cursor(Binding binding, object obj, Value val) { ((global::Zalsabex.Client.RootBase)obj).property_hide_cursor = (bool)binding.CoerceValue(val, typeof(bool)); }
  /// <summary>
  /// wake_screen is the last bool setter in the file. property_get_wake_screen reads the same
  /// member.
  /// </summary>
  public static void property_set_wake_screen(Binding binding, object obj, Value val) { ((global::Zalsabex.Client.RootBase)obj).property_wake_screen = (bool)binding.CoerceValue(val, typeof(bool)); }
  /// <summary>
  /// network_status is writable from script and also readable through property_get_network_status,
  /// so script and host share this field.
  /// </summary>
  public static void property_set_network_status(Binding binding, object obj, Value val) { ((global::Zalsabex.Client.RootBase)obj).property_network_status = (string)binding.CoerceValue(val, typeof(string)); }
  /// <summary>
  /// This setter pairs with property_get_media_keys_enabled. method_enable_media_keys and
  /// method_update_media_keys are separate entry points and are not invoked by this assignment.
  /// </summary>
  public static void property_set_media_keys_enabled(Binding binding, object obj, Value val) { ((global::Zalsabex.Client.RootBase)obj).property_media_keys_enabled = (bool)binding.CoerceValue(val, typeof(bool)); }
  /// <summary>
  /// Each method_ lookup returns a one-element array, so only one overload per name is exposed.
  /// Type.GetMethod returns null when no member matches the exact parameter types, which leaves a
  /// null entry instead of throwing here. Any change to a RootBase signature must be mirrored in
  /// these Type arrays.
  /// </summary>
  public static MethodBase[] method_load_image() {
    // The lookup asks for (object, Action<Image, string>). A RootBase method whose first parameter
    // is narrower than object is not selected, because an object argument cannot be assigned to
    // it.
    MethodBase[] methods = new MethodBase[1];
    // NonPublic is included so private and internal members are found too. Instance means a static
    // method of the same name would not match.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_load_image", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object), typeof(global::System.Action<global::Zalsabex.Broker.Api.Image, string>) }, null);
    // Each call allocates a new array. A caller that keeps or edits the result does not affect
    // later lookups, and nothing is remembered between calls.
    return methods;
  }
  public static MethodBase[] method_load_profile_photo_file_spec() {
    MethodBase[] methods = new MethodBase[1];
    // Asks for (string, Action<ImageSpec>). This ImageSpec is the QuameRio type, so a type with
    // the same name in another namespace would not match.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_load_profile_photo_file_spec", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string), typeof(global::System.Action<global::QuameRio.ImageSpec>) }, null);
    return methods;
  }
  /// <summary>
  /// The script name shrink_whitespace resolves to the member constmethod_shrink_whitespace, not
  /// method_shrink_whitespace. Both this entry and the constmethod_ entry below return the same
  /// member.
  /// </summary>
  public static MethodBase[] method_shrink_whitespace() {
    MethodBase[] methods = new MethodBase[1];
    // The member name is a string literal, so the compiler does not check it. If the RootBase
    // member is renamed, the code still builds and the problem only appears as a null entry when
    // this lookup runs.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("constmethod_shrink_whitespace", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
    return methods;
  }
  /// <summary>
  /// This is the same lookup as method_shrink_whitespace. Renaming or re-typing the target breaks
  /// both script names at once.
  /// </summary>
  public static MethodBase[] constmethod_shrink_whitespace() {
    MethodBase[] methods = new MethodBase[1];
    // Name matching is case-sensitive because BindingFlags.IgnoreCase is not set. For example, a
    // member spelled Constmethod_shrink_whitespace would not be found.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("constmethod_shrink_whitespace", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
    return methods;
  }
  /// <summary>
  /// Both strip_blank_lines names map to constmethod_strip_blank_lines.
  /// </summary>
  public static MethodBase[] method_strip_blank_lines() {
    MethodBase[] methods = new MethodBase[1];
    // Only the form taking one string is requested. If RootBase also had an overload of the same
    // name taking object, the default binder would still pick the string one as the closer fit.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("constmethod_strip_blank_lines", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
    return methods;
  }
  public static MethodBase[] constmethod_strip_blank_lines() {
    MethodBase[] methods = new MethodBase[1];
    // BindingFlags.DeclaredOnly is absent, so the search also covers public and protected instance
    // methods inherited from base classes of RootBase. Private members declared in those base
    // classes are not covered.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("constmethod_strip_blank_lines", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
    return methods;
  }
  /// <summary>
  /// The debug_* entries each take a single int, except the two crash entries, which take none.
  /// </summary>
  public static MethodBase[] method_debug_writeexceptions() {
    MethodBase[] methods = new MethodBase[1];
    // debug_writeexceptions takes one int. Return types play no part in this lookup, so changing
    // what the RootBase member returns does not affect whether it is found.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_debug_writeexceptions", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(int) }, null);
    return methods;
  }
  public static MethodBase[] method_debug_writecriticals() {
    MethodBase[] methods = new MethodBase[1];
    // Has the same single-int shape as debug_writeexceptions.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_debug_writecriticals", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(int) }, null);
    return methods;
  }
  public static MethodBase[] method_debug_log_1000() {
    MethodBase[] methods = new MethodBase[1];
    // debug_log_1000 also takes one int. The 1000 is only part of the member name and is not used
    // as a value by this lookup.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_debug_log_1000", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(int) }, null);
    return methods;
  }
  public static MethodBase[] method_debug_alloc_unmanaged_memory() {
    MethodBase[] methods = new MethodBase[1];
    // The unmanaged and managed alloc entries each request exactly one int parameter.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_debug_alloc_unmanaged_memory", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(int) }, null);
    return methods;
  }
  public static MethodBase[] method_debug_alloc_managed_memory() {
    MethodBase[] methods = new MethodBase[1];
    // The default binder compares the full parameter count. If RootBase gave this member an extra
    // optional parameter, the one-element Type array would no longer match and the slot would be
    // left null.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_debug_alloc_managed_memory", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(int) }, null);
    return methods;
  }
  /// <summary>
  /// An empty Type array matches only the parameterless overload.
  /// </summary>
  public static MethodBase[] method_debug_native_crash() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_debug_native_crash", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_debug_managed_crash() {
    MethodBase[] methods = new MethodBase[1];
    // debug_managed_crash is requested with the same empty parameter list as the native crash
    // entry above.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_debug_managed_crash", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_set_drops_license_tracking() {
    MethodBase[] methods = new MethodBase[1];
    // Takes a single bool. In this adapter, this entry is the only way script can change the
    // drops_license_tracking member.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_set_drops_license_tracking", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(bool) }, null);
    return methods;
  }
  public static MethodBase[] method_update_bits() {
    MethodBase[] methods = new MethodBase[1];
    // update_bits takes no parameters.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_update_bits", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  /// <summary>
  /// Callback signatures are matched exactly. Action&lt;ImageSpec, int&gt; will not match a
  /// RootBase method declared with another delegate shape, and the lookup then yields null.
  /// </summary>
  public static MethodBase[] method_get_image_left_edge_lightness() {
    // The ImageSpec and the long come before the callback. The callback receives an ImageSpec and
    // an int.
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_get_image_left_edge_lightness", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::QuameRio.ImageSpec), typeof(long), typeof(global::System.Action<global::QuameRio.ImageSpec, int>) }, null);
    return methods;
  }
  public static MethodBase[] method_image_process() {
    MethodBase[] methods = new MethodBase[1];
    // image_process asks for (ImageSpec, string, Action<ImageSpec>). Its callback receives only an
    // ImageSpec.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_image_process", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::QuameRio.ImageSpec), typeof(string), typeof(global::System.Action<global::QuameRio.ImageSpec>) }, null);
    return methods;
  }
  public static MethodBase[] method_image_check() {
    MethodBase[] methods = new MethodBase[1];
    // image_check has the same (ImageSpec, long, callback) layout as
    // get_image_left_edge_lightness. Its callback receives an ImageSpec and a
    // QuameRio.DynamicImage.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_image_check", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::QuameRio.ImageSpec), typeof(long), typeof(global::System.Action<global::QuameRio.ImageSpec, global::QuameRio.DynamicImage>) }, null);
    return methods;
  }
  public static MethodBase[] method_get_os_clipboard() {
    MethodBase[] methods = new MethodBase[1];
    // get_os_clipboard takes no parameters. Because the lookup ignores return types, RootBase
    // alone decides what it returns.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_get_os_clipboard", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_set_os_clipboard() {
    MethodBase[] methods = new MethodBase[1];
    // set_os_clipboard takes a single string.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_set_os_clipboard", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
    return methods;
  }
  public static MethodBase[] method_get_discover_data() {
    MethodBase[] methods = new MethodBase[1];
    // The parameters are, in order, Profile, int, int and a callback. Swapping the two ints in
    // RootBase would still match, because only types are compared.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_get_discover_data", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.Profile), typeof(int), typeof(int), typeof(global::System.Action<string, global::Zalsabex.Broker.Api.DiscoverResult>) }, null);
    // The callback receives a string and a Zalsabex.Broker.Api.DiscoverResult.
    return methods;
  }
  /// <summary>
  /// Both deserialize_map names resolve to constmethod_deserialize_map taking a string.
  /// </summary>
  public static MethodBase[] method_deserialize_map() {
    MethodBase[] methods = new MethodBase[1];
    // deserialize_map takes a string, while serialize_map below takes a ZendazoMap. A member
    // declared the other way round would not match either entry.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("constmethod_deserialize_map", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
    return methods;
  }
  public static MethodBase[] constmethod_deserialize_map() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("constmethod_deserialize_map", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
    return methods;
  }
  /// <summary>
  /// Both serialize_map names resolve to the const member taking a ZendazoMap.
  /// </summary>
  public static MethodBase[] method_serialize_map() {
    MethodBase[] methods = new MethodBase[1];
    // serialize_map takes a Zendazo.Runtime.ZendazoMap, whereas deserialize_map above takes a
    // string.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("constmethod_serialize_map", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zendazo.Runtime.ZendazoMap) }, null);
    return methods;
  }
  public static MethodBase[] constmethod_serialize_map() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("constmethod_serialize_map", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zendazo.Runtime.ZendazoMap) }, null);
    return methods;
  }
  /// <summary>
  /// Both deserialize_array names resolve to constmethod_deserialize_array.
  /// </summary>
  public static MethodBase[] method_deserialize_array() {
    MethodBase[] methods = new MethodBase[1];
    // deserialize_array takes one string, as deserialize_map does.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("constmethod_deserialize_array", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
    return methods;
  }
  public static MethodBase[] constmethod_deserialize_array() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("constmethod_deserialize_array", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
    return methods;
  }
  /// <summary>
  /// Both serialize_array names resolve to the const member taking a ZendazoList.
  /// </summary>
  public static MethodBase[] method_serialize_array() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("constmethod_serialize_array", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zendazo.Runtime.ZendazoList) }, null);
    return methods;
  }
  public static MethodBase[] constmethod_serialize_array() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("constmethod_serialize_array", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zendazo.Runtime.ZendazoList) }, null);
    return methods;
  }
  public static MethodBase[] method_get_bookmark_id() {
    MethodBase[] methods = new MethodBase[1];
    // get_bookmark_id takes no parameters. The *_by_bookmark_id entries further down take a string
    // as their first argument instead.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_get_bookmark_id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  /// <summary>
  /// Unlike the map and array pairs, the sooid serializers are looked up under their own method_
  /// names, with no constmethod_ alias.
  /// </summary>
  public static MethodBase[] method_deserialize_sooid() {
    MethodBase[] methods = new MethodBase[1];
    // deserialize_sooid takes one string. serialize_sooid below takes a System.Sooid.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_deserialize_sooid", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
    return methods;
  }
  public static MethodBase[] method_serialize_sooid() {
    MethodBase[] methods = new MethodBase[1];
    // System.Sooid is named with a global:: prefix, so it must be a type in the System namespace
    // visible to this assembly, or this file will not compile.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_serialize_sooid", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Sooid) }, null);
    return methods;
  }
  public static MethodBase[] method_serialize_guid() {
    MethodBase[] methods = new MethodBase[1];
    // serialize_guid takes a System.Guid by value. A ref or out Guid parameter would not match,
    // because that would need typeof(Guid).MakeByRefType() in the array.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_serialize_guid", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Guid) }, null);
    return methods;
  }
  public static MethodBase[] method_get_playlist() {
    MethodBase[] methods = new MethodBase[1];
    // get_playlist takes a PlaylistBase and a callback that receives a string and a Playlist.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_get_playlist", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.PlaylistBase), typeof(global::System.Action<string, global::Zalsabex.Broker.Api.Playlist>) }, null);
    return methods;
  }
  public static MethodBase[] method_make_tagbase() {
    MethodBase[] methods = new MethodBase[1];
    // make_tagbase, make_mixbase and make_playlistbase each take a single System.Sooid and differ
    // only in the member name.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_make_tagbase", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Sooid) }, null);
    return methods;
  }
  public static MethodBase[] method_make_mixbase() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_make_mixbase", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Sooid) }, null);
    return methods;
  }
  public static MethodBase[] method_make_playlistbase() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_make_playlistbase", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Sooid) }, null);
    return methods;
  }
  public static MethodBase[] method_get_work() {
    MethodBase[] methods = new MethodBase[1];
    // get_work takes a long and a callback that receives a string and a Work. get_track, get_album
    // and get_performer below use the same layout of a long plus a callback, each with its own
    // result type.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_get_work", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(long), typeof(global::System.Action<string, global::Zalsabex.Broker.Api.Work>) }, null);
    return methods;
  }
  public static MethodBase[] method_get_track() {
    MethodBase[] methods = new MethodBase[1];
    // The second type in the track callback is TrackLite.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_get_track", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(long), typeof(global::System.Action<string, global::Zalsabex.Broker.Api.TrackLite>) }, null);
    return methods;
  }
  public static MethodBase[] method_check_performer_loadable() {
    MethodBase[] methods = new MethodBase[1];
    // check_performer_loadable takes a PerformerBase and an Action<string>.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_check_performer_loadable", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.PerformerBase), typeof(global::System.Action<string>) }, null);
    return methods;
  }
  public static MethodBase[] method_check_album_loadable() {
    MethodBase[] methods = new MethodBase[1];
    // check_album_loadable has the same layout with an AlbumBase.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_check_album_loadable", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AlbumBase), typeof(global::System.Action<string>) }, null);
    return methods;
  }
  public static MethodBase[] method_get_album() {
    MethodBase[] methods = new MethodBase[1];
    // The get_album callback receives a string and an AlbumLite.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_get_album", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(long), typeof(global::System.Action<string, global::Zalsabex.Broker.Api.AlbumLite>) }, null);
    return methods;
  }
  public static MethodBase[] method_disc_openable_albums() {
    // disc_openable_albums takes a full Album as its first parameter, not an AlbumLite.
    MethodBase[] methods = new MethodBase[1];
    // The second parameter is typed object, so only a member declared with object in that position
    // matches.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_disc_openable_albums", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.Album), typeof(object) }, null);
    return methods;
  }
  public static MethodBase[] method_disc_image() {
    MethodBase[] methods = new MethodBase[1];
    // disc_image extends the disc_openable_albums layout with a trailing int, giving (Album,
    // object, int).
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_disc_image", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.Album), typeof(object), typeof(int) }, null);
    return methods;
  }
  public static MethodBase[] method_resolve_openable_album() {
    MethodBase[] methods = new MethodBase[1];
    // resolve_openable_album takes a long, a string and a callback that receives only an
    // AlbumLite, with no leading string.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_resolve_openable_album", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(long), typeof(string), typeof(global::System.Action<global::Zalsabex.Broker.Api.AlbumLite>) }, null);
    return methods;
  }
  public static MethodBase[] method_get_albums() {
    // A callback parameter declared on RootBase as a custom delegate type would not be selected,
    // even with the same shape, because it is not the System.Action type requested here.
    MethodBase[] methods = new MethodBase[1];
    // The parameter must be declared as IList<long> exactly. A List<long> or IEnumerable<long>
    // parameter on RootBase would not match.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_get_albums", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Collections.Generic.IList<long>), typeof(global::System.Action<string, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.AlbumLite>>) }, null);
    return methods;
  }
  public static MethodBase[] method_get_performer() {
    MethodBase[] methods = new MethodBase[1];
    // get_performer takes a long and a callback that receives a string and a PerformerLite.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_get_performer", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(long), typeof(global::System.Action<string, global::Zalsabex.Broker.Api.PerformerLite>) }, null);
    return methods;
  }
  public static MethodBase[] method_get_performers() {
    MethodBase[] methods = new MethodBase[1];
    // get_performers pairs with get_albums: an IList<long> goes in, and an IList of lite results
    // comes back through the callback.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_get_performers", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Collections.Generic.IList<long>), typeof(global::System.Action<string, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.PerformerLite>>) }, null);
    return methods;
  }
  public static MethodBase[] method_get_work_by_bookmark_id() {
    MethodBase[] methods = new MethodBase[1];
    // Each *_by_bookmark_id entry takes a string first. Their callbacks receive, in turn, a Work,
    // an AlbumLite, a PerformerLite and a Tag, each after a string.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_get_work_by_bookmark_id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string), typeof(global::System.Action<string, global::Zalsabex.Broker.Api.Work>) }, null);
    return methods;
  }
  public static MethodBase[] method_get_album_by_bookmark_id() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_get_album_by_bookmark_id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string), typeof(global::System.Action<string, global::Zalsabex.Broker.Api.AlbumLite>) }, null);
    return methods;
  }
  public static MethodBase[] method_get_performer_by_bookmark_id() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_get_performer_by_bookmark_id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string), typeof(global::System.Action<string, global::Zalsabex.Broker.Api.PerformerLite>) }, null);
    return methods;
  }
  public static MethodBase[] method_get_tag_by_bookmark_id() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_get_tag_by_bookmark_id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string), typeof(global::System.Action<string, global::Zalsabex.Broker.Api.Tag>) }, null);
    return methods;
  }
  public static MethodBase[] method_new_focus_from_bookmark() {
    MethodBase[] methods = new MethodBase[1];
    // new_focus_from_bookmark takes a ZendazoMap and an Action<object>, so the callback is typed
    // only as object.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_focus_from_bookmark", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zendazo.Runtime.ZendazoMap), typeof(global::System.Action<object>) }, null);
    return methods;
  }
  /// <summary>
  /// All save_tags_to_* entries take two IList&lt;TagLite&gt; followed by a list of targets. Only
  /// the third type differs between them.
  /// </summary>
  public static MethodBase[] method_save_tags_to_tags() {
    MethodBase[] methods = new MethodBase[1];
    // For tags, the third list holds TagBase.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_save_tags_to_tags", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TagLite>), typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TagLite>), typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TagBase>) }, null);
    return methods;
  }
  public static MethodBase[] method_save_tags_to_playlists() {
    MethodBase[] methods = new MethodBase[1];
    // The third list here holds Playlist. Most sibling save_tags_to_* entries use a *Base type
    // instead.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_save_tags_to_playlists", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TagLite>), typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TagLite>), typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.Playlist>) }, null);
    return methods;
  }
  public static MethodBase[] method_save_tags_to_genres() {
    MethodBase[] methods = new MethodBase[1];
    // For genres, the third list holds GenreLite.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_save_tags_to_genres", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TagLite>), typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TagLite>), typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.GenreLite>) }, null);
    return methods;
  }
  public static MethodBase[] method_save_tags_to_works() {
    MethodBase[] methods = new MethodBase[1];
    // For works, the third list holds WorkBase.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_save_tags_to_works", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TagLite>), typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TagLite>), typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.WorkBase>) }, null);
    return methods;
  }
  /// <summary>
  /// Composers and performers share the same signature, with PerformerBase as the target type. Only
  /// the member name distinguishes them.
  /// </summary>
  public static MethodBase[] method_save_tags_to_composers() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_save_tags_to_composers", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TagLite>), typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TagLite>), typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.PerformerBase>) }, null);
    return methods;
  }
  public static MethodBase[] method_save_tags_to_performers() {
    MethodBase[] methods = new MethodBase[1];
    // Performers and composers use the same three list types. Only the literal names tell the two
    // lookups apart, so swapping those strings would silently swap the targets.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_save_tags_to_performers", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TagLite>), typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TagLite>), typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.PerformerBase>) }, null);
    return methods;
  }
  public static MethodBase[] method_save_tags_to_albums() {
    MethodBase[] methods = new MethodBase[1];
    // For albums, the third list holds AlbumBase.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_save_tags_to_albums", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TagLite>), typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TagLite>), typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.AlbumBase>) }, null);
    return methods;
  }
  public static MethodBase[] method_save_tags_to_tracks() {
    MethodBase[] methods = new MethodBase[1];
    // For tracks, the third list holds TrackBase.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_save_tags_to_tracks", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TagLite>), typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TagLite>), typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TrackBase>) }, null);
    return methods;
  }
  /// <summary>
  /// The get_tags_for_* callbacks take List&lt;TagRet&gt;, a concrete List rather than IList.
  /// </summary>
  public static MethodBase[] method_get_tags_for_tags() {
    MethodBase[] methods = new MethodBase[1];
    // Tags come in as IList<TagLite>. The callback receives a List<Zalsabex.Client.TagRet>.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_get_tags_for_tags", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TagLite>), typeof(global::System.Action<global::System.Collections.Generic.List<global::Zalsabex.Client.TagRet>>) }, null);
    return methods;
  }
  public static MethodBase[] method_get_tags_for_playlists() {
    MethodBase[] methods = new MethodBase[1];
    // Playlists come in as IList<Playlist>, the same full type that save_tags_to_playlists uses.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_get_tags_for_playlists", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.Playlist>), typeof(global::System.Action<global::System.Collections.Generic.List<global::Zalsabex.Client.TagRet>>) }, null);
    return methods;
  }
  public static MethodBase[] method_get_tags_for_genres() {
    MethodBase[] methods = new MethodBase[1];
    // Genres come in as IList<GenreLite>, the same as in save_tags_to_genres.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_get_tags_for_genres", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.GenreLite>), typeof(global::System.Action<global::System.Collections.Generic.List<global::Zalsabex.Client.TagRet>>) }, null);
    return methods;
  }
  public static MethodBase[] method_get_tags_for_works() {
    MethodBase[] methods = new MethodBase[1];
    // Works come in as IList<WorkLite>, whereas save_tags_to_works takes WorkBase.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_get_tags_for_works", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.WorkLite>), typeof(global::System.Action<global::System.Collections.Generic.List<global::Zalsabex.Client.TagRet>>) }, null);
    return methods;
  }
  /// <summary>
  /// Composers are passed as PerformerLite, the same type as performers.
  /// </summary>
  public static MethodBase[] method_get_tags_for_composers() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_get_tags_for_composers", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.PerformerLite>), typeof(global::System.Action<global::System.Collections.Generic.List<global::Zalsabex.Client.TagRet>>) }, null);
    return methods;
  }
  public static MethodBase[] method_get_tags_for_performers() {
    MethodBase[] methods = new MethodBase[1];
    // Performers come in as IList<PerformerLite>, like composers.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_get_tags_for_performers", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.PerformerLite>), typeof(global::System.Action<global::System.Collections.Generic.List<global::Zalsabex.Client.TagRet>>) }, null);
    return methods;
  }
  public static MethodBase[] method_get_tags_for_albums() {
    MethodBase[] methods = new MethodBase[1];
    // Albums come in as IList<AlbumLite>, whereas save_tags_to_albums takes AlbumBase.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_get_tags_for_albums", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.AlbumLite>), typeof(global::System.Action<global::System.Collections.Generic.List<global::Zalsabex.Client.TagRet>>) }, null);
    return methods;
  }
  public static MethodBase[] method_get_tags_for_tracks() {
    MethodBase[] methods = new MethodBase[1];
    // Tracks come in as IList<TrackLite>, whereas save_tags_to_tracks takes TrackBase.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_get_tags_for_tracks", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TrackLite>), typeof(global::System.Action<global::System.Collections.Generic.List<global::Zalsabex.Client.TagRet>>) }, null);
    return methods;
  }
  public static MethodBase[] method_get_all_tags() {
    // get_all_tags takes only a callback, with no input arguments.
    MethodBase[] methods = new MethodBase[1];
    // DataList<TagLite> must match the closed generic type exactly.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_get_all_tags", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Action<string, global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.TagLite>>) }, null);
    return methods;
  }
  public static MethodBase[] method_create_tag() {
    MethodBase[] methods = new MethodBase[1];
    // create_tag takes a string and a callback that receives a string and a CreateTagResult.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_create_tag", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string), typeof(global::System.Action<string, global::Zalsabex.Broker.Api.CreateTagResult>) }, null);
    return methods;
  }
  public static MethodBase[] method_new_credit_role_focus() {
    MethodBase[] methods = new MethodBase[1];
    // Every new_*_focus entry from here through new_composer_focus takes no parameters.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_credit_role_focus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_label_focus() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_label_focus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_place_focus() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_place_focus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_country_focus() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_country_focus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_channel_focus() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_channel_focus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_tag_focus() {
    MethodBase[] methods = new MethodBase[1];
    // Unlike new_focus_from_bookmark, none of these focus entries takes a ZendazoMap.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_tag_focus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_genre_focus() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_genre_focus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_history_focus() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_history_focus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_track_focus() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_track_focus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_folder_item_focus() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_folder_item_focus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_album_focus() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_album_focus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_work_focus() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_work_focus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_performer_focus() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_performer_focus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_composer_focus() {
    MethodBase[] methods = new MethodBase[1];
    // new_composer_focus is the last parameterless focus entry. The virtual browser factories come
    // next.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_composer_focus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  /// <summary>
  /// Only by_year takes an int. The other virtual browsers in this group take none or a single
  /// model argument.
  /// </summary>
  public static MethodBase[] method_new_virtual_zenvenex_artist_browser_by_year() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_virtual_zenvenex_artist_browser_by_year", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(int) }, null);
    return methods;
  }
  public static MethodBase[] method_new_virtual_zenvenex_artist_browser_recommended() {
    MethodBase[] methods = new MethodBase[1];
    // The recommended, favorite, featured and all artist browsers take no parameters.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_virtual_zenvenex_artist_browser_recommended", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_virtual_zenvenex_artist_browser_favorite() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_virtual_zenvenex_artist_browser_favorite", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_virtual_zenvenex_artist_browser_featured() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_virtual_zenvenex_artist_browser_featured", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_virtual_zenvenex_artist_browser_all() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_virtual_zenvenex_artist_browser_all", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_virtual_zenvenex_album_browser_similar() {
    MethodBase[] methods = new MethodBase[1];
    // album_browser_similar takes an AlbumLite.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_virtual_zenvenex_album_browser_similar", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AlbumLite) }, null);
    return methods;
  }
  public static MethodBase[] method_new_virtual_zenvenex_album_browser_song() {
    MethodBase[] methods = new MethodBase[1];
    // album_browser_song takes a single string.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_virtual_zenvenex_album_browser_song", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
    return methods;
  }
  public static MethodBase[] method_new_virtual_zenvenex_album_browser_artist_by_year() {
    MethodBase[] methods = new MethodBase[1];
    // The parameters are PerformerLite then string, in that order.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_virtual_zenvenex_album_browser_artist_by_year", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.PerformerLite), typeof(string) }, null);
    return methods;
  }
  public static MethodBase[] method_new_virtual_zenvenex_album_browser_artist() {
    MethodBase[] methods = new MethodBase[1];
    // album_browser_artist takes only a PerformerLite, without the string that the by_year variant
    // adds.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_virtual_zenvenex_album_browser_artist", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.PerformerLite) }, null);
    return methods;
  }
  public static MethodBase[] method_new_virtual_zenvenex_album_browser_favorite() {
    MethodBase[] methods = new MethodBase[1];
    // The favorite, recommended, popular and recent album browsers take no parameters.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_virtual_zenvenex_album_browser_favorite", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_virtual_zenvenex_album_browser_recommended() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_virtual_zenvenex_album_browser_recommended", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_virtual_zenvenex_album_browser_popular() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_virtual_zenvenex_album_browser_popular", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_virtual_zenvenex_album_browser_recent() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_virtual_zenvenex_album_browser_recent", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_virtual_zenvenex_album_browser() {
    MethodBase[] methods = new MethodBase[1];
    // The virtual album browser without a suffix takes a full Performer, not a PerformerLite, so a
    // member declared with PerformerLite would not be selected.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_virtual_zenvenex_album_browser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.Performer) }, null);
    return methods;
  }
  public static MethodBase[] method_new_virtual_folder_item_browser() {
    MethodBase[] methods = new MethodBase[1];
    // Each remaining virtual_* browser, from folder_item through track, takes no parameters.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_virtual_folder_item_browser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_virtual_history_browser() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_virtual_history_browser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_virtual_people_browser() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_virtual_people_browser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_virtual_composer_browser() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_virtual_composer_browser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_virtual_performer_browser() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_virtual_performer_browser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_virtual_album_browser() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_virtual_album_browser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_virtual_work_browser() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_virtual_work_browser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_virtual_track_browser() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_virtual_track_browser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_credit_role_browser() {
    MethodBase[] methods = new MethodBase[1];
    // Each plain new_*_browser factory, from credit_role_browser through composer_browser, takes
    // no parameters.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_credit_role_browser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_label_browser() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_label_browser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_place_browser() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_place_browser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_country_browser() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_country_browser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_channel_browser() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_channel_browser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_tag_browser() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_tag_browser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_genre_browser() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_genre_browser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_history_browser() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_history_browser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_track_browser() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_track_browser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_album_browser() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_album_browser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_performer_browser() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_performer_browser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_work_browser() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_work_browser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_composer_browser() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_composer_browser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  /// <summary>
  /// The improver takes a Playlist and a string. Every other browser factory here is parameterless.
  /// </summary>
  public static MethodBase[] method_new_playlist_improver() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_playlist_improver", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.Playlist), typeof(string) }, null);
    return methods;
  }
  public static MethodBase[] method_new_playlist_browser() {
    MethodBase[] methods = new MethodBase[1];
    // playlist_browser and file_browser take no parameters.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_playlist_browser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_new_file_browser() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_new_file_browser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_register_post_notifications_permission_handler() {
    MethodBase[] methods = new MethodBase[1];
    // Each register_*_handler entry in this group takes one parameterless System.Action.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_register_post_notifications_permission_handler", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Action) }, null);
    return methods;
  }
  public static MethodBase[] method_register_wma_warning_handler() {
    MethodBase[] methods = new MethodBase[1];
    // A handler parameter declared on RootBase as a custom delegate type would not be selected,
    // even if it takes no arguments, because it is not System.Action.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_register_wma_warning_handler", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Action) }, null);
    return methods;
  }
  public static MethodBase[] method_register_help_handler() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_register_help_handler", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Action) }, null);
    return methods;
  }
  public static MethodBase[] method_register_preferences_handler() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_register_preferences_handler", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Action) }, null);
    return methods;
  }
  public static MethodBase[] method_register_about_box_handler() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_register_about_box_handler", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Action) }, null);
    return methods;
  }
  /// <summary>
  /// Both is_path_rooted names resolve to constmethod_is_path_rooted.
  /// </summary>
  public static MethodBase[] method_is_path_rooted() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("constmethod_is_path_rooted", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
    return methods;
  }
  public static MethodBase[] constmethod_is_path_rooted() {
    MethodBase[] methods = new MethodBase[1];
    // is_path_rooted takes one string.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("constmethod_is_path_rooted", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
    return methods;
  }
  /// <summary>
  /// Both sooid_parse names resolve to constmethod_sooid_parse taking a string.
  /// </summary>
  public static MethodBase[] method_sooid_parse() {
    MethodBase[] methods = new MethodBase[1];
    // sooid_parse takes one string. The lookup ignores return types, so RootBase alone decides
    // what it returns.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("constmethod_sooid_parse", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
    return methods;
  }
  public static MethodBase[] constmethod_sooid_parse() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("constmethod_sooid_parse", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
    return methods;
  }
  public static MethodBase[] method_share_text() {
    MethodBase[] methods = new MethodBase[1];
    // share_text, open_sso_url and open_web_url each take one string.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_share_text", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
    return methods;
  }
  public static MethodBase[] method_open_sso_url() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_open_sso_url", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
    return methods;
  }
  public static MethodBase[] method_open_web_url() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_open_web_url", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
    return methods;
  }
  public static MethodBase[] method_open_perf_graphs() {
    MethodBase[] methods = new MethodBase[1];
    // open_perf_graphs takes no parameters.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_open_perf_graphs", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_create_revert_performer_edit() {
    MethodBase[] methods = new MethodBase[1];
    // Every create_*_edit and create_*_detail entry that follows takes no parameters.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_create_revert_performer_edit", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_create_revert_track_edit() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_create_revert_track_edit", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_create_revert_work_edit() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_create_revert_work_edit", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_create_revert_album_edit() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_create_revert_album_edit", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_create_many_album_edit() {
    MethodBase[] methods = new MethodBase[1];
    // The many_* and multi_* edit entries are separate RootBase members. Each is looked up by its
    // own literal name.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_create_many_album_edit", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_create_many_work_edit() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_create_many_work_edit", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_create_many_track_edit() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_create_many_track_edit", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_create_multi_album_edit() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_create_multi_album_edit", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_create_multi_work_edit() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_create_multi_work_edit", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_create_multi_track_edit() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_create_multi_track_edit", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_create_genre_edit() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_create_genre_edit", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_create_performer_edit() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_create_performer_edit", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_create_album_edit() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_create_album_edit", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_create_work_edit() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_create_work_edit", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_create_track_edit() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_create_track_edit", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_create_work_detail_basic() {
    MethodBase[] methods = new MethodBase[1];
    // The *_detail_basic entries are separate members from the plain *_detail entries below.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_create_work_detail_basic", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_create_performer_detail_basic() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_create_performer_detail_basic", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_create_album_detail_basic() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_create_album_detail_basic", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_create_work_detail() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_create_work_detail", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_create_performer_detail() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_create_performer_detail", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_create_album_detail() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_create_album_detail", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_activate_back_to_app() {
    MethodBase[] methods = new MethodBase[1];
    // activate_back_to_app and clear_back_to_app take no parameters.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_activate_back_to_app", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_clear_back_to_app() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_clear_back_to_app", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_set_share_link() {
    MethodBase[] methods = new MethodBase[1];
    // The parameters are two strings followed by two object parameters. Only declared types are
    // matched, so the order of the two strings cannot be checked here.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_set_share_link", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string), typeof(string), typeof(object), typeof(object) }, null);
    return methods;
  }
  public static MethodBase[] method_set_victrola_opened() {
    MethodBase[] methods = new MethodBase[1];
    // Takes one bool. This entry is the only way the adapter lets script change the value read by
    // the matching getter above.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_set_victrola_opened", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(bool) }, null);
    return methods;
  }
  /// <summary>
  /// Both get_testing_group names resolve to the const member taking an int.
  /// </summary>
  public static MethodBase[] method_get_testing_group() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("constmethod_get_testing_group", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(int) }, null);
    return methods;
  }
  public static MethodBase[] constmethod_get_testing_group() {
    MethodBase[] methods = new MethodBase[1];
    // get_testing_group takes one int.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("constmethod_get_testing_group", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(int) }, null);
    return methods;
  }
  /// <summary>
  /// add_genre_mapping and remove_genre_mapping share the signature (string, string,
  /// Action&lt;string&gt;).
  /// </summary>
  public static MethodBase[] method_remove_genre_mapping() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_remove_genre_mapping", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string), typeof(string), typeof(global::System.Action<string>) }, null);
    return methods;
  }
  public static MethodBase[] method_add_genre_mapping() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_add_genre_mapping", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string), typeof(string), typeof(global::System.Action<string>) }, null);
    return methods;
  }
  /// <summary>
  /// Both build_performed_by_links names resolve to the const member taking AlbumLite and string.
  /// </summary>
  public static MethodBase[] method_build_performed_by_links() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("constmethod_build_performed_by_links", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AlbumLite), typeof(string) }, null);
    return methods;
  }
  public static MethodBase[] constmethod_build_performed_by_links() {
    MethodBase[] methods = new MethodBase[1];
    // The AlbumLite comes first and the string second.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("constmethod_build_performed_by_links", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AlbumLite), typeof(string) }, null);
    return methods;
  }
  public static MethodBase[] method_get_genres_tree() {
    // GenreFocus comes from Zalsabex.Client.Models. The callback receives an IList<GenreLite>.
    MethodBase[] methods = new MethodBase[1];
    // FilterKey is a type nested inside RootBase, so moving it out of RootBase breaks this lookup
    // and the filter_match lookups.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_get_genres_tree", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Client.Models.GenreFocus), typeof(global::Zalsabex.Client.RootBase.FilterKey), typeof(global::System.Action<global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.GenreLite>>) }, null);
    return methods;
  }
  /// <summary>
  /// Both filter_match names resolve to constmethod_filter_match taking FilterKey and string.
  /// </summary>
  public static MethodBase[] method_filter_match() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("constmethod_filter_match", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Client.RootBase.FilterKey), typeof(string) }, null);
    return methods;
  }
  public static MethodBase[] constmethod_filter_match() {
    MethodBase[] methods = new MethodBase[1];
    // The FilterKey comes first, then the string.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("constmethod_filter_match", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Client.RootBase.FilterKey), typeof(string) }, null);
    return methods;
  }
  /// <summary>
  /// make_filter_key has no const alias and is looked up under its own name.
  /// </summary>
  public static MethodBase[] method_make_filter_key() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_make_filter_key", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
    return methods;
  }
  public static MethodBase[] method_add_sood_ip() {
    MethodBase[] methods = new MethodBase[1];
    // add_sood_ip takes a string and an Action<bool>.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_add_sood_ip", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string), typeof(global::System.Action<bool>) }, null);
    return methods;
  }
  public static MethodBase[] method_shutdown() {
    MethodBase[] methods = new MethodBase[1];
    // shutdown and restart_app take no parameters, and so does clear_zalsabex_cache_dir below.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_shutdown", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_restart_app() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_restart_app", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_clear_zalsabex_cache_dir() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_clear_zalsabex_cache_dir", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_show_file_in_explorer() {
    MethodBase[] methods = new MethodBase[1];
    // show_file_in_explorer takes a single string.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_show_file_in_explorer", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
    return methods;
  }
  public static MethodBase[] method_group_duplicates() {
    MethodBase[] methods = new MethodBase[1];
    // group_duplicates takes an IList<AlbumBase> and a callback that receives a string and an
    // AlbumLite.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_group_duplicates", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.AlbumBase>), typeof(global::System.Action<string, global::Zalsabex.Broker.Api.AlbumLite>) }, null);
    return methods;
  }
  /// <summary>
  /// Both sort_genres names resolve to the const member taking IList&lt;BrowserGenre&gt; and two
  /// strings.
  /// </summary>
  public static MethodBase[] method_sort_genres() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("constmethod_sort_genres", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.BrowserGenre>), typeof(string), typeof(string) }, null);
    return methods;
  }
  public static MethodBase[] constmethod_sort_genres() {
    MethodBase[] methods = new MethodBase[1];
    // The list comes first, followed by two strings.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("constmethod_sort_genres", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.BrowserGenre>), typeof(string), typeof(string) }, null);
    return methods;
  }
  public static MethodBase[] method_translate_performer_album_links_to_ids() {
    MethodBase[] methods = new MethodBase[1];
    // The translate_* entries take a Broker as their first argument.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_translate_performer_album_links_to_ids", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.Broker), typeof(global::System.Collections.Generic.IList<string>) }, null);
    return methods;
  }
  public static MethodBase[] method_translate_work_link() {
    MethodBase[] methods = new MethodBase[1];
    // translate_work_link, translate_performer_link and translate_album_link each take a Broker
    // and one string. The performer_album_links entry above takes an IList<string> instead.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_translate_work_link", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.Broker), typeof(string) }, null);
    return methods;
  }
  public static MethodBase[] method_translate_performer_link() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_translate_performer_link", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.Broker), typeof(string) }, null);
    return methods;
  }
  public static MethodBase[] method_translate_album_link() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_translate_album_link", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.Broker), typeof(string) }, null);
    return methods;
  }
  /// <summary>
  /// Both remove_details_links names resolve to the const member.
  /// </summary>
  public static MethodBase[] method_remove_details_links() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("constmethod_remove_details_links", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
    return methods;
  }
  public static MethodBase[] constmethod_remove_details_links() {
    MethodBase[] methods = new MethodBase[1];
    // remove_details_links takes one string.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("constmethod_remove_details_links", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
    return methods;
  }
  /// <summary>
  /// Both format_details_links names resolve to the const member taking two strings.
  /// </summary>
  public static MethodBase[] method_format_details_links() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("constmethod_format_details_links", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string), typeof(string) }, null);
    return methods;
  }
  public static MethodBase[] constmethod_format_details_links() {
    MethodBase[] methods = new MethodBase[1];
    // format_details_links takes two strings.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("constmethod_format_details_links", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string), typeof(string) }, null);
    return methods;
  }
  public static MethodBase[] method_add_to_library() {
    MethodBase[] methods = new MethodBase[1];
    // add_to_library takes a single object, so the member must be declared with object in that
    // position.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_add_to_library", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null);
    return methods;
  }
  public static MethodBase[] method_add_album_to_library() {
    MethodBase[] methods = new MethodBase[1];
    // add_album_to_library takes an AlbumLite and a callback that receives an AlbumBase.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_add_album_to_library", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.AlbumLite), typeof(global::System.Action<global::Zalsabex.Broker.Api.AlbumBase>) }, null);
    return methods;
  }
  public static MethodBase[] method_add_many_to_library() {
    MethodBase[] methods = new MethodBase[1];
    // The parameter must be declared as IEnumerable<object>. A narrower collection type on
    // RootBase would not match.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_add_many_to_library", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Collections.Generic.IEnumerable<object>) }, null);
    return methods;
  }
  public static MethodBase[] method_get_all_album_stats() {
    MethodBase[] methods = new MethodBase[1];
    // get_all_album_stats takes no parameters.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_get_all_album_stats", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_get_extended_track_info() {
    MethodBase[] methods = new MethodBase[1];
    // get_extended_track_info takes an IList<TrackBase> and a callback that receives a string and
    // an IList<ExtendedTrackInfo>.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_get_extended_track_info", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TrackBase>), typeof(global::System.Action<string, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.ExtendedTrackInfo>>) }, null);
    return methods;
  }
  public static MethodBase[] method_scan_for_roonboxes() {
    MethodBase[] methods = new MethodBase[1];
    // The first Action takes a DiscoveredZalsabexBox, a type nested in RootBase. The second Action
    // takes no arguments.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_scan_for_roonboxes", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Action<global::Zalsabex.Client.RootBase.DiscoveredZalsabexBox>), typeof(global::System.Action) }, null);
    return methods;
  }
  public static MethodBase[] method_network_ping() {
    MethodBase[] methods = new MethodBase[1];
    // network_ping takes only an Action<bool> callback.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_network_ping", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Action<bool>) }, null);
    return methods;
  }
  public static MethodBase[] method_rescan_remote_brokers() {
    MethodBase[] methods = new MethodBase[1];
    // rescan_remote_brokers takes no parameters.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_rescan_remote_brokers", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_register_broker_may_need_check_handler() {
    MethodBase[] methods = new MethodBase[1];
    // register_broker_may_need_check_handler takes a parameterless System.Action, like the
    // register_*_handler entries above.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_register_broker_may_need_check_handler", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Action) }, null);
    return methods;
  }
  public static MethodBase[] method_find_remote_broker_by_id() {
    MethodBase[] methods = new MethodBase[1];
    // find_remote_broker_by_id and find_broker_by_id each take one string.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_find_remote_broker_by_id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
    return methods;
  }
  public static MethodBase[] method_find_broker_by_id() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_find_broker_by_id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
    return methods;
  }
  public static MethodBase[] method_enable_media_keys() {
    MethodBase[] methods = new MethodBase[1];
    // enable_media_keys and update_media_keys take no parameters.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_enable_media_keys", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_update_media_keys() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_update_media_keys", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_register_forward_back_gesture_handler() {
    MethodBase[] methods = new MethodBase[1];
    // The callback shape is (string, double, double). Changing it to float or int breaks the
    // match.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_register_forward_back_gesture_handler", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::System.Action<string, double, double>) }, null);
    return methods;
  }
  public static MethodBase[] method_start_velnenia() {
    MethodBase[] methods = new MethodBase[1];
    // start_velnenia and get_local_server_id take no parameters.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_start_velnenia", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_get_local_server_id() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_get_local_server_id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_set_broker() {
    MethodBase[] methods = new MethodBase[1];
    // The target takes the Broker instance directly.
    methods[0] = typeof(global::Zalsabex.Client.RootBase).GetMethod("method_set_broker", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(global::Zalsabex.Broker.Api.Broker) }, null);
    // Each lookup in this class is independent. Exposing another RootBase member means adding a
    // new static method with its own literal name and Type array.
    return methods;
  }
}
