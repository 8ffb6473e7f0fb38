/*
 * Maps a TrackListing.TrackLine onto the binding engine with static accessors. Getters cast the
 * target object to TrackLine, read one property_ member and wrap it with Binding.MakeDynamic. The
 * two setters coerce the incoming Value to int through Binding.CoerceValue and assign it to the
 * matching member. A count's getter and setter touch the same member, so a value written through
 * one is read back by the other. No state is kept between calls.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Zendazo;
using QuameRio;
using Zendazo.Runtime;
using Zalsabex.Client.Models;

/// <summary>
/// Adapter for one line of a track listing. It exposes the track, its media title details and the
/// performance counts. Only the two performance counts can be written; every other property is
/// read-only through bindings.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_TrackListing_p_TrackLine
{
  /// <summary>
  /// A target that is not a TrackLine throws InvalidCastException, and a null target throws
  /// NullReferenceException when the member is accessed.
  /// </summary>
  public static Value property_get_library_performance_count(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.TrackLine)__objref).property_library_performance_count));
  }
  public static Value property_get_total_performance_count(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.TrackLine)__objref).property_total_performance_count));
  }
  /// <summary>
  /// has_media_title and media_title_is_disc_number_only are separate members, and this adapter
  /// reads each one independently without combining them.
  /// </summary>
  public static Value property_get_media_title_is_disc_number_only(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.TrackLine)__objref).property_media_title_is_disc_number_only));
  }
  public static Value property_get_has_media_title(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.TrackLine)__objref).property_has_media_title));
  }
  public static Value property_get_media_title_date(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.TrackLine)__objref).property_media_title_date));
  }
  /// <summary>
  /// The number, total track count and total seconds are each returned in whatever type the member
  /// has, and no unit conversion is done here.
  /// </summary>
  public static Value property_get_media_title_number(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.TrackLine)__objref).property_media_title_number));
  }
  public static Value property_get_media_title_total_tracks_count(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.TrackLine)__objref).property_media_title_total_tracks_count));
  }
  public static Value property_get_media_title_total_seconds(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.TrackLine)__objref).property_media_title_total_seconds));
  }
  /// <summary>
  /// The has_ flag and the album id are separate reads, and reading the id does not consult the
  /// flag.
  /// </summary>
  public static Value property_get_has_media_title_member_album(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.TrackLine)__objref).property_has_media_title_member_album));
  }
  public static Value property_get_media_title_member_album_id(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.TrackLine)__objref).property_media_title_member_album_id));
  }
  public static Value property_get_has_media_title_image(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.TrackLine)__objref).property_has_media_title_image));
  }
  /// <summary>
  /// Both an image object and an image property are exposed; each reads its own member of the line.
  /// </summary>
  public static Value property_get_media_title_imageobj(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.TrackLine)__objref).property_media_title_imageobj));
  }
  public static Value property_get_media_title_image(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.TrackLine)__objref).property_media_title_image));
  }
  public static Value property_get_media_title(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.TrackLine)__objref).property_media_title));
  }
  /// <summary>
  /// parts, info and track are passed to MakeDynamic unchanged, and the adapter adds no conversion
  /// of its own.
  /// </summary>
  public static Value property_get_parts(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.TrackLine)__objref).property_parts));
  }
  public static Value property_get_info(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.TrackLine)__objref).property_info));
  }
  public static Value property_get_track(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.TrackLine)__objref).property_track));
  }
  /// <summary>
  /// line_type is read like any other member. The adapter does not branch on it, so every accessor
  /// stays available whatever the line type.
  /// </summary>
  public static Value property_get_line_type(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing.TrackLine)__objref).property_line_type));
  }
  /// <summary>
  /// Coerces to int before storing, so a non-integer binding value is converted or rejected before
  /// the line changes.
  /// </summary>
  public static void property_set_library_performance_count(Binding __binding, Object __objref, Value a0) {
    // The adapter adds no range check after coercion, so any int, including a negative one, goes
    // to the member's setter unchanged.
    int __pv0 = (int)__binding.CoerceValue(a0, typeof(int));
    ((Zalsabex.Client.Models.TrackListing.TrackLine)__objref).property_library_performance_count = __pv0;
  }

  /// <summary>
  /// Same coercion rule as the library count: the value must convert to int.
  /// </summary>
  public static void property_set_total_performance_count(Binding __binding, Object __objref, Value a0) {
    // Each count is written on its own, so setting the total does not adjust the library count,
    // nor the reverse.
    int __pv0 = (int)__binding.CoerceValue(a0, typeof(int));
    ((Zalsabex.Client.Models.TrackListing.TrackLine)__objref).property_total_performance_count = __pv0;
  }
}
