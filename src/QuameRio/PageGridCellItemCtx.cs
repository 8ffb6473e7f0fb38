/*
 * Serves as the per-cell context for a page grid, holding the cell's index, its data and its
 * parent grid. It notifies BrooContext whenever the index or data actually changes. Selection
 * clicks are forwarded to the parent grid, which does range selection while shift is pressed.
 */
using Zendazo;
namespace QuameRio
{
    public class PageGridCellItemCtx : ScriptObject
    {
        BrooContext     _sc;
        PageGridWidget  _parent;
        int             _idx;
        object          _data;

        public PageGridCellItemCtx(BrooContext sc, int index, PageGridWidget parent)
        {
            _parent = parent;
            _sc = sc;
            _idx = index;
        }

        public PageGridWidget property_parent { get { return _parent; } }
        public int property_index { get { return _idx; } }

        /// <summary>
        /// The setter notifies only when the index changes. property_index gives scripts read-only
        /// access.
        /// </summary>
        public int Index
        {
            get { return _idx; }
            set
            {
                if (_idx == value)
                    return;
                _idx = value;
                _sc.NotifyChanged(this);
            }
        }

        public object property_data { get { return _data; } }

        public object Data
        {
            get { return _data; }
            set
            {
                // When ReferenceOrPrimitiveEquals finds the old and new data equal, nothing is
                // stored and no notification is sent.
                if (ZendazoDataObject.ReferenceOrPrimitiveEquals(_data, value))
                    return;
                _data = value;
                _sc.NotifyChanged(this);
            }
        }

        /// <summary>
        /// Passes this cell's current data and the optional type to the parent. Holding shift
        /// selects a range instead of a single click selection.
        /// </summary>
        public void method_selection_clicked(Selection selection, [Named("type", DefaultValue = null)]string type = null)
        {
            if (_parent.Engine.IsShiftPressed)
            {
                _parent.SelectionClickRange(selection, _data, type);
                return;
            }
            _parent.SelectionClick(selection, _data, type);
        }
    }
}
