/*
 * Exposes the broker's storage locations to the scripting layer. Attributes map the list
 * properties and SetImportLocation directly, while the methods wrap each asynchronous storage call
 * so the callback gets the status string and, where the call yields a location, that location on
 * success or null on failure. Create and edit also clean the ignore-pattern list before it reaches
 * the broker.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Zendazo;
using Zalsabex;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client
{
  [Extension (typeof (Locations)), ExposeProperty ("locations", "Locations"), ExposeProperty ("import_locations", "ImportLocations"),
   ExposeProperty ("import_location", "ImportLocation"), ExposeProperty ("is_itunes_supported", "IsITunesSupported"),
   ExposeProperty ("itunes_default_library_path", "ITunesDefaultLibraryPath"), ExposeProperty ("default_ignore_patterns", "DefaultIgnorePatterns"),
   ExposeMethod ("set_import_location", "SetImportLocation")	
  ]
  public static class brooexposure_BROKERLocations
  {
    public static void method_get_storage(Locations o, FileSystemEntry location, Action<string, Zalsabex.Broker.Api.Location> cb) {
      o.GetStorage (location, res => cb (res.Status, res.IsSuccess ? res.Value : null));
    }
    public static void method_enable_storage (Locations o, Zalsabex.Broker.Api.Location l, Action<string> cb) {
      o.EnableStorage (l, res => cb (res.Status));
    }
    public static void method_disable_storage (Locations o, Zalsabex.Broker.Api.Location l, Action<string> cb) {
      o.DisableStorage (l, res => cb (res.Status));
    }
    public static void method_force_scan (Locations o, Zalsabex.Broker.Api.Location l, Action<string> cb) {
      o.ForceScan (l, res => cb (res.Status));
    }
    public static void method_remove_storage (Locations o, Zalsabex.Broker.Api.Location l, Action<string> cb) {
      o.RemoveStorage (l, res => cb (res.Status));
    }
    /// <summary>
    /// Ignore patterns are trimmed, and blank or whitespace-only ones are dropped, so [" *.tmp ",
    /// "", "  "] becomes ["*.tmp"]. A null list stays null rather than becoming an empty array. The
    /// new location comes back through cb on success.
    /// </summary>
    public static void method_create_location (Locations o, FileSystemEntry location, bool ignore_itunes, bool ignore_playlists, IList<string> ignore_patterns, int rescan_delay, bool respect_bgwork_schedule, Action<string, Zalsabex.Broker.Api.Location> cb) {
      o.AddOrUpdateStorage (new Zalsabex.Broker.Api.StorageCreate (){
          Location = location,
          IgnoreItunes = ignore_itunes,
          IgnorePlaylists = ignore_playlists,
          IgnorePatterns = ignore_patterns == null ? null : (from x in ignore_patterns where !String.IsNullOrWhiteSpace (x) select x.Trim ()).ToArray (),
          RescanDelay = rescan_delay,
          RespectBgWorkSchedule = respect_bgwork_schedule
        }, res => cb (res.Status, res.IsSuccess ? res.Value : null)
      );
    }
    /// <summary>
    /// The existing location is identified by olocation.LocationId. The nullable options are copied
    /// into the edit as given, and ignore patterns get the same trimming and null handling as in
    /// create.
    /// </summary>
    public static void method_edit_location (Locations o, Zalsabex.Broker.Api.Location olocation, FileSystemEntry location, bool? ignore_itunes, bool? ignore_playlists, IList<string> ignore_patterns, int? rescan_delay, bool? respect_bgwork_schedule, Action<string> cb) {
      o.EditStorage (new Zalsabex.Broker.Api.StorageEdit() {
          LocationId = olocation.LocationId,
          Location = location,
          IgnoreItunes = ignore_itunes,
          IgnorePlaylists = ignore_playlists,
          IgnorePatterns = ignore_patterns == null ? null : (from x in ignore_patterns where !String.IsNullOrWhiteSpace (x) select x.Trim ()).ToArray (),
          RescanDelay = rescan_delay,
          RespectBgWorkSchedule = respect_bgwork_schedule
        }, res => cb (res.Status)
      );
    }
  }

  [Extension (typeof (ContentLocation)), ExposeProperty ("location_id", "LocationId"), ExposeProperty ("relative_path", "RelativePath")]
  public static class brooexposure_BROKERContentLocation
  {
    /// <summary>
    /// Searches the broker's current location list for a matching id on every read and returns null
    /// when none matches.
    /// </summary>
    public static Zalsabex.Broker.Api.Location property_get_location (ContentLocation o) {
      return RootBase.Instance.Broker.Locations.Locations.FirstOrDefault (loc => loc.LocationId == o.LocationId);
    }
  }
}
