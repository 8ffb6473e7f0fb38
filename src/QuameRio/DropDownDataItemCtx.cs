/*
 * Per-item script context for generated drop-down items, exposing the parent drop-down and the
 * item's data. Assigning Data notifies the BrooContext only when ReferenceOrPrimitiveEquals says
 * the value differs, so a rebuild that reassigns the same entry sends no notification.
 */
using Zendazo;
namespace QuameRio;

public class DropDownDataItemCtx : Zendazo.ScriptObject
{
    DropDown _parent;
    object? _data;

    public DropDownDataItemCtx(BrooContext sc, DropDown parent)
    {
        _parent = parent;
        _sc = sc;
    }

    BrooContext _sc;
    public BrooContext BrooContext { get { return _sc; } }

    public DropDown property_parent { get { return _parent; } }

    public object? property_data { get { return _data; } }
    public object? Data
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
}
