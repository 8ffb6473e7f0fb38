/*
 * Handles tag requests, recents lists and drop-playback licensing reports for the library. Each
 * public request posts its work to this object's own context with Post, stops early when
 * EnsureLoaded returns false, works on _library, and posts the result back through clientcx. Lists
 * made by GetRecents and GetRecentsv2 are kept in _recents_lists. Once EnsureRecentsInitialized
 * has run, library events about recorded or deleted recents reach every kept list with the same
 * profile, and RecentsEndMutation calls Update on each of them. Drop reports are routed by kind
 * and then by provider to the Qobuz or Tidal service held in _state.
 */
using System;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Api;
using Messaging = Zalsabex.Broker.Api.Messaging;
using System.Linq;
using Zalsabex.Broker.Metadata;

namespace Zalsabex.Broker.Music {
  using Profile = Zalsabex.Broker.Api.Profile;
  public partial class LibraryApi : Zalsabex.Concurrency.SharedObject<LibraryApi, MediaThread>, LocalLibrary, Zalsabex.Broker.Api.Library {

    /// <summary>
    /// Reports are handled in list order. Every kind other than Start, including an unknown value,
    /// goes through the default label and is handled as an end.
    /// </summary>
    private void _SendDropReports(IReadOnlyList<DropsLicensingReport> reports) {
      foreach (var report in reports) {
        switch (report.Kind) {
          case DropsLicensingReportKind.Start:
            _ReportStartedHere(report.Slot, report.Provider, report.TrackId);
            break;
          case DropsLicensingReportKind.End:
          default:
            _ReportEndedHere(report.Slot, report.Provider, report.TrackId, report.Seconds);
            break;
        }
      }
    }

    /// <summary>
    /// Only Qobuz and Tidal are handled, and any other provider is ignored. The null-conditional
    /// calls drop the report when that service is absent from _state. Tidal is given only the track
    /// id, not the slot.
    /// </summary>
    private void _ReportStartedHere(DropsLicensingPairing.Slot play, DropsLicensingProvider provider, string trackid) {
      switch(provider) {
        case DropsLicensingProvider.Qobuz:
          _state.Qobuz?.NotifyDropPlaybackStarted(play, trackid);
          break;
        case DropsLicensingProvider.Tidal:
          _state.Tidal?.NotifyDropPlayback(trackid);
          break;
      }
    }

    /// <summary>
    /// Only Qobuz gets end reports, so a Tidal end does nothing here. The seconds are clamped
    /// before the cast to int so they can't wrap: -5 becomes 0, and 3000000000 becomes
    /// int.MaxValue.
    /// </summary>
    private void _ReportEndedHere(DropsLicensingPairing.Slot play, DropsLicensingProvider provider, string trackid, long accountingseconds) {
      switch (provider) {
        case DropsLicensingProvider.Qobuz:
          _state.Qobuz?.NotifyDropPlaybackEnded(play, trackid, (int)Math.Clamp(accountingseconds, 0, int.MaxValue));
          break;
      }
    }
    /// <summary>
    /// Only tags whose IsAvailable is true are returned. The list is built on this object's context
    /// and then handed to the client context.
    /// </summary>
    public void GetAllTagLites(Profile p, ResultCallback<DataList<TagLite>> cb_result) {
      Post(clientcx => {
        // When the library isn't loaded, this lambda posts nothing further.
        if (EnsureLoaded(clientcx, cb_result) == false) {
          return;
        }
        var ret = _library.TagManager.TagLites.Where(x => x.IsAvailable).ToDataList();
        clientcx.Post(() => cb_result(new Result<DataList<TagLite>>(ret)));
      });
    }

    public void GetTag(Profile p, TagBase tag, ResultCallback<Tag> cb_result) {
      GetTag(p, tag.TagId, cb_result);
    }

    /// <summary>
    /// A missing tag and a deleted tag both give Status.NotFound. Otherwise the details are built
    /// for the given profile.
    /// </summary>
    public void GetTag(Profile p, System.Sooid tag_id, ResultCallback<Tag> cb_result) {
      Post(clientcx => {
        if (EnsureLoaded(clientcx, cb_result) == false) {
          return;
        }
        var libtag = _library.GetTag(tag_id);
        if (libtag == null || libtag.IsDeleted) {
          clientcx.Post(() => cb_result(Status.NotFound));
          return;
        }
        var details = libtag.GetDetails(_library, p);
        clientcx.Post(() => cb_result(new Result<Tag>(details)));
      });
    }

