/*
 * Holds the state of one menu item whose text, icon, data, visibility, sensitivity, marked and
 * checked values come in through bindable property objects. The write-only __*prop setters hand
 * each value to its property object. Dirty puts the item on the engine's dirty list once. When the
 * engine calls Update, each dirty property's value is copied into a cached field and BrooContext
 * is notified. The property_* getters read only those cached fields, so a new value is not visible
 * until Update has run. Dispose releases every property object.
 */
using System;
using Zendazo;

namespace QuameRio
{
    public class MenuItemBase : IZendazoPropertyHost, IUpdatable, IDisposable
	{
		/// <summary>
		/// _dirty stops the item from being added to the engine's dirty list more than once between
		/// updates. _disposed makes Dispose run only once and makes Update do nothing afterwards.
		/// </summary>
		private bool          _disposed,
                              _marked,
                              _checked,
                              _dirty,
                              _visible = true,
                              _sensitive = true;
        private string        _itemtype;
        private string        _icon;
        private StringZendazoProperty _iconprop;
        private ImageSpec     _dynamicimageicon;
        private ValueObjectZendazoProperty<ImageSpec> _dynamicimageiconprop;
        private string        _text;
        private StringZendazoProperty _textprop;
        private object        _childdata;
        private ReferenceObjectZendazoProperty<object> _childdataprop;
        private BoolZendazoProperty _visibilityprop = new BoolZendazoProperty(true);
        private BoolZendazoProperty _sensitivityprop = new BoolZendazoProperty(true);
        private BoolZendazoProperty _markedprop = new BoolZendazoProperty(true);
        private BoolZendazoProperty _checkedprop = new BoolZendazoProperty(false);

		public MenuItemBase(LoadContext loadcontext, string itemtype)
		{
			LoadContext = loadcontext;
            _itemtype = itemtype;
        }
		/// <summary>
		/// Adds the item to the engine only when it moves from clean to dirty. Calling Dirty three
		/// times before the next Update still adds it once.
		/// </summary>
		public void	Dirty()
		{
			if( ! _dirty ){
				_dirty = true;
				LoadContext.Engine.AddDirtyObject(this);
			}
		}
		/// <summary>
		/// Returns true at most once for each dirty period and clears the flag. After that, a new
		/// Dirty call adds the item to the engine again.
		/// </summary>
		public bool IfDirtyDoClean()
		{
			if(_dirty){
				_dirty = false;
				return true;
			}
			return false;
		}

        public LoadContext LoadContext { get; private set; }

        [ZendazoProperty("name", IsNameProperty = true)]
        public string Name { get; set; } = null;

        [ZendazoProperty("automationid")]
        public string AutomationId { get; set; } = null;

        public string property_automationid { get { return AutomationId; } }

        [ZendazoProperty("analyticsid")]
        public string AnalyticsId { get; set; } = null;

        public string property_analyticsid { get { return AnalyticsId; } }

        [ZendazoProperty("allcaps")]
        public bool AllCaps { get; set; } = false;

        public bool property_allcaps { get { return AllCaps; } }
        public string property_item_type { get { return _itemtype; } }

        /// <summary>
        /// Reading property_icon right after this setter still returns the old _icon. The cached
        /// field only changes in Update.
        /// </summary>
        [ZendazoProperty("icon", Type = typeof(string))]
        public object __iconprop { set {_iconprop.Set(this, value); } }
        public string property_icon { get { return _icon; } }

        [ZendazoProperty("dynamicimageicon", Type = typeof(ImageSpec))]
        public object __dynamicimageiconprop { set { _dynamicimageiconprop.Set(this, value); } }
        public object property_dynamicimageicon { get { return _dynamicimageicon; } }

        [ZendazoProperty("text", Type = typeof(string))]
        public object __textprop { set { _textprop.Set(this, value); } }
        public string property_text { get { return _text; } }

        [ZendazoProperty("data", Type = typeof(object))]
        public object __childdataprop { set { _childdataprop.Set(this, value); } }
        public object property_data { get { return _childdata; } }

        [ZendazoProperty("visibility", Type = typeof(bool))]
        public object   __visibility_prop { set { _visibilityprop.Set(this, value); } }
        public bool     property_visible  { get { return _visible; } }

