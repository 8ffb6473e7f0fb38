/*
 * Flattens an album query result into one JDictionary: the filtered total, a histogram list for
 * each facet, and a plain count for each yes/no flag. The list conversions are ToJsonList
 * extensions. Genres are rendered in the UI language, while the people lists (performers,
 * composers, production) also get the context and browse settings. The start and end log lines
 * bracket the whole build, so a start line with no matching end line means one of the conversions
 * threw.
 */
using System;

using Zalsabex.Broker.Api;
using Zalsabex.Logging;

namespace Zalsabex.Broker.Mobile;

public static class AlbumQueryInfoExtensions
{
  private static Logger Log = new Logger("mobile/albumqueryinfo", "roonmobiledebug");

  /// <summary>
  /// The JSON key strings, not the property names, define the output shape, and several differ.
  /// Ratings is written as "rating", Types as "albumType", Locations as "storageLocations",
  /// FileFormat as "format" and BitsPerSample as "bitDepth". Renaming a key changes what every
  /// reader of this dictionary sees.
  /// </summary>
  public static Base.JDictionary ToJson(
    this AlbumQueryInfo albumQueryInfo,
    Context cx,
    BrowseSettings settings)
  {
    // Only the query info is checked up front; settings is first read at the genres step, where
    // its UiLanguage chooses the genre names that are written.
    ArgumentNullException.ThrowIfNull((object) albumQueryInfo, nameof (albumQueryInfo));
    Log.WriteInfo("Serializing AlbumQueryInfo start");
    Base.JDictionary jdictionary = new Base.JDictionary();
    jdictionary.Add((object) "totalCount", (object) albumQueryInfo.FilteredTotalCount);
    jdictionary.Add((object) "genres", (object) albumQueryInfo.AllGenres.ToJsonList(settings.UiLanguage));
    jdictionary.Add((object) "performers", (object) albumQueryInfo.Performers.ToJsonList(cx, settings));
    jdictionary.Add((object) "composers", (object) albumQueryInfo.Composers.ToJsonList(cx, settings));
    jdictionary.Add((object) "production", (object) albumQueryInfo.Production.ToJsonList(cx, settings));
    jdictionary.Add((object) "rating", (object) albumQueryInfo.Ratings.ToJsonList());
    jdictionary.Add((object) "albumType", (object) albumQueryInfo.Types.ToJsonList());
    jdictionary.Add((object) "labels", (object) albumQueryInfo.Labels.ToJsonList());
    jdictionary.Add((object) "storageLocations", (object) albumQueryInfo.Locations.ToJsonList());
    jdictionary.Add((object) "format", (object) albumQueryInfo.FileFormat.ToJsonList());
    jdictionary.Add((object) "sampleRate", (object) albumQueryInfo.SampleRate.ToJsonList());
    jdictionary.Add((object) "lossyBitRate", (object) albumQueryInfo.LossyBitRate.ToJsonList());
    jdictionary.Add((object) "bitDepth", (object) albumQueryInfo.BitsPerSample.ToJsonList());
    jdictionary.Add((object) "channelLayout", (object) albumQueryInfo.ChannelLayout.ToJsonList());
    // From here the flag facets are single numbers rather than lists, one count per flag, for
    // example how many albums are picks or have a PDF.
    jdictionary.Add((object) "isPickCount", (object) albumQueryInfo.IsPickCount);
    jdictionary.Add((object) "isMqaCount", (object) albumQueryInfo.IsMQACount);
    jdictionary.Add((object) "isLiveCount", (object) albumQueryInfo.IsLiveCount);
    jdictionary.Add((object) "isBootlegCount", (object) albumQueryInfo.IsBootlegCount);
    jdictionary.Add((object) "isCompilationCount", (object) albumQueryInfo.IsCompilationCount);
    jdictionary.Add((object) "hasBackCoverCount", (object) albumQueryInfo.HasBackCoverCount);
    jdictionary.Add((object) "hasAdditionalImagesCount", (object) albumQueryInfo.HasAdditionalImagesCount);
    jdictionary.Add((object) "hasLinerNotesCount", (object) albumQueryInfo.HasLinerNotesCount);
    jdictionary.Add((object) "hasPdfCount", (object) albumQueryInfo.HasPdfCount);
    // The remaining facets return to histogram lists, ending with the year distribution.
    jdictionary.Add((object) "mainImageSizes", (object) albumQueryInfo.MainImageSizes.ToJsonList());
    jdictionary.Add((object) "trackCount", (object) albumQueryInfo.TrackCount.ToJsonList());
    jdictionary.Add((object) "mediaCount", (object) albumQueryInfo.MediaCount.ToJsonList());
    jdictionary.Add((object) "years", (object) albumQueryInfo.Years.ToJsonList());
    Log.WriteInfo("Serializing AlbumQueryInfo end");
    return jdictionary;
  }
}
