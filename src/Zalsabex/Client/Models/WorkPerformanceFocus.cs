/*
 * Holds the ordering options and text filter for a work-performance query. The constructor loads
 * them from a WorkPerformanceQueryCriteria, and ToQueryCriteria rebuilds a new one from them. Each
 * property_ setter changes one field and then calls n(). The filter text sits in a FilterFocusUnit
 * reached through Get and GetNoAdd. method_clone copies the object by making that round trip
 * through the criteria.
 */
using System;
using System.Runtime.CompilerServices;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
	public class WorkPerformanceFocus : BrowserFocus, IJumpTo
	{
		public WorkPerformanceFocus()
		{
		}
		/// <summary>
		/// Because the copy passes through ToQueryCriteria, it carries the five ordering fields and
		/// any non-empty filter text. It then starts from the parameterless constructor for
		/// everything else.
		/// </summary>
		public object method_clone()
		{
			return new WorkPerformanceFocus(this.ToQueryCriteria());
		}
		public WorkPerformanceFocus(WorkPerformanceQueryCriteria c) : this()
		{this._order = c.Ordering.Ordering;
this._direction = c.Ordering.Direction;
this._lastnamesort = c.Ordering.OrderByLastFirstName;
this._composerlastnamesort = c.Ordering.OrderComposersByLastFirstName;
this._datesort = c.Ordering.AlbumDatePreference;
if (c.TextFilter != null)
{(this.Get<FilterFocusUnit>()).Value = c.TextFilter;}
}
		public WorkPerformanceQueryCriteria ToQueryCriteria()
		{
		WorkPerformanceQueryCriteria criteria = new WorkPerformanceQueryCriteria();
criteria.UiLanguage = RootBase.Instance.Languages.CurrentLanguage.Tag;
criteria.Ordering.Direction = this._direction;
criteria.Ordering.Ordering = this._order;
// IncludeHidden, like UiLanguage, is read from RootBase.Instance when this is called, so it
// follows the global setting and not anything stored on this object.
criteria.IncludeHidden = RootBase.Instance.ShowHidden;
criteria.Ordering.OrderByLastFirstName = this._lastnamesort;
criteria.Ordering.OrderComposersByLastFirstName = this._composerlastnamesort;
criteria.Ordering.AlbumDatePreference = this._datesort;
WorkPerformanceQueryCriteria c = criteria;
FilterFocusUnit filter = this.GetNoAdd<FilterFocusUnit>();
// Empty filter text is left off the criteria, and the constructor skips a null TextFilter, so an
// empty filter comes back as no filter.
if (!filter.IsEmpty)
{c.TextFilter = filter.Value;}
return c;
}
		/// <summary>
		/// Defaults to Descending, unlike the works list, which starts Ascending.
		/// </summary>
		private OrderingDirection _direction = OrderingDirection.Descending;
		public string property_direction
		{
			get
			{
				return this._direction.ToString();
			}
			set
			{
				this._direction = Enum.Parse<OrderingDirection>(value);
this.n();
			}
		}
		private bool _lastnamesort;
		public bool property_order_by_last_name
		{
			get
			{
				return this._lastnamesort;
			}
			set
			{
				this._lastnamesort = value;
this.n();
			}
		}
		private bool _composerlastnamesort;
		public bool property_order_composers_by_last_name
		{
			get
			{
				return this._composerlastnamesort;
			}
			set
			{
				this._composerlastnamesort = value;
this.n();
			}
		}
		private AlbumDatePreference _datesort;
		public AlbumDatePreference property_date_order_mode
		{
			get
			{
				return this._datesort;
			}
			set
			{
				this._datesort = value;
this.n();
			}
		}
		private PerformanceOrdering _order = PerformanceOrdering.MostPopular;
		public string property_order
		{
			get
			{
				return this._order.ToString();
			}
			set
			{
				this._order = Enum.Parse<PerformanceOrdering>(value);
this.n();
			}
		}
		public string property_text_filter
		{
			get
			{
				return (this.GetNoAdd<FilterFocusUnit>()).Value;
			}
			set
			{
				(this.GetNoAdd<FilterFocusUnit>()).Value = value;
this.n();
			}
		}
		public string property_jump_type
		{
			get
			{
				return (this as IJumpTo).JumpType;
			}
		}
		string IJumpTo.JumpType
		{
			get
			{
				// Only the Date ordering has a jump type. The default MostPopular, or any other
				// ordering, throws when JumpType or property_jump_type is read.
				if (this._order == PerformanceOrdering.Date)
				{return "date";}
				throw new Exception("unknown order: " + this._order.ToString());
			}
		}
	}
}
