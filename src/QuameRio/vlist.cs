/*
 * Holds the per-row record and the row ctx for VListWidget, rebound by index and data and routing
 * selection clicks to the list.
 */
using Zendazo;

namespace QuameRio;
public class VListChildProperties
{
	public Widget widget;
	public VListRowItemCtx ctx;
	public IScope scope;
	public DrawNode sepnode;
}
public class VListRowItemCtx : ScriptObject
{
	BrooContext _sc;
	VListWidget _parent;
	int _idx;
	object _data;

	public VListRowItemCtx(BrooContext sc, int index, VListWidget parent)
	{
		_parent = parent;
		_sc = sc;
		_idx = index;
	}

	public BrooContext BrooContext => _sc;

	public VListWidget parent => _parent;

	public int index => _idx;

	/// <summary>
	/// Only a changed index raises NotifyChanged on the BrooContext.
	/// </summary>
	public int Index
	{
		get => _idx;
		set
		{
			if (_idx==value)
				return;
			_idx = value;
			_sc.NotifyChanged(this);
		}
	}

	public object data => _data;

	public object Data
	{
		get => _data;
		set
		{
			if (ZendazoDataObject.ReferenceOrPrimitiveEquals(_data, value))
				return;
			_data = value;
			_sc.NotifyChanged(this);
		}
	}

	/// <summary>
	/// With Shift held this extends a range from the selection's last object; otherwise it toggles
	/// this row's item.
	/// </summary>
	public void selection_clicked(Selection selection, [Named("type", DefaultValue = null)] string type = null)
	{
		if (_parent.Engine.IsShiftPressed)
			_parent.SelectionClickRange(selection, _data, type);
		else
			_parent.SelectionClick(selection, _data, type);
	}

}
