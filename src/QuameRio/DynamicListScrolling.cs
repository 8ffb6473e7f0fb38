/*
 * Per-cell script context and internal scroll accessors. CellContext exposes a cell's data index,
 * its item's value and the parent list. A selection click becomes a range click when Shift is held
 * and a single toggle otherwise.
 */
using System;
using System.Linq;
using Zendazo;
using Zendazo.Runtime;

namespace QuameRio
{
    public partial class DynamicList
    {
        public class CellContext : ScriptObject
        {
            DynamicList _parent;
            Cell _cell;
            public CellContext(DynamicList parent, Cell cell)
            {
                _parent = parent;
                _cell = cell;
            }
            public BrooContext BrooContext
            {
                get
                {
                    return _parent._loadcontext.BrooContext;
                }
            }
            public DynamicList property_parent
            {
                get
                {
                    return _parent;
                }
            }
            public int property_index
            {
                get
                {
                    return _cell.CellIndex;
                }
            }
            /// <summary>
            /// Null without an item; otherwise the value comes from GetData, which throws for items
            /// that are neither maps nor TypedValues.
            /// </summary>
            public object property_data
            {
                get
                {
                    if (Item == null)
                    {
                        return null;
                    }
                    return GetData(Item);
                }
            }
            public object Item { get; set; }
            /// <summary>
            /// Shift extends the selection from its last object; otherwise one object is toggled.
            /// The transform applies in both paths.
            /// </summary>
            public void method_selection_clicked_transform(Selection selection, [Named("transform_fn", DefaultValue=null)] Func<object,object> transform_fn = null , [Named("type", DefaultValue = null)] string type = null)
            {
                if (_parent.Engine.IsShiftPressed)
                {
                    _parent.SelectionClickRangeTransform(selection, property_data, type, transform_fn);
                }
                else
                {
                    _parent.SelectionClickTransform(selection, property_data, type, transform_fn);
                }
            }
            public void method_selection_clicked(Selection selection, [Named("type", DefaultValue = null)] string type = null)
            {
                if (_parent.Engine.IsShiftPressed)
                {
                    _parent.SelectionClickRange(selection, property_data, type);
                }
                else
                {
                    _parent.SelectionClick(selection, property_data, type);
                }
            }
        }

        internal FlickableBase ApiFlickable => _flickable;

        /// <summary>
        /// Scrollable range from the last measure or layout, never negative: content 300 in a
        /// viewport of 800 gives 0.
        /// </summary>
        internal float ApiMaxScrollOffset =>
            Math.Max(0f, _lastcontentsheight - _lastscreenheight);
    }
}
