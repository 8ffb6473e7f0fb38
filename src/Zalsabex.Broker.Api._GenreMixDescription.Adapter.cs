/*
 * Exposes three properties of a genre mix description to the Zendazo binding runtime. Each getter
 * casts the untyped object and wraps the property value with MakeDynamic. Each setter converts an
 * incoming Value with CoerceValue to the property's exact type, then casts the result and assigns
 * it.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_GenreMixDescription {
public static Value property_get_touchstones(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.GenreMixDescription)o).Touchstones);
}

public static Value property_get_images(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.GenreMixDescription)o).Images);
}

public static Value property_get_genre_name(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.GenreMixDescription)o).GenreName);
}

/// <summary>
/// If the coerced result is not a DataList of strings, the cast throws InvalidCastException; a null
/// result is assigned as is.
/// </summary>
public static void property_set_touchstones(Binding binding, object o, Value v) {
  ((global::Zalsabex.Broker.Api.GenreMixDescription)o).Touchstones = (global::Zalsabex.Broker.Api.DataList<string>)binding.CoerceValue(v,typeof(global::Zalsabex.Broker.Api.DataList<string>));
}

public static void property_set_images(Binding binding, object o, Value v) {
  ((global::Zalsabex.Broker.Api.GenreMixDescription)o).Images = (global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.Image>)binding.CoerceValue(v,typeof(global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.Image>));
}

public static void property_set_genre_name(Binding binding, object o, Value v) {
  ((global::Zalsabex.Broker.Api.GenreMixDescription)o).GenreName = (string)binding.CoerceValue(v,typeof(string));
}

}