        [ZendazoProperty("sensitivity", Type = typeof(bool))]
        public object   __sensitivity_prop   { set { _sensitivityprop.Set(this, value); } }
        public bool     property_sensitive   { get { return _sensitive; } }

        [ZendazoProperty("marked", Type = typeof(bool))]
        public object __marked_prop { set { _markedprop.Set(this, value); } }
        public bool property_marked { get { return _marked; } }

        [ZendazoProperty("checked", Type = typeof(bool))]
        public object __checked_prop { set { _checkedprop.Set(this, value); } }
        public bool property_checked { get { return _checked; } }
        /// <summary>
        /// Returns IsSet of the checked property, not its value. An item that was given
        /// checked=false therefore still counts as a checked item, while one that never had
        /// "checked" assigned does not.
        /// </summary>
        public bool property_is_checked_item { get { return _checkedprop.IsSet; } }
        public bool HasIcon()
        {
            return _iconprop.IsSet;
        }
        public bool HasDynamicImageIcon()
        {
            return _dynamicimageiconprop.IsSet;
        }
        public bool HasMarked()
        {
            return _markedprop.IsSet;
        }

        [ZendazoProperty("click", IsClickAction = true)]
        public IAction Click { get; set; } = null;

        [ZendazoProperty("analytics")]
        public string AnalyticsPackage { get; set; } = null;

        [ZendazoProperty("analytics-intent")]
        public string AnalyticsIntent { get; set; } = null;

        [ZendazoProperty("analyticsid-key")]
        public string AnalyticsIdKey { get; set; }

        /// <summary>
        /// Safe to call more than once, because the _disposed guard skips the second call. Once
        /// disposed, Update returns false.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            _iconprop.Dispose();
            _dynamicimageiconprop.Dispose();
            _textprop.Dispose();
            _childdataprop.Dispose();
            _visibilityprop.Dispose();
            _sensitivityprop.Dispose();
            _markedprop.Dispose();
            _checkedprop.Dispose();
        }

        /// <summary>
        /// Does nothing when no Click action is bound. Each call builds a fresh scope and sets
        /// "args" with this item as the event source before running it.
        /// </summary>
        public void method_fire_click()
        {
            if (Click != null)
            {
                var scope = Click.CreateScope();
                scope.Set("args", new uieventargs(null, this));
                scope.Run();
            }
        }

        /// <summary>
        /// Returns true only if the item itself was dirty. Each property is checked and cleaned in
        /// a fixed order, and NotifyChanged is sent once for each changed property. If text and
        /// icon both changed, BrooContext is notified twice in one pass.
        /// </summary>
        public bool Update()
        {
            if( _disposed )
                return false;
            // The item's own flag is checked first. When it is clear, no property flags are
            // inspected and the cached values stay as they are.
            if(IfDirtyDoClean()){
                if(_textprop.IfDirtyDoClean()){
                    _text = _textprop.Value;
                    LoadContext.BrooContext.NotifyChanged(this);
                }
                if(_iconprop.IfDirtyDoClean()){
                    _icon = _iconprop.Value;
                    LoadContext.BrooContext.NotifyChanged(this);
                }
                if(_dynamicimageiconprop.IfDirtyDoClean()){
                    _dynamicimageicon = _dynamicimageiconprop.Value;
                    LoadContext.BrooContext.NotifyChanged(this);
                }
                if (_markedprop.IfDirtyDoClean())
                {
                    _marked = _markedprop.Value;
                    LoadContext.BrooContext.NotifyChanged(this);
                }
                if (_checkedprop.IfDirtyDoClean())
                {
                    _checked = _checkedprop.Value;
                    LoadContext.BrooContext.NotifyChanged(this);
                }
                if (_childdataprop.IfDirtyDoClean())
                {
                    _childdata = _childdataprop.Value;
                    LoadContext.BrooContext.NotifyChanged(this);
                }
                if (_visibilityprop.IfDirtyDoClean())
                {
                    _visible = _visibilityprop.Value;
                    LoadContext.BrooContext.NotifyChanged(this);
                }
                if (_sensitivityprop.IfDirtyDoClean())
                {
                    _sensitive = _sensitivityprop.Value;
                    LoadContext.BrooContext.NotifyChanged(this);
                }
                return true;
            }
            return false;
        }
    } // class
}
