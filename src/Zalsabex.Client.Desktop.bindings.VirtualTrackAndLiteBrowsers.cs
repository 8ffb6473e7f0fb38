#pragma warning disable CS0105
using System;
using System.Collections;
using System.Collections.Generic;
using Zendazo.Runtime;
using Zalsabex.BitsManagement;
using System;
using Zalsabex.Client;
using Zalsabex.Broker.Api;
using Zalsabex.BitsManagement.Contracts;
using Zalsabex.Client.Models;
using System.Reflection;

/// <summary>
/// Getters for the selection summary of a track browser; every member follows one pattern: cast o0,
/// read a property_ member, wrap it with MakeDynamic.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_VirtualTrackBrowser {
  /// <summary>
  /// The cast is unchecked until it runs: an o0 of another type throws InvalidCastException, and a
  /// null o0 passes the cast but throws NullReferenceException on the member access.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_stats(Zendazo.Runtime.Binding b, object o0) => b.MakeDynamic(((Zalsabex.Client.Models.VirtualTrackBrowser)o0).property_stats);
  public static Zendazo.Runtime.Value property_get_selection_tags(Zendazo.Runtime.Binding b, object o0) => b.MakeDynamic(((Zalsabex.Client.Models.VirtualTrackBrowser)o0).property_selection_tags);
  /// <summary>
  /// The three is_all getters for kkbox, qobuz and tidal each read their own property; the adapter
  /// only forwards them and combines or derives nothing.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_selection_is_all_kkbox(Zendazo.Runtime.Binding b, object o0) => b.MakeDynamic(((Zalsabex.Client.Models.VirtualTrackBrowser)o0).property_selection_is_all_kkbox);
  public static Zendazo.Runtime.Value property_get_selection_is_all_qobuz(Zendazo.Runtime.Binding b, object o0) => b.MakeDynamic(((Zalsabex.Client.Models.VirtualTrackBrowser)o0).property_selection_is_all_qobuz);
  public static Zendazo.Runtime.Value property_get_selection_is_all_tidal(Zendazo.Runtime.Binding b, object o0) => b.MakeDynamic(((Zalsabex.Client.Models.VirtualTrackBrowser)o0).property_selection_is_all_tidal);
  /// <summary>
  /// The count getters from here down to the listen-later pair pass each count through MakeDynamic
  /// unchanged, so any clamping or totalling is done by the model, not here.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_selection_is_playable_count(Zendazo.Runtime.Binding b, object o0) => b.MakeDynamic(((Zalsabex.Client.Models.VirtualTrackBrowser)o0).property_selection_is_playable_count);
  public static Zendazo.Runtime.Value property_get_selection_not_is_hidden_count(Zendazo.Runtime.Binding b, object o0) => b.MakeDynamic(((Zalsabex.Client.Models.VirtualTrackBrowser)o0).property_selection_not_is_hidden_count);
  public static Zendazo.Runtime.Value property_get_selection_is_hidden_count(Zendazo.Runtime.Binding b, object o0) => b.MakeDynamic(((Zalsabex.Client.Models.VirtualTrackBrowser)o0).property_selection_is_hidden_count);
  public static Zendazo.Runtime.Value property_get_selection_is_banned_count(Zendazo.Runtime.Binding b, object o0) => b.MakeDynamic(((Zalsabex.Client.Models.VirtualTrackBrowser)o0).property_selection_is_banned_count);
  public static Zendazo.Runtime.Value property_get_selection_is_favorite_count(Zendazo.Runtime.Binding b, object o0) => b.MakeDynamic(((Zalsabex.Client.Models.VirtualTrackBrowser)o0).property_selection_is_favorite_count);
  public static Zendazo.Runtime.Value property_get_selection_exportable_count(Zendazo.Runtime.Binding b, object o0) => b.MakeDynamic(((Zalsabex.Client.Models.VirtualTrackBrowser)o0).property_selection_exportable_count);
  public static Zendazo.Runtime.Value property_get_selection_editable_count(Zendazo.Runtime.Binding b, object o0) => b.MakeDynamic(((Zalsabex.Client.Models.VirtualTrackBrowser)o0).property_selection_editable_count);
  public static Zendazo.Runtime.Value property_get_selection_is_identified_count(Zendazo.Runtime.Binding b, object o0) => b.MakeDynamic(((Zalsabex.Client.Models.VirtualTrackBrowser)o0).property_selection_is_identified_count);
  /// <summary>
  /// Removable and addable listen-later counts are separate properties, so the binding can show
  /// both actions for a mixed selection without the adapter computing either.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_selection_removable_listen_later_items_count(Zendazo.Runtime.Binding b, object o0) => b.MakeDynamic(((Zalsabex.Client.Models.VirtualTrackBrowser)o0).property_selection_removable_listen_later_items_count);
  public static Zendazo.Runtime.Value property_get_selection_addable_listen_later_items_count(Zendazo.Runtime.Binding b, object o0) => b.MakeDynamic(((Zalsabex.Client.Models.VirtualTrackBrowser)o0).property_selection_addable_listen_later_items_count);
  /// <summary>
  /// The supports_ getters give the binding ready-made flags, which keeps capability rules inside
  /// the model rather than in this adapter.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_selection_supports_add_to_library(Zendazo.Runtime.Binding b, object o0) => b.MakeDynamic(((Zalsabex.Client.Models.VirtualTrackBrowser)o0).property_selection_supports_add_to_library);
  public static Zendazo.Runtime.Value property_get_selection_supports_export(Zendazo.Runtime.Binding b, object o0) => b.MakeDynamic(((Zalsabex.Client.Models.VirtualTrackBrowser)o0).property_selection_supports_export);
  /// <summary>
  /// contains_local_items and contains_library_items are read independently, so both can be
  /// reported for the same selection.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_selection_contains_local_items(Zendazo.Runtime.Binding b, object o0) => b.MakeDynamic(((Zalsabex.Client.Models.VirtualTrackBrowser)o0).property_selection_contains_local_items);
  /// <summary>
  /// Last getter of this class; the class has no method or event entries, so it only reads state
  /// and never subscribes to changes.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_selection_contains_library_items(Zendazo.Runtime.Binding b, object o0) => b.MakeDynamic(((Zalsabex.Client.Models.VirtualTrackBrowser)o0).property_selection_contains_library_items);
}
/// <summary>
/// Adapter for the virtual browser closed over TrackLite, TrackBase, TrackFocus and
/// VirtualTrackLiteQuery; every cast below must name all four type arguments in this order or the
/// cast fails at run time.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_VirtualBrowser_bt_4l_Zalsabex_Broker_Api_TrackLite_c_Zalsabex_Broker_Api_TrackBase_c_Zalsabex_Client_Models_TrackFocus_c_Zalsabex_Broker_Api_VirtualTrackLiteQuery_l {
  /// <summary>
  /// Exposes the browser's focus through the same cast-and-wrap path as the track browser getters.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_focus(Zendazo.Runtime.Binding b, object o0) => b.MakeDynamic(((Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.TrackLite, Zalsabex.Broker.Api.TrackBase, Zalsabex.Client.Models.TrackFocus, Zalsabex.Broker.Api.VirtualTrackLiteQuery>)o0).property_focus);
  /// <summary>
  /// GetMethod searches public and non-public instance methods and matches only the overload taking
  /// Action&lt;VirtualBrowserBase&gt;; if none matches, the returned array holds a single null
  /// element rather than being empty.
  /// </summary>
  public static MethodBase[] method_unregister_on_refresh() => new MethodBase[] {typeof(Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.TrackLite, Zalsabex.Broker.Api.TrackBase, Zalsabex.Client.Models.TrackFocus, Zalsabex.Broker.Api.VirtualTrackLiteQuery>).GetMethod("method_unregister_on_refresh", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(Action<Zalsabex.Client.Models.VirtualBrowserBase>)}, null)};
  /// <summary>
  /// Same lookup as the unregister entry above, with the same exact
  /// Action&lt;VirtualBrowserBase&gt; signature, so register and unregister resolve to a matching
  /// pair of callback methods.
  /// </summary>
  public static MethodBase[] method_register_on_refresh() => new MethodBase[] {typeof(Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.TrackLite, Zalsabex.Broker.Api.TrackBase, Zalsabex.Client.Models.TrackFocus, Zalsabex.Broker.Api.VirtualTrackLiteQuery>).GetMethod("method_register_on_refresh", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(Action<Zalsabex.Client.Models.VirtualBrowserBase>)}, null)};
  /// <summary>
  /// The selection lookup matches the overload whose callback receives IList&lt;TrackBase&gt;, the
  /// browser's second type argument, not TrackLite; a caller invoking it must supply a delegate of
  /// exactly that type.
  /// </summary>
  public static MethodBase[] method_get_selected_items() => new MethodBase[] {typeof(Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.TrackLite, Zalsabex.Broker.Api.TrackBase, Zalsabex.Client.Models.TrackFocus, Zalsabex.Broker.Api.VirtualTrackLiteQuery>).GetMethod("method_get_selected_items", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(Action<IList<Zalsabex.Broker.Api.TrackBase>>)}, null)};
  /// <summary>
  /// Changed is typed Action&lt;VirtualBrowserBase&gt; while Handler1 takes object; CreateDelegate
  /// binds them because a reference-type argument can be received as object. If Handler1(object) is
  /// not found, GetMethod returns null and CreateDelegate throws ArgumentNullException. The
  /// reflection runs again on each call and nothing is cached.
  /// </summary>
  public static void subscribe(Zendazo.Runtime.Binding b, object o0) => ((Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.TrackLite, Zalsabex.Broker.Api.TrackBase, Zalsabex.Client.Models.TrackFocus, Zalsabex.Broker.Api.VirtualTrackLiteQuery>)o0).Changed += (Action<Zalsabex.Client.Models.VirtualBrowserBase>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.Models.VirtualBrowserBase>), b, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(object)}, null));
  /// <summary>
  /// A fresh delegate is built here, yet -= still removes the one added by subscribe, because
  /// delegate equality compares target and method. With the usual multicast event, subscribing
  /// twice adds two entries and each unsubscribe removes one.
  /// </summary>
  public static void unsubscribe(Zendazo.Runtime.Binding b, object o0) => ((Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.TrackLite, Zalsabex.Broker.Api.TrackBase, Zalsabex.Client.Models.TrackFocus, Zalsabex.Broker.Api.VirtualTrackLiteQuery>)o0).Changed -= (Action<Zalsabex.Client.Models.VirtualBrowserBase>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.Models.VirtualBrowserBase>), b, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(object)}, null));
}
/// <summary>
/// Adapter for Browser over CreditRoleLite and CreditRoleFocus, whose third type argument is the
/// nested Element type of the two-argument Browser with the same item and focus types.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_Browser_bt_3l_Zalsabex_Broker_Api_CreditRoleLite_c_Zalsabex_Client_Models_CreditRoleFocus_c_Zalsabex_Client_Models_Browser_bt_2_p_Elementl_Zalsabex_Broker_Api_CreditRoleLite_c_Zalsabex_Client_Models_CreditRoleFocus_l_l {
  /// <summary>
  /// Focus is read through the fully closed three-argument type; an object built with different
  /// type arguments fails this cast even if it has the same members.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_focus(Zendazo.Runtime.Binding b, object o0) => b.MakeDynamic(((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.CreditRoleLite, Zalsabex.Client.Models.CreditRoleFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.CreditRoleLite, Zalsabex.Client.Models.CreditRoleFocus>.Element>)o0).property_focus);
  /// <summary>
  /// Exposes the items property wrapped by MakeDynamic; the adapter does not copy or filter the
  /// collection itself.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_items(Zendazo.Runtime.Binding b, object o0) => b.MakeDynamic(((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.CreditRoleLite, Zalsabex.Client.Models.CreditRoleFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.CreditRoleLite, Zalsabex.Client.Models.CreditRoleFocus>.Element>)o0).property_items);
  /// <summary>
  /// Looks up constmethod_get_all_items, not method_get_all_items, so this entry and the next
  /// resolve to the same parameterless member.
  /// </summary>
  public static MethodBase[] method_get_all_items() => new MethodBase[] {typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.CreditRoleLite, Zalsabex.Client.Models.CreditRoleFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.CreditRoleLite, Zalsabex.Client.Models.CreditRoleFocus>.Element>).GetMethod("constmethod_get_all_items", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {}, null)};
  /// <summary>
  /// The empty Type array restricts the match to a parameterless overload; an overload with
  /// arguments would not be returned here.
  /// </summary>
  public static MethodBase[] constmethod_get_all_items() => new MethodBase[] {typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.CreditRoleLite, Zalsabex.Client.Models.CreditRoleFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.CreditRoleLite, Zalsabex.Client.Models.CreditRoleFocus>.Element>).GetMethod("constmethod_get_all_items", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {}, null)};
  /// <summary>
  /// Matches the overload taking Action&lt;IList&lt;CreditRoleLite&gt;&gt;, so selected items
  /// arrive through a callback of the item type rather than as a return value.
  /// </summary>
  public static MethodBase[] method_get_selected_items() => new MethodBase[] {typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.CreditRoleLite, Zalsabex.Client.Models.CreditRoleFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.CreditRoleLite, Zalsabex.Client.Models.CreditRoleFocus>.Element>).GetMethod("method_get_selected_items", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(Action<IList<Zalsabex.Broker.Api.CreditRoleLite>>)}, null)};
  /// <summary>
  /// Like the all-items pair, this entry searches for constmethod_get_selected_elements and
  /// resolves to the same member as the next one.
  /// </summary>
  public static MethodBase[] method_get_selected_elements() => new MethodBase[] {typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.CreditRoleLite, Zalsabex.Client.Models.CreditRoleFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.CreditRoleLite, Zalsabex.Client.Models.CreditRoleFocus>.Element>).GetMethod("constmethod_get_selected_elements", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {}, null)};
  /// <summary>
  /// Parameterless lookup of the selected-elements method; the result is a one-element array, or an
  /// array holding null when no such method exists.
  /// </summary>
  public static MethodBase[] constmethod_get_selected_elements() => new MethodBase[] {typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.CreditRoleLite, Zalsabex.Client.Models.CreditRoleFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.CreditRoleLite, Zalsabex.Client.Models.CreditRoleFocus>.Element>).GetMethod("constmethod_get_selected_elements", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {}, null)};
  /// <summary>
  /// Here Changed is a System.DataSourceChangedDelegate, not an Action; CreateDelegate throws
  /// ArgumentException if that delegate's signature cannot bind to Handler1(object).
  /// </summary>
  public static void subscribe(Zendazo.Runtime.Binding b, object o0) => ((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.CreditRoleLite, Zalsabex.Client.Models.CreditRoleFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.CreditRoleLite, Zalsabex.Client.Models.CreditRoleFocus>.Element>)o0).Changed += (System.DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), b, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(object)}, null));
  /// <summary>
  /// Rebuilds the same target-and-method delegate as subscribe so that -= finds the equal entry and
  /// removes it.
  /// </summary>
  public static void unsubscribe(Zendazo.Runtime.Binding b, object o0) => ((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.CreditRoleLite, Zalsabex.Client.Models.CreditRoleFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.CreditRoleLite, Zalsabex.Client.Models.CreditRoleFocus>.Element>)o0).Changed -= (System.DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), b, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(object)}, null));
}
/// <summary>
/// Label counterpart of the credit-role adapter, with LabelLite and LabelFocus in every position
/// and the same set of entries in the same order.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_Browser_bt_3l_Zalsabex_Broker_Api_LabelLite_c_Zalsabex_Client_Models_LabelFocus_c_Zalsabex_Client_Models_Browser_bt_2_p_Elementl_Zalsabex_Broker_Api_LabelLite_c_Zalsabex_Client_Models_LabelFocus_l_l {
  /// <summary>
  /// Same cast-and-wrap path as the other focus getters, closed over LabelLite, LabelFocus and the
  /// matching Element type.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_focus(Zendazo.Runtime.Binding b, object o0) => b.MakeDynamic(((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.LabelLite, Zalsabex.Client.Models.LabelFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.LabelLite, Zalsabex.Client.Models.LabelFocus>.Element>)o0).property_focus);
  public static Zendazo.Runtime.Value property_get_items(Zendazo.Runtime.Binding b, object o0) => b.MakeDynamic(((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.LabelLite, Zalsabex.Client.Models.LabelFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.LabelLite, Zalsabex.Client.Models.LabelFocus>.Element>)o0).property_items);
  /// <summary>
  /// Searches for constmethod_get_all_items, so it returns the same MethodBase as the constmethod
  /// entry below.
  /// </summary>
  public static MethodBase[] method_get_all_items() => new MethodBase[] {typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.LabelLite, Zalsabex.Client.Models.LabelFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.LabelLite, Zalsabex.Client.Models.LabelFocus>.Element>).GetMethod("constmethod_get_all_items", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {}, null)};
  /// <summary>
  /// Parameterless match only, because an empty Type array is passed to GetMethod.
  /// </summary>
  public static MethodBase[] constmethod_get_all_items() => new MethodBase[] {typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.LabelLite, Zalsabex.Client.Models.LabelFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.LabelLite, Zalsabex.Client.Models.LabelFocus>.Element>).GetMethod("constmethod_get_all_items", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {}, null)};
  /// <summary>
  /// The callback parameter type must be exactly Action&lt;IList&lt;LabelLite&gt;&gt; for this
  /// lookup to succeed.
  /// </summary>
  public static MethodBase[] method_get_selected_items() => new MethodBase[] {typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.LabelLite, Zalsabex.Client.Models.LabelFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.LabelLite, Zalsabex.Client.Models.LabelFocus>.Element>).GetMethod("method_get_selected_items", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(Action<IList<Zalsabex.Broker.Api.LabelLite>>)}, null)};
  /// <summary>
  /// Resolves to the constmethod_get_selected_elements member, the same one the next entry returns.
  /// </summary>
  public static MethodBase[] method_get_selected_elements() => new MethodBase[] {typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.LabelLite, Zalsabex.Client.Models.LabelFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.LabelLite, Zalsabex.Client.Models.LabelFocus>.Element>).GetMethod("constmethod_get_selected_elements", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {}, null)};
  public static MethodBase[] constmethod_get_selected_elements() => new MethodBase[] {typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.LabelLite, Zalsabex.Client.Models.LabelFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.LabelLite, Zalsabex.Client.Models.LabelFocus>.Element>).GetMethod("constmethod_get_selected_elements", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {}, null)};
  /// <summary>
  /// Binds Handler1 of this Binding to the label browser's Changed event through
  /// DataSourceChangedDelegate; each call repeats the reflection lookups.
  /// </summary>
  public static void subscribe(Zendazo.Runtime.Binding b, object o0) => ((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.LabelLite, Zalsabex.Client.Models.LabelFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.LabelLite, Zalsabex.Client.Models.LabelFocus>.Element>)o0).Changed += (System.DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), b, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(object)}, null));
  /// <summary>
  /// Removes the delegate added by subscribe for the same Binding; calling it for a Binding that
  /// never subscribed removes nothing.
  /// </summary>
  public static void unsubscribe(Zendazo.Runtime.Binding b, object o0) => ((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.LabelLite, Zalsabex.Client.Models.LabelFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.LabelLite, Zalsabex.Client.Models.LabelFocus>.Element>)o0).Changed -= (System.DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), b, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(object)}, null));
}
/// <summary>
/// Place counterpart of the credit-role and label adapters, closed over PlaceLite, PlaceFocus and
/// the matching Element type.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_Browser_bt_3l_Zalsabex_Broker_Api_PlaceLite_c_Zalsabex_Client_Models_PlaceFocus_c_Zalsabex_Client_Models_Browser_bt_2_p_Elementl_Zalsabex_Broker_Api_PlaceLite_c_Zalsabex_Client_Models_PlaceFocus_l_l {
  /// <summary>
  /// Reads the place browser's focus and wraps it with MakeDynamic; the cast fails for a browser
  /// built with other type arguments.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_focus(Zendazo.Runtime.Binding b, object o0) => b.MakeDynamic(((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PlaceLite, Zalsabex.Client.Models.PlaceFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PlaceLite, Zalsabex.Client.Models.PlaceFocus>.Element>)o0).property_focus);
  /// <summary>
  /// Exposes the items property through MakeDynamic without copying it.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_items(Zendazo.Runtime.Binding b, object o0) => b.MakeDynamic(((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PlaceLite, Zalsabex.Client.Models.PlaceFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PlaceLite, Zalsabex.Client.Models.PlaceFocus>.Element>)o0).property_items);
  /// <summary>
  /// Like the other all-items entries, this one resolves to constmethod_get_all_items.
  /// </summary>
  public static MethodBase[] method_get_all_items() => new MethodBase[] {typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PlaceLite, Zalsabex.Client.Models.PlaceFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PlaceLite, Zalsabex.Client.Models.PlaceFocus>.Element>).GetMethod("constmethod_get_all_items", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {}, null)};
  /// <summary>
  /// Returns the parameterless constmethod_get_all_items of the place browser, or an array holding
  /// null if it is absent.
  /// </summary>
  public static MethodBase[] constmethod_get_all_items() => new MethodBase[] {typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PlaceLite, Zalsabex.Client.Models.PlaceFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PlaceLite, Zalsabex.Client.Models.PlaceFocus>.Element>).GetMethod("constmethod_get_all_items", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {}, null)};
  /// <summary>
  /// Matches only the overload whose callback receives IList&lt;PlaceLite&gt;.
  /// </summary>
  public static MethodBase[] method_get_selected_items() => new MethodBase[] {typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PlaceLite, Zalsabex.Client.Models.PlaceFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PlaceLite, Zalsabex.Client.Models.PlaceFocus>.Element>).GetMethod("method_get_selected_items", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(Action<IList<Zalsabex.Broker.Api.PlaceLite>>)}, null)};
  /// <summary>
  /// Resolves to constmethod_get_selected_elements, the same member as the following entry.
  /// </summary>
  public static MethodBase[] method_get_selected_elements() => new MethodBase[] {typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PlaceLite, Zalsabex.Client.Models.PlaceFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PlaceLite, Zalsabex.Client.Models.PlaceFocus>.Element>).GetMethod("constmethod_get_selected_elements", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {}, null)};
  /// <summary>
  /// Parameterless lookup; inherited private methods of a base class are not found, because
  /// GetMethod without DeclaredOnly still skips them.
  /// </summary>
  public static MethodBase[] constmethod_get_selected_elements() => new MethodBase[] {typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PlaceLite, Zalsabex.Client.Models.PlaceFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PlaceLite, Zalsabex.Client.Models.PlaceFocus>.Element>).GetMethod("constmethod_get_selected_elements", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {}, null)};
  /// <summary>
  /// Hooks Handler1 to the place browser's DataSourceChangedDelegate event; subscribe and
  /// unsubscribe must be called with the same Binding instance to pair up.
  /// </summary>
  public static void subscribe(Zendazo.Runtime.Binding b, object o0) => ((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PlaceLite, Zalsabex.Client.Models.PlaceFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PlaceLite, Zalsabex.Client.Models.PlaceFocus>.Element>)o0).Changed += (System.DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), b, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(object)}, null));
  /// <summary>
  /// Builds an equal delegate so -= removes the entry added by subscribe; this is the last adapter
  /// in the file.
  /// </summary>
  public static void unsubscribe(Zendazo.Runtime.Binding b, object o0) => ((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PlaceLite, Zalsabex.Client.Models.PlaceFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PlaceLite, Zalsabex.Client.Models.PlaceFocus>.Element>)o0).Changed -= (System.DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), b, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(object)}, null));
}
