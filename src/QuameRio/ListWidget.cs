/*
 * Provides the per-row objects a list uses when it builds rows from a template. ListRowItemCtx is
 * the scripting-visible row context: it holds the row index and data item and tells the scripting
 * context whenever either one actually changes. Its selection-click method hands the row's data to
 * the parent ListWidget and chooses range selection when Shift is held. ListRowTemplateInstance
 * keeps the scope it was built in plus the single widget declared inside the template.
 * ListChildProperties groups these per-row pieces together.
 */
using System;
using System.Windows.Forms;
using Zendazo;
using QuameRio;
using System.Collections.Concurrent;

namespace QuameRio
{
    /// <summary>
    /// Bundles what belongs to one row: its context, its scope, a separator draw node and the row
    /// widget.
    /// </summary>
    public class ListChildProperties
    {
        public ListRowItemCtx ctx;
        public IScope scope;
        public DrawNode sepnode;
        public Widget widget;
    }

    // A context available for list-row children.
    public class ListRowItemCtx : ScriptObject
    {
        BrooContext _sc; // scripting engine state

        ListWidget _parent;
        int _idx;
        object _data;

        public ListRowItemCtx(BrooContext sc, int index, ListWidget parent)
        {
            _parent = parent;
            _sc     = sc;
            _idx    = index;
        }

        public BrooContext ZendazoContext => _sc;

        //// Properties ////

        public ListWidget property_parent => _parent;
        public int property_index => _idx;
        public int Index
        {
            get { return _idx; }
            // Equal values return early, so NotifyChanged fires only on a real index change.
            set
            {
                if (_idx == value) return;
                _idx = value; _sc.NotifyChanged(this);
            }
        }
        public object property_data => _data;
        public object Data
        {
            get { return _data; }
            set
            {
                // Uses ReferenceOrPrimitiveEquals so that reassigning the same object or an equal
                // primitive does not trigger NotifyChanged.
                if (ZendazoDataObject.ReferenceOrPrimitiveEquals(_data, value)) return;
                _data = value; _sc.NotifyChanged(this);
            }
        }

        //// Methods ////

        public void method_selection_clicked(Selection selection, [NamedAttribute("type", DefaultValue = null)] string type = null)
        {
       		// Both branches pass this row's data item rather than its index; Shift chooses
       		// SelectionClickRange.
       		if (_parent.Engine.IsShiftPressed)
				_parent.SelectionClickRange(selection, _data, type);
			else
				_parent.SelectionClick(selection, _data, type);
        }
    }

    // Holds the widget created from a list row template.
    [ZendazoObject(ScopingBehavior = ScopingBehavior.Scoped, ScopeVariables = new string[] { "ctx" })]
    public class ListRowTemplateInstance
    {
        public Widget Widget;
        public IScope Scope;

        [ZendazoConstructor]
        public ListRowTemplateInstance(IScope scope)
        {
            Scope = scope;
        }

        // The template accepts exactly one child, and AddChild stores it in Widget.
        [ZendazoChildObject(Count = ChildCount.One)]
        public void AddChild(Widget w)
        {
            this.Widget = w;
        }
    }
}
