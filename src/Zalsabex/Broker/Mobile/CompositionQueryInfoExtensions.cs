/*
 * Turns a composition (work) query result into a JDictionary holding the filtered total and one
 * histogram list per facet: instrumentation, form, period, composer, location and performance
 * count. Only the composer list needs the context and browse settings.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Logging;
using System;

namespace Zalsabex.Broker.Mobile;

public static class CompositionQueryInfoExtensions
{
  private static Logger Log = new Logger("mobile/compositionqueryinfo", "roonmobiledebug");

  public static Base.JDictionary ToJson(
    this WorkQueryInfo queryInfo,
    Context cx,
    BrowseSettings settings)
  {
    ArgumentNullException.ThrowIfNull((object) queryInfo, nameof (queryInfo));
    Log.WriteInfo("Serializing WorkQueryInfo start");
    Base.JDictionary jdictionary = new Base.JDictionary();
    jdictionary.Add((object) "totalCount", (object) queryInfo.FilteredTotalCount);
    jdictionary.Add((object) "instrumentations", (object) queryInfo.Instrumentations.ToJsonList());
    jdictionary.Add((object) "forms", (object) queryInfo.Forms.ToJsonList());
    jdictionary.Add((object) "periods", (object) queryInfo.Periods.ToJsonList());
    // Composers go through the same people-list conversion the album and track serializers use, so
    // their entries share one shape.
    jdictionary.Add((object) "composers", (object) queryInfo.Composers.ToJsonList(cx, settings));
    jdictionary.Add((object) "locations", (object) queryInfo.Locations.ToJsonList());
    jdictionary.Add((object) "performanceCount", (object) queryInfo.PerformanceCount.ToJsonList());
    Log.WriteInfo("Serialization complete");
    return jdictionary;
  }
}
