/*
 * Catalog lookup in which GetVendors and GetProducts take criteria and return a DataList through a
 * callback. ProductChanged reports which Product changed.
 */
namespace Zalsabex.Broker.Api
{
    using Base;
    using Remoting;
    using System;
    [ByRef]
    public interface DeviceDb
    {
        void GetVendors(VendorCriteria criteria, ResultCallback<DataList<Vendor>> cb_result);
        void GetProducts(ProductCriteria criteria, ResultCallback<DataList<Product>> cb_result);
        event Action<DeviceDb, Product> ProductChanged;
    }
}
