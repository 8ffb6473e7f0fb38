/*
 * A container that lays every child out in the same padded area, each placed independently by its
 * own gravity and margin. Children either come from markup or are generated from an item template,
 * one per data-source item. OnLoaded rejects any mix of the two. Per-child settings are stored as
 * ChildProps on each child and are dirty-checked in _Update. Data changes, whether from the data
 * property or the source's Changed event, go through RefreshDataItems. That method updates
 * existing template instances, creates missing ones and removes surplus ones from the end.
 */
using System;
using System.Collections.Generic;
using Base;
using Zendazo;

namespace QuameRio
{
	public class StackPanelBase : RawContainer
	{
		/// <summary>
		/// Template instances, in the order their widgets were added. RefreshDataItems removes
		/// entries from here and from the children together, last first.
		/// </summary>
		List<StackPanelItemTemplateInstance>	_items = new List<StackPanelItemTemplateInstance>();
		protected Template<StackPanelItemTemplateInstance>	_template;
		/// <summary>
		/// Set by any markup-added child, and read only by the OnLoaded consistency check.
		/// </summary>
		private bool						_hasexplicitchildren;
		private IDataSource					_data;
		protected DataSourceZendazoProperty	_dataprop;
		
		public StackPanelBase(Engine engine, LoadContext loadcontext, string widgettype)
			: base(engine, loadcontext, widgettype)
		{
		}
		
		protected override void _Dispose()
		{
			base._Dispose();
			Widget.ReleaseData(ref _data, evc_datachanged);
			_dataprop.Dispose();
		}
		public object							property_data			{ get { return _data; } }
		
		private void evc_datachanged(IDataSource d)
		{
			RefreshDataItems();
			RequestLayout();
		}
		/// <summary>
		/// ctx first gets the new count as its index, which is 1-based. RefreshDataItems overwrites
		/// this with the 0-based position right after the call.
		/// </summary>
		public void AddTemplateChild(StackPanelItemTemplateInstance ti)
		{
			AddChild(ti.Widget);
			ChildProps.Consume(this, ti.Widget,
				ti.Margin,
				ti.Gravity,
				ti.Size
			);
			_items.Add(ti);
			ti.ctx = new StackPanelItemCtx(_loadcontext.BrooContext, _items.Count, this);
			ti.Scope.Set("ctx", ti.ctx);
		}

		[ZendazoChildObject]
		public void AddChild(Widget c,
				[BrooChildProperty("margin", Type=typeof(Padding))] object		margin,
				[BrooChildProperty("gravity", Type=typeof(string))] object		gravity,
				[BrooChildProperty("size", Type=typeof(NullSize))] object		size)
		{
			_hasexplicitchildren = true;
			AddChild(c);
			ChildProps.Consume(this, c, margin, gravity, size);
			RequestLayout();
			Dirty();
		}
		/// <summary>
		/// Data and an item template must either both be present or both be absent. Explicit
		/// children are not allowed together with either one.
		/// </summary>
		public void OnLoaded()
		{
			if (_dataprop.IsSet && _template == null)
				throw new Exception(string.Format("stackpanel '{0}' has <data>, but no <item> template", Name));
			else if (!_dataprop.IsSet && _template != null)
				throw new Exception(string.Format("stackpanel '{0}' has <item> template, but not <data>", Name));
			if (_hasexplicitchildren
			&&	(_dataprop.IsSet || _template != null))
				throw new Exception(string.Format("stackpanel '{0}' has child widgets, but also has a <item> template and/or <data>. You can only have item+data or children, but not both.", Name));
		}
		/// <summary>
		/// Child properties are cleaned first, so any child whose size, gravity or margin changed
		/// is laid out again. A failure is logged with the panel's name and then rethrown.
		/// </summary>
		protected override void _Update()
		{
			for (int i = 0; i < _children.Count; i++)
			{
				var c = _children.Items[i].ChildProperties as ChildProps;
				try
				{
					if (c != null
					&&	c.IfDirtyDoClean())
					{
						_children.Items[i].RequestLayout();
						RequestLayout();
					}
				}
				catch
				{
					Log.WriteError("failed to clean childproperty on widget {0}", Name);
					throw;
				}
			}
			base._Update();
			if (_dataprop.IfDirtyDoClean())
			{
				// The handler is removed from the old source before the swap, so the old source
				// can no longer trigger a refresh.
				if (_data != null)
					_data.Changed -= evc_datachanged;
				if (_dataprop.Value == null)
					_data = null;
				else
				{
					_data = _dataprop.Value;
					if (_data != null)
						_data.Changed += evc_datachanged;
				}
				RefreshDataItems();
				RequestLayout();
			}
		}
		/// <summary>
		/// Per-child size, gravity and margin. Size defaults to Fill on both axes.
		/// </summary>
		public class ChildProps : IWidgetChildPropertiesLifetime
		{
			public LayoutSizeZendazoProperty		SizeProp;
			public StringZendazoProperty			GravityProp;
			public PaddingZendazoProperty			MarginProp;
			
