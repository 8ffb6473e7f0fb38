/*
 * Holds the state of a playlist-entry browser: a choice between playlist-index and track ordering,
 * the track field, a direction, name and date sort flags, a duplicates flag and six text filters.
 * It converts that state to and from PlaylistItemQueryCriteria. The criteria constructor copies
 * each value in and sets a filter unit only when the criteria has that filter, and ToQueryCriteria
 * copies the values back out. Bookmarks and clones both go through that conversion. Saving
 * serializes the criteria through the broker library and stores it base64-encoded, and restoring
 * decodes it and rebuilds the focus through the same constructor. The observable properties write
 * a field or a filter unit and then signal their own name.
 */
using System;
using Zendazo.Runtime;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Client;

namespace Zalsabex.Client.Models
{
	/// <summary>
	/// Filters and ordering for playlist entries, with one text filter unit per searchable field.
	/// </summary>
	public class PlaylistItemFocus : BrowserFocus
	{
        /// <summary>
        /// Chooses between ordering by playlist index and ordering by track. Only when it is Track
        /// does _trackorder pick the track field, although _trackorder is always kept and sent.
        /// </summary>
        private PlaylistItemOrdering _plorder;
        private TrackOrdering _trackorder = TrackOrdering.TrackNumber;
        private bool _lastnamesort;
        private bool _composerlastnamesort;
        private bool _requireduplicates;
        private AlbumDatePreference _datesort;
        private OrderingDirection _direction = OrderingDirection.Ascending;

		/// <summary>
		/// Leaves the field defaults: ascending direction, TrackNumber track ordering and every
		/// flag false. It sets no filter values itself.
		/// </summary>
		public PlaylistItemFocus()
		{
		}
        
        /// <summary>
        /// Builds a focus from criteria, such as criteria decoded from a bookmark. Each ordering
        /// value and flag is copied as is. A filter that is null in the criteria is skipped, so its
        /// unit keeps whatever state it already had.
        /// </summary>
        public PlaylistItemFocus(PlaylistItemQueryCriteria c) 
        {
            _direction = c.Ordering.Direction;
            _plorder = c.Ordering.Ordering;
            // A missing track ordering falls back to TrackNumber, which is also the field's default.
            _trackorder = c.Ordering.TrackOrdering ?? TrackOrdering.TrackNumber;
            _lastnamesort = c.Ordering.OrderByLastFirstName;
            _composerlastnamesort = c.Ordering.OrderComposersByLastFirstName;
            _datesort = c.Ordering.AlbumDatePreference;
            _requireduplicates = c.RequireDuplicates;
            if (c.TrackTitleTextFilter != null)
                Get<TrackTitleFilterFocusUnit>().Value = c.TrackTitleTextFilter;
            if (c.AlbumTitleTextFilter != null)
                Get<AlbumTitleFilterFocusUnit>().Value = c.AlbumTitleTextFilter;
            if (c.AlbumPerformedByTextFilter != null)
                Get<AlbumPerformedByFilterFocusUnit>().Value = c.AlbumPerformedByTextFilter;
            if (c.TrackMainPerformerTextFilter != null)
                Get<TrackMainPerformerFilterFocusUnit>().Value = c.TrackMainPerformerTextFilter;
            if (c.TrackComposerTextFilter != null)
                Get<TrackComposerFilterFocusUnit>().Value = c.TrackComposerTextFilter;
            if (c.PathTextFilter != null)
                Get<PathFilterFocusUnit>().Value = c.PathTextFilter;
        }

        /// <summary>
        /// Saving is asynchronous. The broker library serializes the current criteria, and cb then
        /// receives a map with "type" set to "playlistitem" and the serialized bytes under
        /// "focusdata". If serialization failed, cb receives null instead.
        /// </summary>
        public void method_save_for_bookmark(Action<ZendazoMap> cb)
        {
            // The dictionary is created before the broker call and filled in inside the callback,
            // which captures it.
            JDictionary d = new JDictionary();
            d["type"] = "playlistitem";
            RootBase.Instance.Broker.Library.SerializePlaylistItemQuery(ToQueryCriteria(), (res) =>
            {
                if (res.IsSuccess)
                {
                    // The serialized bytes are base64-encoded so they can be held as a string
                    // value in the map.
                    d["focusdata"] = Convert.ToBase64String(res.Value);
                    cb(BrooJSON.Convert(d));
                }
                else
                    cb(null);
            });
        }

        /// <summary>
        /// The reverse of method_save_for_bookmark. It reads "focusdata" as a string, decodes it
        /// and has the broker deserialize it. cb gets a focus built by the criteria constructor, or
        /// null if deserialization failed. Text that is not valid base64 makes
        /// Convert.FromBase64String throw before the broker is called, so cb is not called.
        /// </summary>
        public static void restore_from_bookmark(ZendazoMap d, Action<PlaylistItemFocus> cb)
        {
            RootBase.Instance.Broker.Library.DeserializePlaylistItemQuery(
                Convert.FromBase64String((string)BrooJSON.Convert(d)["focusdata"]),
                (res) => cb(res.IsSuccess ? new PlaylistItemFocus(res.Value) : null));
        }

