/*
 * Holds the sort settings, the duplicate requirement and six text filters for browsing playlist
 * items, and converts them to and from a PlaylistItemQueryCriteria. The criteria constructor
 * copies values in, ToQueryCriteria copies them back out, and method_clone goes through both. A
 * bookmark is saved by having the broker library serialize the criteria, Base64-encoding the bytes
 * under "focusdata" next to type "playlistitem", and is restored the reverse way. Both bookmark
 * paths answer through a callback, passing null when the broker call fails. Every property setter
 * calls Dirty() after it changes state.
 */
using Base;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using CalriRio;
using System;
using System.Collections.Generic;

namespace Eldelin.Client.Models {
  public class PlaylistItemFocus : BrowserFocus {
    public PlaylistItemFocus() {}

    public PlaylistItemFocus(PlaylistItemQueryCriteria c) {
      _direction = c.Ordering.Direction;
      _plorder = c.Ordering.Ordering;
      // A missing track ordering falls back to Title, the same value the field starts with.
      _trackorder = c.Ordering.TrackOrdering.GetValueOrDefault(TrackOrdering.Title);
      _lastnamesort = c.Ordering.OrderByLastFirstName;
      _composerlastnamesort = c.Ordering.OrderComposersByLastFirstName;
      _datesort = c.Ordering.AlbumDatePreference;
      _requireduplicates = c.RequireDuplicates;
      // Only non-null filters are written into their focus units; a null filter leaves its unit
      // untouched.
      if (c.TrackTitleTextFilter != null) Get<TrackTitleFilterFocusUnit>().Value = c.TrackTitleTextFilter;
      if (c.AlbumTitleTextFilter != null) Get<AlbumTitleFilterFocusUnit>().Value = c.AlbumTitleTextFilter;
      if (c.AlbumPerformedByTextFilter != null) Get<AlbumPerformedByFilterFocusUnit>().Value = c.AlbumPerformedByTextFilter;
      if (c.TrackMainPerformerTextFilter != null) Get<TrackMainPerformerFilterFocusUnit>().Value = c.TrackMainPerformerTextFilter;
      if (c.TrackComposerTextFilter != null) Get<TrackComposerFilterFocusUnit>().Value = c.TrackComposerTextFilter;
      if (c.PathTextFilter != null) Get<PathFilterFocusUnit>().Value = c.PathTextFilter;
    }

    #region Bookmark Support
    /// <summary>
    /// The map reaches cb asynchronously, once the broker answers; on failure cb gets null instead.
    /// </summary>
    public void method_save_for_bookmark(Action<ZendazoMap> cb) {
      JDictionary d = new JDictionary();
      d["type"] = "playlistitem";
      RootBase.Instance.Broker.Library.SerializePlaylistItemQuery(ToQueryCriteria(), res => {
        if (res.IsSuccess) {
          d["focusdata"] = Convert.ToBase64String(res.Value);
          cb(BrooJSON.Convert(d));
        } else {
          cb(null);
        }
      });
    }

    /// <summary>
    /// Expects a string under "focusdata". A value of another type fails the cast, and text that is
    /// not valid Base64 makes Convert.FromBase64String throw, both before the broker is called.
    /// </summary>
    public static void restore_from_bookmark(ZendazoMap d, Action<PlaylistItemFocus> cb) {
      RootBase.Instance.Broker.Library.DeserializePlaylistItemQuery(Convert.FromBase64String((string)BrooJSON.Convert(d)["focusdata"]),
        res => cb(res.IsSuccess ? new PlaylistItemFocus(res.Value) : null));
    }
    #endregion

    /// <summary>
    /// Filters whose unit reports IsEmpty stay unset on the criteria, so an empty filter and an
    /// absent one build the same query.
    /// </summary>
    public PlaylistItemQueryCriteria ToQueryCriteria() {
      PlaylistItemQueryCriteria c = new PlaylistItemQueryCriteria();
      // TrackOrdering is written even when the playlist ordering is PlaylistItemIndex, so the
      // chosen track field survives a clone or bookmark.
      c.Ordering.TrackOrdering = _trackorder;
      c.Ordering.Ordering = _plorder;
      c.Ordering.Direction = _direction;
      c.Ordering.OrderByLastFirstName = _lastnamesort;
      c.Ordering.OrderComposersByLastFirstName = _composerlastnamesort;
      c.Ordering.AlbumDatePreference = _datesort;
      c.RequireDuplicates = _requireduplicates;

      StringFocusUnit f = GetNoAdd<TrackTitleFilterFocusUnit>();
      if (!f.IsEmpty) c.TrackTitleTextFilter = f.Value;
      f = GetNoAdd<AlbumTitleFilterFocusUnit>();
      if (!f.IsEmpty) c.AlbumTitleTextFilter = f.Value;
      f = GetNoAdd<AlbumPerformedByFilterFocusUnit>();
      if (!f.IsEmpty) c.AlbumPerformedByTextFilter = f.Value;
      f = GetNoAdd<TrackMainPerformerFilterFocusUnit>();
      if (!f.IsEmpty) c.TrackMainPerformerTextFilter = f.Value;
      f = GetNoAdd<TrackComposerFilterFocusUnit>();
      if (!f.IsEmpty) c.TrackComposerTextFilter = f.Value;
      f = GetNoAdd<PathFilterFocusUnit>();
      if (!f.IsEmpty) c.PathTextFilter = f.Value;
      return c;
    }

