/*
 * Defines markup-built horizontal and vertical box panels and a button bar whose button list mixes
 * fixed markup buttons with buttons generated from a data source. The bar keeps explicit buttons
 * at the front of one list and appends one data button per data item. Each data button comes from
 * the databutton template and gets a context that carries its item. During _Update the bar
 * reconnects to a replaced data source, rebuilds the data buttons and updates every button. It
 * then picks the selected button by matching the activebutton value against each button's data. A
 * single UI template becomes the bar's visible child, receives the bar in its scope as
 * _buttonbarctx, and its selection requests run the changeaction.
 */
using System;
using Zendazo;
using System.Linq;

namespace QuameRio {
  [ZendazoObject("hpanel", OnLoaded="OnLoaded", ScopeNoDepsVariables = new string [] {"selectionobject"})]
  public class HorizontalBoxPanel : BoxPanel {
    [ZendazoConstructor]
    public HorizontalBoxPanel (Engine  engine, LoadContext loadcontext, IScope scope) : base(engine,loadcontext, scope, "hpanel")
    {
    }
  }

  [ZendazoObject("vpanel", OnLoaded="OnLoaded", ScopeNoDepsVariables = new string [] {"selectionobject"})]
  public class VerticalBoxPanel : BoxPanel {
    [ZendazoConstructor]    public VerticalBoxPanel (Engine  engine, LoadContext loadcontext, IScope scope): base(engine,loadcontext, scope, "vpanel")
    {
      // The vertical panel differs from the horizontal one only in these two fields, set after the
      // base constructor has run.
      _vertical = true;
      _orientation = "vertical";
    }
  }

  /// <summary>
  /// Holds the one widget the UI template produces and the scope in which the bar later stores
  /// _buttonbarctx.
  /// </summary>
  [ZendazoObject(ScopeVariables = new string[]{"_buttonbarctx"}, ScopingBehavior = ScopingBehavior.Unscoped)]
  public class ButtonBarTemplate {
    public Widget     Widget;
    public IScope     Scope;
    [ZendazoConstructor] public ButtonBarTemplate(IScope scope) {
      Scope = scope;
    }
    [ZendazoChildObject(Count=ChildCount.One)] public void AddChild(Widget c)          { Widget = c;    }
  }


  [ZendazoObject("_buttonbar")]
  public class ButtonBar : WrapperContainer {
    /// <summary>
    /// Explicit buttons occupy indexes 0 to _explicitchildcount - 1, and data buttons follow them.
    /// </summary>
    private ListDataSource<ButtonBarButtonBase>  _buttons = new ListDataSource<ButtonBarButtonBase>();
    /// <summary>
    /// Number of markup buttons, which is also the insertion index for the next one and the start
    /// of the data-button range.
    /// </summary>
    private int                                  _explicitchildcount;
    private Template<ButtonBarDataButton>        _databutton;
    private ButtonBarButtonBase                  _selected_button;
    /// <summary>
    /// Set when the data source is replaced or raises Changed, and cleared once the next _Update
    /// has rebuilt the data buttons.
    /// </summary>
    private bool                                 _needsdatasync;

    IDataSource                            _data;
    ReferenceObjectZendazoProperty<IDataSource>    _dataprop;

    ReferenceObjectZendazoProperty<Object>    _activebuttonprop;

    [ZendazoConstructor]
    public ButtonBar(Engine engine, LoadContext loadcontext, IScope scope) : base(engine, loadcontext, "_buttonbar") {
    }

    protected override void _Dispose() {
      base._Dispose();

      Widget.ReleaseData(ref _data, evc_datachanged);
      _dataprop.Dispose(); _activebuttonprop.Dispose();

      // The bar owns its buttons, so each one, explicit or data, is disposed with it.
      foreach(var b in _buttons)
        b.Dispose();
    }