    public void CreateTag(CreateTagParameters ps, ResultCallback<CreateTagResult> cb_result) {
      Post(clientcx => {
        if (EnsureLoaded(clientcx, cb_result) == false) {
          return;
        }
        var result = _library.TagManager.Create(ps);
        clientcx.Post(() => cb_result(result));
      });
    }
    
    public void EditTag(TagBase tag, EditTagParameters ps, ResultCallback<EditTagResult> cb_result) {
      Post(clientcx => {
        if (EnsureLoaded(clientcx, cb_result) == false) {
          return;
        }
        var result = _library.TagManager.Edit(tag, ps);
        clientcx.Post(() => cb_result(result));
      });
    }
    /// <summary>
    /// TagManager reports its result through a callback, and that result is then posted on to the
    /// client context.
    /// </summary>
    public void DeleteTags(IList<TagBase> tags, ResultCallback cb_result) {
      Post(clientcx => {
        if(EnsureLoaded(clientcx, cb_result) == false) {
          return;
        }

        _library.TagManager.Delete(tags, (result) => {
          clientcx.Post(() => cb_result(result));
        });
      });
    }

    public void DeleteTag(TagBase tag, ResultCallback cb_result) {
      Post(clientcx => {
        if (EnsureLoaded(clientcx, cb_result) == false) {
          return;
        }

        // A single tag takes the same path as DeleteTags, wrapped in a one-element array.
        _library.TagManager.Delete(new TagBase[] { tag }, (result) => {
          clientcx.Post(() => cb_result(result));
        });
      });
    }

    public bool SupportsGetRecents {
      get {
        return true;
      }
    }
    public void GetRecents(Profile profile, string mode, ResultCallback<DataList<RecentItem>> cb_result) {
      Post(clientcx => {
        if (EnsureLoaded(clientcx, cb_result) == false) {
          return;
        }
        // Every call makes and keeps a new list of at most 100 items; stored recents are realized
        // through the library, and entries that no longer resolve are dropped.
        EnsureRecentsInitialized();
        var ret = new RecentsList(_library, profile, 100, mode);
        _recents_lists.Add(ret);
        clientcx.Post(() => cb_result(ret));
      });
    }

    public bool SupportsGetRecentsv2 {
      get {
        return true;
      }
    }

    public void GetRecentsv2(Profile profile, string mode, IList<string> langPreferences, ResultCallback<DataList<RecentItem>> cb_result) {
      Post(clientcx => {
        if (EnsureLoaded(clientcx, cb_result) == false) {
          return;
        }
        // The same as GetRecents, with the language preferences handed to the list.
        EnsureRecentsInitialized();
        var ret = new RecentsList(_library, profile, 100, mode, langPreferences);
        _recents_lists.Add(ret);
        clientcx.Post(() => cb_result(ret));
      });
    }

    /// <summary>
    /// True when any one of album, work, performer or track is one of the metadata lite types.
    /// </summary>
    private static bool IsStreaming(RecentItem item) {
      return item.Album is MetadataAlbumLite || item.Work is MetadataWorkLite || item.Performer is MetadataPerformerLite || item.Track is MetadataTrackLite;
    }

    private void EnsureRecentsInitialized() {
      // The flag makes the handlers subscribe only once. A second call would subscribe them again,
      // and each list would then be told twice about every event.
      if (_didinit_recents) return;
      _didinit_recents = true;
      _library.RecentDeleted += (_, profileid, recentid) => {
        Log.WriteInfo("recent deleted from library");

        foreach (RecentsList recents in _recents_lists) {
          // A list is matched by comparing the event's profile id with the list's
          // ProfileId.GuidData.
          if (profileid == recents.ProfileId.GuidData)
            recents.NotifyRecentDeleted(recentid);
        }
      };

      _library.RecentRecorded += (_, recent) => {
        foreach (RecentsList recents in _recents_lists) {
          if (recent.ProfileId == recents.ProfileId.GuidData)
            recents.NotifyRecentAdded(recent);
        }
      };
    }

    /// <summary>
    /// Update is called on each kept list, in the order the lists were added.
    /// </summary>
    private void RecentsEndMutation() {
      foreach (RecentsList recent in _recents_lists) {
        recent.Update();
      }
    }

