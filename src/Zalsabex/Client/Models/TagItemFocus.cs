/*
 * Keeps a tag-item browser's ordering, direction, name and date sort flags, various-artists sort
 * key and one text filter, and converts them to and from TagItemQueryCriteria. Bookmarks store the
 * broker-serialized criteria base64-encoded under "focusdata", with "type" set to "tagitem".
 * Restoring decodes the data and rebuilds the focus through the criteria constructor.
 * ToQueryCriteria also fills in language fields from the running app, and the constructor does not
 * read them back. The observable properties set a field or the filter unit and then signal their
 * own name.
 */
using System;
using Zendazo.Runtime;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Client;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// Filters and ordering for tagged items; the query also carries the current language settings.
    /// </summary>
    public class TagItemFocus : BrowserFocus
    {
        /// <summary>
        /// Left unset by the parameterless constructor, so it starts at TagItemOrdering's zero
        /// value.
        /// </summary>
        private TagItemOrdering _order;
        private bool _lastnamesort;
        private bool _composerlastnamesort;
        private AlbumDatePreference _datesort;
        private string _sortva;
        private OrderingDirection _direction = OrderingDirection.Ascending;

        /// <summary>
        /// Keeps the field defaults: ascending direction, a null sort key and every flag false.
        /// </summary>
        public TagItemFocus()
        {
        }

        public TagItemFocus(TagItemQueryCriteria c)
        {
            _direction = c.Ordering.Direction;
            _order = c.Ordering.Ordering;
            _lastnamesort = c.Ordering.OrderByLastFirstName;
            _composerlastnamesort = c.Ordering.OrderComposersByLastFirstName;
            _datesort = c.Ordering.AlbumDatePreference;
            // The various-artists sort key is copied as is, including null.
            _sortva = c.Ordering.VariousArtistsSortKey;
            // A null filter leaves the unit as it was. The language fields of c are ignored,
            // because ToQueryCriteria recomputes them.
            if (c.TextFilter != null)
                Get<FilterFocusUnit>().Value = c.TextFilter;
        }

        public void method_save_for_bookmark(Action<ZendazoMap> cb)
        {
            JDictionary d = new JDictionary();
            d["type"] = "tagitem";
            // This follows the same steps as the playlist-item bookmark. cb gets null if
            // serialization fails.
            RootBase.Instance.Broker.Library.SerializeTagItemQuery(ToQueryCriteria(), (res) =>
            {
                if (res.IsSuccess)
                {
                    d["focusdata"] = Convert.ToBase64String(res.Value);
                    cb(BrooJSON.Convert(d));
                }
                else
                    cb(null);
            });
        }

        public static void restore_from_bookmark(ZendazoMap d, Action<TagItemFocus> cb)
        {
            // The decoded criteria go through the constructor, so any languages saved in the
            // bookmark are replaced with the current ones the next time criteria are built.
            RootBase.Instance.Broker.Library.DeserializeTagItemQuery(
                Convert.FromBase64String((string)BrooJSON.Convert(d)["focusdata"]),
                (res) => cb(res.IsSuccess ? new TagItemFocus(res.Value) : null));
        }

        public TagItemQueryCriteria ToQueryCriteria()
        {
			TagItemQueryCriteria c = new TagItemQueryCriteria();
            c.Ordering.Ordering = _order;
            c.Ordering.Direction = _direction;
			c.Ordering.OrderByLastFirstName = _lastnamesort;
			c.Ordering.OrderComposersByLastFirstName = _composerlastnamesort;
            c.Ordering.AlbumDatePreference = _datesort;
            c.Ordering.VariousArtistsSortKey = _sortva;
			// Language settings are read at build time rather than stored in the focus, so a
			// bookmark or clone takes the languages current at that moment.
			c.LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences;
			c.UiLanguage = RootBase.Instance.Languages.CurrentLanguage.Tag;
            // The text filter is sent only when its unit is not empty.
            StringFocusUnit filter = GetNoAdd<FilterFocusUnit>();
            if (!filter.IsEmpty)
                c.TextFilter = filter.Value;
            return c;
		}
        /// <summary>
        /// A clone keeps the ordering, direction, flags, sort key and any non-empty filter. Its
        /// languages are read again whenever it builds criteria.
        /// </summary>
        [Copyable] public object method_clone() { return new TagItemFocus(ToQueryCriteria()); }
        [Observable] public string property_text_filter { get { return GetNoAdd<FilterFocusUnit>().Value; } set { GetNoAdd<FilterFocusUnit>().Value = value; signal(nameof(property_text_filter)); } }
        /// <summary>
        /// Enum.Parse throws on an unknown name or null, leaving the old ordering in place and
        /// raising no signal.
        /// </summary>
        [Observable] public string property_order { get { return _order.ToString(); } set { _order = Enum.Parse<TagItemOrdering>(value); signal(nameof(property_order)); } }
        /// <summary>
        /// This and the following setters store the value and then signal under their own property
        /// name.
        /// </summary>
        [Observable] public OrderingDirection property_direction { get { return _direction; } set { _direction = value; signal(nameof(property_direction)); } }
        [Observable] public bool property_order_by_last_name { get { return _lastnamesort; } set { _lastnamesort = value; signal(nameof(property_order_by_last_name)); } }
        [Observable] public bool property_order_composers_by_last_name { get { return _composerlastnamesort; } set { _composerlastnamesort = value; signal(nameof(property_order_composers_by_last_name)); } }
        [Observable] public AlbumDatePreference property_date_order_mode { get { return _datesort; } set { _datesort = value; signal(nameof(property_date_order_mode)); } }
        /// <summary>
        /// Null is accepted and passed to the criteria unchanged.
        /// </summary>
        [Observable] public string property_sort_various_artists_by { get { return _sortva; } set { _sortva = value; signal(nameof(property_sort_various_artists_by)); } }
    }
}
