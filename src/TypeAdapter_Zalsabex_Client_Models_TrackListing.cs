/*
 * Exposes a TrackListing to a Binding. Five getters read its property_* members and wrap them with
 * MakeDynamic. Two functions return reflected MethodBase entries for its method_ruler_mark and
 * method_get_disc_sections instead of calling them. It has no setters and no change subscription.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

using Zendazo;
using QuameRio;
using Zendazo.Runtime;
using Zalsabex.Client.Models;

public static class TypeAdapter_Zalsabex_Client_Models_TrackListing
{
  public static Value property_get_all_tracks_info(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing)__objref).property_all_tracks_info));
  }
  public static Value property_get_show_ruler(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing)__objref).property_show_ruler));
  }
  public static Value property_get_ruler_mode(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing)__objref).property_ruler_mode));
  }
  public static Value property_get_tracklines(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing)__objref).property_tracklines));
  }
  public static Value property_get_disc_count(Binding __binding, Object __objref) {
    return __binding.MakeDynamic((((Zalsabex.Client.Models.TrackListing)__objref).property_disc_count));
  }
  public static MethodBase[] method_ruler_mark()
  {
    MethodBase[] __mc = new MethodBase[1];
    // Found by name with one String parameter among instance methods, public or not. GetMethod
    // returns null when no such method exists.
    __mc[0] = typeof(Zalsabex.Client.Models.TrackListing).GetMethod("method_ruler_mark", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(String)}, null);
    return __mc;
  }

  public static MethodBase[] method_get_disc_sections()
  {
    MethodBase[] __mc = new MethodBase[1];
    // The parameter list selects the overload taking two int arguments. The result is not cached
    // and is built again on each call.
    __mc[0] = typeof(Zalsabex.Client.Models.TrackListing).GetMethod("method_get_disc_sections", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(int), typeof(int)}, null);
    return __mc;
  }
}
