/*
 * Lets the runtime read and fill in a ProductCriteria: its text filter, its required and excluded
 * vendor lists, and its autodetect device. Each has a getter that wraps the value through
 * bnd.MakeDynamic and a setter that coerces the incoming Value to the property's declared type
 * before assigning. System.Collections.Generic is imported for the IList<Vendor> type that the
 * vendor-list setters coerce to.
 */
using System;
using System.Collections.Generic;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using System;

public static class TypeAdapter_Zalsabex_Broker_Api_ProductCriteria
{
  // property 'public System.String TextFilter'
  public static Value property_get_text_filter(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((ProductCriteria)obj).TextFilter);
  }

  // property 'public System.Collections.Generic.IList_1[[Zalsabex.Broker.Api.Vendor, Zalsabex.Client.BrooModels, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null]] RequireVendors'
  public static Value property_get_require_vendors(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((ProductCriteria)obj).RequireVendors);
  }

  // property 'public System.Collections.Generic.IList_1[[Zalsabex.Broker.Api.Vendor, Zalsabex.Client.BrooModels, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null]] ExcludeVendors'
  public static Value property_get_exclude_vendors(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((ProductCriteria)obj).ExcludeVendors);
  }

  // property 'public Zalsabex.Broker.Api.AudioDevice AutodetectDevice'
  public static Value property_get_autodetect_device(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((ProductCriteria)obj).AutodetectDevice);
  }

  // property 'public System.String TextFilter'
  public static void property_set_text_filter(
    Binding bnd,
    object obj,
    Value value)
  {
    ((ProductCriteria)obj).TextFilter
      = (string)bnd.CoerceValue(
          value,
          typeof(string));
  }

  /// <summary>
  /// CoerceValue is asked for IList&lt;Vendor&gt; and the result is cast to it. If the coerced
  /// object does not implement IList&lt;Vendor&gt;, the cast throws InvalidCastException, while a
  /// null passes through and is stored as null.
  /// </summary>
  public static void property_set_require_vendors(
    Binding bnd,
    object obj,
    Value value)
  {
    ((ProductCriteria)obj).RequireVendors
      = (IList<Vendor>)bnd.CoerceValue(
          value,
          typeof(IList<Vendor>));
  }

  public static void property_set_exclude_vendors(
    Binding bnd,
    object obj,
    Value value)
  {
    ((ProductCriteria)obj).ExcludeVendors
      = (IList<Vendor>)bnd.CoerceValue(
          value,
          typeof(IList<Vendor>));
  }

  // property 'public Zalsabex.Broker.Api.AudioDevice AutodetectDevice'
  public static void property_set_autodetect_device(
    Binding bnd,
    object obj,
    Value value)
  {
    ((ProductCriteria)obj).AutodetectDevice
      = (AudioDevice)bnd.CoerceValue(
          value,
          typeof(AudioDevice));
  }
}
