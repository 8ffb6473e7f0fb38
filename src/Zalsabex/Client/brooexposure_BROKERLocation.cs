/*
 * Attaches extra members to the broker's Location type for Zendazo, with each attribute pairing an
 * exposed snake_case name with a Location property. The static methods add computed values on top
 * of that: total and free import space, and the last scan time. They also add an action that makes
 * the given location the import target.
 */
using System;
using Zendazo;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client
{
    [Zendazo.Extension(typeof(Zalsabex.Broker.Api.Location))]
    [ExposeProperty("location_id", "LocationId")]
    [ExposeProperty("category", "Category")]
    [ExposeProperty("is_online", "IsOnline")]
    [ExposeProperty("name", "Name")]
    [ExposeProperty("display_name", "DisplayName")]
    [ExposeProperty("focus_display_name", "FocusDisplayName")]
    [ExposeProperty("offline_reason", "OfflineReason")]
    [ExposeProperty("is_enabled", "IsEnabled")]
    [ExposeProperty("supports_remove", "SupportsRemove")]
    [ExposeProperty("supports_enable_disable", "SupportsEnableDisable")]
    [ExposeProperty("supports_force_scan", "SupportsForceScan")]
    [ExposeProperty("supports_real_time_watching", "SupportsRealTimeWatching")]
    [ExposeProperty("supports_import", "SupportsImport")]
    [ExposeProperty("supports_location_edit", "SupportsLocationEdit")]
    [ExposeProperty("supports_options_edit", "SupportsOptionsEdit")]
    [ExposeProperty("music_file_count", "MusicFileCount")]
    [ExposeProperty("import_info", "ImportInfo")]
    [ExposeProperty("config", "Config")]
    [ExposeProperty("is_scanning", "IsScanning")]
    [ExposeProperty("scanned_file_count", "ScannedFileCount")]
    [ExposeProperty("type", "Type")]
    public static class brooexposure_BROKERLocation
    {
        public static int property_get_total_mb(Zalsabex.Broker.Api.Location location)
        {
            // A location without import info reports 0 MB instead of throwing on the null access.
            if (location.ImportInfo == null)
            {
                return 0;
            }
            return location.ImportInfo.TotalSpaceMb ;
        }
        public static int property_get_free_mb(Zalsabex.Broker.Api.Location location)
        {
            // Same null guard as total_mb, so free space also reads 0 when import info is missing.
            if (location.ImportInfo == null)
            {
                return 0;
            }
            return location.ImportInfo.FreeSpaceMb;
        }

        public static void method_select_import_location(Zalsabex.Broker.Api.Location location)
        {
            // Goes through the shared RootBase instance, so it affects the broker's single
            // location list.
            RootBase.Instance.Broker.Locations.SetImportLocation(location);
        }

        public static Zalsabex.NullDateTime property_get_last_scan_time(Zalsabex.Broker.Api.Location o)
        {
            // A location that has never been scanned yields null rather than a default date.
            if (!o.LastScanTime.HasValue) return null;
            // ToLocalTime treats a value not marked as local as UTC before converting it.
            return new Zalsabex.NullDateTime(o.LastScanTime.Value.ToLocalTime());
        }
    }
}
