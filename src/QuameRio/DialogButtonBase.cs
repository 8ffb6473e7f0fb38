/*
 * A script-bindable button model whose script-facing setters hand values to Zendazo property
 * objects, while the values the UI reads are copied into backing fields only during Update. Dirty
 * queues the object with the engine once. Update then test-and-clears that flag and runs _Update,
 * which applies each changed property and notifies the BrooContext. Clicking runs the Click action
 * in a fresh scope with the button passed as args.
 */
using System;
using Zendazo;
namespace QuameRio;

public class DialogButtonBase : IZendazoPropertyHost, IUpdatable, IDisposable
{
    /// <summary>
    /// The _dirty flag keeps the object from being queued on the engine more than once before an
    /// Update clears it.
    /// </summary>
    public void Dirty()
    {
        if (_dirty)
        {
            return;
        }

        _dirty = true;
        LoadContext.Engine.AddDirtyObject(this);
    }

    /// <summary>
    /// Test-and-clear: returns true only on the first call after Dirty, so pending work runs once
    /// per dirtying.
    /// </summary>
    public bool IfDirtyDoClean()
    {
        if (_dirty)
        {
            _dirty = false;
            return true;
        }
        return false;
    }

    private bool _dirty;

    public LoadContext LoadContext { get; private set; }

    [ZendazoProperty("name", IsNameProperty = true)]
    public string Name { get; set; }

    private bool _disposed;

    public void Dispose()
    {
        // Repeat calls return early; after disposal Update also does nothing and reports false.
        if (_disposed) { return; }
        _disposed = true;

        _textprop.Dispose();
        _visibilityprop.Dispose();
        _sensitivityprop.Dispose();
        _automationidprop.Dispose();
        _analyticsidprop.Dispose();
    }

    string _text;
    StringZendazoProperty _textprop;
    [ZendazoProperty("text", Type = typeof(string))]
    public object __textprop { set { _textprop.Set(this, value); } }
    public string property_text { get { return _text; } }
    bool _visible = true;
    /// <summary>
    /// Starts true to match _visible, so a button with no visibility set stays shown.
    /// </summary>
    BoolZendazoProperty _visibilityprop = new BoolZendazoProperty(true);
    [ZendazoProperty("visibility", Type = typeof(bool))]
    public object __visibility_prop { set { _visibilityprop.Set(this, value); } }
    public bool property_visible { get { return _visible; } }

    bool _sensitive = true;
    BoolZendazoProperty _sensitivityprop = new BoolZendazoProperty(true);
    [ZendazoProperty("sensitivity", Type = typeof(bool))]
    public object __sensitivity_prop { set { _sensitivityprop.Set(this, value); } }
    public bool property_sensitive { get { return _sensitive; } }

    string _automationid;
    StringZendazoProperty _automationidprop;
    [ZendazoProperty("automationid", Type = typeof(string))]
    public object __automationid_prop { set { _automationidprop.Set(this, value); } }
    public string property_automationid { get { return _automationid; } }

    string _analyticsid;
    StringZendazoProperty _analyticsidprop;
    [ZendazoProperty("analyticsid", Type = typeof(string))]
    public object __analyticsid_prop { set { _analyticsidprop.Set(this, value); } }
    public string property_analyticsid { get { return _analyticsid; } }

    [ZendazoProperty("click", IsClickAction = true)]
    public IAction? Click { get; set; } = null;

    [ZendazoProperty("analytics")] public string? AnalyticsPackage { get; set; } = null;
    [ZendazoProperty("analytics-intent")] public string? AnalyticsIntent { get; set; } = null;
    [ZendazoProperty("analyticsid-key")] public string? AnalyticsIdKey { get; set; } = null;

    public void method_fire_click()
    {
        if (Click != null)
        {
            IRunnableScope ctx = Click.CreateScope();
            // The action receives the button as args, with no UI event attached.
            ctx.Set("args", new uieventargs(null, this));
            ctx.Run();
        }
    }

    /// <summary>
    /// Each property is checked on its own, so a pass where three properties changed sends three
    /// NotifyChanged calls.
    /// </summary>
    protected virtual void _Update()
    {
        if (_textprop.IfDirtyDoClean())
        {
            _text = _textprop.Value;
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

        if (_automationidprop.IfDirtyDoClean())
        {
            _automationid = _automationidprop.Value;
            LoadContext.BrooContext.NotifyChanged(this);
        }

        if (_analyticsidprop.IfDirtyDoClean())
        {
            _analyticsid = _analyticsidprop.Value;
            LoadContext.BrooContext.NotifyChanged(this);
        }
    }

    /// <summary>
    /// Returns true only when this call did pending work; a disposed button returns false even if
    /// it was dirtied.
    /// </summary>
    public virtual bool Update()
    {
        if (_disposed)
        {
            return false;
        }

        if (IfDirtyDoClean())
        {
            _Update();
            return true;
        }

        return false;
    }

    public DialogButtonBase(LoadContext loadcontext)
    {
        LoadContext = loadcontext;
    }
}
