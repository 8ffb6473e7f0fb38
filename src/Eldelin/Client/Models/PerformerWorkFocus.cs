/*
 * Holds the sort and filter settings for a list of a performer's works and converts them to and
 * from a PerformerWorkQueryCriteria. The criteria constructor copies every ordering field and a
 * non-null text filter into private fields. ToQueryCriteria builds a fresh criteria object from
 * those fields and adds the current UI language and language preferences read from
 * RootBase.Instance. String and bool properties expose each setting, and every setter stores the
 * new value before calling n(). The jump type is derived from the current work ordering.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Api;

namespace Eldelin.Client.Models
{
    public class PerformerWorkFocus : BrowserFocus, IJumpTo
    {
        private WorkOrdering _order;
        /// <summary>
        /// Starts as Ascending unless the criteria constructor or property_direction changes it;
        /// the other settings start at their type defaults.
        /// </summary>
        OrderingDirection _direction = OrderingDirection.Ascending;
        bool _lastnamesort;
        bool _composerlastnamesort;
        AlbumDatePreference _datesort;
        string _numberingsystem;

	    public PerformerWorkFocus ()
	    {
	        
	    }

	    public PerformerWorkFocus (PerformerWorkQueryCriteria c)
	        : this ()
	    {
	        _numberingsystem = c.Ordering.NumberingSystemName;
            _order = c.Ordering.Ordering;
            _direction = c.Ordering.Direction;
            _lastnamesort = c.Ordering.OrderByLastFirstName;
            _composerlastnamesort = c.Ordering.OrderComposersByLastFirstName;
            _datesort = c.Ordering.AlbumDatePreference;
            // A null filter leaves the filter unit as it is, so ToQueryCriteria sends no
            // TextFilter unless one is later set through property_text_filter.
            if (c.TextFilter != null)
                Get<FilterFocusUnit> ().Value = c.TextFilter;
	    }

	    public PerformerWorkQueryCriteria ToQueryCriteria ()
	    {
	        var result = new PerformerWorkQueryCriteria();

            result.Ordering.Direction = _direction;
            result.Ordering.NumberingSystemName = _numberingsystem;
            result.Ordering.Ordering = _order;
            result.Ordering.OrderByLastFirstName = _lastnamesort;
            result.Ordering.OrderComposersByLastFirstName = _composerlastnamesort;
            result.Ordering.AlbumDatePreference = _datesort;
            // Language settings are not kept on this object; they are read from the global root on
            // each call, so two calls can produce different values.
            result.UiLanguage = RootBase.Instance.Languages.CurrentLanguage.Tag;
            result.LanguagePreferences = (IList<string>)RootBase.Instance.Localization.LanguagePreferences;

            var f = GetNoAdd<FilterFocusUnit>();
            // When the filter unit is empty, TextFilter keeps whatever value the new criteria
            // object starts with instead of receiving an empty string.
            if (f.IsEmpty == false)
                result.TextFilter = f.Value;
	        return result;
	    }

        public string property_direction
        {
            get { return _direction.ToString (); }
            // Enum.Parse matches the member name case-sensitively and throws ArgumentException for
            // an unknown name. In that case _direction keeps its old value and n() is never
            // reached.
            set { _direction = (OrderingDirection) Enum.Parse (typeof (OrderingDirection), value); n (); }
        }

        public bool property_order_by_last_name
        {
            get { return _lastnamesort; }
            set { _lastnamesort = value; n (); }
        }

        public bool property_order_composers_by_last_name
        {
            get { return _composerlastnamesort; }
            set { _composerlastnamesort = value; n (); }
        }

        public AlbumDatePreference property_date_order_mode
        {
            get {return _datesort;}
            set { _datesort = value; n (); }
        }

        public string property_order
        {
            get { return _order.ToString (); }
            set { _order = (WorkOrdering) Enum.Parse (typeof (WorkOrdering), value); n (); }
        }

        public string property_numbering_system
        {
            get { return _numberingsystem; }
            // Choosing a numbering system also switches the ordering. For example, setting
            // property_order to "title" and then setting this property leaves property_order
            // reading "byNumberingSystem".
            set { _order = WorkOrdering.byNumberingSystem; _numberingsystem = value; n (); }
        }

        public string property_text_filter
        {
            get { return GetNoAdd<FilterFocusUnit>().Value; }
            set { GetNoAdd<FilterFocusUnit>().Value = value; n (); }
        }
        public string property_jump_type => (this as IJumpTo).JumpType;

        string IJumpTo.JumpType
        {
            get
            {
                // byDate maps to "date" and composedDate maps to "number". The five text-like
                // orderings map to "string". Any other WorkOrdering value throws, and so does
                // property_jump_type, which forwards here.
                switch (_order)
                {
                    case WorkOrdering.byDate:
                        return "date";

                    case WorkOrdering.album:
                    case WorkOrdering.inBrowsePath:
                    case WorkOrdering.title:
                    case WorkOrdering.work:
                    case WorkOrdering.byNumberingSystem:
                        return "string";

                    case WorkOrdering.composedDate:
                        return "number";

                    default:
                        throw new Exception("unknown order: " + _order.ToString());
                }
            }
        }



    }
}
