using System;
using System.Linq;
using Zendazo;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// A headphone EQ preset's chart, drawn from its parametric equalizer.
    /// </summary>
    [Extension(typeof(OHDPreset))]
    public static class brooexposure_BROKEROHDPreset
    {
        public static OHDPresetDesign property_get_design(OHDPreset preset)
        {
            return new OHDPresetDesign(preset);
        }
    }

    /// <summary>
    /// Headphone EQ settings: the selected preset's chart, lookups in the loaded catalogue, and the
    /// broker calls with their status handed to the script.
    /// </summary>
    [Extension(typeof(HeadphoneEqItem))]
    public static class brooexposure_BROKERHeadphoneEqItem
    {
        public static OHDPresetDesign property_get_design(HeadphoneEqItem item)
        {
            return new OHDPresetDesign(item.SelectedPreset);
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
            item.Load(result => cb(result.Status));
        }

        public static void method_export_to_parametric_eq(HeadphoneEqItem item, string name, Action<string> cb)
        {
            item.ExportToParametricEQ(name, result => cb(result.Status));
        }
    }
}
