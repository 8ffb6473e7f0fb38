/*
 * Resolves four DeviceDb operations for the runtime. Each is a static helper on
 * brooexposure_BROKERDeviceDb whose first parameter is the DeviceDb receiver, and there are no
 * property getters, setters or events. NewProductCriteria and NewVendorCriteria yield the same
 * criteria types that GetProducts and GetVendors take as their second parameter. The
 * ProductCriteria and VendorCriteria adapters are what set those criteria's fields in between.
 */
using System;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using System;

public static class TypeAdapter_Zalsabex_Broker_Api_DeviceDb
{
  // method 'Zalsabex.Primitives.IAsyncResult_1[[Zalsabex.Broker.Api.ProductCriteria, Zalsabex.Client.BrooModels, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null]] NewProductCriteria ()'
  public static System.Reflection.MethodBase[] method_new_product_criteria()
  {
    // Matched on the DeviceDb alone. Type.GetMethod returns null if no static helper with this
    // name takes exactly that one parameter, which leaves a null entry in the array.
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[]{typeof(Zalsabex.Client.brooexposure_BROKERDeviceDb)
      .GetMethod(
        "method_new_product_criteria",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static,
        null,
        new Type[]
        {
          typeof(Zalsabex.Broker.Api.DeviceDb)
        },
        null)};
    return result;
  }

  // method 'Zalsabex.Primitives.IAsyncResult_1[[Zalsabex.Broker.Api.VendorCriteria, Zalsabex.Client.BrooModels, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null]] NewVendorCriteria ()'
  public static System.Reflection.MethodBase[] method_new_vendor_criteria()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[]{typeof(Zalsabex.Client.brooexposure_BROKERDeviceDb)
      .GetMethod(
        "method_new_vendor_criteria",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static,
        null,
        new Type[]
        {
          typeof(Zalsabex.Broker.Api.DeviceDb)
        },
        null)};
    return result;
  }

  // method 'void GetProducts (Zalsabex.Broker.Api.ProductCriteria criteria, System.Action_2[[System.String, mscorlib, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null],[Zalsabex.Broker.Api.DataList_1+Proxy_4[[Zalsabex.Broker.Api.Product, Zalsabex.Client.BrooModels, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null]], Zalsabex.Client.BrooModels, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null]] callback)'
  public static System.Reflection.MethodBase[] method_get_products()
  {
    // The parameters are the receiver, the criteria, and then a callback taking a string and a
    // DataList<Product>. GetMethod needs these exact types in this order, so a change to the
    // helper's signature must be mirrored in this array.
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[]{typeof(Zalsabex.Client.brooexposure_BROKERDeviceDb)
      .GetMethod(
        "method_get_products",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static,
        null,
        new Type[]
        {
          typeof(Zalsabex.Broker.Api.DeviceDb),
          typeof(Zalsabex.Broker.Api.ProductCriteria),
          typeof(Action<string, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Product>>)
        },
        null)};
    return result;
  }

  // method 'void GetVendors (Zalsabex.Broker.Api.VendorCriteria criteria, System.Action_2[[System.String, mscorlib, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null],[Zalsabex.Broker.Api.DataList_1+Proxy_4[[Zalsabex.Broker.Api.Vendor, Zalsabex.Client.BrooModels, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null]], Zalsabex.Client.BrooModels, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null]] callback)'
  public static System.Reflection.MethodBase[] method_get_vendors()
  {
    // Same shape as the GetProducts lookup, with VendorCriteria and DataList<Vendor> in place of
    // the product types. The two lookups differ only in the name and those types.
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[]{typeof(Zalsabex.Client.brooexposure_BROKERDeviceDb)
      .GetMethod(
        "method_get_vendors",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static,
        null,
        new Type[]
        {
          typeof(Zalsabex.Broker.Api.DeviceDb),
          typeof(Zalsabex.Broker.Api.VendorCriteria),
          typeof(Action<string, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Vendor>>)
        },
        null)};
    return result;
  }
}
