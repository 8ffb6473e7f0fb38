/*
 * A drop-down whose item list mixes explicitly declared items with items generated from a bound
 * data source, and which tracks one selected item. Items declared before the dataitem template
 * keep the leading positions. Generated items sit after them, followed by any later explicit
 * items, and the list is rebuilt whenever the source changes or is replaced. After a rebuild or a
 * property change, _Update picks the selection by matching activeitem against each item's data or
 * by evaluating activeitemtest per item. Selecting an item runs the required change action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zendazo;

namespace QuameRio;

/// <summary>
/// Carries the single widget of a _uitemplate instance and its scope, so the drop-down can publish
/// itself there as _dropdownctx.
/// </summary>
[ZendazoObject(ScopeVariables = new[] { "_dropdownctx" }, ScopingBehavior = ScopingBehavior.Scoped)]
public class DropDownUITemplate
{
    [ZendazoConstructor]
    public DropDownUITemplate(IScope scope)
    {
        Scope = scope; // has to be named Scope (see [ZendazoObject] above)
    }

    public Widget? Widget;
    public IScope? Scope;

    [ZendazoChildObject(Count = ChildCount.One)]
    public void AddChild(Widget c)
    {
        Widget = c;
    }
}

[ZendazoObject("_dropdown", OnLoaded = nameof(OnLoaded), ScopeNoDepsVariables = new[] { "testitem" } )]
public class DropDown : WrapperContainer
{
    // Count of explicit items declared before the dataitem template; that many items always stay
    // at the front of _items.
    int _beforedataitems = 0;
    int _afterdataitems = 0;
    Template<DropDownDataItem>? _dataitem = null;
    IScope _scope;

    [ZendazoConstructor]
    public DropDown(Engine engine, LoadContext loadcontext, IScope scope)
        : base(engine, loadcontext, "_dropdown")
    {
        _scope = scope;
    }

    [ZendazoChildObject("_uitemplate", Count = ChildCount.One)]
    public void AddUITemplate(Template<DropDownUITemplate> template)
    {
        DropDownUITemplate dropdownuitemplate = template.Instantiate();

        // The template yields one widget, which becomes this container's child, and the drop-down
        // is exposed to it as _dropdownctx.
        AddChild(dropdownuitemplate.Widget!);
        dropdownuitemplate.Scope!.Set("_dropdownctx", this);
    }

    DropDownItemBase? _selected_item = null;
    public DropDownItemBase? property_selected_item { get { return _selected_item; } }

    ListDataSource<DropDownItemBase> _items = new ListDataSource<DropDownItemBase>();
    public ListDataSource<DropDownItemBase> property_items { get { return _items; } }

    bool _needsdatasync = false;

    IDataSource? _data;
    ReferenceObjectZendazoProperty<IDataSource> _dataprop = new ReferenceObjectZendazoProperty<IDataSource>();
    [ZendazoProperty("data")]
    public object? _datasourceeq { set { _dataprop.Set(this, value); } }

    // Data-source change handler: defers the rebuild to the next _Update by setting the flag and
    // queuing this object.
    void evc_datachanged(IDataSource d)
    {
        _needsdatasync = true;
        Dirty();
    }

    ReferenceObjectZendazoProperty<object> _activeitemprop = new ReferenceObjectZendazoProperty<object>();
    [ZendazoProperty("activeitem")]
    public object? __activeitemprop { set { _activeitemprop.Set(this, value); } }
    BoolZendazoProperty _activeitemtestprop = new BoolZendazoProperty();
    [ZendazoProperty("activeitemtest")]
    public object? __activeitemtestprop { set { _activeitemtestprop.Set(this, value); } }

    protected override void _Dispose()
    {
        base._Dispose();

        Widget.ReleaseData(ref _data, evc_datachanged);

        _activeitemprop.Dispose();
        _activeitemtestprop.Dispose();

        _dataprop.Dispose();

        foreach (DropDownItemBase item in _items)
        {
            item.Dispose();
        }

        _items.Clear();
    }

    public void OnLoaded()
    {
        // Exactly one of activeitem and activeitemtest must be given; either violation throws when
        // loading finishes.
        if (_activeitemtestprop.IsSet && _activeitemprop.IsSet)
        {
            throw new Exception($"_dropdown '{Name}' has <activeitemtest> and <activeitem> -- only one is allowed");
        }

        if ((_activeitemtestprop.IsSet == false) && (_activeitemprop.IsSet == false))
        {
            throw new Exception($"_dropdown '{Name}' has no <activeitemtest> nor <activeitem> -- one is required");
        }
    }

    [ZendazoChildObject("dataitem", Count = ChildCount.ZeroOrOne)]
    public void AddChild(Template<DropDownDataItem> c)
    {
        _dataitem = c;
    }

    [ZendazoChildObject("item", Count = ChildCount.ZeroOrMore)]
    public void AddChild(DropDownItem c)
    {
        c.DropDown = this;
        // An item counts as leading only if no dataitem template was added yet, so declaration
        // order decides where it lands.
        if (_dataitem == null)
        {
            _beforedataitems++;
        }
        else
        {
            _afterdataitems++;
        }
        // Explicit items survive rebuilds, while generated data items have Explicit false and are
        // created or disposed as the data changes.
        c.Explicit = true;
        _items.Add(c);
        _NotifyChanged();
    }

    protected override void _Update()
    {
        base._Update();

        if (_dataprop.IfDirtyDoClean())
        {
            // Detach from the old source before swapping, so its later changes no longer trigger
            // rebuilds.
            if (_data != null)
            {
                _data.Changed -= evc_datachanged;
            }

            if (_dataprop.Value == null)
            {
                _data = null;
            }
            else
            {
                _data = _dataprop.Value!;
                if (_data != null)
                {
                    _data.Changed += evc_datachanged;
                }
            }

            // A new or cleared source always forces a rebuild.
            _needsdatasync = true;
        }

        bool gotnewitems = false;
        if (_needsdatasync)
        {
            // Rebuild _items
            if (_data != null)
            {
                // Explicit items declared before the data items
                List<DropDownItemBase> before_items = _items.Take(_beforedataitems).ToList();
                // Data items
                List<DropDownItemBase> items = _items.Skip(_beforedataitems).Where(item => item.Explicit == false).ToList();
                // Explicitly added (after data items)
                List<DropDownItemBase> explicit_items = _items.Skip(_beforedataitems).Where(item => item.Explicit == true).ToList();
                // Example: with 1 leading item, 3 existing data items, 1 trailing item and a
                // source of 5 entries, two items are instantiated and each gets its entry by
                // index. _items then becomes 1 + 5 + 1 in that order.
                _items.Clear();
                // Growing the list needs the dataitem template, since new items are instantiated
                // from it.
                while (items.Count < _data.Count)
                {
                    DropDownDataItem item = _dataitem!.Instantiate();
                    item.ctx = new DropDownDataItemCtx(_loadcontext.BrooContext, this);
                    item.DropDown = this;
                    items.Add(item);
                }
                while (items.Count > _data.Count)
                {
                    // Surplus items are removed from the end and disposed, so earlier items keep
                    // their instances.
                    items[items.Count - 1].Dispose();
                    items.RemoveAt(items.Count - 1);
                }

                int idx = 0;
                foreach (DropDownItemBase ddwii in items)
                {
                    ((DropDownDataItem)ddwii).ctx!.Data = _data[idx++];
                }
                _items.AddRange(before_items);
                _items.AddRange(items);
                _items.AddRange(explicit_items);
            }
            else
            {
                // No data source: generated data items are disposed, explicit items stay in order.
                List<DropDownItemBase> explicit_items = _items.Where(item => item.Explicit == true).ToList();
                foreach (DropDownItemBase item in _items.Where(item => item.Explicit == false).ToList())
                {
                    item.Dispose();
                }
                _items.Clear();
                _items.AddRange(explicit_items);
            }

            _needsdatasync = false;
            gotnewitems = true;

            // Every item updates once after a rebuild, so its new data is applied before the
            // selection is recomputed.
            foreach (DropDownItemBase ddwii in _items)
            {
                ddwii.Update();
            }
        }

        _activeitemtestprop.ClearCache();
        // The non-short-circuit | always runs IfDirtyDoClean, clearing the property's dirty flag
        // even when a rebuild alone triggers the search.
        if (_activeitemprop.IsSet && (_activeitemprop.IfDirtyDoClean() | gotnewitems))
        {
            var v = _activeitemprop.Value;
            // Matching uses Equals on each item's data, with null matching an item whose data is
            // null; the first match wins, and no match selects null.
            var found = _items.Where(x => (v == null && x.property_data == null) || (v != null && v.Equals(x.property_data))).FirstOrDefault();
            if (found != _selected_item)
            {
                _selected_item = found;
                _NotifyChanged();
            }
        }
        else if (_activeitemtestprop.IsSet && (_activeitemtestprop.IfDirtyDoClean() | gotnewitems))
        {
            bool found = false;
            foreach(DropDownItemBase x in _items)
            {
                // Each item is bound to testitem in turn and the test is re-evaluated after
                // clearing its cache; the first item for which it is true becomes selected.
                _scope.Set("testitem", x);
                _activeitemtestprop.ClearCache();
                if (_activeitemtestprop.Value)
                {
                    found = true;
                    if (x != _selected_item)
                    {
                        _selected_item = x;
                        _NotifyChanged();
                    }
                    break;
                }
            }
            // When no item passes, the selection is cleared and a change is notified even if it
            // was already null.
            if (found == false)
            {
                _selected_item = null;
                _NotifyChanged();
            }
        }
    }

    public void DataChanged(DropDownItemBase ddi)
    {
        // Forces activeitemtest dirty so that the next _Update reruns the test over all items.
        _activeitemtestprop.ForceDirty(this);
    }

    [ZendazoProperty("changeaction", Required = true)]
    public IAction? ChangeAction { get; set; } = null;

    public void method_on_select_item(DropDownItemBase d)
    {
        RunChangeAction(d);
    }

    public class dropdowneventargs : uieventargs
    {
        DropDownItemBase _d;
        public dropdowneventargs(UIEvent? ev, Widget self, DropDownItemBase d) : base(ev, self)
        {
            _d = d;
        }
        public object? property_data { get { return _d.property_data; } }
    }

    void RunChangeAction(DropDownItemBase d)
    {
        if (ChangeAction != null)
        {
            IRunnableScope ctx = ChangeAction.CreateScope();
            // args wraps the chosen item so the action can read its data; no UI event is attached.
            ctx.Set("args", new dropdowneventargs(null, this, d));
            ctx.Run();
        }
    }
}
