/*
 * Exposes a Vendor's image, website, name and friendly name to the runtime as read-only values
 * wrapped by bnd.MakeDynamic.
 */
using System;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using System;

public static class TypeAdapter_Zalsabex_Broker_Api_Vendor
{
  // property 'public Zalsabex.Primitives.IImage Image'
  public static Value property_get_image(
    Binding bnd,
    object obj)
  {
    // Image is fetched through the static brooexposure_BROKERVendor.property_get_image helper,
    // which is given the Vendor, instead of being read from the Vendor directly.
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
