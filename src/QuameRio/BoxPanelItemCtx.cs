using Zendazo;
using System;

namespace QuameRio {
	/// <summary>
	/// Represents the item context in a BoxPanel template's ForEach expression.
	/// </summary>
	/// <h1 name="index">Index</h1>
	/// This property represents the index of the item in the collection.
	/// 
	/// <h1 name="Display.index">Display.Index</h1>
	/// This property represents the current index of this item on display.
	public class BoxPanelItemCtx : ScriptObject {

        private BrooContext _sc;
        private BoxPanel _parent;

        /// <summary>
        /// The display index starts at zero until the panel assigns it; the collection index comes
        /// from the constructor.
        /// </summary>
        public BoxPanelItemCtx(BrooContext sc, int index, BoxPanel parent) {
            _parent = parent;
            _sc = sc;
            this._idx = index;
            Display = new DisplayProperties(this);
        }

        public BrooContext ZendazoContext {
            get {
                return _sc;
            }
        }
        
        /// <summary>
        /// The property_ members are the read-only names exposed to script; the plain members below
        /// are the settable ones used from code.
        /// </summary>
        public BoxPanel property_parent {
            get {
                return _parent;
            }
        }

        int _idx;
        public int property_index {
            get {
                return _idx;
            }
        }
        
        public int Index {
            get {
                return _idx;
            }
            set {
                // Setting the same index is a no-op, so templates are notified only on a real
                // change.
                if(_idx == value) {
                    return;
                }
                _idx = value;
                _sc.NotifyChanged(this);
            }
        }

        public DisplayProperties property_display {
            get {
                return Display;
            }
        }

        public DisplayProperties Display { get; private set; }

        public class DisplayProperties {

            private BoxPanelItemCtx _ctx;
            public DisplayProperties(BoxPanelItemCtx ctx) {
                _ctx = ctx;
            }

            int _idx;
            public int property_index {
                get {
                    return _idx;
                }
            }

            public int Index {
                get {
                    return _idx;
                }
                // The display index is separate from the collection index and raises its change
                // notification on this DisplayProperties object, not on the item context.
                set {
                    if(_idx == value) {
                        return;
                    }
                    _idx = value;
                    _ctx.ZendazoContext.NotifyChanged(this);
                }
            }
        }

        object _data;
        public object property_data {
            get {
                return _data;
            }
        }

        public object Data {
            get {
                return _data;
            }
            set {
                // Data changes are compared with ZendazoDataObject.ReferenceOrPrimitiveEquals, so
                // an equal boxed primitive or the same reference raises no change notification.
                if(ZendazoDataObject.ReferenceOrPrimitiveEquals(_data, value)) {
                    return;
                }
                _data = value;
                _sc.NotifyChanged(this);
            }
        }

        /// <summary>
        /// Point this item to the Selection.
        /// </summary>
        /// <param name="selection">The selection object that will hold a single selection.</param>
        /// <param name="type">An option type identifier for the selected object.</param>
        public void method_selection_clicked(Selection selection, [Named("type", DefaultValue=null)] string type = null) {
            // With shift held the click extends a range from the earlier selection to this item's
            // data; otherwise it replaces the selection with this item alone.
            if(_parent.Engine.IsShiftPressed) {
                _parent.SelectionClickRange(selection, _data,type);
            } else {
                _parent.SelectionClick(selection, _data, type);
            }
        }
    }
}
