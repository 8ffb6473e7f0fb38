/*
 * Lets a Binding read a ListDataSource of CreditSummary and follow its changes. The count and
 * element reads cast the untyped object to the list type, call it, and wrap the result with
 * MakeDynamic. The index_of functions only hand out a MethodBase for the list's
 * constmethod_index_of taking a CreditSummary. Subscribe ties the binding's Handler1 to Changed,
 * and unsubscribe detaches it when given the same binding.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

using Zendazo;
using QuameRio;
using Zendazo.Runtime;
using Zalsabex.Client.Models;

public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_Zalsabex_Client_Models_CreditSummary_l
{
  public static Value property_get_count(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((QuameRio.ListDataSource<Zalsabex.Client.Models.CreditSummary>)__objref).property_count));
  }
  public static MethodBase[] method_index_of()
  {
    MethodBase[] __mc = new MethodBase[1];
    // The parameter type array selects the overload that takes a CreditSummary. A null entry in
    // the result means no such instance method was found.
    __mc[0] = typeof(QuameRio.ListDataSource<Zalsabex.Client.Models.CreditSummary>).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Client.Models.CreditSummary)}, null);
    return __mc;
  }

  public static MethodBase[] constmethod_index_of()
  {
    MethodBase[] __mc = new MethodBase[1];
    __mc[0] = typeof(QuameRio.ListDataSource<Zalsabex.Client.Models.CreditSummary>).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Client.Models.CreditSummary)}, null);
    return __mc;
  }

  public static Value subscript_get(Binding __binding, Object __objref, Value a0) {
    // Coercion runs before the cast of __objref, so the index is converted even when the list cast
    // would then fail.
    int __cv0 = (int)__binding.CoerceValue(a0, typeof(int));
    ListDataSource<Zalsabex.Client.Models.CreditSummary> __cobjref = (ListDataSource<Zalsabex.Client.Models.CreditSummary>)__objref;
    var __result = __cobjref.subscript_get((int)__cv0);
    return __binding.MakeDynamic(__result);
  }

  public static void subscribe(Binding __binding, Object __objref) {
    ((QuameRio.ListDataSource<Zalsabex.Client.Models.CreditSummary>)__objref).Changed += (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), __binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(object)}, null));
  }

  /// <summary>
  /// Unsubscribing with a different binding than the one passed to subscribe leaves the original
  /// handler attached, since delegate equality compares both target and method.
  /// </summary>
  public static void unsubscribe(Binding __binding, Object __objref) {
    ((QuameRio.ListDataSource<Zalsabex.Client.Models.CreditSummary>)__objref).Changed -= (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), __binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(object)}, null));
  }
}
