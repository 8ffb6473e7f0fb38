/*
 * Holds the per-item state behind a stack panel's item template. StackPanelItemCtx carries an
 * item's index, data and owning panel, and reports each real change to index or data through the
 * BrooContext it was given. StackPanelItemTemplateInstance is the scoped object a template
 * produces: it exposes a ctx scope variable and captures its one child widget with that child's
 * margin, gravity and size.
 */
using System;
using Zendazo;

namespace QuameRio
{
	public class StackPanelItemCtx : ScriptObject
	{
		public StackPanelItemCtx(BrooContext sc, int index, StackPanelBase parent)
		{
			this._parent = parent;
			this._sc = sc;
			this._idx = index;
		}
		public BrooContext BrooContext
		{
			get {
				return _sc;
			}
		}
		public StackPanelBase property_parent
		{
			get {
				return _parent;
			}
		}
		public int property_index
		{
			get {
				return _idx;
			}
		}

		public int Index
		{
			get {
				return _idx;
			}
			// Assigning the current index does nothing; any other value is stored before
			// NotifyChanged, so listeners read the new index.
			set {
				if (_idx == value) {
					return;
				}
				this._idx = value;
				this._sc.NotifyChanged(this);
			}
		}

		public object property_data
		{
			get {
				return _data;
			}
		}



		public object Data
		{
			get {
				return _data;
			}
			set {
				// Equal references or equal primitive values are skipped, so re-assigning the same
				// data sends no change notice.
				if (ZendazoDataObject.ReferenceOrPrimitiveEquals(_data, value)) {
					return;
				}
				_data = value;
				this._sc.NotifyChanged(this);
			}
		}


		private StackPanelBase _parent;
		private BrooContext _sc;
		private int _idx;
		private object _data;
	}


	[ZendazoObject(ScopingBehavior=ScopingBehavior.Scoped, ScopeVariables=new[] {"ctx"})]
	public class StackPanelItemTemplateInstance
	{
		public Widget Widget;
		public IScope Scope;
		public StackPanelItemCtx ctx;
		public object Margin;
		public object Gravity;
		public object Size;

		[ZendazoConstructor]
		public StackPanelItemTemplateInstance(IScope scope)
		{
			this.Scope = scope;
		}

		[ZendazoChildObject(Count=ChildCount.One)]
		public void AddChild(Widget c, 
			[BrooChildProperty("margin", Type=typeof(Padding))] object margin,
			[BrooChildProperty("gravity", Type=typeof(string))] object gravity,
			[BrooChildProperty("size", Type=typeof(NullSize))] object size)
		{
			// EnsureSelfNode runs before the widget is stored; margin, gravity and size are kept
			// as the raw objects passed in.
			c.EnsureSelfNode();
			Widget = c;
			Margin = margin;
			Gravity = gravity;
			Size = size;
		}
	}

}
