/*
 * Supplies per-item support for a WrapPanel. A script-visible context carries each item's index
 * and data and notifies the BrooContext when they change. A template instance captures one child
 * widget together with its margin and size values. A child-properties holder turns those values
 * into layout properties attached to the widget. The context forwards selection clicks to the
 * panel's single-item or range selection.
 */
using System;
using Zendazo;

namespace QuameRio
{
	public class WrapPanelItemCtx : ScriptObject
	{
		private BrooContext _sc;
		private WrapPanel _parent;

		public WrapPanelItemCtx(BrooContext sc, int index, WrapPanel parent)
		{
			_parent = parent;
			_sc = sc;
			_idx = index;
			Display = new DisplayProperties(this);
		}

		public BrooContext BrooContext { get { return _sc; } }
		public WrapPanel property_parent { get { return _parent; } }

		/// <summary>
		/// Holds its own copy of the index and reports changes with itself as the changed object.
		/// </summary>
		public class DisplayProperties
		{
			public DisplayProperties(WrapPanelItemCtx ctx)
			{
				_ctx = ctx;
			}

			private WrapPanelItemCtx _ctx;

			private int _idx;
			public int Index
			{
				get { return _idx; }
				set
				{
					if (_idx != value)
					{
						_idx = value;
						_ctx.BrooContext.NotifyChanged(this);
					}
				}
			}

			public int property_index { get { return _idx; } }
		}

		private int _idx;
		public int property_index { get { return _idx; } }
		public int Index
		{
			get { return _idx; }
			set {
				// Setting the same index raises no notification.
				if (_idx != value)
				{
					_idx = value;
					_sc.NotifyChanged(this);
				}
			}
		}
		public DisplayProperties property_display { get { return Display; } }
		public DisplayProperties Display { get; private set; }

		private object _data;
		public object property_data { get { return _data; } }
		public object Data
		{
			get { return _data;}
			set {
				// Reassigning the same reference or an equal primitive raises no notification.
				if (!ZendazoDataObject.ReferenceOrPrimitiveEquals(_data, value))
				{
					_data = value;
					_sc.NotifyChanged(this);
				}
			}
		}

		public void method_selection_clicked(Selection selection, [Named("type", DefaultValue = null)] string type = null)
		{
			// With Shift held, the click extends from the panel's last clicked object to this
			// item.
			if (_parent.Engine.IsShiftPressed)
			{
				_parent.SelectionClickRange(selection, _data, type);
			}
			else
			{
				_parent.SelectionClick(selection, _data, type);
			}
		}
	}

	[ZendazoObject(ScopeVariables = new [] { "ctx" }, ScopingBehavior = ScopingBehavior.Scoped)]
	public class WrapPanelItemTemplateInstance
	{
		public Widget Widget;
		public IScope Scope;
		public WrapPanelItemCtx ctx;
		public object Margin;
		public object Size;

		[ZendazoConstructor]
		public WrapPanelItemTemplateInstance(IScope scope)
		{
			Scope = scope;
		}

		// The single child's margin and size child properties are kept for
		// WrapPanelChildProps.Consume.
		[ZendazoChildObjectAttribute(Count = ChildCount.One)]
		public void AddChild(Widget c,
			[BrooChildProperty("margin", Type = typeof(Padding))] object margin,
			[BrooChildProperty("size", Type = typeof(NullSize))] object size
			)
		{
			c.EnsureSelfNode();
			Widget = c;
			Margin = margin;
			Size = size;
		}
	}

	public class WrapPanelChildProps : IWidgetChildPropertiesLifetime
	{
		public LayoutSizeZendazoProperty SizeProp;
		public PaddingZendazoProperty MarginProp;

		public WrapPanelChildProps()
		{
			SizeProp = new LayoutSizeZendazoProperty(LayoutSize.Auto, LayoutSize.Auto);
		}

		public bool IfDirtyDoClean()
		{
			bool dirty = SizeProp.IfDirtyDoClean();
			// MarginProp is cleaned even when SizeProp was already dirty.
			dirty = MarginProp.IfDirtyDoClean() || dirty;
			return dirty;
		}

		public void Dispose()
		{
			SizeProp.Dispose();
			MarginProp.Dispose();
		}

		/// <summary>
		/// Skipped when margin is the default Padding and size is the default NullSize, which
		/// leaves the widget's existing ChildProperties in place. Otherwise any lifetime-aware
		/// properties it had are disposed before being replaced.
		/// </summary>
		public static void Consume(WrapPanel parent, Widget c, object margin, object size)
		{
			if (!(margin is Padding && ((Padding)margin) == default(Padding) &&
				size is NullSize && ((NullSize)size) == default(NullSize)))
			{
				var props = new WrapPanelChildProps();
				props.SizeProp.Set(parent, size);
				props.MarginProp.Set(parent, margin);

				(c.ChildProperties as IWidgetChildPropertiesLifetime)?.Dispose();
				c.ChildProperties = props;
			}
		}
	}
}
