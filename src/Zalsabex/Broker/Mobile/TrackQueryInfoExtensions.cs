/*
 * Builds the track-browser JDictionary: the filtered total, histogram lists for people, genres,
 * years, locations and audio-format facets, and paired counts for each yes/no flag. The people
 * lists take the context and browse settings, and genres use the UI language.
 */
using System;

using Zalsabex.Broker.Api;
using Zalsabex.Logging;

namespace Zalsabex.Broker.Mobile;

public static class TrackQueryInfoExtensions
{
  private static Logger Log = new Logger("mobile/trackqueryinfo", "roonmobiledebug");

  public static Base.JDictionary ToJson(
    this TrackQueryInfo trackQueryInfo,
    Context cx,
    BrowseSettings settings)
  {
    ArgumentNullException.ThrowIfNull((object) trackQueryInfo, nameof (trackQueryInfo));
    Log.WriteInfo("Serializing TrackQueryInfo start");
    Base.JDictionary jdictionary = new Base.JDictionary();
    // Several keys differ from the album serializer for the same kind of facet: "allGenres"
    // instead of "genres", "fileFormat" instead of "format", "bitsPerSample" instead of
    // "bitDepth". The two outputs are not interchangeable.
    jdictionary.Add((object) "totalCount", (object) trackQueryInfo.FilteredTotalCount);
    jdictionary.Add((object) "performers", (object) trackQueryInfo.Performers.ToJsonList(cx, settings));
    jdictionary.Add((object) "composers", (object) trackQueryInfo.Composers.ToJsonList(cx, settings));
    jdictionary.Add((object) "production", (object) trackQueryInfo.Production.ToJsonList(cx, settings));
    jdictionary.Add((object) "allGenres", (object) trackQueryInfo.AllGenres.ToJsonList(settings.UiLanguage));
    jdictionary.Add((object) "years", (object) trackQueryInfo.Years.ToJsonList());
    jdictionary.Add((object) "locations", (object) trackQueryInfo.Locations.ToJsonList());
    jdictionary.Add((object) "fileFormat", (object) trackQueryInfo.FileFormat.ToJsonList());
    jdictionary.Add((object) "sampleRate", (object) trackQueryInfo.SampleRate.ToJsonList());
    jdictionary.Add((object) "lossyBitRate", (object) trackQueryInfo.LossyBitRate.ToJsonList());
    jdictionary.Add((object) "bitsPerSample", (object) trackQueryInfo.BitsPerSample.ToJsonList());
    jdictionary.Add((object) "channelLayout", (object) trackQueryInfo.ChannelLayout.ToJsonList());
    // Unlike the album output, each flag here is written as a pair: the count of tracks with the
    // flag and the count without it, for MQA, pick, live and lyrics.
    jdictionary.Add((object) "isMqaCount", (object) trackQueryInfo.IsMQACount);
    jdictionary.Add((object) "notIsMqaCount", (object) trackQueryInfo.NotIsMQACount);
    jdictionary.Add((object) "isPickCount", (object) trackQueryInfo.IsPickCount);
    jdictionary.Add((object) "notIsPickCount", (object) trackQueryInfo.NotIsPickCount);
    jdictionary.Add((object) "isLiveCount", (object) trackQueryInfo.IsLiveCount);
    jdictionary.Add((object) "notIsLiveCount", (object) trackQueryInfo.NotIsLiveCount);
    jdictionary.Add((object) "hasLyricsCount", (object) trackQueryInfo.HasLyricsCount);
    jdictionary.Add((object) "notHasLyricsCount", (object) trackQueryInfo.NotHasLyricsCount);
    Log.WriteInfo("Serializing TrackQueryInfo end");
    return jdictionary;
  }
}
