using System;
using Zendazo.Runtime;
using BADM=Zendazo.Runtime.BindingAdapterDefinitionMacros;
using Base.Platforms;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api.Impl;
using Zalsabex.Changes;
using Zalsabex.Client;
using Zalsabex.Client.API.Plugin;
using Zalsabex.Client.Desktop;
using Zalsabex.Client.Offline;
using Zalsabex.Client.Views;
using Zalsabex.DisplayRendering;
using Zalsabex.Environment.Engine;
using Zalsabex.Notifications;
using Zalsabex.Panel;
using Zalsabex.Platform.Net;
using Zalsabex.Platform.Net.Internal;
using Zalsabex.Platform.Zalsabex.Core;
using Zalsabex.Plugin.Bridge;
using Zalsabex.Plugin.Broker;
using System;
using Zalsabex.Primitives.EventArguments;
using Zalsabex.Privilege;
using Zalsabex.Protocol;
using Zalsabex.SideBar;
using Zalsabex.Sipi.Private;

/// <summary>
/// Adapter for Vendor. All members are read-only.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_Vendor
{
  // property 'public Zalsabex.Primitives.IImage Image'
  public static Value property_get_image(
    Binding bnd,
    object obj)
  {
    // Like Product's image, the vendor image is produced by a static helper that takes the Vendor.
    return bnd.MakeDynamic(
      Zalsabex.Client.Models.brooexposure_BROKERVendor.property_get_image((Vendor)obj));
  }

  // property 'public System.String WebsiteUrl'
  public static Value property_get_website_url(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Vendor)obj).WebsiteUrl);
  }

  // property 'public System.String Name'
  public static Value property_get_name(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Vendor)obj).Name);
  }

  // property 'public System.String FriendlyName'
  public static Value property_get_friendly_name(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Vendor)obj).FriendlyName);
  }
}
