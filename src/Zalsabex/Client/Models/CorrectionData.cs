/*
 * Client-side models and calls for correcting album metadata. AlbumizerTrack wraps a broker
 * ExtendedTrackInfo, takes its display values from the file tags, and keeps user overrides of
 * track and media numbers that make its session recompute. Correction chains asynchronous broker
 * library and metadata requests and hands a status plus results to a callback. Most chains stop at
 * the first failed step and pass nulls. It also derives CD tables of contents from tag lengths to
 * feed automatic search. TrackWrapForMerge and AlternativeAlbums adapt tracks and search results
 * for bound views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Eldelin;
using QuameRio;
using Base;

using Zalsabex.Broker;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
  /// <summary>
  /// One track inside an AlbumizerSession. It subscribes to its broker track's Changed event in the
  /// constructor, so Discard must be called when the track is dropped. Otherwise the broker track
  /// keeps it reachable and keeps raising its events.
  /// </summary>
  public class AlbumizerTrack
  {
    readonly AlbumizerSession _session;
    readonly ExtendedTrackInfo _info;

    /// <summary>
    /// Null means no user override, and the broker value shows through. Any non-null value wins
    /// over the broker value and makes IsEdited true.
    /// </summary>
    internal int? _medianumber;
    internal int? _tracknumber;
    

    private AlbumizerDisc _disc;
    internal bool _is_selected;
    MusicTags _tags;
    string _title;
    string _path;
    string _album_title;
    string _album_artist;
    string _directory;
    int? _file_media_number;
    int? _file_track_number;
    int? _length_seconds;

    public event Action<AlbumizerTrack> Changed;

    /// <summary>
    /// Because the number setters return early when the new value equals the current effective
    /// number, assigning the broker's own value never creates an override.
    /// </summary>
    public bool IsEdited
    {
      get { return _medianumber != null || _tracknumber != null; }
    }

    public AlbumizerTrack(AlbumizerSession session, ExtendedTrackInfo info)
    {
      _session = session;
      _info = info;

      _info.Track.Changed += ev_changed;
      // The file tags are copied into a MultiDictionary so that a key with several values keeps
      // all of them before MusicTags parses them.
      var d = new MultiDictionary<string, string>();
      foreach (var t in info.FileTagsMulti)
        d.Add(t.Item1, t.Item2);
      _tags = new MusicTags(d);

      _title = "Unknown Track";
      _album_title = "Unknown Album";
      _album_artist = "Unknown Artist";
      _length_seconds = null;

      // Service media have no filesystem location, so path and directory are empty strings.
      // Without a streaming album id, such tracks then share the empty AutoGroupingKey.
      if (Zalsabex.Broker.Api.Utils.IsServiceMedia(info.ContentSource))
      {
        _path = _directory = "";
      }
      else
      {
        _path = info.UserVisiblePath;

        if (_path != null)
        {
          // For "Music/A/01.flac" the last slash sits before "01.flac", so the directory is
          // "Music/A". With no slash, or a null path, _directory stays null.
          int pos = _path.LastIndexOfAny(AlbumizerSession._slashes);

          if (pos >= 0)
            _directory = _path.Substring(0, pos);
        }
      }


      if (_tags.Title != null)
        _title = _tags.Title;
      if (_tags.Album != null)
        _album_title = _tags.Album;
      if (_tags.AlbumArtist != null)
        _album_artist = _tags.AlbumArtist;

      // Integer division truncates, so 215999 ms gives 215 seconds.
      _length_seconds = _tags.BestEffortLengthMs / 1000;

      // The tag value is preferred, and the number parsed from the file name is only a fallback.
      _file_media_number = _tags.MediaNumber ?? _tags.MediaNumberFromFilename;
      _file_track_number = _tags.TrackNumber ?? _tags.TrackNumberFromFilename;
    }

    // NOTE: this approach is slightly dubious: rather than providing multiple
    // AutoGroupingEvidences of which each is reasonably trustworthy, we rely on
    // a single value here, and accept grouping into "bigger" groups if possible.
    // It's still neccessary because for example a directory may have virtual
    // multi-disc albumls.
     
    /// <summary>
    /// A key for automatically grouping tracks into albums.
    /// The key is only the part that is derived automatically given
    /// the track and the rest of the library.
    /// </summary>
    public string AutoGroupingKey
    {
      // Priority order: Tidal album id, then Qobuz album id, then directory, then the empty
      // string. Tracks of one streaming album therefore group together even when their directories
      // differ.
      get
      {
        if (_tags.TidalAlbumId != null) return Sooid.Encode(_tags.TidalAlbumId.Value);
        if (_tags.QobuzAlbumId != null) return Sooid.Encode(_tags.QobuzAlbumId.Value);
        if (Directory != null) return Directory;
        return "";
      }
    }

    public string Title { get { return _title; } }
    public string AlbumTitle { get { return _album_title; } }
    public string AlbumArtist { get { return _album_artist; } }
    public string Path { get { return _path; } }
    public string Directory { get { return _directory; } }

    public int? FileTrackNumber { get { return this._file_track_number; } }
    public int? FileMediaNumber { get { return this._file_media_number; } }
    public int? LengthSeconds { get { return _length_seconds; } }

    public bool IsSelected
    {
      get { return _is_selected; }
      // Every assignment recomputes the session and raises Changed, even when the value is
      // unchanged.
      set
      {
        _is_selected = value;
        _session.Compute();
        OnChanged();
      }
    }

    public AlbumizerDisc Disc
    {
      get { return this._disc; }
      // Keeps the disc's Tracks list consistent with this field. The track leaves the old disc
      // before joining the new one, and the early return for the same disc prevents a duplicate
      // entry.
      set
      {
        if (_disc == value)
          return;

        if (_disc != null)
          _disc.Tracks.Remove(this);
        _disc = value;
        if (_disc != null)
          _disc.Tracks.Add(this);

        OnChanged();
      }
    }

    public Zalsabex.Broker.Api.ExtendedTrackInfo Info
    {
      get { return _info; }
    }

    void ev_changed(Zalsabex.Broker.Api.TrackLite track)
    {
      OnChanged();
    }

    public bool IsDuplicateTrack { get; internal set; }

    public int TrackNumber
    {
      // The user override if set, otherwise the broker's track number.
      get { return _tracknumber ?? _info.Track.TrackNumber; }
      set
      {
        if (value == this.TrackNumber)
          return;

        _tracknumber = value;
        // The session is recomputed before Changed fires, so listeners see the updated session
        // state.
        _session.Compute();
        OnChanged();
      }
    }

    public int MediaNumber
    {
      get { return _medianumber ?? _info.Track.MediaNumber; }
      // This setter recomputes the session but, unlike TrackNumber, does not call OnChanged.
      set
      {
        if (value == this.MediaNumber)
          return;

        _medianumber = value;
        _session.Compute();
      }
    }


    /// <summary>
    /// Undoes the constructor's subscription. Call it once the track leaves the session.
    /// </summary>
    internal void Discard()
    {
      _info.Track.Changed -= ev_changed;
    }

    internal void OnChanged()
    {
      if (Changed != null)
        Changed(this);
    }
  }

  /// <summary>
  /// Holds pending track and media number overrides for a merge. Each getter falls back to the
  /// wrapped TrackLite, so assigning null clears an override.
  /// </summary>
  public class TrackWrapForMerge
  {
    TrackLite _t;
    int? _medianumber;
    int? _tracknumber;

    public TrackWrapForMerge(TrackLite t)
    {
      _t = t;
    }

    public TrackLite property_track
    {
      get
      {
        return _t;
      }
    }

    public int? property_media_number
    {
      get
      {
        return _medianumber ?? _t.MediaNumber;
      }
      set
      {
        _medianumber = value;
        // Notifies RootBase so that anything bound to this wrapper refreshes.
        RootBase.Instance.NotifyChanged(this);
      }
    }

    public int? property_track_number
    {
      get
      {
        return _tracknumber ?? _t.TrackNumber;
      }
      set
      {
        _tracknumber = value;
        RootBase.Instance.NotifyChanged(this);
      }
    }
  }

  public class Correction
  {
    RootBase _root;

    public Correction(RootBase root)
    {
      _root = root;
    }

    public AlbumizerSession method_new_albumizer_session()
    {
      return new AlbumizerSession();
    }

    /// <summary>
    /// Uses the V2 request, which also sends the language preferences, when the library supports
    /// it. In both paths the flag is true only when the request succeeds and
    /// MetadataAlbumId.ClearBaseValue is exactly true.
    /// </summary>
    public void method_get_is_enhanced_metadata_disabled(Broker.Api.Album album, Action<string, bool> cb)
    {
      var library = RootBase.Instance.Broker.Library;

      if (library.SupportsGetAlbumEditInfoV2)
      {
        library.GetAlbumEditInfoV2
        (
          new AlbumEditInfoParameters
          {
            Albums = new List<AlbumBase> { album },
            LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences.ToList()
          },
          (Result<AlbumEditInfo> res) =>
          {
            cb(res.Status, res.IsSuccess && res.Value.MetadataAlbumId.ClearBaseValue == true);
          }
        );
      }
      else
      {
        library.GetAlbumEditInfo
        (
          album,
          (Result<AlbumEditInfo> res) =>
          {
            cb(res.Status, res.IsSuccess && res.Value.MetadataAlbumId.ClearBaseValue == true);
          }
        );
      }
    }

    /// <summary>
    /// Builds one LibraryEdit for the album and each of its tracks. Each entry clears metadata
    /// edits and sets ClearBaseValue to false, and everything is submitted in a single Edit call.
    /// method_disable_enhanced_metadata is the same with true.
    /// </summary>
    public void method_reenable_enhanced_metadata(Broker.Api.Album album, Action<string> cb)
    {
      LibraryEdit edit = new LibraryEdit();

      var album_edit = new Zalsabex.Broker.Api.AlbumEdit { AlbumId = album.AlbumId, ClearMetadataEdits = true };
      album_edit.MetadataAlbumId.ClearBaseValue = false;
      album_edit.MetadataAlbumId.ClearEdits = true;
      edit.Albums.Add(album_edit);

      foreach (var track in album.Tracks)
      {
        var track_edit = new Zalsabex.Broker.Api.TrackEdit { TrackId = track.TrackId, ClearMetadataEdits = true };
        track_edit.MetadataTrackId.ClearBaseValue = false;
        track_edit.MetadataTrackId.ClearEdits = true;
        edit.Tracks.Add(track_edit);
      }

      RootBase.Instance.Broker.Library.Edit
      (
        edit,
        (Result res) =>
        {
          cb(res.Status);
        }
      );
    }

    public void method_disable_enhanced_metadata(Broker.Api.Album album, Action<string> cb)
    {
      LibraryEdit edit = new LibraryEdit();

      var album_edit = new Zalsabex.Broker.Api.AlbumEdit { AlbumId = album.AlbumId, ClearMetadataEdits = true };
      // ClearBaseValue true is the only difference from method_reenable_enhanced_metadata.
      album_edit.MetadataAlbumId.ClearBaseValue = true;
      album_edit.MetadataAlbumId.ClearEdits = true;
      edit.Albums.Add(album_edit);

      foreach (var track in album.Tracks)
      {
        var track_edit = new Zalsabex.Broker.Api.TrackEdit { TrackId = track.TrackId, ClearMetadataEdits = true };
        track_edit.MetadataTrackId.ClearBaseValue = true;
        track_edit.MetadataTrackId.ClearEdits = true;
        edit.Tracks.Add(track_edit);
      }

      RootBase.Instance.Broker.Library.Edit
      (
        edit,
        (Result res) =>
        {
          cb(res.Status);
        }
      );
    }

    /// <summary>
    /// Chains track lites, then raw extended info, then majority votes over the album artist and
    /// album tags. The callback gets the winners, or two nulls when a request fails.
    /// </summary>
    public void method_get_tag_hints(AlbumBase album, Action<string, string> cb)
    {
        RootBase.Instance.Broker.Library.GetAlbumTrackLites
        (
            album,
            (Result<IList<TrackLite>> atlresult) =>
            {
                if (!atlresult.IsSuccess)
                {
                    Debug.WriteError("correction: could not get album tracklites given albumid: {0}", album.AlbumId);
                    cb(null, null);
                    return;
                }

                RootBase.Instance.Broker.Library.GetExtendedTrackInfo
                (
                    atlresult.Value.Select(t => t.TrackId),
                    ExtendedTrackInfoIntent.Raw,
                    (Result<IList<ExtendedTrackInfo>> etiresult) =>
                    {
                        if (!etiresult.IsSuccess)
                        {
                            Debug.WriteError("correction: could not get ExtendedTrackInfo for tracks of album with id {0}", album.AlbumId);
                            cb(null, null);
                            return;
                        }

                        var mts = etiresult.Value.Select(eti => new MusicTags(eti.FileTagsMulti));

                        var vote_artist = new Zalsabex.Broker.Music.MajorityVote<string>();
                        var vote_album = new Zalsabex.Broker.Music.MajorityVote<string>();

                        foreach (var mt in mts)
                        {
                            if (mt.AlbumArtist != null)
                                vote_artist.Add(mt.AlbumArtist);
                            if (mt.Album != null)
                                vote_album.Add(mt.Album);
                        }

                        string most_common_artist = null;
                        string most_common_album = null;

                        // Checking Count first yields null when no track carried the tag, rather
                        // than reading Value of an empty vote.
                        if (vote_artist.Count > 0)
                            most_common_artist = vote_artist.Value;
                        if (vote_album.Count > 0)
                            most_common_album = vote_album.Value;

                        cb(most_common_artist, most_common_album);
                    }
                );
            }
        );
    }

    /// <summary>
    /// Chain: GetAlbum, then track lites, then raw extended info, then AutomaticSearch with TOCs
    /// and cleaned tag hints. The callback receives the album from the first step together with the
    /// search alternatives.
    /// </summary>
    public void method_find_alternatives(AlbumBase album, Action<string, Album, AlternativeAlbums> cb)
    {
      RootBase.Instance.Broker.Library.GetAlbum
      (
        album,
        (Result<Album> result) =>
        {
          if (!result.IsSuccess)
          {
            Debug.WriteError("correction: could not get album given albumid: {0}", album.AlbumId);
            cb(result.Status, null, null);
            return;
          }

          RootBase.Instance.Broker.Library.GetAlbumTrackLites
          (
            album,
            (Result<IList<TrackLite>> atlresult) =>
            {
              if (!atlresult.IsSuccess)
              {
                Debug.WriteError("correction: could not get album tracklites given albumid: {0}", album.AlbumId);
                cb(atlresult.Status, null, null);
                return;
              }

              RootBase.Instance.Broker.Library.GetExtendedTrackInfo
              (
                atlresult.Value.Select(t => t.TrackId),
                ExtendedTrackInfoIntent.Raw,
                (Result<IList<ExtendedTrackInfo>> etiresult) =>
                {
                  if (!etiresult.IsSuccess)
                  {
                    Debug.WriteError("correction: could not get ExtendedTrackInfo for tracks of album with id {0}", album.AlbumId);
                    cb(etiresult.Status, null, null);
                    return;
                  }

                  // mts is a deferred LINQ query, so each enumeration below (hints and _GetTocs)
                  // builds new MusicTags objects.
                  var mts = etiresult.Value.Select(eti => new MusicTags(eti.FileTagsMulti));
                  var hints = mts.Select(mt => mt.ToCleanTags().ToDictionary());
                  var tocs = _GetTocs(mts).Select(o => o.ToList());
                    
                  _root.Broker.Metadata.AutomaticSearch
                  (
                    tocs,
                    hints,
                    (Result<MetadataSearchResult> result3) =>
                    {
                      if (!result3.IsSuccess)
                      {
                        Debug.WriteWarning("correction: failed to get metadata via automatic search of album with id {0}", album.AlbumId);
                        cb(result3.Status, null, null);
                        return;
                      }

                      cb(result3.Status, result.Value, new AlternativeAlbums(result3.Value));
                    }
                  );
                }
              );
            }
          );
        }
      );
    }

    public void method_find_alternatives_with_hint(string album_hint, string artist_hint, Action<string, AlternativeAlbums> cb)
    {
      // A search needs an album hint. Without one the callback gets the NotImplemented status and
      // no request is sent.
      if (album_hint == null)
      {
        Debug.WriteWarning("correction: manual search by artist only is not yet implemented");
        cb((Status.NotImplemented).ToString(), null);
        return;
      }

      // An empty artist hint is normalised to null so the search treats it as absent.
      if (artist_hint != null && artist_hint.Length == 0)
        artist_hint = null;

      _root.Broker.Metadata.UserSearch
      (
        album_hint,
        artist_hint,
        (Result<MetadataSearchResult> result) =>
        {
          if (!result.IsSuccess)
          {
            cb(result.Status, null);
            return;
          }

          cb(result.Status, new AlternativeAlbums(result.Value));
        }
      );
    }

    /// <summary>
    /// Chain: GetAlbum by id, then raw extended info for its tracks, then GetMatchingEditions
    /// against the chosen metadata album using cleaned tag hints.
    /// </summary>
    public void method_confirm_alternative(long edit_albumid, AlbumLite metadata_album, Action<string, ConfirmationAlbum> cb)
    {
      RootBase.Instance.Broker.Library.GetAlbum
      (
        edit_albumid,
        (Result<Album> result) =>
        {
          if (!result.IsSuccess)
          {
            Debug.WriteError("correction: could not get album given albumid: {0} (for confirming against metadata album {1})", edit_albumid, metadata_album.AlbumId);
            cb(result.Status, null);
            return;
          }

          IEnumerable<long> ids = result.Value.Tracks.Select(t => t.TrackId);

          RootBase.Instance.Broker.Library.GetExtendedTrackInfo
          (
            ids,
            ExtendedTrackInfoIntent.Raw,
            (Result<IList<ExtendedTrackInfo>> result2) =>
            {
              if (!result2.IsSuccess)
              {
                Debug.WriteError("correction: could not get ExtendedTrackInfo for tracks of album with id {0} (for confirming against metadata album {1})", edit_albumid, metadata_album.AlbumId);
                cb(result2.Status, null);
                return;
              }

              var hints = result2.Value.Select(eti => new MusicTags(eti.FileTagsMulti).ToCleanTags().ToDictionary());

              IList<ExtendedTrackInfo> etrackinfos = result2.Value;

              _root.Broker.Metadata.GetMatchingEditions
              (
                metadata_album.AlbumId,
                hints,
                (Result<IList<MatchingEdition>> result3) =>
                {
                  if (!result3.IsSuccess)
                  {
                    Debug.WriteWarning("correction: could not get matching editing for album id {0} (for confirming against metadata album {1})", edit_albumid, metadata_album.AlbumId);
                    cb(result3.Status, null);
                    return;
                  }

                  // The status passed on success is that of the first GetAlbum step.
                  cb(result.Status, new ConfirmationAlbum(edit_albumid, result3.Value, etrackinfos));
                }
              );
            }
          );
        }
      );
    }

    /// <summary>
    /// Requests the track lites of every album at once and counts the replies down in qcount. When
    /// the last reply arrives, it fetches extended info for all collected tracks. Albums whose
    /// request fails are skipped silently. With an empty list no request is made and cb is never
    /// called.
    /// </summary>
    public void method_fix_clumping(IList<AlbumBase> albums, Action<string, IList<TrackLite>, ClumpingBrowser, string> cb)
    {
      List<TrackLite> tracks = new List<TrackLite>();
      int qcount = albums.Count;

      foreach (var album in albums)
      {
        _root.Broker.Library.GetAlbumTrackLites
        (
          album,
          (Result<IList<TrackLite>> res) =>
          {
            if (res.IsSuccess)
            {
              foreach (var t in res.Value)
              {
                tracks.Add(t);
              }
            }

            // Only the last reply to arrive, whichever album it belongs to, starts the next step.
            if (--qcount == 0)
            {
              _root.Broker.Library.GetExtendedTrackInfo
              (
                tracks,
                ExtendedTrackInfoIntent.Raw,
                (Result<IList<ExtendedTrackInfo>> result) =>
                {
                  if (!result.IsSuccess)
                  {
                    cb(result.Status, null, null, null);
                    Debug.WriteWarning("correction: could not get ExtendedTrackInfo (for fix_clumping)");
                    return;
                  }

                  // Now that we have a result, let's also try to guess the top album
                  // directory, which is a string that is most often the top directory
                  // for the track

                  string pick = null;
                  // Counts how many tracks lie in each user-visible directory.
                  var found = new Dictionary<string, int>();
                  foreach (var info in result.Value)
                  {
                    if (info.UserVisibleDirectory != null)
                    {
                      int n = 0;
                      found.TryGetValue(info.UserVisibleDirectory, out n);
                      found[info.UserVisibleDirectory] = ++n;
                    }
                  }

                  int pickedCount = 0;
                  foreach (var kvp in found)
                  {
                    // Only a strictly greater count replaces pick, so on a tie the first pair
                    // enumerated wins. pick stays null when no track has a directory.
                    if (kvp.Value > pickedCount)
                    {
                      pick = kvp.Key;
                      pickedCount = kvp.Value;
                    }
                  }

                  cb(result.Status, tracks, new ClumpingBrowser(_root), pick);
                }
              );
            }
          }
        );
      }
    }

    public TrackWrapForMerge method_wrap_merge_track(TrackLite t)
    {
      return new TrackWrapForMerge(t);
    }
    
    /// <summary>
    /// Explicit TOC tags are used as they are. Tracks are then grouped by media number, and one TOC
    /// is built per group whose track numbers are contiguous.
    /// </summary>
    internal static List<int[]> _GetTocs(IEnumerable<MusicTags> tags)
    {
      var tocs = new List<int[]>();

      var directories = new Dictionary<int, List<MusicTags>>();

      foreach (var tag in tags)
      {
        if (tag.Toc != null)
          tocs.Add(tag.Toc);

        // Tracks with no media number in tag or file name all share the int.MinValue group.
        int key = tag.MediaNumber ?? tag.MediaNumberFromFilename ?? int.MinValue;
        List<MusicTags> list;

        if (!directories.TryGetValue(key, out list))
        {
          list = new List<MusicTags>();
          directories[key] = list;
        }

        list.Add(tag);
      }

      // each directory is a media number

      foreach (var dir in directories.Values)
      {
        int[] toc = _BuildToc(dir);
        if (toc != null)
          tocs.Add(toc);
      }

      return tocs;
    }

    /// <summary>
    /// Returns cumulative sector offsets: the start offset followed by the end of each track. For
    /// tracks of 1000 and 2000 sectors the result is [150, 1150, 3150]. It returns null if
    /// numbering is not contiguous or any track lacks a usable length.
    /// </summary>
    internal static int[] _BuildToc(IEnumerable<MusicTags> files)
    {
      var helper = new ContiguousTrackHelper();

      foreach (var file in files)
        helper.Add(0, file.TrackNumber ?? file.TrackNumberFromFilename);

      if (!helper.IsContiguous)
        return null;

      var tracks = files.OrderBy(o => o.TrackNumber ?? o.TrackNumberFromFilename ?? 0);

      var result = new List<int>();

      // 150 sectors is the 2-second CD pregap at 75 sectors per second.
      int current = 150; // Starting pos: offset

      result.Add(current); // Lead-in: offset

      foreach (var file in tracks)
      {
        int? sect = _GetSectorLength(file);

        if (sect == null || sect.Value < 0)
          return null; // Illegal TOC from this!

        current += sect.Value;
        result.Add(current);
      }

      return result.ToArray();
    }

    /// <summary>
    /// Prefers the CdSectorLength tag. Otherwise it converts milliseconds at 75 sectors per second,
    /// truncating, so 215000 ms gives 16125 sectors. A result of zero is treated as unknown.
    /// </summary>
    private static int? _GetSectorLength(MusicTags tags)
    {
      if (tags.CdSectorLength != null)
        return tags.CdSectorLength.Value;

      int cdmsec = (int)(tags.BestEffortLengthMs * 75.0 / 1000.0);

      if (cdmsec == 0)
        return null;

      return cdmsec;
    }
  }

  /// <summary>
  /// Copies the albums of a metadata search result into a ListDataSource, which property_albums
  /// exposes for binding.
  /// </summary>
  public class AlternativeAlbums
  {
    MetadataSearchResult _result;

    QuameRio.ListDataSource<AlbumLite> Albums;

    public AlternativeAlbums(MetadataSearchResult sr)
    {
      _result = sr;

      Albums = new ListDataSource<AlbumLite>();
      foreach (var album in _result.Albums)
        Albums.Add(album);
    }

    public IDataSource property_albums { get { return Albums; } }
  }
}
