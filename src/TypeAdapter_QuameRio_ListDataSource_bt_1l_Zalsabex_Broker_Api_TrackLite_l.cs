/*
 * Connects a Binding to a ListDataSource of TrackLite. The count getter and the indexer turn list
 * data into Values with MakeDynamic. The two index_of functions return the list's
 * constmethod_index_of for TrackLite, found by reflection. Subscribe and unsubscribe add and
 * remove the binding's Handler1 on the list's Changed event.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

using Zendazo;
using QuameRio;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;

public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_Zalsabex_Broker_Api_TrackLite_l
{
  public static Value property_get_count(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((QuameRio.ListDataSource<Zalsabex.Broker.Api.TrackLite>)__objref).property_count));
  }
  /// <summary>
  /// Resolves constmethod_index_of, the same name the next function resolves, so the two return
  /// equal lookups.
  /// </summary>
  public static MethodBase[] method_index_of()
  {
    MethodBase[] __mc = new MethodBase[1];
    // BindingFlags.Instance without Static means a static method of that name would not be found.
    __mc[0] = typeof(QuameRio.ListDataSource<Zalsabex.Broker.Api.TrackLite>).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Broker.Api.TrackLite)}, null);
    return __mc;
  }

  public static MethodBase[] constmethod_index_of()
  {
    MethodBase[] __mc = new MethodBase[1];
    __mc[0] = typeof(QuameRio.ListDataSource<Zalsabex.Broker.Api.TrackLite>).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Broker.Api.TrackLite)}, null);
    return __mc;
  }

  public static Value subscript_get(Binding __binding, Object __objref, Value a0) {
    int __cv0 = (int)__binding.CoerceValue(a0, typeof(int));
    ListDataSource<Zalsabex.Broker.Api.TrackLite> __cobjref = (ListDataSource<Zalsabex.Broker.Api.TrackLite>)__objref;
    var __result = __cobjref.subscript_get((int)__cv0);
    // MakeDynamic wraps whatever subscript_get returned, so a TrackLite element reaches the
    // binding as a Value.
    return __binding.MakeDynamic(__result);
  }

  /// <summary>
  /// If Handler1(object) cannot be found, GetMethod yields null and CreateDelegate throws
  /// ArgumentNullException before the event is touched.
  /// </summary>
  public static void subscribe(Binding __binding, Object __objref) {
    ((QuameRio.ListDataSource<Zalsabex.Broker.Api.TrackLite>)__objref).Changed += (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), __binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(object)}, null));
  }

  public static void unsubscribe(Binding __binding, Object __objref) {
    ((QuameRio.ListDataSource<Zalsabex.Broker.Api.TrackLite>)__objref).Changed -= (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), __binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(object)}, null));
  }
}