    public void NotifyLongNav(System.Sooid profileid, string datatype, System.Sooid sooid) {
      Post(() => {
        TinySooid.Get(sooid);
        // The data type decides which positional argument of ReportRecent carries the id. Any
        // value other than work, performer, album or track records nothing.
        switch (datatype) {
          case "work":
            ReportRecent(profileid, "long_nav", null, null, null, null, null, null, null, null, null, null, null, null, null, TinySooid.Get(sooid));
            break;
          case "performer":
            ReportRecent(profileid, "long_nav", null, null, null, null, null, null, null, null, null, null, null, TinySooid.Get(sooid));
            break;
          case "album":
            ReportRecent(profileid, "long_nav", null, null, null, null, null, null, null, null, null, TinySooid.Get(sooid));
            break;
          case "track":
            ReportRecent(profileid, "long_nav", null, null, null, null, null, null, null, null, null, null, TinySooid.Get(sooid));
            break;
        }
      });
    }

    public bool SupportsAddRecentSearch {
      get {
        return true;
      }
    }
    public void AddRecentSearch(Profile profile, BrowserGenre genre) {
      // The genre is cast to GenreLite, so any other BrowserGenre type throws
      // InvalidCastException, and only its Name is stored.
      Post(clientcx => ReportRecent(profile.ProfileId, "search", genre: ((GenreLite)genre).Name));
    }
    public void AddRecentSearch(Profile profile, System.String text) {
      Post((clientcx) => ReportRecent(profile.ProfileId, "search", text: text));
    }
    public void AddRecentSearch(Profile profile, AlbumBase album) {
      Post(clientcx => ReportRecent(profile.ProfileId, "search", album: album));
    }
    public void AddRecentSearch(Profile profile, TrackBase track) {
      Post(clientcx => ReportRecent(profile.ProfileId, "search", track: track));
    }
    public void AddRecentSearch(Profile profile, PerformerBase performer) {
      Post(clientcx => ReportRecent(profile.ProfileId, "search", performer: performer));
    }
    public void AddRecentSearch(Profile profile, WorkBase work) {
      Post(clientcx => ReportRecent(profile.ProfileId, "search", work: work));
    }
    public void AddRecentSearch(Profile profile, TagBase tag) {
      Post(clientcx => ReportRecent(profile.ProfileId, "search", tag: tag));
    }
    public void AddRecentSearch(Profile profile, PlaylistBase playlist) {
      Post(clientcx => ReportRecent(profile.ProfileId, "search", playlist: playlist));
    }
    public void AddRecentSearch(Profile profile, Channel channel) {
      Post(clientcx => ReportRecent(profile.ProfileId, "search", channel: channel));
    }

    /// <summary>
    /// Two recents match when profile, type and data type are equal, they share at least one
    /// non-null id, and text and genre are equal. For example, ids {M1, C1} and {C1} match. Ids {}
    /// and {L1} don't match, but two recents with no ids at all pass the id check.
    /// </summary>
    private bool AreIdenticalRecents(Recent first, Recent second) {
      if (first == null && second != null) return false;
      if (first != null && second == null) return false;
      if (first.ProfileId != second.ProfileId) return false;
      if (first.Type != second.Type) return false;
      if (first.DataType != second.DataType) return false;
      
      // Metadata, content and library ids are pooled into one list, so a shared id counts
      // whichever field it sits in.
      var firstIds = new[] { first.MetadataId, first.ContentId, first.LibraryId }.Where(x => x != null).Select(x => x.Value).ToList();
      var secondIds = new[] { second.MetadataId, second.ContentId, second.LibraryId }.Where(x => x != null).Select(x => x.Value).ToList();

      if (firstIds.Any(firstId => secondIds.Contains(firstId)) == false) {
        if (firstIds.Count > 0 || secondIds.Count > 0) {
          return false;
        }
      }

      if (first.Text != second.Text) return false;
      if (first.Genre != second.Genre) return false;
      return true;
    }

    public void RemoveRecent(RecentItem recentItem) {
      Post(() => {
        // The stored recents are reloaded from ProfileDb so they can be compared directly, rather
        // than relying on the passed item.
        var recentsForPerfectComparison = _library.ProfileDb.LoadRecents(recentItem.ProfileId.GuidData);
        var recent = recentsForPerfectComparison.FirstOrDefault(x => x.RecentId == recentItem.RecentId);

        // An id that isn't found in storage deletes nothing.
        if (recent != null) {
          // The stored recent matches itself, so its own id is always in this array, together with
          // every look-alike. All of them are then deleted in a single call.
          var idsOflookAlikeRecents = recentsForPerfectComparison
            .Where(loadedRecentItem => AreIdenticalRecents(loadedRecentItem, recent))
            .Where(x => x != null).Select(x => x.RecentId).ToArray();

          _library.DeleteRecents(recentItem.ProfileId.GuidData, idsOflookAlikeRecents);
        }
      });
    }
  }
}
