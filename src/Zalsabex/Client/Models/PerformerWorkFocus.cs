/*
 * Holds the ordering options and text filter for a performer-work query. The constructor loads
 * them from a PerformerWorkQueryCriteria, and ToQueryCriteria writes them into a new one. The
 * property_ accessors expose the same fields, enums by name, and each setter calls n() after the
 * change. The filter text is kept in a FilterFocusUnit reached through Get and GetNoAdd, and the
 * IJumpTo jump type follows the current order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
	public class PerformerWorkFocus : BrowserFocus, IJumpTo
	{
		public PerformerWorkFocus()
		{
		}
		/// <summary>
		/// Fields are set directly, not through the setters, so n() is not called and the order
		/// from the criteria is kept even with a numbering system present. A null TextFilter leaves
		/// the filter unit as it is.
		/// </summary>
		public PerformerWorkFocus(PerformerWorkQueryCriteria c) : this()
		{this._numberingsystem = c.Ordering.NumberingSystemName;
this._order = c.Ordering.Ordering;
this._direction = c.Ordering.Direction;
this._lastnamesort = c.Ordering.OrderByLastFirstName;
this._composerlastnamesort = c.Ordering.OrderComposersByLastFirstName;
this._datesort = c.Ordering.AlbumDatePreference;
if (c.TextFilter != null)
{(this.Get<FilterFocusUnit>()).Value = c.TextFilter;}
}
		public PerformerWorkQueryCriteria ToQueryCriteria()
		{
		PerformerWorkQueryCriteria criteria = new PerformerWorkQueryCriteria();
criteria.Ordering.Direction = this._direction;
criteria.Ordering.NumberingSystemName = this._numberingsystem;
criteria.Ordering.Ordering = this._order;
criteria.Ordering.OrderByLastFirstName = this._lastnamesort;
criteria.Ordering.OrderComposersByLastFirstName = this._composerlastnamesort;
criteria.Ordering.AlbumDatePreference = this._datesort;
// Language settings are read from RootBase.Instance on each call and are not stored here, so the
// constructor does not read them back.
criteria.UiLanguage = RootBase.Instance.Languages.CurrentLanguage.Tag;
criteria.LanguagePreferences = (IList<string>)RootBase.Instance.Localization.LanguagePreferences;
PerformerWorkQueryCriteria c = criteria;
FilterFocusUnit filter = this.GetNoAdd<FilterFocusUnit>();
// An empty filter is left off, so TextFilter keeps whatever a new criteria object starts with.
if (!filter.IsEmpty)
{c.TextFilter = filter.Value;}
return c;
}
		public string property_direction
		{
			get
			{
				return this._direction.ToString();
			}
			set
			{
				// Enum.Parse<T> is case-sensitive. "Descending" parses, but "descending" or an
				// unknown name throws ArgumentException before the field changes.
				this._direction = Enum.Parse<OrderingDirection>(value);
this.n();
			}
		}
		private OrderingDirection _direction = OrderingDirection.Ascending;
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
		public string property_order
		{
			get
			{
				return this._order.ToString();
			}
			set
			{
				this._order = Enum.Parse<WorkOrdering>(value);
this.n();
			}
		}
		public string property_numbering_system
		{
			get
			{
				return this._numberingsystem;
			}
			set
			{
				// Choosing a numbering system also switches the order to CatalogNumber, so
				// setting this after property_order overrides that order.
				this._order = WorkOrdering.CatalogNumber;
this._numberingsystem = value;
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
				// CompositionDate gives "date", while Title, Composer and CatalogNumber give
				// "string". Any other order throws.
				switch (this._order)
{
case WorkOrdering.CompositionDate:
{return "date";}
case WorkOrdering.Title:
{return "string";}
case WorkOrdering.Composer:
{return "string";}
case WorkOrdering.CatalogNumber:
{return "string";}
default:
{throw new Exception("unknown order: " + this._order.ToString());}
}

			}
		}
		private WorkOrdering _order;
private bool _lastnamesort;
private bool _composerlastnamesort;
private AlbumDatePreference _datesort;
private string _numberingsystem;
	}
}
