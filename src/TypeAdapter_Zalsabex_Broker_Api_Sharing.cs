/*
 * Exposes a Sharing object to the Zendazo.Runtime binding layer. The one getter reads
 * SupportsLinkSharing directly and wraps it with binding.MakeDynamic. Each method entry returns a
 * one-element MethodBase array, found by reflection on a static helper whose first parameter is
 * the Sharing instance.
 */
using System;
using Zendazo.Runtime;
using System.Runtime.CompilerServices;
using System.Reflection;

/// <summary>
/// Adapter for Sharing. Its helpers live under Zalsabex.Client.Models, unlike the Tidal and Songkick
/// helpers.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_Sharing
{
  public static Value property_get_supports_link_sharing(Zendazo.Runtime.Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Sharing)obj).SupportsLinkSharing);
  }
  public static MethodBase[] method_get_share_link()
  {
    // GetMethod matches the exact parameter types, so if the helper's signature changes, GetMethod
    // returns null and the returned array's single entry is null.
    return new MethodBase[] {typeof(Zalsabex.Client.Models.brooexposure_BROKERSharing).GetMethod("method_get_share_link", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Sharing), typeof(object), typeof(System.Action<string,string>)}, null)};
  }
  public static MethodBase[] method_prefetch_share_link()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.Models.brooexposure_BROKERSharing).GetMethod("method_prefetch_share_link", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Sharing), typeof(object)}, null)};
  }
  public static MethodBase[] method_new_image_share()
  {
    return new MethodBase[] {typeof(Zalsabex.Client.Models.brooexposure_BROKERSharing).GetMethod("method_new_image_share", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(Zalsabex.Broker.Api.Sharing), typeof(System.Action<string,Zalsabex.Broker.Api.ImageShare>)}, null)};
  }
}
