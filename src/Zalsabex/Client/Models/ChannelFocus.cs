/*
 * Holds the text filter, ordering, direction and two flag settings for a channel browse view, and
 * converts them to and from ChannelQueryCriteria. The text filter lives in a FilterFocusUnit taken
 * from the base class, while the other settings sit in fields. Bookmarks go through the broker's
 * Radio service: saving serializes the criteria to bytes kept as base64 under "focusdata", and
 * restoring decodes them and rebuilds the focus with the criteria constructor. Cloning uses the
 * same criteria path, so a copy has only what ToQueryCriteria carries.
 */
using System;
using Zendazo.Runtime;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Client;

namespace Zalsabex.Client.Models
{
	public class ChannelFocus : BrowserFocus
	{
        private ChannelOrdering _order;
		private bool _requireisplayed;
		private bool _requireinlibrary;
        private OrderingDirection _direction = OrderingDirection.Ascending;

		public ChannelFocus()
		{
		}
        
        /// <summary>
        /// A null TextFilter leaves the filter unit alone, while ordering, direction and both flags
        /// are always copied.
        /// </summary>
        public ChannelFocus(ChannelQueryCriteria c) 
        {
            if (c.TextFilter != null)
                Get<FilterFocusUnit>().Value = c.TextFilter;
            
            _order = c.Ordering.Ordering;
            _direction = c.Ordering.Direction;
            _requireisplayed = c.RequireIsPlayed;
            _requireinlibrary = c.RequireInLibrary;
        }

        /// <summary>
        /// The callback runs from the broker's reply. It gets a map with the type and the base64
        /// data on success, or null on failure.
        /// </summary>
        public void method_save_for_bookmark(Action<ZendazoMap> cb)
        {
            JDictionary d = new JDictionary();
            d["type"] = "channel";
            RootBase.Instance.Broker.Radio.SerializeChannelQuery(ToQueryCriteria(), (res) =>
            {
                if (res.IsSuccess)
                {
                    // Base64 lets the serialized bytes be stored as a string value in the JSON
                    // map.
                    d["focusdata"] = Convert.ToBase64String(res.Value);
                    cb(BrooJSON.Convert(d));
                }
                else
                    cb(null);
            });
        }

        public static void restore_from_bookmark(ZendazoMap d, Action<ChannelFocus> cb)
        {
            // Expects the map written by method_save_for_bookmark; a missing "focusdata" entry or bad
            // base64 throws here, before the server is called.
            RootBase.Instance.Broker.Radio.DeserializeChannelQuery(
                Convert.FromBase64String((string)BrooJSON.Convert(d)["focusdata"]),
                (res) => cb(res.IsSuccess ? new ChannelFocus(res.Value) : null));
        }

        public ChannelQueryCriteria ToQueryCriteria()
        {
			ChannelQueryCriteria c = new ChannelQueryCriteria();
            // An empty unit leaves TextFilter unset, which matches the constructor skipping a null
            // filter, so the round trip stays symmetric.
            FilterFocusUnit fcgenre = GetNoAdd<FilterFocusUnit>();
            if (!fcgenre.IsEmpty)
                c.TextFilter = fcgenre.Value;
            c.Ordering.Ordering = _order;
            c.Ordering.Direction = _direction;
			c.RequireIsPlayed = _requireisplayed;
			c.RequireInLibrary = _requireinlibrary;
            return c;
		}
        [Copyable] public object method_clone() { return new ChannelFocus(ToQueryCriteria()); }
        /// <summary>
        /// Each setter stores the value and then signals its own property name.
        /// </summary>
        [Observable] public string property_text_filter { get { return GetNoAdd<FilterFocusUnit>().Value; } set { GetNoAdd<FilterFocusUnit>().Value = value; signal(nameof(property_text_filter)); } }
        [Observable] public ChannelOrdering property_order { get { return _order; } set { _order = value; signal(nameof(property_order)); } }
        [Observable] public OrderingDirection property_direction { get { return _direction; } set { _direction = value; signal(nameof(property_direction)); } }
        [Observable] public bool property_require_is_played { get { return _requireisplayed; } set { _requireisplayed = value; signal(nameof(property_require_is_played)); } }
        [Observable] public bool property_require_in_library { get { return _requireinlibrary; } set { _requireinlibrary = value; signal(nameof(property_require_in_library)); } }
    }
}
