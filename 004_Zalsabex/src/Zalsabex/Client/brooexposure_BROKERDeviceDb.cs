using System;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client
{
    /// <summary>
    /// Script methods of the device database: a script makes a criteria object, fills it in and
    /// hands it back to get_products or get_vendors, whose lists come through the callback.
    /// </summary>
    [Zendazo.Extension(typeof(global::Zalsabex.Broker.Api.DeviceDb))]
    public static class brooexposure_BROKERDeviceDb
    {
        public static ProductCriteria method_new_product_criteria(DeviceDb db)
        {
            return new ProductCriteria();
        }

        public static VendorCriteria method_new_vendor_criteria(DeviceDb db)
        {
            return new VendorCriteria();
        }

        public static void method_get_products(DeviceDb db, ProductCriteria criteria, Action<string, DataList<Product>> cb)
        {
            db.GetProducts(criteria, result => cb((string)result.Status, result.IsSuccess ? result.Value : null));
        }

        public static void method_get_vendors(DeviceDb db, VendorCriteria criteria, Action<string, DataList<Vendor>> cb)
        {
            db.GetVendors(criteria, result => cb((string)result.Status, result.IsSuccess ? result.Value : null));
        }
    }
}
