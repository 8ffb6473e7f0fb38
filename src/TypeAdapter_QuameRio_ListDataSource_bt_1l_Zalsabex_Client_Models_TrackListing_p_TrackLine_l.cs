/*
 * Adapts a ListDataSource of TrackListing.TrackLine for a Binding. The functions that receive the
 * list cast it to that type first. The count getter and indexer then wrap what the list returns
 * with MakeDynamic. The index_of functions return the list's constmethod_index_of, found by
 * reflection for a TrackLine argument. Subscribe and unsubscribe attach and detach the binding's
 * Handler1 on the list's Changed event.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

using Zendazo;
using QuameRio;
using Zendazo.Runtime;
using Zalsabex.Client.Models;

public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_Zalsabex_Client_Models_TrackListing_p_TrackLine_l
{
  public static Value property_get_count(Binding __binding, Object __objref) {
    // property_count is read as-is; this adapter does no counting of its own.
    return __binding.MakeDynamic((((QuameRio.ListDataSource<Zalsabex.Client.Models.TrackListing.TrackLine>)__objref).property_count));
  }
  public static MethodBase[] method_index_of()
  {
    MethodBase[] __mc = new MethodBase[1];
    __mc[0] = typeof(QuameRio.ListDataSource<Zalsabex.Client.Models.TrackListing.TrackLine>).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Client.Models.TrackListing.TrackLine)}, null);
    return __mc;
  }

  public static MethodBase[] constmethod_index_of()
  {
    MethodBase[] __mc = new MethodBase[1];
    // Resolves the same method as method_index_of above; both build a fresh single-element array
    // on every call.
    __mc[0] = typeof(QuameRio.ListDataSource<Zalsabex.Client.Models.TrackListing.TrackLine>).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Client.Models.TrackListing.TrackLine)}, null);
    return __mc;
  }

  public static Value subscript_get(Binding __binding, Object __objref, Value a0) {
    int __cv0 = (int)__binding.CoerceValue(a0, typeof(int));
    ListDataSource<Zalsabex.Client.Models.TrackListing.TrackLine> __cobjref = (ListDataSource<Zalsabex.Client.Models.TrackListing.TrackLine>)__objref;
    // The coerced index is passed through unchanged, and the element comes from the list's own
    // subscript_get.
    var __result = __cobjref.subscript_get((int)__cv0);
    return __binding.MakeDynamic(__result);
  }

  /// <summary>
  /// CreateDelegate throws ArgumentException if DataSourceChangedDelegate's signature cannot bind
  /// to Handler1(object).
  /// </summary>
  public static void subscribe(Binding __binding, Object __objref) {
    ((QuameRio.ListDataSource<Zalsabex.Client.Models.TrackListing.TrackLine>)__objref).Changed += (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), __binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(object)}, null));
  }

  public static void unsubscribe(Binding __binding, Object __objref) {
    ((QuameRio.ListDataSource<Zalsabex.Client.Models.TrackListing.TrackLine>)__objref).Changed -= (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), __binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(object)}, null));
  }
}
