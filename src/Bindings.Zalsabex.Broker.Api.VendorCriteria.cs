/*
 * Gives the runtime get and set access to a VendorCriteria's text filter and autodetect device.
 * Incoming Values are coerced to string or AudioDevice and cast before assignment.
 */
using System;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using System;

/// <summary>
/// Only these two properties are adapted. Unlike the ProductCriteria adapter, no vendor lists are
/// exposed here.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_VendorCriteria
{
  // property 'public System.String TextFilter'
  public static Value property_get_text_filter(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((VendorCriteria)obj).TextFilter);
  }

  // property 'public Zalsabex.Broker.Api.AudioDevice AutodetectDevice'
  public static Value property_get_autodetect_device(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((VendorCriteria)obj).AutodetectDevice);
  }

  // property 'public System.String TextFilter'
  public static void property_set_text_filter(
    Binding bnd,
    object obj,
    Value value)
  {
    ((VendorCriteria)obj).TextFilter
      = (string)bnd.CoerceValue(
          value,
          typeof(string));
  }

  // property 'public Zalsabex.Broker.Api.AudioDevice AutodetectDevice'
  public static void property_set_autodetect_device(
    Binding bnd,
    object obj,
    Value value)
  {
    ((VendorCriteria)obj).AutodetectDevice
      = (AudioDevice)bnd.CoerceValue(
          value,
          typeof(AudioDevice));
  }
}
