/*
 * Lets the runtime read and write the three properties of a broker Version. Getters wrap the value
 * with bnd.MakeDynamic, and setters convert the incoming Value with bnd.CoerceValue to the
 * property's type, then cast it before assigning.
 */
using System;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using System;

/// <summary>
/// Zalsabex.Broker.Api.Version is spelled out in full because the using System directive also
/// brings System.Version into scope, which would make the bare name ambiguous.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_Version
{
  // property 'public System.Int32 MachineValue'
  public static Value property_get_machine_value(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.Version)obj).MachineValue);
  }

  // property 'public System.String DisplayValue'
  public static Value property_get_display_value(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.Version)obj).DisplayValue);
  }

  // property 'public System.String Branch'
  public static Value property_get_branch(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Zalsabex.Broker.Api.Version)obj).Branch);
  }

  // property 'public System.Int32 MachineValue'
  public static void property_set_machine_value(
    Binding bnd,
    object obj,
    Value value)
  {
    ((Zalsabex.Broker.Api.Version)obj).MachineValue
      = (int)bnd.CoerceValue(
          value,
          typeof(int));
  }

  /// <summary>
  /// If CoerceValue returns something that is not a string, the cast throws InvalidCastException. A
  /// null result passes the cast and is stored as null.
  /// </summary>
  public static void property_set_display_value(
    Binding bnd,
    object obj,
    Value value)
  {
    ((Zalsabex.Broker.Api.Version)obj).DisplayValue
      = (string)bnd.CoerceValue(
          value,
          typeof(string));
  }

  public static void property_set_branch(
    Binding bnd,
    object obj,
    Value value)
  {
    ((Zalsabex.Broker.Api.Version)obj).Branch
      = (string)bnd.CoerceValue(
          value,
          typeof(string));
  }
}
