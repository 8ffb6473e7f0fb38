/*
 * Per-cell script context for a grid, holding the cell's index and data and notifying the
 * BrooContext only when either value actually changes. A selection click is forwarded to the
 * parent grid with this cell's data. The grid receives a range click when the engine reports Shift
 * held, and a single click otherwise.
 */
using Zendazo;
using System;

namespace QuameRio;

public class GridCellItemCtx : Zendazo.ScriptObject
{
    GridWidget _parent;
    int _idx;
    object _data;

    public GridCellItemCtx(BrooContext sc, int index, GridWidget parent)
    {
        _parent = parent;
        _sc = sc;
        _idx = index;
    }

    public GridWidget property_parent { get { return _parent; } }

    public int property_index { get { return _idx; } }

    public int Index
    {
        get { return _idx; }
        set
        {
            // An unchanged index returns early, so no change notification is sent.
            if (_idx == value)
            {
                return;
            }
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
            if (ZendazoDataObject.ReferenceOrPrimitiveEquals(_data, value) == true)
            {
                return;
            }
            _data = value;
            _sc.NotifyChanged(this);
        }
    }

    BrooContext _sc;

    /// <summary>
    /// The optional type is passed to the grid unchanged, defaulting to null.
    /// </summary>
    public void method_selection_clicked(Selection selection, [Named("type", DefaultValue = null )] string? type = null)
    {
        if (_parent.Engine.IsShiftPressed)
        {
            _parent.SelectionClickRange(selection, _data, type);
            return;
        }
        _parent.SelectionClick(selection, _data, type);
    }
}
