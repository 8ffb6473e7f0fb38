/*
 * Exposes members of the playlist-item browser models and of PlaylistFolder to a Binding layer,
 * with one static adapter class per model type. The method_* and constmethod_* entries each
 * resolve one target method by reflection, using its name and exact parameter types, and return it
 * in a new one-element MethodBase array. The property_get_* entries cast the untyped object to the
 * model type, read a member, and wrap the result with Binding.MakeDynamic. The property_set_*
 * entries coerce an incoming Value back to the member's type. The subscribe and unsubscribe pairs
 * attach and detach the binding's Handler1 on the model's Changed event, and unsubscribe removes
 * the handler only because it rebuilds an equal delegate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Numerics;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;
using Zendazo.Runtime;
/// <summary>
/// Adapter for VirtualBrowser closed over PlaylistItem, PlaylistItemBase, PlaylistItemFocus and
/// VirtualPlaylistItemQuery. Its casts throw InvalidCastException if obj is a VirtualBrowser closed
/// over any other type arguments.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_VirtualBrowser_bt_4l_Zalsabex_Broker_Api_PlaylistItem_c_Zalsabex_Broker_Api_PlaylistItemBase_c_Zalsabex_Client_Models_PlaylistItemFocus_c_Zalsabex_Broker_Api_VirtualPlaylistItemQuery_l {
  /// <summary>
  /// Looks up the instance method on VirtualBrowser itself, matching exactly one
  /// Action&lt;VirtualBrowserBase&gt; parameter. NonPublic is included, so private or internal
  /// targets also match. If nothing matches, GetMethod returns null and the array holds null
  /// instead of throwing.
  /// </summary>
  public static MethodBase[] method_unregister_on_refresh() {
    // A new array is built and the reflection lookup repeated on every call, so callers never
    // share or mutate one cached array.
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(VirtualBrowser<PlaylistItem, PlaylistItemBase, PlaylistItemFocus, VirtualPlaylistItemQuery>).GetMethod("method_unregister_on_refresh", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(System.Action<VirtualBrowserBase>) }, null);
    return methods;
  }
  /// <summary>
  /// Takes the same Action&lt;VirtualBrowserBase&gt; parameter type as the unregister entry above,
  /// so one callback value fits both.
  /// </summary>
  public static MethodBase[] method_register_on_refresh() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(VirtualBrowser<PlaylistItem, PlaylistItemBase, PlaylistItemFocus, VirtualPlaylistItemQuery>).GetMethod("method_register_on_refresh", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(System.Action<VirtualBrowserBase>) }, null);
    return methods;
  }
  /// <summary>
  /// The callback parameter is IList&lt;PlaylistItemBase&gt;, the base item type, not
  /// IList&lt;PlaylistItem&gt;.
  /// </summary>
  public static MethodBase[] method_get_selected_items() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(VirtualBrowser<PlaylistItem, PlaylistItemBase, PlaylistItemFocus, VirtualPlaylistItemQuery>).GetMethod("method_get_selected_items", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(System.Action<System.Collections.Generic.IList<PlaylistItemBase>>) }, null);
    return methods;
  }
  /// <summary>
  /// The member is read fresh on each call and nothing is cached here. A null obj passes the cast
  /// and then throws NullReferenceException on the member access.
  /// </summary>
  public static Value property_get_focus(Binding binding, object obj) {
    return binding.MakeDynamic(((VirtualBrowser<PlaylistItem, PlaylistItemBase, PlaylistItemFocus, VirtualPlaylistItemQuery>)obj).property_focus);
  }
  /// <summary>
  /// CreateDelegate binds Handler1(object) with the binding instance as target. A method taking
  /// object fits Action&lt;VirtualBrowserBase&gt; through parameter contravariance for reference
  /// types. If Handler1(object) is not found, CreateDelegate throws ArgumentNullException.
  /// </summary>
  public static void subscribe(Binding binding, object obj) {
    ((VirtualBrowser<PlaylistItem, PlaylistItemBase, PlaylistItemFocus, VirtualPlaylistItemQuery>)obj).Changed += (System.Action<VirtualBrowserBase>)Delegate.CreateDelegate(typeof(System.Action<VirtualBrowserBase>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }
  /// <summary>
  /// A new delegate is built rather than reusing the one from subscribe; removal still works
  /// because delegate equality compares target and method. Each subscribe adds one more handler, so
  /// two subscribes for one binding need two unsubscribes, and -= with nothing attached does
  /// nothing.
  /// </summary>
  public static void unsubscribe(Binding binding, object obj) {
    ((VirtualBrowser<PlaylistItem, PlaylistItemBase, PlaylistItemFocus, VirtualPlaylistItemQuery>)obj).Changed -= (System.Action<VirtualBrowserBase>)Delegate.CreateDelegate(typeof(System.Action<VirtualBrowserBase>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }
}
/// <summary>
/// Adapter for the non-generic VirtualBrowserBase, covering selection, refresh, navigation and
/// state properties.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_VirtualBrowserBase {
  /// <summary>
  /// The item is typed as object here, so the lookup matches only the (object, bool) overload of
  /// SelectToggle.
  /// </summary>
  public static MethodBase[] method_select_toggle() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(VirtualBrowserBase).GetMethod("SelectToggle", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object), typeof(bool) }, null);
    return methods;
  }
  /// <summary>
  /// Two object endpoints plus a bool. A SelectRange overload with other parameter types would not
  /// be matched.
  /// </summary>
  public static MethodBase[] method_select_range() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(VirtualBrowserBase).GetMethod("SelectRange", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object), typeof(object), typeof(bool) }, null);
    return methods;
  }
  /// <summary>
  /// An empty Type array selects only the parameterless overload of SelectNone.
  /// </summary>
  public static MethodBase[] method_select_none() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(VirtualBrowserBase).GetMethod("SelectNone", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_select_all() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(VirtualBrowserBase).GetMethod("SelectAll", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_refresh() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(VirtualBrowserBase).GetMethod("Refresh", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  /// <summary>
  /// The Action&lt;int&gt; callback is part of the signature, so the result reaches the caller as
  /// an int through that callback.
  /// </summary>
  public static MethodBase[] method_jump_to() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(VirtualBrowserBase).GetMethod("JumpTo", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(IJumpTo), typeof(string), typeof(System.Action<int>) }, null);
    return methods;
  }
  public static MethodBase[] method_discard() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(VirtualBrowserBase).GetMethod("Discard", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  /// <summary>
  /// Reads SelectedCount from the model on each call.
  /// </summary>
  public static Value property_get_selected_count(Binding binding, object obj) {
    return binding.MakeDynamic(((VirtualBrowserBase)obj).SelectedCount);
  }
  /// <summary>
  /// The async variants have the same parameters as their synchronous forms plus a trailing
  /// System.Action. The exact-type lookup therefore never returns the synchronous overload by
  /// mistake.
  /// </summary>
  public static MethodBase[] method_async_select_toggle() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(VirtualBrowserBase).GetMethod("AsyncSelectToggle", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object), typeof(bool), typeof(System.Action) }, null);
    return methods;
  }
  /// <summary>
  /// Same pattern: (object, object, bool) followed by the completion Action.
  /// </summary>
  public static MethodBase[] method_async_select_range() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(VirtualBrowserBase).GetMethod("AsyncSelectRange", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object), typeof(object), typeof(bool), typeof(System.Action) }, null);
    return methods;
  }
  /// <summary>
  /// The completion Action is the only parameter.
  /// </summary>
  public static MethodBase[] method_async_select_none() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(VirtualBrowserBase).GetMethod("AsyncSelectNone", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(System.Action) }, null);
    return methods;
  }
  public static MethodBase[] method_async_select_all() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(VirtualBrowserBase).GetMethod("AsyncSelectAll", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(System.Action) }, null);
    return methods;
  }
  /// <summary>
  /// Sections is passed to MakeDynamic as is; any conversion is left to the binding.
  /// </summary>
  public static Value property_get_sections(Binding binding, object obj) {
    return binding.MakeDynamic(((VirtualBrowserBase)obj).Sections);
  }
  public static Value property_get_loading_time_ms(Binding binding, object obj) {
    return binding.MakeDynamic(((VirtualBrowserBase)obj).LoadingTimeMs);
  }
  /// <summary>
  /// Matches JumpTo's string and Action&lt;int&gt; parameters, but without the leading IJumpTo.
  /// </summary>
  public static MethodBase[] method_alpha_nav_jump_to() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(VirtualBrowserBase).GetMethod("AlphaNavJumpTo", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string), typeof(System.Action<int>) }, null);
    return methods;
  }
  /// <summary>
  /// The response comes back through an Action&lt;AlphaNavResponse&gt; callback, not as a return
  /// value.
  /// </summary>
  public static MethodBase[] method_alpha_nav_get_list() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(VirtualBrowserBase).GetMethod("AlphaNavGetList", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string), typeof(System.Action<AlphaNavResponse>) }, null);
    return methods;
  }
  public static Value property_get_loading(Binding binding, object obj) {
    return binding.MakeDynamic(((VirtualBrowserBase)obj).Loading);
  }
  public static Value property_get_items(Binding binding, object obj) {
    return binding.MakeDynamic(((VirtualBrowserBase)obj).Items);
  }
  public static Value property_get_is_custom(Binding binding, object obj) {
    return binding.MakeDynamic(((VirtualBrowserBase)obj).IsCustom);
  }
  public static Value property_get_count(Binding binding, object obj) {
    return binding.MakeDynamic(((VirtualBrowserBase)obj).Count);
  }
  public static Value property_get_all_selected(Binding binding, object obj) {
    return binding.MakeDynamic(((VirtualBrowserBase)obj).AllSelected);
  }
  /// <summary>
  /// AllSelected is the only writable property in this class. The Value is coerced toward bool by
  /// the binding, then cast with (bool), and only after that does the model's setter run.
  /// </summary>
  public static void property_set_all_selected(Binding binding, object obj, Value value) {
    ((VirtualBrowserBase)obj).AllSelected = (bool)binding.CoerceValue(value, typeof(bool));
  }
}
/// <summary>
/// PlaylistItemBrowser exposes only its Deleted value here.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_PlaylistItemBrowser {
  public static Value property_get_deleted(Binding binding, object obj) {
    return binding.MakeDynamic(((PlaylistItemBrowser)obj).Deleted);
  }
}
/// <summary>
/// Adapter for Browser closed over PlaylistItem, PlaylistItemFocus and Browser&lt;PlaylistItem,
/// PlaylistItemFocus&gt;'s nested Element type.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_Browser_bt_3l_Zalsabex_Broker_Api_PlaylistItem_c_Zalsabex_Client_Models_PlaylistItemFocus_c_Zalsabex_Client_Models_Browser_bt_2_p_Elementl_Zalsabex_Broker_Api_PlaylistItem_c_Zalsabex_Client_Models_PlaylistItemFocus_l_l {
  /// <summary>
  /// This looks up "constmethod_get_all_items", the same name the next entry uses. Both adapter
  /// names therefore return the same target method.
  /// </summary>
  public static MethodBase[] method_get_all_items() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(Browser<PlaylistItem, PlaylistItemFocus, global::Zalsabex.Client.Models.Browser<PlaylistItem, PlaylistItemFocus>.Element>).GetMethod("constmethod_get_all_items", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  /// <summary>
  /// Parameterless lookup. A null result means the target has a different signature.
  /// </summary>
  public static MethodBase[] constmethod_get_all_items() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(Browser<PlaylistItem, PlaylistItemFocus, global::Zalsabex.Client.Models.Browser<PlaylistItem, PlaylistItemFocus>.Element>).GetMethod("constmethod_get_all_items", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  /// <summary>
  /// The callback parameter is IList&lt;PlaylistItem&gt;, unlike the virtual browser's
  /// IList&lt;PlaylistItemBase&gt;.
  /// </summary>
  public static MethodBase[] method_get_selected_items() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(Browser<PlaylistItem, PlaylistItemFocus, global::Zalsabex.Client.Models.Browser<PlaylistItem, PlaylistItemFocus>.Element>).GetMethod("method_get_selected_items", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(System.Action<System.Collections.Generic.IList<PlaylistItem>>) }, null);
    return methods;
  }
  /// <summary>
  /// Like the all-items pair, this resolves "constmethod_get_selected_elements", so it returns the
  /// same method as the entry that follows.
  /// </summary>
  public static MethodBase[] method_get_selected_elements() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(Browser<PlaylistItem, PlaylistItemFocus, global::Zalsabex.Client.Models.Browser<PlaylistItem, PlaylistItemFocus>.Element>).GetMethod("constmethod_get_selected_elements", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] constmethod_get_selected_elements() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(Browser<PlaylistItem, PlaylistItemFocus, global::Zalsabex.Client.Models.Browser<PlaylistItem, PlaylistItemFocus>.Element>).GetMethod("constmethod_get_selected_elements", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  /// <summary>
  /// Reads property_focus through the fully closed Browser type; obj must be exactly that closed
  /// type.
  /// </summary>
  public static Value property_get_focus(Binding binding, object obj) {
    return binding.MakeDynamic(((Browser<PlaylistItem, PlaylistItemFocus, global::Zalsabex.Client.Models.Browser<PlaylistItem, PlaylistItemFocus>.Element>)obj).property_focus);
  }
  /// <summary>
  /// property_items is wrapped directly with MakeDynamic on each read.
  /// </summary>
  public static Value property_get_items(Binding binding, object obj) {
    return binding.MakeDynamic(((Browser<PlaylistItem, PlaylistItemFocus, global::Zalsabex.Client.Models.Browser<PlaylistItem, PlaylistItemFocus>.Element>)obj).property_items);
  }
  /// <summary>
  /// Changed has type DataSourceChangedDelegate here, so Handler1(object) must be bindable to that
  /// delegate type, or CreateDelegate throws.
  /// </summary>
  public static void subscribe(Binding binding, object obj) {
    ((Browser<PlaylistItem, PlaylistItemFocus, global::Zalsabex.Client.Models.Browser<PlaylistItem, PlaylistItemFocus>.Element>)obj).Changed += (System.DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }
  /// <summary>
  /// Removal depends on delegate equality, as in the virtual browser adapter: same binding target,
  /// same Handler1 method.
  /// </summary>
  public static void unsubscribe(Binding binding, object obj) {
    ((Browser<PlaylistItem, PlaylistItemFocus, global::Zalsabex.Client.Models.Browser<PlaylistItem, PlaylistItemFocus>.Element>)obj).Changed -= (System.DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }
}
/// <summary>
/// Adapter for BrowserBase. It has no SelectRange, SelectNone, SelectAll or async entries. Its
/// SelectToggle takes BrowserBase.ElementBase, so an object-typed overload would not match.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_BrowserBase {
  public static MethodBase[] method_select_toggle() {
    MethodBase[] methods = new MethodBase[1];
    // The parameter types must be exactly (BrowserBase.ElementBase, bool).
    methods[0] = typeof(BrowserBase).GetMethod("SelectToggle", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(BrowserBase.ElementBase), typeof(bool) }, null);
    return methods;
  }
  public static MethodBase[] method_refresh() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(BrowserBase).GetMethod("Refresh", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static MethodBase[] method_jump_to() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(BrowserBase).GetMethod("JumpTo", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(IJumpTo), typeof(string), typeof(System.Action<int>) }, null);
    return methods;
  }
  public static MethodBase[] method_discard() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(BrowserBase).GetMethod("Discard", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
    return methods;
  }
  public static Value property_get_selected_count(Binding binding, object obj) {
    return binding.MakeDynamic(((BrowserBase)obj).SelectedCount);
  }
  public static MethodBase[] method_alpha_nav_jump_to() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(BrowserBase).GetMethod("AlphaNavJumpTo", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string), typeof(System.Action<int>) }, null);
    return methods;
  }
  public static MethodBase[] method_alpha_nav_get_list() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(BrowserBase).GetMethod("AlphaNavGetList", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string), typeof(System.Action<AlphaNavResponse>) }, null);
    return methods;
  }
  public static Value property_get_loading(Binding binding, object obj) {
    return binding.MakeDynamic(((BrowserBase)obj).Loading);
  }
  public static Value property_get_is_custom(Binding binding, object obj) {
    return binding.MakeDynamic(((BrowserBase)obj).IsCustom);
  }
  public static Value property_get_count(Binding binding, object obj) {
    return binding.MakeDynamic(((BrowserBase)obj).Count);
  }
  public static Value property_get_all_selected(Binding binding, object obj) {
    return binding.MakeDynamic(((BrowserBase)obj).AllSelected);
  }
  /// <summary>
  /// Same setter pattern as the virtual base: coerce toward bool, cast, then assign AllSelected on
  /// the model.
  /// </summary>
  public static void property_set_all_selected(Binding binding, object obj, Value value) {
    ((BrowserBase)obj).AllSelected = (bool)binding.CoerceValue(value, typeof(bool));
  }
}
/// <summary>
/// Adapter for PlaylistFolder. Its method entries resolve static helpers on
/// brooexposure_BROKERPlaylistFolder that take the folder as a parameter. Its properties read
/// either through those helpers or directly from PlaylistFolder members.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_PlaylistFolder {
  public static MethodBase[] method_get_all_sub_playlists() {
    MethodBase[] methods = new MethodBase[1];
    // BindingFlags.Static replaces Instance here. An instance method with this name would not
    // match, and the folder is passed as an argument, not as the invocation target.
    methods[0] = typeof(brooexposure_BROKERPlaylistFolder).GetMethod("method_get_all_sub_playlists", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(PlaylistFolder) }, null);
    return methods;
  }
  public static MethodBase[] method_get_all_sub_folders() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(brooexposure_BROKERPlaylistFolder).GetMethod("method_get_all_sub_folders", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(PlaylistFolder) }, null);
    return methods;
  }
  public static MethodBase[] method_get_path_folders() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(brooexposure_BROKERPlaylistFolder).GetMethod("method_get_path_folders", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(PlaylistFolder) }, null);
    return methods;
  }
  /// <summary>
  /// Takes two PlaylistFolder parameters. Which one is tested as the descendant depends on the
  /// helper's own parameter order.
  /// </summary>
  public static MethodBase[] method_is_descendant_of() {
    MethodBase[] methods = new MethodBase[1];
    methods[0] = typeof(brooexposure_BROKERPlaylistFolder).GetMethod("method_is_descendant_of", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(PlaylistFolder), typeof(PlaylistFolder) }, null);
    return methods;
  }
  /// <summary>
  /// The value is computed by a static helper on brooexposure_BROKERPlaylistFolder, not read from a
  /// PlaylistFolder member. The same holds for the next five property getters.
  /// </summary>
  public static Value property_get_is_root(Binding binding, object obj) {
    return binding.MakeDynamic(brooexposure_BROKERPlaylistFolder.property_get_is_root((PlaylistFolder)obj));
  }
  public static Value property_get_should_display_folder(Binding binding, object obj) {
    return binding.MakeDynamic(brooexposure_BROKERPlaylistFolder.property_get_should_display_folder((PlaylistFolder)obj));
  }
  public static Value property_get_is_service_folder(Binding binding, object obj) {
    return binding.MakeDynamic(brooexposure_BROKERPlaylistFolder.property_get_is_service_folder((PlaylistFolder)obj));
  }
  public static Value property_get_is_restricted_folder(Binding binding, object obj) {
    return binding.MakeDynamic(brooexposure_BROKERPlaylistFolder.property_get_is_restricted_folder((PlaylistFolder)obj));
  }
  public static Value property_get_is_zalsabex_folder(Binding binding, object obj) {
    return binding.MakeDynamic(brooexposure_BROKERPlaylistFolder.property_get_is_zalsabex_folder((PlaylistFolder)obj));
  }
  public static Value property_get_modification_time(Binding binding, object obj) {
    return binding.MakeDynamic(brooexposure_BROKERPlaylistFolder.property_get_modification_time((PlaylistFolder)obj));
  }
  /// <summary>
  /// From here on, values are read directly from PlaylistFolder members rather than through the
  /// helper class.
  /// </summary>
  public static Value property_get_total_playlist_count(Binding binding, object obj) {
    return binding.MakeDynamic(((PlaylistFolder)obj).TotalPlaylistCount);
  }
  public static Value property_get_playlists(Binding binding, object obj) {
    return binding.MakeDynamic(((PlaylistFolder)obj).Playlists);
  }
  public static Value property_get_playlist_folder_id(Binding binding, object obj) {
    return binding.MakeDynamic(((PlaylistFolder)obj).PlaylistFolderId);
  }
  /// <summary>
  /// Parent is wrapped as is, and the helper-based root check above is separate from this value.
  /// </summary>
  public static Value property_get_parent(Binding binding, object obj) {
    return binding.MakeDynamic(((PlaylistFolder)obj).Parent);
  }
  public static Value property_get_name(Binding binding, object obj) {
    return binding.MakeDynamic(((PlaylistFolder)obj).Name);
  }
  public static Value property_get_is_deleted(Binding binding, object obj) {
    return binding.MakeDynamic(((PlaylistFolder)obj).IsDeleted);
  }
  public static Value property_get_folder_type(Binding binding, object obj) {
    return binding.MakeDynamic(((PlaylistFolder)obj).FolderType);
  }
  public static Value property_get_children(Binding binding, object obj) {
    return binding.MakeDynamic(((PlaylistFolder)obj).Children);
  }
  /// <summary>
  /// On PlaylistFolder, Changed has type Action&lt;PlaylistFolder&gt;. Handler1(object) binds to it
  /// through the same reference-type contravariance used above.
  /// </summary>
  public static void subscribe(Binding binding, object obj) {
    ((PlaylistFolder)obj).Changed += (System.Action<PlaylistFolder>)Delegate.CreateDelegate(typeof(System.Action<PlaylistFolder>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }
  /// <summary>
  /// Rebuilds an equal delegate so -= removes the handler that subscribe added for this binding.
  /// </summary>
  public static void unsubscribe(Binding binding, object obj) {
    ((PlaylistFolder)obj).Changed -= (System.Action<PlaylistFolder>)Delegate.CreateDelegate(typeof(System.Action<PlaylistFolder>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }
}
