/*
 * Exposes a swim description to the binding runtime. Labels, tags and genres come from static
 * helpers in the client models class and have no setters here, so a binding can read them but not
 * assign them. Every other property is read directly and can also be set. Setters coerce the
 * incoming Value to the declared IList or bool type and cast the result, so the property receives
 * whatever object CoerceValue produces.
 */
using Zendazo.Runtime;
using System.Collections.Generic;

public static class TypeAdapter_Zalsabex_Broker_Api_SwimDescription {
/// <summary>
/// Passes the cast description to the helper and wraps its return value; the helper alone decides
/// what the labels are.
/// </summary>
public static Value property_get_labels(Binding binding, object o) {
  return binding.MakeDynamic (global::Zalsabex.Client.Models.brooexposure_BROKERSwimDescription.property_get_labels((global::Zalsabex.Broker.Api.SwimDescription)o));
}

public static Value property_get_tags(Binding binding, object o) {
  return binding.MakeDynamic (global::Zalsabex.Client.Models.brooexposure_BROKERSwimDescription.property_get_tags((global::Zalsabex.Broker.Api.SwimDescription)o));
}

public static Value property_get_genres(Binding binding, object o) {
  return binding.MakeDynamic (global::Zalsabex.Client.Models.brooexposure_BROKERSwimDescription.property_get_genres((global::Zalsabex.Broker.Api.SwimDescription)o));
}

/// <summary>
/// The direct getters from here on read each property as stored, and bindings can replace each one
/// through the matching setter below.
/// </summary>
public static Value property_get_works(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.SwimDescription)o).Works);
}

public static Value property_get_tracks(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.SwimDescription)o).Tracks);
}

public static Value property_get_playlists(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.SwimDescription)o).Playlists);
}

public static Value property_get_performers(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.SwimDescription)o).Performers);
}

public static Value property_get_performances(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.SwimDescription)o).Performances);
}

/// <summary>
/// LimitToSeed and IsPlayArtist are the only bool properties, as the setters show; the other
/// settable properties are lists.
/// </summary>
public static Value property_get_limit_to_seed(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.SwimDescription)o).LimitToSeed);
}

public static Value property_get_is_play_artist(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.SwimDescription)o).IsPlayArtist);
}

public static Value property_get_composers(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.SwimDescription)o).Composers);
}

public static Value property_get_albums(Binding binding, object o) {
  return binding.MakeDynamic (((global::Zalsabex.Broker.Api.SwimDescription)o).Albums);
}

/// <summary>
/// Works, Tracks, Performances and Albums take lists of description objects, while Playlists,
/// Performers and Composers take lists of strings. Each setter's coercion target is the property's
/// own type.
/// </summary>
public static void property_set_works(Binding binding, object o, Value v) {
  ((global::Zalsabex.Broker.Api.SwimDescription)o).Works = (global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.SwimWorkDescription>)binding.CoerceValue(v,typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.SwimWorkDescription>));
}

public static void property_set_tracks(Binding binding, object o, Value v) {
  ((global::Zalsabex.Broker.Api.SwimDescription)o).Tracks = (global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.SwimTrackDescription>)binding.CoerceValue(v,typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.SwimTrackDescription>));
}

/// <summary>
/// A null from CoerceValue passes through the reference-type cast and is stored as a null list.
/// </summary>
public static void property_set_playlists(Binding binding, object o, Value v) {
  ((global::Zalsabex.Broker.Api.SwimDescription)o).Playlists = (global::System.Collections.Generic.IList<string>)binding.CoerceValue(v,typeof(global::System.Collections.Generic.IList<string>));
}

public static void property_set_performers(Binding binding, object o, Value v) {
  ((global::Zalsabex.Broker.Api.SwimDescription)o).Performers = (global::System.Collections.Generic.IList<string>)binding.CoerceValue(v,typeof(global::System.Collections.Generic.IList<string>));
}

public static void property_set_performances(Binding binding, object o, Value v) {
  ((global::Zalsabex.Broker.Api.SwimDescription)o).Performances = (global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.SwimPerformanceDescription>)binding.CoerceValue(v,typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.SwimPerformanceDescription>));
}

/// <summary>
/// Unboxing to bool throws NullReferenceException if CoerceValue returns null, and
/// InvalidCastException if it returns any other boxed type. The coercion must therefore produce an
/// actual bool.
/// </summary>
public static void property_set_limit_to_seed(Binding binding, object o, Value v) {
  ((global::Zalsabex.Broker.Api.SwimDescription)o).LimitToSeed = (bool)binding.CoerceValue(v,typeof(bool));
}

/// <summary>
/// Follows the same unboxing rule as LimitToSeed: only a boxed bool is accepted.
/// </summary>
public static void property_set_is_play_artist(Binding binding, object o, Value v) {
  ((global::Zalsabex.Broker.Api.SwimDescription)o).IsPlayArtist = (bool)binding.CoerceValue(v,typeof(bool));
}

public static void property_set_composers(Binding binding, object o, Value v) {
  ((global::Zalsabex.Broker.Api.SwimDescription)o).Composers = (global::System.Collections.Generic.IList<string>)binding.CoerceValue(v,typeof(global::System.Collections.Generic.IList<string>));
}

/// <summary>
/// Like the other list setters, the result must be an IList of SwimAlbumDescription; a List or
/// array of that element type passes the cast.
/// </summary>
public static void property_set_albums(Binding binding, object o, Value v) {
  ((global::Zalsabex.Broker.Api.SwimDescription)o).Albums = (global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.SwimAlbumDescription>)binding.CoerceValue(v,typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.SwimAlbumDescription>));
}

}