    [ZendazoChildObject("_uitemplate",Count=ChildCount.One)]
    public void AddUITemplate(Template<ButtonBarTemplate> template) {
      // The template's widget becomes the bar's single wrapped child, and its scope receives the
      // bar so the template can read property_buttons and property_selected_button and call
      // method_on_select_button.
      var item = template.Instantiate();
      AddChild(item.Widget);
      item.Scope.Set("_buttonbarctx", this);
    }

    public ButtonBarButtonBase property_selected_button { get { return _selected_button; } }
    public ListDataSource<ButtonBarButtonBase> property_buttons { get { return _buttons; } }

    [ZendazoProperty("data")] public object _datasourceeq { set {_dataprop.Set(this, value); } }

    /// <summary>
    /// Does no rebuilding itself; it defers the work to _Update by flagging the sync and marking
    /// the bar dirty.
    /// </summary>
    private void evc_datachanged(IDataSource d) {
      _needsdatasync = true;
      Dirty();
    }
    
    [ZendazoProperty("activebutton", Required=true)]
    public object __activebuttonprop {
      set { _activebuttonprop.Set(this, value); }
    }


    [ZendazoChildObject("databutton", Count=ChildCount.ZeroOrOne)]
    public void AddChild(Template<ButtonBarDataButton> c) {
      _databutton = c;
    }

    /// <summary>
    /// Appends after all existing buttons and attaches a fresh context bound to this bar; the
    /// caller then sets the item through ctx.Data.
    /// </summary>
    public void AddDataButton(ButtonBarDataButton c) {
      c.ctx = new ButtonBarDataButtonCtx(_loadcontext.BrooContext, this);
      _buttons.Add(c);
      _NotifyChanged();
    }

    /// <summary>
    /// Inserting at the running count keeps markup buttons in markup order and ahead of the data
    /// buttons. For example, with two explicit buttons and three data buttons, a third explicit
    /// button goes to index 2.
    /// </summary>
    [ZendazoChildObject("button", Count=ChildCount.ZeroOrMore)] public void AddChild(ButtonBarButton c)          { 
      _buttons.Insert(_explicitchildcount++, c);
      _NotifyChanged();
    }
    
    protected override void _Update() {
      base._Update();
      // When the data property changes, the handler moves from the old source to the new one, so
      // Changed only arrives from the current source.
      if(_dataprop.IfDirtyDoClean()) {
        if(_data   != null) _data.Changed     -= evc_datachanged;
        if(_dataprop.Value is null) _data = null;
        else {
          _data = _dataprop.Value;
          if(_data  != null) _data.Changed     += evc_datachanged;
        }
        _needsdatasync = true;   // data was changed,so we need to sync our data buttons
      }
      bool synced = false;
      if(_needsdatasync) {
        // i counts the data items that already have a button. While an old data button still sits
        // at i + _explicitchildcount, it is disposed and removed without advancing i, so every old
        // data button is discarded before new ones are appended. For example, with one explicit
        // button, buttons [E, D0, D1] and two items, D0 and D1 are removed and then two fresh
        // buttons get items 0 and 1.
        int i = 0;
        // With no data source, the lifted comparison against null is false and the loop is
        // skipped.
        while(i < _data?.Count) {
          if((i + _explicitchildcount) >= _buttons.Count) {
            var c = _databutton.Instantiate();
            AddDataButton(c);
            ((ButtonBarDataButton)_buttons[_buttons.Count - 1]).ctx.Data = _data[i];
            i++;
          } else {
            _buttons[i + _explicitchildcount].Dispose();
            _buttons.RemoveAt(i + _explicitchildcount);
          }
        }
        // Removes any leftover data buttons, which happens when the source is null or empty.
        while(i + _explicitchildcount < _buttons.Count) {
          _buttons[i + _explicitchildcount].Dispose();
          _buttons.RemoveAt(i + _explicitchildcount);
        }
        _needsdatasync = false;
        synced = true;
        // Gives every button, including the new ones, a pass to copy its dirty property values
        // into its cached fields.
        foreach(var b in _buttons) b.Update();
      }


      // Selection is recomputed when activebutton changes and also after a rebuild, because the
      // previously selected button may have been disposed.
      if(_activebuttonprop.IfDirtyDoClean() | synced) {
        var data = _activebuttonprop.Value;
        // The first button whose data equals the active value wins, and a null active value
        // matches the first button with null data. For example, an active value of 3 with button
        // data [null, 3, 3] selects the second button; no match gives null.
        var show_btn = _buttons.Where(x => (data == null && x.property_data == null) || (data != null && x.property_data != null && data.Equals(x.property_data))).FirstOrDefault();


        // Observers are notified only when the selection actually changes.
        if(show_btn != _selected_button) {
          _selected_button = show_btn;
          _NotifyChanged();
        }
      }
    }


