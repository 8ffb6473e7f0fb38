/*
 * Exposes a nested TrackListing.ComputedTrackInfo to the binding engine through static getters,
 * one per member. Each getter takes the engine's Binding and the target as an object. It casts the
 * target, reads the matching property_ member and passes the result to Binding.MakeDynamic.
 * Nothing is cached, so every call sees the member's current value. The class holds no state and
 * needs no particular call order.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Zendazo;
using QuameRio;
using Zendazo.Runtime;
using Zalsabex.Client.Models;

/// <summary>
/// Read-only adapter for per-track computed details such as performers, composers, dates and
/// location. It has no subscription, so bound views do not observe later changes to these values.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_TrackListing_p_ComputedTrackInfo
{
  /// <summary>
  /// A target of another type throws InvalidCastException at the cast, and a null target throws
  /// NullReferenceException once the member is read.
  /// </summary>
  public static Value property_get_is_live(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.ComputedTrackInfo)__objref).property_is_live));
  }
  public static Value property_get_also_main_performers(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.ComputedTrackInfo)__objref).property_also_main_performers));
  }
  public static Value property_get_composition_date(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.ComputedTrackInfo)__objref).property_composition_date));
  }
  /// <summary>
  /// date and composition_date are separate members, and each getter reads only its own, so a
  /// binding to one never falls back to the other.
  /// </summary>
  public static Value property_get_date(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.ComputedTrackInfo)__objref).property_date));
  }
  public static Value property_get_location(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.ComputedTrackInfo)__objref).property_location));
  }
  public static Value property_get_ensembles(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.ComputedTrackInfo)__objref).property_ensembles));
  }
  /// <summary>
  /// main_performers and also_main_performers are likewise read from two distinct members, with no
  /// merging here.
  /// </summary>
  public static Value property_get_main_performers(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.ComputedTrackInfo)__objref).property_main_performers));
  }
  public static Value property_get_conductors(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.ComputedTrackInfo)__objref).property_conductors));
  }
  public static Value property_get_lyricists(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.ComputedTrackInfo)__objref).property_lyricists));
  }
  public static Value property_get_librettists(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.ComputedTrackInfo)__objref).property_librettists));
  }
  public static Value property_get_arrangers(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.ComputedTrackInfo)__objref).property_arrangers));
  }
  public static Value property_get_composers(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.ComputedTrackInfo)__objref).property_composers));
  }
  /// <summary>
  /// all_credits is passed to MakeDynamic as it is, with no filtering against, or merging with, the
  /// separate role lists above.
  /// </summary>
  public static Value property_get_all_credits(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.ComputedTrackInfo)__objref).property_all_credits));
  }
}
