/*
 * Provides named components that wrap a widget and are shown by at most one ComponentPanel at a
 * time, plus a factory that builds a new component from a widget template on each call. Ownership
 * moves through SetOwner, which makes the old panel drop the widget before the new panel adds it.
 */
using System;
using Zendazo;

namespace QuameRio {
  [ZendazoObject("component", Toplevel = true, OnLoaded = "OnLoaded")]
  public class Component {
    private ComponentPanel    _owner;
    private FastArray<Trigger>  _triggers;
    Zendazo.Runtime.ZendazoMap _methods_map;
    Widget _w;
    LoadContext _loadcontext;

    [ZendazoConstructor] public Component(LoadContext loadcontext) {
      _loadcontext = loadcontext;
    }

    public Component(Widget w) {
      _w = w;
    }

    [ZendazoChildObject(Count=ChildCount.One)] public void AddChild(Widget w) { _w = w; }

    [ZendazoChildObject] public void AddTrigger (Trigger t) { _triggers.Add(t); }


    public Widget Widget 
    {
      get { return _w; }
    }

    [ZendazoProperty("name", IsNameProperty=true, RegistryName="component")] public string    Name { get; set; }
    public string property_name { get { return Name; } }

    public void OnLoaded () {
      if(Name != null) {
        // Names are unique per load context, so a second component with the same name throws
        // instead of replacing the cached one.
        if(_loadcontext.ComponentCache.ContainsKey(Name)) {
          throw new Exception ("can't not have more than one component named: " + Name);
        }
        _loadcontext.ComponentCache [Name] = this;
      }
    }

    public Widget property_widget { get { return _w; } }
    public Widget Owner { get { return _w; } }

    /// <summary>
    /// Does nothing when another panel has already taken the component, so a panel being disposed
    /// cannot detach it from its current owner.
    /// </summary>
    internal void ReleaseOwner(ComponentPanel owner) {
      if(_owner == owner)
        SetOwner(null);
    }

    /// <summary>
    /// Order matters here: the old owner disowns the widget before the new one owns it. Setting the
    /// current owner again changes nothing.
    /// </summary>
    public void SetOwner(ComponentPanel owner) {
      if(_owner == owner)
        return;
      if(_owner != null) {
        _owner.Disown(this);
      }
      _owner = owner;
      if(_owner != null) {
        _owner.Own(this);
      }
    }

    /// <summary>
    /// Created empty on first read and reused on every read after that.
    /// </summary>
    public Zendazo.Runtime.ZendazoMap property_methods { get {
      if(_methods_map == null)
        _methods_map = new Zendazo.Runtime.ZendazoMap(Array.Empty<string>(), Array.Empty<Zendazo.Runtime.Value>());
      return _methods_map; } }
  }




  [ZendazoObject("componentfactory", Toplevel = true)]
  public class ComponentFactory
  {
    private Template<Widget>    _template;

    [ZendazoConstructor] public ComponentFactory() {

    }
    
    [ZendazoProperty("name", IsNameProperty=true)]
    public string Name { set { } }
    
    [ZendazoChildObject(Count=ChildCount.One)] public void AddItem(Template<Widget> template) { _template = template; }


    /// <summary>
    /// Each call instantiates the template again, so every component gets its own widget.
    /// </summary>
    public Component method_create()  {
      return new Component(_template.Instantiate());
    }
  }
}
