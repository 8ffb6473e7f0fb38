/*
 * Gives a Binding read and write access to a HistogramItem<int>'s Value and Count. Getters wrap
 * the property with MakeDynamic, and setters coerce the incoming Value to int before assigning.
 */
using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

using Zendazo;
using QuameRio;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;

public static class TypeAdapter_Zalsabex_Broker_Api_HistogramItem_bt_1l_System_Int32_l
{
  public static Value property_get_value(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Broker.Api.HistogramItem<int>)__objref).Value));
  }
  public static Value property_get_count(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Broker.Api.HistogramItem<int>)__objref).Count));
  }
  public static void property_set_value(Binding __binding, Object __objref, Value a0) {
    // Both setters coerce to int because Value and Count are both int for this item type.
    int __pv0 = (int)__binding.CoerceValue(a0, typeof(int));
    ((Zalsabex.Broker.Api.HistogramItem<int>)__objref).Value = __pv0;
  }

  public static void property_set_count(Binding __binding, Object __objref, Value a0) {
    int __pv0 = (int)__binding.CoerceValue(a0, typeof(int));
    ((Zalsabex.Broker.Api.HistogramItem<int>)__objref).Count = __pv0;
  }
}
