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
    // The log line names the browser variant because this one method serves both the artist and
    // composer browsers.
    Log.WriteInfo("Serializing PerformerQueryInfo for " + (isComposer ? "Composer" : "Artist") + " browser");
    Base.JDictionary jdictionary = new Base.JDictionary();
    jdictionary.Add((object) "totalCount", (object) queryInfo.FilteredTotalCount);
    jdictionary.Add((object) "countries", (object) queryInfo.Countries.ToJsonList<HistogramItem<string>>());
    jdictionary.Add((object) "allGenres", (object) queryInfo.AllGenres.ToJsonList<HistogramItem<GenreLite>>(settings.UiLanguage));
    jdictionary.Add((object) "toplevelGenres", (object) queryInfo.ToplevelGenres.ToJsonList<HistogramItem<GenreLite>>(settings.UiLanguage));
    jdictionary.Add((object) "locations", (object) queryInfo.Locations.ToJsonList<HistogramItem<Location>>());
    // Later keys are set through the indexer, which replaces a value rather than throwing on a
    // duplicate key.
    Base.JDictionary table = jdictionary;
    // Composer output carries periods and birth and death places; artist output carries types and
    // album counts instead. A client must not expect both sets.
    if (isComposer)
    {
      table[(object) "periods"] = (object) queryInfo.Periods.ToJsonList<HistogramItem<string>>();
      table[(object) "birthPlaces"] = (object) queryInfo.BirthPlaces.ToJsonList<HistogramItem<string>>();
      table[(object) "deathPlaces"] = (object) queryInfo.DeathPlaces.ToJsonList<HistogramItem<string>>();
    }
    else
    {
      table[(object) "types"] = (object) queryInfo.Types.ToJsonList<HistogramItem<PerformerType>>();
      table[(object) "albumCount"] = (object) queryInfo.AlbumCount.ToJsonList<HistogramItem<int>>();
    }
    Log.WriteInfo("Serialization complete");
    return table;
  }
}
