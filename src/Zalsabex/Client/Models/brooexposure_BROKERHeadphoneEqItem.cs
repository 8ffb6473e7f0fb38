using System;
using System.Linq;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// A headphone preset's design (its frequency response plot) is made once per preset and kept
    /// attached to it.
    /// </summary>
    [Zendazo.Extension(typeof(OHDPreset))]
    public static class brooexposure_BROKEROHDPreset
    {
        public static AttachedProperty<OHDPreset, OHDPresetDesign> DesignProperty = new AttachedProperty<OHDPreset, OHDPresetDesign>(p => new OHDPresetDesign(p));
        public static OHDPresetDesign property_get_design(OHDPreset preset)
        {
            return DesignProperty.Get(preset);
        }
    }

    /// <summary>
    /// Script members of the headphone EQ: the design of the selected preset, lookups by id in
    /// the loaded lists, and load/export with the status handed to the callback.
    /// </summary>
    [Zendazo.Extension(typeof(HeadphoneEqItem))]
    public static class brooexposure_BROKERHeadphoneEqItem
    {
        public static OHDPresetDesign property_get_design(HeadphoneEqItem item)
        {
            return item.SelectedPreset == null ? null : brooexposure_BROKEROHDPreset.property_get_design(item.SelectedPreset);
        }

        public static bool method_product_exists(HeadphoneEqItem item, string productid)
        {
            return item.Products != null && item.Products.Any(p => p.ProductId == productid);
        }

        public static bool method_vendor_exists(HeadphoneEqItem item, string vendorid)
        {
            return item.Vendors != null && item.Vendors.Any(v => v.VendorId == vendorid);
        }

        public static void method_load(HeadphoneEqItem item, Action<string> cb)
        {
            item.Load(result => cb((string)result.Status));
        }

        public static void method_export_to_parametric_eq(HeadphoneEqItem item, string name, Action<string> cb)
        {
            item.ExportToParametricEQ(name, result => cb((string)result.Status));
        }
    }
}
