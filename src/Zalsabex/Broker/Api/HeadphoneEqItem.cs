/*
 * Exposes headphone EQ choices as vendor and product lists with a selected and an updated preset,
 * the base and custom URLs and a load status string, and raises Changed when the item changes.
 */
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using System;

namespace Zalsabex.Broker.Api
{
    /***
     * Headphone EQ settings
     */
    [ByRef]
    public interface HeadphoneEqItem
    {
        DataList<OHDVendor>     Vendors          {      get; }
        DataList<OHDProduct>    Products         {      get; }
        OHDPreset               SelectedPreset   {      get; }
        OHDPreset               UpdatedPreset    {      get; }
        string                  BaseUrl          {      get;  }
        string                  CustomUrl        {      get;  }
        string                  LoadStatus       {      get;  }

        /// <summary>
        /// SetPreset, ExportToParametricEQ, Load and SetCustomUrl return nothing directly and
        /// report their completion or failure through the result callback.
        /// </summary>
        void                    SetPreset(OHDPreset preset, Base.ResultCallback cb_result);
        void                    ExportToParametricEQ(string name, Base.ResultCallback cb_result);

        void                    Load(Base.ResultCallback cb_result);

        // setting CustomUrl to null causes it to use BaseUrl
        void                    SetCustomUrl(string value, Base.ResultCallback cb_result);

        event Action<HeadphoneEqItem>        Changed;
    }
}
