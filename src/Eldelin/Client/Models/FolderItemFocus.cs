/*
 * Holds folder item sort settings and a text filter for a browser focus and converts them to and
 * from FolderItemQueryCriteria. Each property setter stores its value and then calls n(). Cloning,
 * bookmarking and restoring all pass through the criteria. A bookmark holds the broker's
 * serialized form of ToQueryCriteria, Base64-encoded under focusdata next to a type of folderitem.
 */
using System;

using Base;

using Zendazo.Runtime;

using Zalsabex.Broker.Api;


namespace Eldelin.Client.Models
{
	public class FolderItemFocus : BrowserFocus
	{
		string _sortva;
		bool _sort_va_by_album_title;

		bool _lastnamesort;
		AlbumDatePreference _datesort;

		bool _composerlastnamesort;

		/// <summary>
		/// Without criteria the focus starts with smart ordering in ascending direction.
		/// </summary>
		FolderItemOrdering _order = FolderItemOrdering.Smart;
		OrderingDirection _direction = OrderingDirection.Ascending;


		public FolderItemFocus()
		{
		}


		/// <summary>
		/// Copies every ordering field from the criteria, and the text filter only when it is not
		/// null.
		/// </summary>
		public FolderItemFocus(FolderItemQueryCriteria c) : this()
		{
			_sortva = c.Ordering.VariousArtistsSortKey;
			_order = c.Ordering.Ordering;
			_direction = c.Ordering.Direction;
			_lastnamesort = c.Ordering.OrderByLastFirstName;
			_composerlastnamesort = c.Ordering.OrderComposersByLastFirstName;
			_datesort = c.Ordering.AlbumDatePreference;
			_sort_va_by_album_title = c.Ordering.OrderVariousArtistsByAlbumTitle;
			if (c.TextFilter != null)
			{
				Get<FilterFocusUnit>().Value = c.TextFilter;
			}
		}


		public object method_clone()
		{
			// The copy is made by round-tripping through the query criteria, so only state that
			// ToQueryCriteria writes survives.
			return new FolderItemFocus(ToQueryCriteria());
		}

		
		/// <summary>
		/// The result arrives through cb: a map with type and Base64 focusdata on success, or null
		/// when serialization fails.
		/// </summary>
		public void method_save_for_bookmark(Action<ZendazoMap> cb)
		{
			var d = new JDictionary();
			d["type"] = "folderitem";
			RootBase.Instance.Broker.Library.SerializeFolderItemQuery(
				ToQueryCriteria(),
				res =>
				{
					if (res.IsSuccess)
					{
						d["focusdata"] = Convert.ToBase64String(res.Value);
						cb(BrooJSON.Convert(d));
					}
					else
					{
						cb(null);
					}
				});
		}


		/// <summary>
		/// Decodes focusdata from Base64 before calling the broker, so a malformed string throws
		/// here instead of reaching cb; on a broker failure cb gets null.
		/// </summary>
		public static void restore_from_bookmark(ZendazoMap d, Action<FolderItemFocus>cb)
		{
			RootBase.Instance.Broker.Library.DeserializeFolderItemQuery(
				Convert.FromBase64String((string)BrooJSON.Convert(d)["focusdata"]),
				res => cb(res.IsSuccess ? new FolderItemFocus(res.Value) : null));
		}


		/// <summary>
		/// Language preferences and UI language come from the current application state, not from
		/// the focus, so a clone or bookmark takes the values in force at that moment.
		/// </summary>
		public FolderItemQueryCriteria ToQueryCriteria()
		{
			var fc = new FolderItemQueryCriteria();

			fc.Ordering.VariousArtistsSortKey = _sortva;
			fc.Ordering.Ordering = _order;
			fc.Ordering.Direction = _direction;
			fc.Ordering.OrderByLastFirstName = _lastnamesort;
			fc.Ordering.OrderComposersByLastFirstName = _composerlastnamesort;
			fc.Ordering.AlbumDatePreference = _datesort;
			fc.Ordering.OrderVariousArtistsByAlbumTitle = _sort_va_by_album_title;
			fc.LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences;
			fc.UiLanguage = RootBase.Instance.Languages.CurrentLanguage.Tag;

			// The filter is written only when the unit is not empty, so an empty filter leaves
			// TextFilter at its default.
			FilterFocusUnit u = GetNoAdd<FilterFocusUnit>();
			if (!u.IsEmpty)
			{
				fc.TextFilter = u.Value;
			}

			return fc;
		}


		public string property_sort_various_artists_by
		{
			get { return _sortva; }
			set { _sortva = value; n(); }
		}

		public bool property_sort_various_artists_by_album_title
		{
			get { return _sort_va_by_album_title; }
			set { _sort_va_by_album_title = value; n(); }
		}

		/// <summary>
		/// Reads and writes the same FilterFocusUnit that ToQueryCriteria consults.
		/// </summary>
		public string property_text_filter
		{
			get { return GetNoAdd<FilterFocusUnit>().Value; }
			set { GetNoAdd<FilterFocusUnit>().Value = value; n(); }
		}

		public FolderItemOrdering property_order
		{
			get { return _order; }
			set { _order = value; n(); }
		}

		public OrderingDirection property_direction
		{
			get { return _direction; }
			set { _direction = value; n(); }
		}

		public bool property_order_by_last_name
		{
			get { return _lastnamesort; }
			set { _lastnamesort = value; n(); }
		}

		public bool property_order_composers_by_last_name
		{
			get { return _composerlastnamesort; }
			set { _composerlastnamesort = value; n(); }
		}

		public AlbumDatePreference property_date_order_mode
		{
			get { return _datesort; }
			set { _datesort = value; n(); }
		}
	}
}