    /// <summary>
    /// The copy holds exactly what ToQueryCriteria carries, so any state it leaves out is lost in
    /// the clone.
    /// </summary>
    public object method_clone() {
      return new PlaylistItemFocus(ToQueryCriteria());
    }


    PlaylistItemOrdering _plorder;
    /// <summary>
    /// A new focus starts with Title track ordering and a descending direction.
    /// </summary>
    TrackOrdering _trackorder = TrackOrdering.Title;
    OrderingDirection _direction = OrderingDirection.Descending;
    bool _lastnamesort;
    bool _composerlastnamesort;
    bool _requireduplicates;
    AlbumDatePreference _datesort;
    #region Public Fields
    /// <summary>
    /// Combines two fields in one string. Setting "PlaylistItemIndex" keeps _trackorder as it was.
    /// Setting "Title" gives TrackField plus Title, and reading it back returns "Title". A name
    /// outside TrackOrdering makes Enum.Parse throw after _plorder has already become TrackField,
    /// and Dirty is skipped.
    /// </summary>
    public string property_order {
      get { return _plorder == PlaylistItemOrdering.PlaylistItemIndex ? _plorder.ToString() : _trackorder.ToString(); }
      set {
        if (value == "PlaylistItemIndex") _plorder = PlaylistItemOrdering.PlaylistItemIndex;
        else {
          _plorder = PlaylistItemOrdering.TrackField;
          _trackorder = (TrackOrdering)Enum.Parse(typeof(TrackOrdering), value);
        }
        Dirty();
      }
    }

    public OrderingDirection property_direction {
      get { return _direction; }
      set { _direction = value; Dirty(); }
    }
    public bool property_order_by_last_name {
      get { return _lastnamesort; }
      set { _lastnamesort = value; Dirty(); }
    }
    public bool property_order_composers_by_last_name {
      get { return _composerlastnamesort; }
      set { _composerlastnamesort = value; Dirty(); }
    }
    public AlbumDatePreference property_date_order_mode {
      get { return _datesort; }
      set { _datesort = value; Dirty(); }
    }

    public bool property_require_duplicates {
      get { return _requireduplicates; }
      set { _requireduplicates = value; Dirty(); }
    }

    /// <summary>
    /// Setters go through Get and getters through GetNoAdd, matching the constructor and
    /// ToQueryCriteria.
    /// </summary>
    public string property_track_title_filter {
      get { return GetNoAdd<TrackTitleFilterFocusUnit>().Value; }
      set { Get<TrackTitleFilterFocusUnit>().Value = value; Dirty(); }
    }
    public string property_album_title_filter {
      get { return GetNoAdd<AlbumTitleFilterFocusUnit>().Value; }
      set { Get<AlbumTitleFilterFocusUnit>().Value = value; Dirty(); }
    }
    public string property_album_performed_by_filter {
      get { return GetNoAdd<AlbumPerformedByFilterFocusUnit>().Value; }
      set { Get<AlbumPerformedByFilterFocusUnit>().Value = value; Dirty(); }
    }
    public string property_track_main_performer_filter {
      get { return GetNoAdd<TrackMainPerformerFilterFocusUnit>().Value; }
      set { Get<TrackMainPerformerFilterFocusUnit>().Value = value; Dirty(); }
    }
    public string property_track_composer_filter {
      get { return GetNoAdd<TrackComposerFilterFocusUnit>().Value; }
      set { Get<TrackComposerFilterFocusUnit>().Value = value; Dirty(); }
    }
    public string property_path_filter {
      get { return GetNoAdd<PathFilterFocusUnit>().Value; }
      set { Get<PathFilterFocusUnit>().Value = value; Dirty(); }
    }
    #endregion
  }
}
