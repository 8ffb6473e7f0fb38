/*
 * Lets the Zendazo binding runtime read and write the four properties of a performer mix
 * description. Getters cast the untyped object and wrap the value with MakeDynamic. Setters pass
 * the incoming Value through CoerceValue for the target type and cast the result before assigning
 * it. An object of another type makes any of them throw InvalidCastException, and a null object
 * throws on member access.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_PerformerMixDescription {
public static Value property_get_touchstones(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.PerformerMixDescription)o).Touchstones);
}

public static Value property_get_photo(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.PerformerMixDescription)o).Photo);
}

public static Value property_get_performer_name(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.PerformerMixDescription)o).PerformerName);
}

public static Value property_get_avatar(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.PerformerMixDescription)o).Avatar);
}

public static void property_set_touchstones(Binding binding, object o, Value v) {
  ((global::Zalsabex.Broker.Api.PerformerMixDescription)o).Touchstones = (global::Zalsabex.Broker.Api.DataList<string>)binding.CoerceValue(v,typeof(global::Zalsabex.Broker.Api.DataList<string>));
}

/// <summary>
/// Photo and Avatar both have the Image type, so both setters use the same coercion target.
/// </summary>
public static void property_set_photo(Binding binding, object o, Value v) {
  ((global::Zalsabex.Broker.Api.PerformerMixDescription)o).Photo = (global::Zalsabex.Broker.Api.Image)binding.CoerceValue(v,typeof(global::Zalsabex.Broker.Api.Image));
}

public static void property_set_performer_name(Binding binding, object o, Value v) {
  ((global::Zalsabex.Broker.Api.PerformerMixDescription)o).PerformerName = (string)binding.CoerceValue(v,typeof(string));
}

public static void property_set_avatar(Binding binding, object o, Value v) {
  ((global::Zalsabex.Broker.Api.PerformerMixDescription)o).Avatar = (global::Zalsabex.Broker.Api.Image)binding.CoerceValue(v,typeof(global::Zalsabex.Broker.Api.Image));
}

}
