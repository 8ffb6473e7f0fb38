/*
 * Describes one notebook page: a title, a data object, visibility, an automation id and one child
 * widget. Values set through the __*prop setters go to property objects. Update copies dirty
 * values into cached fields and notifies BrooContext, following the same dirty pattern as menu
 * items, where Dirty adds the page to the engine's list once. NoteBook reads IsDefault and
 * property_data to choose the selected page. Dispose releases the property objects and the child
 * widget.
 */
using System;
using Zendazo;

namespace QuameRio
{
    [ZendazoObject]
    public class NoteBookPage : IZendazoPropertyHost, IUpdatable, IDisposable
    {
        private StringZendazoProperty _titleprop;
        private ReferenceObjectZendazoProperty<object> _dataprop;
        private StringZendazoProperty _automationidprop;
        private bool _dirty;
        private bool _disposed;
        private string _title;
        private object _data;
        private string _automationid;

        /// <summary>
        /// Holds only the last widget added by AddPageChild. It is disposed together with the page.
        /// </summary>
        private Widget _child = null;
        private bool _visible = true;
        private BoolZendazoProperty _visibilityprop = new BoolZendazoProperty(true);

        [ZendazoConstructor]
        public NoteBookPage(LoadContext loadcontext)
        {
            LoadContext = loadcontext;
        }
        /// <summary>
        /// Adds the page to the engine's dirty list only on the clean-to-dirty change.
        /// </summary>
        public void Dirty()
        {
            if (_dirty)
                return;
            _dirty = true;
            LoadContext.Engine.AddDirtyObject(this);
        }
        public bool IfDirtyDoClean()
        {
            if (_dirty)
            {
                _dirty = false;
                return true;
            }
            return false;
        }

        public LoadContext LoadContext { get; private set; }

        [ZendazoProperty("name", IsNameProperty = true)]
        public string Name { get; set; }

        [ZendazoProperty("allcaps")]
        public bool AllCaps { get; set; } = false;

        public bool property_allcaps { get { return AllCaps; } }

        /// <summary>
        /// NoteBook.AddChild reads this when the page is added, to decide the default selection.
        /// </summary>
        [ZendazoProperty("default")]
        public bool IsDefault { get; set; } = false;

        [ZendazoProperty("title", Type = typeof(string), Required=true)]
        public object __titleprop { set { 
                _titleprop.Set(this, value);
            } }
        public string property_title { get { return _title; } }

        [ZendazoProperty("data", Type = typeof(object))]
        public object __dataprop { set { _dataprop.Set(this, value); _data = _dataprop.Value; } }
        public object property_data { get { return _data; } }

        [ZendazoProperty("visibility", Type = typeof(bool))]
        public object __visibility_prop { set { _visibilityprop.Set(this, value); } }
        public bool property_visible { get { return _visible; } }

        [ZendazoProperty("automationid", Type = typeof(string))]
        public object __automationid_prop { set { _automationidprop.Set(this, value); } }
        public string property_automationid { get { return _automationid; } }

        /// <summary>
        /// Idempotent through _disposed. The child widget, if any, is disposed with the page.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            _titleprop.Dispose();
            _dataprop.Dispose();
            _visibilityprop.Dispose();
            _automationidprop.Dispose();
            _child?.Dispose();
        }

        /// <summary>
        /// Returns false once disposed, and false when the page was not dirty. Otherwise it copies
        /// each dirty property into its cached field, sends one notification per change and returns
        /// true.
        /// </summary>
        public bool Update()
        {
            if (_disposed)
                return false;
            if (IfDirtyDoClean())
            {
                if (_titleprop.IfDirtyDoClean()){
                    _title = _titleprop.Value;
                    LoadContext.BrooContext.NotifyChanged(this);
                }
                if (_dataprop.IfDirtyDoClean()){
                    _data = _dataprop.Value;
                    LoadContext.BrooContext.NotifyChanged(this);
                }
                if (_visibilityprop.IfDirtyDoClean()){
                    _visible = _visibilityprop.Value;
                    LoadContext.BrooContext.NotifyChanged(this);
                }
                if (_automationidprop.IfDirtyDoClean()){
                    _automationid = _automationidprop.Value;
                    LoadContext.BrooContext.NotifyChanged(this);
                }
                return true;
            }
            return false;
        }

        public Widget property_widget
        {
            get
            {
                return _child;
            }
        }

        /// <summary>
        /// Each call replaces _child, so with several children only the last one remains the page
        /// widget. The change is notified at once instead of waiting for Update.
        /// </summary>
        [ZendazoChildObject(Count = ChildCount.OneOrMore)]
            public void AddPageChild(Widget child)
            {
                _child = child;
                LoadContext.BrooContext.NotifyChanged(this);
            }
    } // class
}
