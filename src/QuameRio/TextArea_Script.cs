/*
 * Defines the scripted menu popup and its item types. Menu keeps one ordered item list, and a
 * dataitem template is instantiated once per entry of the bound data source. Each generated
 * instance gets a MenuDataItemCtx, exposed in its scope as ctx. _Update rebinds the data source
 * when the data property changes, rebuilds the generated items after a change, then updates every
 * item. After each change to the list, CheckPropsHas recomputes whether any item has an icon, a
 * dynamic image icon or a mark.
 */
using System;
using System.Linq;
using Caltevia;
using System;
using Zendazo;

namespace QuameRio
{
	// Holds the widget of a menu's _uitemplate and the scope in which the
	// menu is set as _menuctx.
	[ZendazoObject(ScopeVariables=new string[]{"_menuctx"}, ScopingBehavior=ScopingBehavior.Scoped)]
	public class MenuUiTemplate
	{
		// Set by the template's single child widget.
		public Widget Widget;
		public IScope Scope;

		[ZendazoConstructor]
		public MenuUiTemplate (IScope scope)
		{
			Scope = scope;
		}

		[ZendazoChildObject(Count=ChildCount.One)]
		public void AddChild (Widget c)
		{
			this.Widget = c;
		}
	}

	[ZendazoObject("_menu")]
	public class Menu : PopupWidget
	{
		private ListDataSource<MenuItemBase> _items = new ListDataSource<MenuItemBase>();
		public ListDataSource<MenuItemBase> property_items {
			get {
				return _items;
			}
		}

		[ZendazoConstructor]
		public Menu (Engine engine, LoadContext loadcontext, IScope scope) : base(engine, loadcontext, "_menu")
		{
		}

		[ZendazoChildObject("_uitemplate", Count=ChildCount.One)]
		public void AddUITemplate (Template<MenuUiTemplate> template)
		{
			// Instantiates the template, adds its widget as a child of the popup, and sets this
			// menu as _menuctx in the template's scope.
			MenuUiTemplate instance = template.Instantiate ();
			AddChild (instance.Widget);
			instance.Scope.Set ("_menuctx", this);
		}

		/// <summary>
		/// Number of declared items and separators; each new one is inserted at this index, keeping
		/// them in declaration order.
		/// </summary>
		private int _explicitchildcount = 0;

		private IDataSource _childdata;
		private ReferenceObjectZendazoProperty<IDataSource> _childdataprop;
		[ZendazoProperty("data")]
		public object __childdataprop {
			set {
				_childdataprop.Set (this, value);
			}
		}
		private Template<MenuDataItem> _childdataitem;
		/// <summary>
		/// Index in _items where generated items go; -1 when no dataitem template is declared.
		/// </summary>
		private int _childdataindex = -1;
		/// <summary>
		/// Count of generated items currently in _items.
		/// </summary>
		private int _prevchilddatalength = 0;

		private bool _needsdatasync;
		/// <summary>
		/// A change in the source only marks the menu dirty; the items are rebuilt in the next
		/// _Update.
		/// </summary>
		private void evc_childdatachanged (IDataSource d)
		{
			_needsdatasync = true;
			this.Dirty ();
		}

		protected override void _Dispose ()
		{
			base._Dispose ();
			Widget.ReleaseData (ref _childdata, evc_childdatachanged);
			_childdataprop.Dispose ();
			foreach ( var i in _items )
				i.Dispose ();
			_items.Clear ();
		}


		[ZendazoChildObject("dataitem", Count=ChildCount.ZeroOrOne)]
		public void AddChildDataItem (Template<MenuDataItem> c)
		{
			// Records the list position at the moment the template is declared as the insertion
			// point for generated items.
			_childdataindex = _items.Count;
			_childdataitem = c;
		}

		public void AddChildDataItemInstance (MenuDataItem c)
		{
			c.ctx = new MenuDataItemCtx(_loadcontext.BrooContext,this);
			_items.Add (c);
			CheckPropsHas ();
			_NotifyChanged ();
		}

		public void AddChildDataItemInstance (MenuDataItem c, int index)
		{
			c.ctx = new MenuDataItemCtx(_loadcontext.BrooContext,this);
			_items.Insert (index, c);
			CheckPropsHas ();
			_NotifyChanged ();
		}

		public void ReplaceChildDataItemInstance (MenuDataItem c, int index)
		{
			c.ctx = new MenuDataItemCtx(_loadcontext.BrooContext,this);;
			// Disposes the instance being replaced; the index must already exist in the list.
			_items [index].Dispose ();
			_items [index] = c;
			CheckPropsHas ();
			_NotifyChanged ();
		}

		[ZendazoChildObject("item", Count=ChildCount.ZeroOrMore)]
		public void AddChildMenuItem (MenuItem c)
		{
			_items.Insert (_explicitchildcount++, c);
			CheckPropsHas ();
			_NotifyChanged ();
		}

		[ZendazoChildObject("separator", Count=ChildCount.ZeroOrMore)]
		public void AddChildSeparator (SeparatorMenuItem c)
		{
			_items.Insert (_explicitchildcount++, c);
			CheckPropsHas ();
			_NotifyChanged ();
		}

