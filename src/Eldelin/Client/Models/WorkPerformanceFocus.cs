/*
 * Holds the sort and filter settings for a list of performances of a work and converts them to and
 * from a WorkPerformanceQueryCriteria. The criteria constructor copies the ordering fields and a
 * non-null text filter in. ToQueryCriteria builds a fresh criteria object and adds the UI language
 * and the hidden-items flag from RootBase.Instance. method_clone round-trips through those two
 * paths to produce a separate instance. Each property setter parses or stores its value and then
 * calls n().
 */
using System;
using Zalsabex.Broker.Api;

namespace Eldelin.Client.Models
{
    public class WorkPerformanceFocus : BrowserFocus, IJumpTo
	{
        /// <summary>
        /// These defaults differ from PerformerWorkFocus: the direction is Descending and the
        /// ordering is albumDate. An instance built with the parameterless constructor therefore
        /// starts with an ordering that IJumpTo.JumpType rejects.
        /// </summary>
        OrderingDirection _direction = OrderingDirection.Descending;
	    PerformanceOrdering _order = PerformanceOrdering.albumDate;
        bool _lastnamesort;
        bool _composerlastnamesort;
        AlbumDatePreference _datesort;

	    public WorkPerformanceFocus ()
	    {
	        
	    }

	    public WorkPerformanceFocus (WorkPerformanceQueryCriteria c)
	        : this ()
	    {
	        _order = c.Ordering.Ordering;
	        _direction = c.Ordering.Direction;
            _lastnamesort = c.Ordering.OrderByLastFirstName;
            _composerlastnamesort = c.Ordering.OrderComposersByLastFirstName;
            _datesort = c.Ordering.AlbumDatePreference;
            if (c.TextFilter != null)
                Get<FilterFocusUnit> ().Value = c.TextFilter;
	    }

		public object method_clone()
		{
            // Only the ordering fields and a non-empty text filter carry over to the copy.
            // UiLanguage and IncludeHidden, set by ToQueryCriteria, are not read back by the
            // constructor.
            return new WorkPerformanceFocus(this.ToQueryCriteria());
		}

        public WorkPerformanceQueryCriteria ToQueryCriteria ()
        {
            var result = new WorkPerformanceQueryCriteria();
            result.UiLanguage = RootBase.Instance.Languages.CurrentLanguage.Tag;
            result.Ordering.Direction = _direction;
            result.Ordering.Ordering = _order;
			// This flag is read from the global root on each call, so the same focus can produce
			// criteria that include or exclude hidden items depending on the current setting.
			result.IncludeHidden = RootBase.Instance.ShowHidden;
            result.Ordering.OrderByLastFirstName = _lastnamesort;
            result.Ordering.OrderComposersByLastFirstName = _composerlastnamesort;
            result.Ordering.AlbumDatePreference = _datesort;

            var f = GetNoAdd<FilterFocusUnit>();
            // An empty filter unit adds no TextFilter, so an empty filter and an unset filter
            // yield the same criteria.
            if (f.IsEmpty == false)
                result.TextFilter = f.Value;
            return result;
        }

        public string property_direction
        {
            get { return _direction.ToString (); }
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
            get { return _order.ToString(); }
            // For example, "performanceDate" sets PerformanceOrdering.performanceDate. A name
            // outside the enum throws ArgumentException before _order changes or n() runs.
            set { _order = (PerformanceOrdering) Enum.Parse (typeof (PerformanceOrdering), value); n (); }
        }

        public string property_text_filter
        {
            get { return GetNoAdd<FilterFocusUnit>().Value; }
            set { Get<FilterFocusUnit>().Value = value; n (); }
        }
        public string property_jump_type => (this as IJumpTo).JumpType;

        string IJumpTo.JumpType
        {
            get
            {
                // Only performanceDate has a jump type, "date". albumDate and every other ordering
                // throw, and property_jump_type forwards that exception.
                switch (_order)
                {
                    case PerformanceOrdering.performanceDate:
                        return "date";

                    default:
                        throw new Exception("unknown order: " + _order.ToString());
                }
            }
        }
    }
}
