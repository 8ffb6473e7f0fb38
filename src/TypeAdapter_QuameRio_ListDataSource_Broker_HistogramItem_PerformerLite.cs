/*
 * Lets a Binding work with a ListDataSource of HistogramItem<PerformerLite> through static
 * functions that take the binding and the list as an untyped object. The count getter and the
 * subscript read from the list and wrap what they get with MakeDynamic. The index_of functions
 * only return reflected MethodBase arrays. Subscribe and unsubscribe hook the binding's Handler1
 * to the list's Changed event and are meant to be used in matching pairs.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

using Zendazo;
using QuameRio;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;

public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_Zalsabex_Broker_Api_HistogramItem_bt_1l_Zalsabex_Broker_Api_PerformerLite_l_l
{
  /// <summary>
  /// The cast throws InvalidCastException if __objref is some other type, and a null __objref fails
  /// with NullReferenceException when property_count is read.
  /// </summary>
  public static Value property_get_count(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((QuameRio.ListDataSource<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite>>)__objref).property_count));
  }
  public static MethodBase[] method_index_of()
  {
    MethodBase[] __mc = new MethodBase[1];
    // GetMethod searches instance methods, public or not, by name and by a parameter list of one
    // HistogramItem<PerformerLite>. If nothing matches, it returns null and the array's only slot
    // holds null.
    __mc[0] = typeof(QuameRio.ListDataSource<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite>>).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite>)}, null);
    return __mc;
  }

  public static MethodBase[] constmethod_index_of()
  {
    MethodBase[] __mc = new MethodBase[1];
    // Looks up the same method, with the same name and parameter list, as method_index_of.
    __mc[0] = typeof(QuameRio.ListDataSource<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite>>).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite>)}, null);
    return __mc;
  }

  public static Value subscript_get(Binding __binding, Object __objref, Value a0) {
    int __cv0 = (int)__binding.CoerceValue(a0, typeof(int));
    ListDataSource<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite>> __cobjref = (ListDataSource<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite>>)__objref;
    var __result = __cobjref.subscript_get((int)__cv0);
    return __binding.MakeDynamic(__result);
  }

  public static void subscribe(Binding __binding, Object __objref) {
    ((QuameRio.ListDataSource<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite>>)__objref).Changed += (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), __binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(object)}, null));
  }

  /// <summary>
  /// A delegate made again from the same target and method equals the one subscribe added, so -=
  /// removes it. Subscribing twice needs two unsubscribes.
  /// </summary>
  public static void unsubscribe(Binding __binding, Object __objref) {
    ((QuameRio.ListDataSource<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite>>)__objref).Changed -= (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), __binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(object)}, null));
  }
}
