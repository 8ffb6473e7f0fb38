namespace Zalsabex.ServiceProxies.MetadataService2;

/// <summary>
/// Determines how different releases of the same recording are handled and
/// in which order the returned matches are sorted.
/// </summary>
public enum TranslateMode
{
  /// <summary>
  /// Return all matches across the collection. Useful for editorial and for
  /// UI that wants to filter or sort after the fact.
  /// </summary>
  All,

  /// <summary>
  /// Similar to <see cref="All"/> but only one instance of a recording is shown.
  /// Also filters out re-releases of the same recording.
  ///
  /// This is the default value for song searches and track ID translation.
  /// </summary>
  Best,

  /// <summary>
  /// Return only matches which are exact across the specified number of
  /// hierarchy levels.
  /// </summary>
  Exact,

  /// <summary>
  /// Return only matches across the release sets in the collection, but also
  /// mask out duplicate releases. Preferred versions of releases are shown.
  ///
  /// This is the default value for album searches.
  /// </summary>
  CollectionBest,

  /// <summary>
  /// Best performance of each recording of the selected track.
  ///
  /// This is the default value for SongID requests and track ID translation.
  /// </summary>
  BestTrackByRecording,

  /// <summary>
  /// Using the provided recording ID and the performance ID from the inbound
  /// request, obtain the best release found in the collection and return that
  /// track ID. This Translate mode is superior to just translating a recording
  /// ID in SongID queries to the best release since it doesn't have knowledge
  /// of the artist whose recording of the track you want (as opposed to some
  /// other artist).
  /// </summary>
  BestEffortTrack,

  /// <summary>
  /// The modes the broker's Metadata module and its callers request, sent by name like the
  /// others. Optional is the module's default for track translation; Core_metadata,
  /// Extended_metadata, Name and Name_and_art are the cacheable ones.
  /// </summary>
  Optional,
  TranslateNothing,
  TranslatePublisher,
  TranslatePerformance,
  Search,
  IncludeCompanions,
  Full,
  ById,
  Core_metadata,
  Extended_metadata,
  Name,
  Name_and_art
}
