using System;
using Zendazo;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client
{
    /// <summary>
    /// The device database for scripts: a script fills a new criteria object and hands it back to
    /// get_products or get_vendors, whose callbacks get the status and, on success, the list.
    /// </summary>
    [Extension(typeof(DeviceDb))]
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
            db.GetProducts(criteria, res => cb(res.Status, res.IsSuccess ? res.Value : null));
        }

        public static void method_get_vendors(DeviceDb db, VendorCriteria criteria, Action<string, DataList<Vendor>> cb)
        {
            db.GetVendors(criteria, res => cb(res.Status, res.IsSuccess ? res.Value : null));
        }
    }
}