			public ChildProps()
			{
				SizeProp = new LayoutSizeZendazoProperty(LayoutSize.Fill, LayoutSize.Fill);
			}
			/// <summary>
			/// All three properties are cleaned on every call, rather than stopping at the first
			/// dirty one.
			/// </summary>
			public bool IfDirtyDoClean()
			{
				var dirty1 = SizeProp.IfDirtyDoClean();
				var dirty2 = GravityProp.IfDirtyDoClean();
				var dirty3 = MarginProp.IfDirtyDoClean();
				return dirty1 | dirty2 | dirty3;
			}
			public void Dispose()
			{
				SizeProp.Dispose();
				GravityProp.Dispose();
				MarginProp.Dispose();
			}
			/// <summary>
			/// A ChildProps is created only when something differs from the defaults: a gravity was
			/// given, the margin is not a default Padding, or the size is not a default NullSize.
			/// Otherwise the child keeps its current ChildProperties. Any previous lifetime-bearing
			/// properties are disposed before they are replaced.
			/// </summary>
			public static void Consume(StackPanelBase parent, Widget c,
				object margin,
				object gravity,
				object size
			)
			{
				if (gravity != null
				||	!(margin is Padding) || (Padding)margin != default(Padding)
				||	!(size is NullSize) || (NullSize)size != default(NullSize))
				{
					var cp = new ChildProps();
					cp.SizeProp.Set(parent, size);
					cp.GravityProp.Set(parent, gravity);
					cp.MarginProp.Set(parent, margin);
					(c.ChildProperties as IWidgetChildPropertiesLifetime)?.Dispose();
					c.ChildProperties = cp;
				}
			}
		}
		
