/*
 * Wraps the read-only properties of a Product for the runtime. Each getter casts the object and
 * passes one value through bnd.MakeDynamic, and no setters are exposed.
 */
using System;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using System;

public static class TypeAdapter_Zalsabex_Broker_Api_Product
{
  // property 'public Zalsabex.Primitives.IImage LineArtImage'
  public static Value property_get_line_art_image(
    Binding bnd,
    object obj)
  {
    // LineArtImage is the one property not read from Product directly. The Product is handed to
    // the static property_get_line_art_image helper on brooexposure_BROKERProduct, and that
    // helper's result is what gets wrapped.
    return bnd.MakeDynamic(
      Zalsabex.Client.Models.brooexposure_BROKERProduct.property_get_line_art_image((Product)obj));
  }

  // property 'public Zalsabex.Broker.Api.Vendor Vendor'
  public static Value property_get_vendor(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Product)obj).Vendor);
  }

  // property 'public System.String ModelName'
  public static Value property_get_model_name(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Product)obj).ModelName);
  }

  // property 'public System.String ManualUrl'
  public static Value property_get_manual_url(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Product)obj).ManualUrl);
  }

  // property 'public System.Boolean IsZalsabexTested'
  public static Value property_get_is_zalsabex_tested(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Product)obj).IsZalsabexTested);
  }

  // property 'public System.Boolean IsZalsabexReady'
  public static Value property_get_is_zalsabex_ready(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Product)obj).IsZalsabexReady);
  }

  // property 'public System.String FriendlyName'
  public static Value property_get_friendly_name(
    Binding bnd,
    object obj)
  {
    return bnd.MakeDynamic(((Product)obj).FriendlyName);
  }
}
