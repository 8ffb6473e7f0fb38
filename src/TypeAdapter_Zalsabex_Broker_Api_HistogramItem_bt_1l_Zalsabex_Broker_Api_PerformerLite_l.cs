/*
 * Lets a Binding read and write the Value and Count of a HistogramItem<PerformerLite>. Reads are
 * wrapped with MakeDynamic, and writes coerce the incoming Value to the property's type before
 * assigning it.
 */
using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

using Zendazo;
using QuameRio;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;

public static class TypeAdapter_Zalsabex_Broker_Api_HistogramItem_bt_1l_Zalsabex_Broker_Api_PerformerLite_l
{
  public static Value property_get_value(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite>)__objref).Value));
  }
  public static Value property_get_count(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite>)__objref).Count));
  }
  public static void property_set_value(Binding __binding, Object __objref, Value a0) {
    // Value is coerced to PerformerLite, while Count in the last setter still goes to int, as only
    // Value follows the item's type argument.
    Zalsabex.Broker.Api.PerformerLite __pv0 = (Zalsabex.Broker.Api.PerformerLite)__binding.CoerceValue(a0, typeof(Zalsabex.Broker.Api.PerformerLite));
    ((Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite>)__objref).Value = __pv0;
  }

  public static void property_set_count(Binding __binding, Object __objref, Value a0) {
    int __pv0 = (int)__binding.CoerceValue(a0, typeof(int));
    ((Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite>)__objref).Count = __pv0;
  }
}