		/// <summary>
		/// Without props, the helpers return a zero margin, a null gravity (laid out as
		/// middlecenter) and Fill × Fill. Stored values are grid-fitted with the engine scale
		/// factor.
		/// </summary>
		private Padding _GetChildMargin(ChildProps props)
		{
			if (props == null)
				return Padding.ZeroPadding;
			return props.MarginProp.Value.GridFitClosest(Engine.ScaleFactor);
		}
		private string _GetChildGravity(ChildProps props)
		{
			if (props == null)
				return null;
			return props.GravityProp.Value;
		}
		private LayoutSize _GetChildSize(ChildProps props)
		{
			if (props != null)
				return props.SizeProp.Value.GridFitClosest(Engine.ScaleFactor);
			return LayoutSize.New(LayoutSize.Fill, LayoutSize.Fill);
		}
		/// <summary>
		/// Each child is measured against the whole padded area, widened by its own margin. The
		/// natural size is the largest child plus its insets. On an axis with an Exactly spec, a
		/// Fill child is measured exactly to the parent's span. Hidden children are skipped only
		/// when there is no data source.
		/// </summary>
		protected override void OnMeasure(Mezz w, Mezz h, RectangleF clip)
		{
			var padding = GetPadding();
			var width = padding.TotalWidth;
			var height = padding.TotalHeight;
			for (int i = 0; i < _children.Count; i++)
			{
				var c = _children.Items[i];
				var cp = c.ChildProperties as ChildProps;
				var size = _GetChildSize(cp);
				if (_data == null
				&&	!c.ReallyVisible)
					continue;
				var padandmargin = padding + _GetChildMargin(cp);
				var neww = w;
				var newh = h;
				if (w.Spec == MeasureSpec.Exactly
				&&	size.Width == LayoutSize.Fill)
					neww = Mezz.Exactly(w.Span);
				if (h.Spec == MeasureSpec.Exactly
				&&	size.Height == LayoutSize.Fill)
					newh = Mezz.Exactly(h.Span);
				Mezz.MeasureChild(c, padandmargin, size, neww, 0, newh, 0, clip);
				width = Math.Max(padandmargin.TotalWidth + c.MeasuredWidth, width);
				height = Math.Max(padandmargin.TotalHeight + c.MeasuredHeight, height);
			}
			SetMeasureSize(
				Mezz.Resolve(width, w, Engine),
				Mezz.Resolve(height, h, Engine)
			);
		}
		protected override void OnLayout(float x, float y, int z, float w, float h, float scrolledx, float scrolledy, float clipx, float clipy, float clipw, float cliph)
		{
			base.OnLayout(x, y, z, w, h, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
			var padding = GetPadding();
			var newz = z + BaseThickness + 1;
			for (int i = 0; i < _children.Count; i++)
			{
				var c = _children.Items[i];
				var cp = c.ChildProperties as ChildProps;
				if (c.ReallyVisible)
				{
					var padandmargin = padding + _GetChildMargin(cp);
					float childx = 0.0f;
					float childy = 0.0f;
					var halfmeasuredwidth = (padandmargin.TotalWidth + c.MeasuredWidth) / 2f;
					var halfmeasuredheight = (padandmargin.TotalHeight + c.MeasuredHeight) / 2f;
					// Example for middlecenter: w is 100, left and right insets are 10 each, and
					// the child is 40 wide. halfmeasuredwidth is 30, so x = 10 + 50 − 30 = 30,
					// leaving gaps of 20 on both sides. A gravity string not listed here leaves
					// the child at offset 0,0.
					switch (_GetChildGravity(cp))
					{
						case "topleft":
							childx = padandmargin.Left;
							childy = padandmargin.Top;
							break;
						case "topcenter":
							childx = Engine.GridFitClosest(padandmargin.Left + (w / 2) - halfmeasuredwidth);
							childy = padandmargin.Top;
							break;
						case "topright":
							childx = Engine.GridFitClosest(w - (padandmargin.Right + c.MeasuredWidth));
							childy = padandmargin.Top;
							break;
						case "middleleft":
							childx = padandmargin.Left;
							childy = Engine.GridFitClosest(padandmargin.Top + (h / 2) - halfmeasuredheight);
							break;
						case null:
						case "middlecenter":
							childx = Engine.GridFitClosest(padandmargin.Left + (w / 2) - halfmeasuredwidth);
							childy = Engine.GridFitClosest(padandmargin.Top + (h / 2) - halfmeasuredheight);
							break;
						case "middleright":
							childx = w - (padandmargin.Right + c.MeasuredWidth);
							childy = Engine.GridFitClosest(padandmargin.Top + (h / 2) - halfmeasuredheight);
							break;
						case "bottomleft":
							childx = padandmargin.Left;
							childy = h - (padandmargin.TotalHeight + c.MeasuredHeight);
							break;
						case "bottomcenter":
							childx = Engine.GridFitClosest(padandmargin.Left + (w / 2) - halfmeasuredwidth);
							childy = h - (padandmargin.TotalHeight + c.MeasuredHeight);
							break;
						case "bottomright":
							childx = w - (padandmargin.Right + c.MeasuredWidth);
							childy = h - (padandmargin.TotalHeight + c.MeasuredHeight);
							break;
					}
					c.Layout(x + childx, y + childy, newz, c.MeasuredWidth, c.MeasuredHeight, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
				}
			}

			// Clips the panel's node to its own rectangle. The node is marked dirty only when the
			// rectangle changes.
			if (_scissor)
			{
				var newscissor = new RectangleF(x, y, w, h);
				EnsureSelfNode();
				if (Nodes.Self.Scissor != newscissor)
				{
					Nodes.Self.Scissor = newscissor;
					Nodes.Self.MarkDirty();
				}
			}
		}
		[ZendazoProperty("scissor")]
		public bool _scissor
		{
			get;
			set;
		}
		protected override void OnChildVisibilityChanged(Widget child)
		{
			RequestLayout();
		}
		/// <summary>
		/// Existing instances get the item at their index, or null past the end of the data. Items
		/// from _items.Count up to the data count are created only where no child exists yet.
		/// Children and items are then removed from the end until no more remain than the data
		/// count. A null source gives a count of 0, so everything is cleared and removed. Example:
		/// with 5 items and 3 data entries, indices 3 and 4 are cleared and then removed.
		/// </summary>
		void RefreshDataItems()
		{
			int i = 0;
			int countdatacontext = 0;
			
			if (_data == null)
			{
				while (i < _items.Count)
					_items[i++].ctx.Data = null;
			}
			else
			{
				while (i < _items.Count)
				{
					var ti = _items[i++];
					if (ti.ctx.Data != null)
					{
						if (ti.ctx.Index < _data.Count)
						{
							ti.ctx.Data = _data[ti.ctx.Index];
						}
						else
						{
							ti.ctx.Data = null;
						}
					}
					else if (ti.ctx.Index < _data.Count)
					{
						ti.ctx.Data = _data[ti.ctx.Index];
					}
				}
				countdatacontext = _data.Count;
				while (i < countdatacontext)
				{
					if (i >= _children.Count)
					{
						var ti = _template.Instantiate();
						AddTemplateChild(ti);
						_items[_items.Count - 1].ctx.Index = i;
						_items[_items.Count - 1].ctx.Data = _data[i];
					}
					i++;
				}
			}
			while (countdatacontext < _children.Count)
			{
				var c = _children.Items[_children.Count - 1];
				RemoveChild(c);
				c.Dispose();
				_items.RemoveAt(_items.Count - 1);
			}
		}
	}
}