		protected override void _Update ()
		{
			base._Update ();

			// Moves the change handler from the old source to the new one and forces a resync.
			if ( _childdataprop.IfDirtyDoClean () ) {
				if ( _childdata != null )
					_childdata.Changed -= evc_childdatachanged;
				if (_childdataprop.Value is null)
					_childdata = null;
				else {
					_childdata = _childdataprop.Value;
					if ( _childdata != null )
						_childdata.Changed += evc_childdatachanged;
				}
				_needsdatasync = true;
			}

			int i = 0;

			if (_needsdatasync) {
				_needsdatasync = false;
				i = 0;
				if (_childdata != null) {
					// With the same count as before, existing instances are replaced in place;
					// otherwise the old ones are removed and new ones inserted. Zero before and
					// zero now counts as the same, so an empty source adds nothing.
					bool haveprevdata = _prevchilddatalength == _childdata.Count;
					if (!haveprevdata) {
						while (_prevchilddatalength-- > 0) {
							_items [_childdataindex].Dispose ();
							_items.RemoveAt (_childdataindex);
						}
					}
					_prevchilddatalength = _childdata.Count;

					// Each new instance is inserted at the same index, so later entries push
					// earlier ones down and the data appears in reverse. The replace path keeps
					// that order. Example: with index 2 and three entries, entry 0 ends at 4,
					// entry 1 at 3 and entry 2 at 2.
					for (; i < _childdata.Count; i++) {
						var item = _childdataitem.Instantiate ();
						if (_childdataindex != -1) {
							if (haveprevdata)
								ReplaceChildDataItemInstance (item,_childdataindex+_childdata.Count-1-i);
							else
								AddChildDataItemInstance (item,_childdataindex);
						}
						else {
							if (haveprevdata)
								ReplaceChildDataItemInstance (item,_items.Count-1-i);
							else
								AddChildDataItemInstance (item);
						}
						// Set after the instance is placed; the setter notifies only when the
						// value differs.
						item.ctx.Data = _childdata [i];
					}
				}
				else if (_prevchilddatalength > 0) {
					// When the source is removed, all generated items are disposed and removed
					// from the list.
					while (_prevchilddatalength-- > 0) {
						_items [_childdataindex].Dispose ();
						_items.RemoveAt (_childdataindex);
					}
					_prevchilddatalength = 0;
					CheckPropsHas ();
					_NotifyChanged ();
				}
			}

			i = 0;
			// Every item, declared or generated, is updated on each pass.
			while ( i < _items.Count )
				_items[i++].Update ();
		}

		private bool _hasicon = false;
		public bool property_has_icon {
			get {
				return _hasicon;
			}
		}

		private bool _hasdynamicimageicon = false;
		public bool property_has_dynamicimageicon {
			get {
				return _hasdynamicimageicon;
			}
		}

		private bool _hasmarked = false;
		public bool property_has_marked {
			get {
				return _hasmarked;
			}
		}

		/// <summary>
		/// Recomputes each flag over all items; called after every insertion or replacement.
		/// </summary>
		public void CheckPropsHas ()
		{
			_hasicon = _items.Any (x => x.HasIcon ());
			_hasdynamicimageicon = _items.Any (x => x.HasDynamicImageIcon ());
			_hasmarked = _items.Any (x => x.HasMarked ());
		}
	}

	public class MenuDataItemCtx : ScriptObject
	{
		public BrooContext ZendazoContext
		{
			get {return _sc;}
		}

		Menu _parent;
		public Menu property_parent {
			get {
				return _parent;
			}
		}

		object _data;
		public object property_data {
			get {
				return _data;
			}
		}

		public object Data
		{
			get { return _data; }
			set {
				// A value equal by reference or as a primitive is ignored, so no change
				// notification is raised.
				if (ZendazoDataObject.ReferenceOrPrimitiveEquals(_data,value))
					return;
				_data = value;
				_sc.NotifyChanged(this);
			}
		}

		BrooContext _sc;
		public MenuDataItemCtx (BrooContext sc, Menu parent)
		{
			_parent = parent;
			_sc = sc;
		}
	}

	[ZendazoObject(ScopeVariables=new string[]{"ctx"}, ScopingBehavior=ScopingBehavior.Scoped)]
	public class MenuDataItem : MenuItemBase
	{
		public IScope Scope;

		private MenuDataItemCtx _ctx;
		// Setting the context also publishes it as ctx in the item's scope, which the constructor
		// has set.
		public MenuDataItemCtx ctx {
			get {
				return _ctx;
			}
			set {
				_ctx = value;
				Scope.Set("ctx",_ctx);
			}
		}

		[ZendazoConstructor]
		public MenuDataItem (LoadContext loadcontext, IScope scope) : base(loadcontext, "dataitem")
		{
			this.Scope = scope;
		}
	}

	[ZendazoObject]
	public class MenuItem : MenuItemBase
	{
		[ZendazoConstructor]
		public MenuItem (LoadContext loadcontext) : base(loadcontext, "item")
		{
		}
	}

	[ZendazoObject]
	public class SeparatorMenuItem : MenuItemBase
	{
		[ZendazoConstructor]
		public SeparatorMenuItem (LoadContext loadcontext) : base(loadcontext, "separator")
		{
		}
	}
}
