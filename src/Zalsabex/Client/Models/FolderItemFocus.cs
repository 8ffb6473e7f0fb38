/*
 * Holds the ordering options and text filter for a folder item view and converts them to and from
 * FolderItemQueryCriteria. The criteria are the single exchange format: cloning rebuilds from
 * them, and bookmarks store them as broker-serialized bytes in base64 inside a small dictionary,
 * restored through the broker into a new instance. Each property setter stores its value and then
 * calls n().
 */
using System;
using Base;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class FolderItemFocus : BrowserFocus
    {
        /// <summary>
        /// These fields are copied one to one into Ordering by ToQueryCriteria and back by the
        /// criteria constructor.
        /// </summary>
        string _sortva;
        bool _sort_va_by_album_title;

        /// <summary>
        /// Defaults for a new focus: ordering by name, ascending.
        /// </summary>
        FolderItemOrdering _order = FolderItemOrdering.Name;
        OrderingDirection _direction = OrderingDirection.Ascending;
        bool _lastnamesort;
        bool _composerlastnamesort;
        AlbumDatePreference _datesort;

       public FolderItemFocus()
        {
        }

        /// <summary>
        /// Copies every ordering field; the text filter is set only when the criteria carry one, so
        /// a null filter leaves the filter unit as it is.
        /// </summary>
        public FolderItemFocus(FolderItemQueryCriteria c)
            : this()
        {
            _sortva         = c.Ordering.VariousArtistsSortKey;
            _order          = c.Ordering.Ordering;
            _direction      = c.Ordering.Direction;
            _lastnamesort   = c.Ordering.OrderByLastFirstName;
            _composerlastnamesort    = c.Ordering.OrderComposersByLastFirstName;
            _datesort       = c.Ordering.AlbumDatePreference;
            _sort_va_by_album_title = c.Ordering.OrderVariousArtistsByAlbumTitle;

            if (c.TextFilter != null)
            {
                Get<FilterFocusUnit>().Value = c.TextFilter;
            }
        }

        /// <summary>
        /// Round-trips through the criteria, so the copy takes the current language settings and
        /// only what the criteria carry.
        /// </summary>
        public object method_clone()
        {
            return new FolderItemFocus(ToQueryCriteria());
        }

        /// <summary>
        /// Asynchronous: cb receives the JSON map once the broker has serialized the criteria, or
        /// null on failure. The map has type "folderitem", and focusdata holds the bytes in base64.
        /// </summary>
        public void method_save_for_bookmark(Action<Zendazo.Runtime.ZendazoMap> cb)
        {
            var      d = new JDictionary();
            d["type"] = "folderitem";
            RootBase.Instance.Broker.Library.SerializeFolderItemQuery(ToQueryCriteria(),
              new ResultCallback<byte[]>
              (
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
                }
              )
            );
        }

        /// <summary>
        /// Reverses method_save_for_bookmark. Convert.FromBase64String throws on malformed text
        /// before the broker is called, so cb is not invoked then; a broker failure gives cb null.
        /// </summary>
        public static void restore_from_bookmark(Zendazo.Runtime.ZendazoMap d, Action<FolderItemFocus> cb)
        {
            RootBase.Instance.Broker.Library.DeserializeFolderItemQuery(Convert.FromBase64String((string)BrooJSON.Convert(d)["focusdata"]),
                new ResultCallback<FolderItemQueryCriteria>
                (
                   res => cb(res.IsSuccess ? new FolderItemFocus(res.Value) : null)
                )
            );
        }

        public FolderItemQueryCriteria ToQueryCriteria()
        {
            // Ordering = { ... } without new sets properties on the Ordering object the criteria
            // already hold rather than replacing it. Language preferences and UI language are read
            // from the current global state on each call, not stored in this focus.
            var f = new FolderItemQueryCriteria
                    {
                        Ordering =
                                   {
                                       VariousArtistsSortKey = _sortva,
                                       Ordering = _order,
                                       Direction = _direction,
                                       OrderByLastFirstName = _lastnamesort,
                                       OrderComposersByLastFirstName = _composerlastnamesort,
                                       AlbumDatePreference = _datesort,
                                       OrderVariousArtistsByAlbumTitle = _sort_va_by_album_title,
                                   },
                        LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences,
                        UiLanguage = RootBase.Instance.Languages.CurrentLanguage.Tag,
                        };

            // An empty filter leaves TextFilter unassigned, and the constructor skips a null
            // filter, so an empty filter survives a round trip as no filter.
            FilterFocusUnit unit = GetNoAdd<FilterFocusUnit>();
            if(!unit.IsEmpty)
            {
                f.TextFilter = unit.Value;
            }

            return f;
        }

        /// <summary>
        /// Maps to VariousArtistsSortKey; the next property maps to
        /// OrderVariousArtistsByAlbumTitle.
        /// </summary>
        public string property_sort_various_artists_by
        {
            get { return _sortva; }

            set
            {
                _sortva = value;
                n();
            }
        }

        public bool property_sort_various_artists_by_album_title
        {
            get { return _sort_va_by_album_title; }

            set
            {
                _sort_va_by_album_title = value;
                n();
            }
        }

        public string property_text_filter
        {
            // Reads and writes the filter unit through GetNoAdd, whereas the criteria constructor
            // uses Get.
            get { return GetNoAdd<FilterFocusUnit>().Value; }

            set
            {
                GetNoAdd<FilterFocusUnit>().Value = value;
                n();
            }
        }

        public FolderItemOrdering property_order
        {
            get { return _order; }
            
            set
            {
                _order = value;
                n();
            }
        }

        public OrderingDirection property_direction
        {
            get { return _direction; }

            set
            {
                _direction = value;
                n();
            }
        }

        /// <summary>
        /// Maps to OrderByLastFirstName; the composer setting below maps separately to
        /// OrderComposersByLastFirstName.
        /// </summary>
        public bool property_order_by_last_name
        {
            get { return _lastnamesort; }

            set
            {
                _lastnamesort = value;
                n();
            }
        }

        public bool property_order_composers_by_last_name
        {
            get { return _composerlastnamesort; }

            set
            {
                _composerlastnamesort = value;
                n();
            }
        }

        /// <summary>
        /// Maps to AlbumDatePreference in the criteria.
        /// </summary>
        public AlbumDatePreference property_date_order_mode
        {
            get { return _datesort; }

            set
            {
                _datesort = value;
                n();
            }
        }
    }
}
