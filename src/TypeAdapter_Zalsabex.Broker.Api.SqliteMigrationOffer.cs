/*
 * Gives the Zendazo runtime Binding read and write access to three SqliteMigrationOffer
 * properties: getters wrap values with MakeDynamic, and setters convert an incoming Value with
 * CoerceValue to the property's type before assigning.
 */
using System.Dynamic;
using Zendazo.Runtime;
using BrooReflection = System.Reflection;

public static class TypeAdapter_Zalsabex_Broker_Api_SqliteMigrationOffer
{
  public static Value property_get_required_bytes(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.SqliteMigrationOffer)var_obj).RequiredBytes);
  public static Value property_get_is_space_sufficient(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.SqliteMigrationOffer)var_obj).IsSpaceSufficient);
  public static Value property_get_available_bytes(Binding var_transform, object var_obj) => var_transform.MakeDynamic(((Zalsabex.Broker.Api.SqliteMigrationOffer)var_obj).AvailableBytes);
  /// <summary>
  /// The cast needs CoerceValue to return a boxed long or null; any other boxed type throws
  /// InvalidCastException.
  /// </summary>
  public static void property_set_required_bytes(Binding var_transform, object var_obj, Value var_value) => ((Zalsabex.Broker.Api.SqliteMigrationOffer)var_obj).RequiredBytes = (long?)var_transform.CoerceValue(var_value, typeof(long?));
  /// <summary>
  /// In the long? setters a null from CoerceValue simply stores null, but unboxing null to bool
  /// throws NullReferenceException, so this setter needs a non-null result.
  /// </summary>
  public static void property_set_is_space_sufficient(Binding var_transform, object var_obj, Value var_value) => ((Zalsabex.Broker.Api.SqliteMigrationOffer)var_obj).IsSpaceSufficient = (bool)var_transform.CoerceValue(var_value, typeof(bool));
  public static void property_set_available_bytes(Binding var_transform, object var_obj, Value var_value) => ((Zalsabex.Broker.Api.SqliteMigrationOffer)var_obj).AvailableBytes = (long?)var_transform.CoerceValue(var_value, typeof(long?));
}
