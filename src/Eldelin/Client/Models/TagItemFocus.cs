/*
 * Holds the ordering, direction, name-sort flags, date preference, various-artists sort key and
 * one text filter for browsing tag items, and converts them to and from a TagItemQueryCriteria. It
 * follows the same criteria round trip, cloning and callback-based bookmark scheme as the
 * playlist-item focus, tagging bookmarks with type "tagitem".
 */
using Base;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using CalriRio;
using System;

namespace Eldelin.Client.Models {
  public class TagItemFocus : BrowserFocus {
    public TagItemFocus() {}
    public TagItemFocus(TagItemQueryCriteria c) {
      _direction = c.Ordering.Direction;
      _order = c.Ordering.Ordering;
      _lastnamesort = c.Ordering.OrderByLastFirstName;
      _composerlastnamesort = c.Ordering.OrderComposersByLastFirstName;
      _datesort = c.Ordering.AlbumDatePreference;
      _sortva = c.Ordering.VariousArtistsSortKey;
      // A null filter leaves the filter unit untouched.
      if (c.TextFilter != null) Get<FilterFocusUnit>().Value = c.TextFilter;
    }

    #region Bookmark Support
    public void method_save_for_bookmark(Action<ZendazoMap> cb) {
      JDictionary d = new JDictionary();
      d["type"] = "tagitem";
      RootBase.Instance.Broker.Library.SerializeTagItemQuery(ToQueryCriteria(), res => {
        if (res.IsSuccess) {
          d["focusdata"] = Convert.ToBase64String(res.Value);
          cb(BrooJSON.Convert(d));
        } else {
          cb(null);
        }
      });
    }

    public static void restore_from_bookmark(ZendazoMap d, Action<TagItemFocus> cb) {
      // Needs a Base64 string under "focusdata"; anything else throws before the broker is called,
      // and a failed broker result gives cb null.
      RootBase.Instance.Broker.Library.DeserializeTagItemQuery(Convert.FromBase64String((string)BrooJSON.Convert(d)["focusdata"]),
        res => cb(res.IsSuccess ? new TagItemFocus(res.Value) : null));
    }
    #endregion

    public TagItemQueryCriteria ToQueryCriteria() {
      TagItemQueryCriteria c = new TagItemQueryCriteria();
      c.Ordering.Ordering = _order;
      c.Ordering.Direction = _direction;
      c.Ordering.OrderByLastFirstName = _lastnamesort;
      c.Ordering.OrderComposersByLastFirstName = _composerlastnamesort;
      c.Ordering.AlbumDatePreference = _datesort;
      c.Ordering.VariousArtistsSortKey = _sortva;
      // The language preferences and UI language come from the current global settings each time
      // criteria are built; the constructor does not keep them. A clone or restored bookmark
      // therefore picks up whatever settings are current when ToQueryCriteria is next called.
      c.LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences;
      c.UiLanguage = RootBase.Instance.Languages.CurrentLanguage.Tag;

      // An empty filter unit leaves TextFilter unset.
      StringFocusUnit f = GetNoAdd<FilterFocusUnit>();
      if (!f.IsEmpty) c.TextFilter = f.Value;

      return c;
    }

    public object method_clone() {
      return new TagItemFocus(ToQueryCriteria());
    }

    #region Public Fields
    public string property_text_filter {
      get { return GetNoAdd<FilterFocusUnit>().Value; }
      set { Get<FilterFocusUnit>().Value = value; Dirty(); }
    }
    TagItemOrdering _order;
    bool _lastnamesort;
    bool _composerlastnamesort;
    AlbumDatePreference _datesort;
    string _sortva;
    /// <summary>
    /// A new focus starts in descending order.
    /// </summary>
    OrderingDirection _direction = OrderingDirection.Descending;
    /// <summary>
    /// The value must be a TagItemOrdering name. Otherwise Enum.Parse throws, _order keeps its old
    /// value and Dirty is not called.
    /// </summary>
    public string property_order {
      get { return _order.ToString(); }
      set { _order = (TagItemOrdering)Enum.Parse(typeof(TagItemOrdering), value); Dirty(); }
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
    public string property_sort_various_artists_by {
      get { return _sortva; }
      set { _sortva = value; Dirty(); }
    }
    #endregion
  }
}