    [ZendazoProperty("changeaction", Required=true)] public IAction ChangeAction { get; set; }


    public void method_on_select_button(ButtonBarButtonBase d) {
      RunChangeAction(d);
    }


    /// <summary>
    /// Builds a fresh scope from the action on each call and exposes the chosen button's data
    /// through args. The UI event is null because the call does not come from an input event, and
    /// nothing runs when no action is set.
    /// </summary>
    private void RunChangeAction(ButtonBarButtonBase d) {
      if(ChangeAction != null) {
        var scope = ChangeAction.CreateScope();
        scope.Set("args", new buttonbareventargs(null, this, d));
        scope.Run();
      }
    }

    public class buttonbareventargs : uieventargs {
      private ButtonBarButtonBase _d;
      public buttonbareventargs(UIEvent ev, Widget self, ButtonBarButtonBase d) : base(ev,self) {
        _d = d;
      }
      public object property_data { get { return _d.property_data; } }
    }
  }

  /// <summary>
  /// Serves as the ctx of a data button's scope: the bar the button belongs to and the data item it
  /// represents.
  /// </summary>
  public class ButtonBarDataButtonCtx : ScriptObject {

    BrooContext      _sc;
    ButtonBar                       _parent;
    object                          _data;

    public ButtonBarDataButtonCtx(BrooContext sc, ButtonBar parent) { _parent = parent; _sc = sc; }
      

    public BrooContext ZendazoContext { get { return _sc; } }
    public ButtonBar property_parent { get { return _parent;} }
    public object property_data  { get { return _data; } }
    public object Data {
      get {return _data;}
      // Equal values are ignored, so the context notifies only on a real change.
      set {
        if(ZendazoDataObject.ReferenceOrPrimitiveEquals(_data, value))
          return;
        _data = value;
        _sc.NotifyChanged(this);
      }
    }
  }

  [ZendazoObject(ScopeVariables = new string[]{"ctx"}, ScopingBehavior = ScopingBehavior.Unscoped)]
  public class ButtonBarDataButton : ButtonBarButtonBase
  {
    public        IScope              Scope;
    private       ButtonBarDataButtonCtx  _ctx;

    public ButtonBarDataButtonCtx ctx {
      get { return _ctx; }
      // Assigning ctx also publishes it into the button's scope, so Scope must already be set,
      // which the constructor does.
      set { _ctx = value; Scope.Set("ctx", _ctx); }
    }

    [ZendazoConstructor]
    public ButtonBarDataButton(LoadContext loadcontext, IScope scope) : base(loadcontext) {
      Scope = scope;
    }

  }

  [ZendazoObject]
  public class ButtonBarButton : ButtonBarButtonBase {
    [ZendazoConstructor]
    public ButtonBarButton(LoadContext loadcontext) : base(loadcontext)  {
    }
  }
  


  /// <summary>
  /// Shared state for explicit and data buttons: each bindable property lives in a property object
  /// and is copied into a plain field during Update, and the property_ getters expose those copies.
  /// </summary>
  public class ButtonBarButtonBase : IZendazoPropertyHost, IUpdatable, IDisposable
  {
    private       bool                   _dirty; 

