/*
 * Serializes a performer query result for either the artist or the composer browser into one
 * JDictionary. Both variants share the filtered total, countries, all and top-level genres (in the
 * UI language) and locations. The isComposer flag then adds a disjoint set of extra facets.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Logging;
using System;

namespace Zalsabex.Broker.Mobile;

public static class PerformerQueryInfoExtensions
{
  private static Logger Log = new Logger("mobile/performerqueryinfo", "roonmobiledebug");

  public static Base.JDictionary ToJson(
    this PerformerQueryInfo queryInfo,
    Context cx,
    BrowseSettings settings,
    bool isComposer = false)
  {
    ArgumentNullException.ThrowIfNull((object) queryInfo, nameof (queryInfo));
    // The log line names which browser the output is for, which separates artist and composer
    // requests in the log.
    Log.WriteInfo("Serializing PerformerQueryInfo for " + (isComposer ? "Composer" : "Artist") + " browser");
    Base.JDictionary jdictionary = new Base.JDictionary();
    jdictionary.Add((object) "totalCount", (object) queryInfo.FilteredTotalCount);
    jdictionary.Add((object) "countries", (object) queryInfo.Countries.ToJsonList());
    jdictionary.Add((object) "allGenres", (object) queryInfo.AllGenres.ToJsonList(settings.UiLanguage));
    jdictionary.Add((object) "toplevelGenres", (object) queryInfo.ToplevelGenres.ToJsonList(settings.UiLanguage));
    jdictionary.Add((object) "locations", (object) queryInfo.Locations.ToJsonList());
    Base.JDictionary table = jdictionary;
    // Composer output gains periods, birth places and death places; artist output gains types and
    // album counts instead. A caller that leaves the default false gets the artist shape.
    if (isComposer)
    {
      table[(object) "periods"] = (object) queryInfo.Periods.ToJsonList();
      table[(object) "birthPlaces"] = (object) queryInfo.BirthPlaces.ToJsonList();
      table[(object) "deathPlaces"] = (object) queryInfo.DeathPlaces.ToJsonList();
    }
    else
    {
      table[(object) "types"] = (object) queryInfo.Types.ToJsonList();
      table[(object) "albumCount"] = (object) queryInfo.AlbumCount.ToJsonList();
    }
    Log.WriteInfo("Serialization complete");
    return table;
  }
}