        /// <summary>
        /// Each call builds a new criteria object from the current fields and filter units.
        /// Bookmarks and clones both take their state from here.
        /// </summary>
        public PlaylistItemQueryCriteria ToQueryCriteria()
        {
			PlaylistItemQueryCriteria c = new PlaylistItemQueryCriteria();
            // The track ordering is always sent, even when ordering by playlist index, so a
            // restored focus keeps the last track ordering chosen.
            c.Ordering.TrackOrdering = _trackorder;
            c.Ordering.Ordering = _plorder;
            c.Ordering.Direction = _direction;
			c.Ordering.OrderByLastFirstName = _lastnamesort;
			c.Ordering.OrderComposersByLastFirstName = _composerlastnamesort;
			c.Ordering.AlbumDatePreference = _datesort;
			c.RequireDuplicates = _requireduplicates;
            // The same local is reused for each field; every filter follows the rule that empty
            // units are left off the criteria.
            StringFocusUnit filter = GetNoAdd<TrackTitleFilterFocusUnit>();
            if (!filter.IsEmpty)
                c.TrackTitleTextFilter = filter.Value;
            filter = GetNoAdd<AlbumTitleFilterFocusUnit>();
            if (!filter.IsEmpty)
                c.AlbumTitleTextFilter = filter.Value;
            filter = GetNoAdd<AlbumPerformedByFilterFocusUnit>();
            if (!filter.IsEmpty)
                c.AlbumPerformedByTextFilter = filter.Value;
            filter = GetNoAdd<TrackMainPerformerFilterFocusUnit>();
            if (!filter.IsEmpty)
                c.TrackMainPerformerTextFilter = filter.Value;
            filter = GetNoAdd<TrackComposerFilterFocusUnit>();
            if (!filter.IsEmpty)
                c.TrackComposerTextFilter = filter.Value;
            filter = GetNoAdd<PathFilterFocusUnit>();
            if (!filter.IsEmpty)
                c.PathTextFilter = filter.Value;
            return c;
        }
        /// <summary>
        /// Cloning round-trips through the criteria, so the copy gets the same orderings, direction
        /// and flags, and only the filters that were not empty.
        /// </summary>
        [Copyable] public object method_clone() { return new PlaylistItemFocus(ToQueryCriteria()); }
		/// <summary>
		/// This exposes two fields as one string: the playlist index ordering by its own name, or
		/// otherwise the track ordering name.
		/// </summary>
		[Observable] public string property_order { get { return (_plorder == PlaylistItemOrdering.PlaylistItemIndex) ? _plorder.ToString() : _trackorder.ToString();
			} 
			// The value must be one of the strings the getter returns. "PlaylistItemIndex"
			// switches to index ordering and leaves _trackorder as it was, so the last track field
			// is kept for later.
			set 
			{ 
                // Any other value switches to ByTrack and must be a TrackOrdering name; Enum.Parse
                // throws on an unknown name or null, before _plorder is changed.
                if (value == "PlaylistItemIndex")
                    _plorder = PlaylistItemOrdering.PlaylistItemIndex;
                else
                {
                    // For example, "TrackNumber" sets _plorder to Track and _trackorder to
                    // TrackNumber, and the getter then returns "TrackNumber".
                    _plorder = PlaylistItemOrdering.Track;
                    _trackorder = Enum.Parse<TrackOrdering>(value);
                }
                // The signal is raised only once the value has been applied. If Enum.Parse throws,
                // the signal is skipped.
                signal(nameof(property_order));
            }
		}
        /// <summary>
        /// This and the following setters store the value and then signal under their own property
        /// name.
        /// </summary>
        [Observable] public OrderingDirection property_direction { get { return _direction; } set { _direction = value; signal(nameof(property_direction)); } }
        [Observable] public bool property_order_by_last_name { get { return _lastnamesort; } set { _lastnamesort = value; signal(nameof(property_order_by_last_name)); } }
        [Observable] public bool property_order_composers_by_last_name { get { return _composerlastnamesort; } set { _composerlastnamesort = value; signal(nameof(property_order_composers_by_last_name)); } }
        [Observable] public AlbumDatePreference property_date_order_mode { get { return _datesort; } set { _datesort = value; signal(nameof(property_date_order_mode)); } }
        /// <summary>
        /// The duplicates flag is carried both ways, by the criteria constructor and by
        /// ToQueryCriteria.
        /// </summary>
        [Observable] public bool property_require_duplicates { get { return _requireduplicates; } set { _requireduplicates = value; signal(nameof(property_require_duplicates)); } }
        /// <summary>
        /// The filter properties read and write the Value of the matching unit. ToQueryCriteria
        /// then sends that value only while the unit is not empty.
        /// </summary>
        [Observable] public string property_track_title_filter { get { return GetNoAdd<TrackTitleFilterFocusUnit>().Value; } set { GetNoAdd<TrackTitleFilterFocusUnit>().Value = value; signal(nameof(property_track_title_filter)); } }
        [Observable] public string property_album_title_filter { get { return GetNoAdd<AlbumTitleFilterFocusUnit>().Value; } set { GetNoAdd<AlbumTitleFilterFocusUnit>().Value = value; signal(nameof(property_album_title_filter)); } }
        [Observable] public string property_album_performed_by_filter { get { return GetNoAdd<AlbumPerformedByFilterFocusUnit>().Value; } set { GetNoAdd<AlbumPerformedByFilterFocusUnit>().Value = value; signal(nameof(property_album_performed_by_filter)); } }
        [Observable] public string property_track_main_performer_filter { get { return GetNoAdd<TrackMainPerformerFilterFocusUnit>().Value; } set { GetNoAdd<TrackMainPerformerFilterFocusUnit>().Value = value; signal(nameof(property_track_main_performer_filter)); } }
        [Observable] public string property_track_composer_filter { get { return GetNoAdd<TrackComposerFilterFocusUnit>().Value; } set { GetNoAdd<TrackComposerFilterFocusUnit>().Value = value; signal(nameof(property_track_composer_filter)); } }
        [Observable] public string property_path_filter { get { return GetNoAdd<PathFilterFocusUnit>().Value; } set { GetNoAdd<PathFilterFocusUnit>().Value = value; signal(nameof(property_path_filter)); } }
    }
}
