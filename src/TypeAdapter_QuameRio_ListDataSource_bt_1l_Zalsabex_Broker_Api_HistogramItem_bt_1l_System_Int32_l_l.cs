/*
 * Adapts a ListDataSource of HistogramItem<int> for a Binding. Reads of count and of an indexed
 * element come back as Values from MakeDynamic, and the index_of entries yield a reflected method
 * rather than a value. Change notification flows from the list's Changed event into the binding's
 * Handler1 between a subscribe and its unsubscribe.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

using Zendazo;
using QuameRio;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;

public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_Zalsabex_Broker_Api_HistogramItem_bt_1l_System_Int32_l_l
{
  public static Value property_get_count(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((QuameRio.ListDataSource<Zalsabex.Broker.Api.HistogramItem<int>>)__objref).property_count));
  }
  public static MethodBase[] method_index_of()
  {
    MethodBase[] __mc = new MethodBase[1];
    // Nothing is invoked here. The lookup runs afresh on each call, is not cached, and its one
    // result is returned in a one-element array.
    __mc[0] = typeof(QuameRio.ListDataSource<Zalsabex.Broker.Api.HistogramItem<int>>).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Broker.Api.HistogramItem<int>)}, null);
    return __mc;
  }

  public static MethodBase[] constmethod_index_of()
  {
    MethodBase[] __mc = new MethodBase[1];
    __mc[0] = typeof(QuameRio.ListDataSource<Zalsabex.Broker.Api.HistogramItem<int>>).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Broker.Api.HistogramItem<int>)}, null);
    return __mc;
  }

  public static Value subscript_get(Binding __binding, Object __objref, Value a0) {
    // The argument comes in as a Value and is coerced to int before the list's subscript_get takes
    // it. The index is passed on without any range check here.
    int __cv0 = (int)__binding.CoerceValue(a0, typeof(int));
    ListDataSource<Zalsabex.Broker.Api.HistogramItem<int>> __cobjref = (ListDataSource<Zalsabex.Broker.Api.HistogramItem<int>>)__objref;
    var __result = __cobjref.subscript_get((int)__cv0);
    return __binding.MakeDynamic(__result);
  }

  /// <summary>
  /// Handler1 is looked up on the Binding type by its single object parameter, then bound to this
  /// __binding instance as the delegate's target.
  /// </summary>
  public static void subscribe(Binding __binding, Object __objref) {
    ((QuameRio.ListDataSource<Zalsabex.Broker.Api.HistogramItem<int>>)__objref).Changed += (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), __binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(object)}, null));
  }

  public static void unsubscribe(Binding __binding, Object __objref) {
    ((QuameRio.ListDataSource<Zalsabex.Broker.Api.HistogramItem<int>>)__objref).Changed -= (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), __binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(object)}, null));
  }
}