    // base control props
    private       string                 _text;
    private       StringZendazoProperty     _textprop;
    private       object                 _data;
    private       ReferenceObjectZendazoProperty<object>    _dataprop;
    private       string                 _automationid;
    private       StringZendazoProperty     _automationidprop;
    // bool props
    private       bool                _visible = true;
    private       BoolZendazoProperty    _visibilityprop = new BoolZendazoProperty(true);
    private       bool                _sensitive = true;
    private       BoolZendazoProperty    _sensitivityprop = new BoolZendazoProperty(true);

    private bool _disposed = false;

    public ButtonBarButtonBase(LoadContext loadcontext)
    {
      LoadContext = loadcontext;
    }

    /// <summary>
    /// Queues the button with the engine only once until IfDirtyDoClean clears the flag, so
    /// repeated calls add it a single time.
    /// </summary>
    public void Dirty() {
      if(_dirty)
        return;
      _dirty = true;
      LoadContext.Engine.AddDirtyObject(this);
    }

    /// <summary>
    /// Reports whether the button was dirty and clears the flag in the same step.
    /// </summary>
    public bool IfDirtyDoClean() {
      if(_dirty) {
        _dirty = false;
        return true;
      }
      return false;
    }

    public LoadContext LoadContext { get; private set; }

    [ZendazoProperty("name", IsNameProperty=true)] public string Name {get; set;}
    [ZendazoProperty("allcaps")] public bool AllCaps { get; set; }
    public bool property_allcaps { get { return AllCaps; } }    

    // BASE prop iface
    [ZendazoProperty("text", Type=typeof(string), Required=true)]
    public object __textprop { set { _textprop.Set(this, value); } }
    public string property_text                 { get { return _text; } }

    [ZendazoProperty("data", Type=typeof(object), Required=true)]
    public object __dataprop { set { _dataprop.Set(this, value); } }
    public object property_data                 { get { return _data; } }

    // bool prop ifacs
    [ZendazoProperty("visibility", Type=typeof(bool))]
    public object __visibility_prop {
      set { _visibilityprop.Set(this, value); }
    }
    public bool property_visible               { get { return _visible; } }
    [ZendazoProperty("sensitivity", Type=typeof(bool))]
    public object __sensitivity_prop {
      set { _sensitivityprop.Set(this, value);  }
    }
    public bool property_sensitive             { get { return _sensitive; } }
    [ZendazoProperty("automationid", Type=typeof(string))]
    public object __automationid_prop {
      set { _automationidprop.Set(this, value); }
    }
    public string property_automationid         { get { return _automationid; } }



    public void Dispose() {
      _disposed = true;
      _textprop.Dispose(); _dataprop.Dispose();
      _visibilityprop.Dispose();
      _sensitivityprop.Dispose(); _automationidprop.Dispose();
    }


    /// <summary>
    /// Returns false after Dispose or when nothing is dirty. Otherwise it copies each changed
    /// property into its field, notifies the context once per changed property, and returns true.
    /// </summary>
    public bool Update() {
      if(_disposed) return false;
      if(IfDirtyDoClean()) {
        if(_textprop.IfDirtyDoClean()) {
          _text = _textprop.Value;
          LoadContext.BrooContext.NotifyChanged(this);
        }
        if(_automationidprop.IfDirtyDoClean()) {
          _automationid = _automationidprop.Value;
          LoadContext.BrooContext.NotifyChanged(this);
        }
        if(_dataprop.IfDirtyDoClean()) {
          _data = _dataprop.Value;
          LoadContext.BrooContext.NotifyChanged(this);
        }
        if(_visibilityprop.IfDirtyDoClean()) {
          _visible = _visibilityprop.Value;
          LoadContext.BrooContext.NotifyChanged(this);
        }
        if(_sensitivityprop.IfDirtyDoClean()) {
          _sensitive = _sensitivityprop.Value;
          LoadContext.BrooContext.NotifyChanged(this);
        }
        return true;
      }
      return false;
    }
  }






}
