/*
 * Provides base containers that update their children and take the cursor from hit children, plus
 * a wrapper that measures and places its first child inside its padding, and widgets built on it.
 * ContentPresenter moves the widget named in its property into itself, taking it from any other
 * parent. ComponentPanel shows a component's widget through the component's ownership calls. Both
 * reclaim their content when they become really visible again.
 */
using Zendazo;
using System;
using System.Drawing;


namespace QuameRio {
  public abstract class RawContainer : Widget {
    public RawContainer(Engine  r, LoadContext loadcontext, string widgettype) : base(r, loadcontext, widgettype) { }

    /// <summary>
    /// An insensitive container shows the default cursor whatever its children report. Otherwise
    /// children are checked in AllChildren order and the last hit child that reports a cursor wins;
    /// if none does, the base widget decides.
    /// </summary>
    public override CursorType? GetCursorState(HitList hits) {
      if(!Sensitive)
        return CursorType.Default;
      CursorType? cursor = null;
      foreach(Widget c in AllChildren) {
        if(hits.GetHit(c) != null) {
          var state = c.GetCursorState(hits);
          if(state.HasValue)
            cursor = state;
        }
      }
      if(!cursor.HasValue)
        return base.GetCursorState(hits);
      return cursor;
    }

    protected override void _Update() {
      base._Update();
      // Both regular and internal children are updated after the container itself.
      for(int i = 0; i < _children.Count; i++)
        _children.Items[i].Update();
      for(int i = 0; i < _internal_children.Count; i++)
        _internal_children.Items[i].Update();
    }
  }

  public abstract class WrapperContainer : RawContainer {
    public WrapperContainer(Engine  r, LoadContext loadcontext, string widgettype) : base(r, loadcontext, widgettype) { }

    /// <summary>
    /// Only the first child is wrapped; any further children are neither measured nor laid out
    /// here.
    /// </summary>
    protected Widget _child {
      get {
        if(_children.Count == 0)
          return null;
        return _children.Items[0];
      }
    }

    /// <summary>
    /// The size is the padding plus the child's measured size, and never less than the padding
    /// alone. For example, padding totals of 10 by 6 and a child measured at 80 by 20 give 90 by 26
    /// before Mezz.Resolve applies the constraints.
    /// </summary>
    protected override void OnMeasure(Mezz w, Mezz h, RectangleF clip) {
      var p = GetPadding();
      float width = p.TotalWidth;
      float height = p.TotalHeight;

      if(_child != null && _child.ReallyVisible) {
        Mezz.MeasureChild(_child, p, LayoutSize.New(LayoutSize.Fill, LayoutSize.Fill), w, 0, h, 0, clip);
        width = Math.Max(p.TotalWidth + _child.MeasuredWidth, width);
        height = Math.Max(p.TotalHeight + _child.MeasuredHeight, height);
      }

      SetMeasureSize(Mezz.Resolve(width, w, Engine), Mezz.Resolve(height, h, Engine));
    }

    protected override void OnLayout(float x, float y, int z, float w, float h, float scrolledx, float scrolledy, float clipx, float clipy, float clipw, float cliph) {
      base.OnLayout(x, y, z, w, h, scrolledx, scrolledy, clipx, clipy, clipw, cliph);

      if(_child != null && _child.ReallyVisible) {
        var p = GetPadding();
        // Places the child at the padding offset at its own measured size, on a layer above the
        // container's base thickness.
        _child.Layout(x + p.Left, y + p.Top, z + BaseThickness + 1, _child.MeasuredWidth, _child.MeasuredHeight, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
      }
    }

    protected override void OnChildVisibilityChanged(Widget child) {
      RequestLayout();
    }
  }

  [ZendazoObject("dummy")]
  public class DummyWidget  : Widget {
    [ZendazoConstructor] public DummyWidget(Engine  engine, LoadContext loadcontext) : base(engine, loadcontext, "dummy") {
    }

    /// <summary>
    /// Has no content, so it measures to its padding only.
    /// </summary>
    protected override void OnMeasure(Mezz mw, Mezz mh, RectangleF clip) {
      var p = GetPadding();
      SetMeasureSize(Mezz.Resolve(p.TotalWidth, mw, Engine),Mezz.Resolve(p.TotalHeight, mh, Engine));
    }
  }

  [ZendazoObject("contentpresenter")]
  public class ContentPresenter : WrapperContainer  {

    ReferenceObjectZendazoProperty<Widget>   _widgetprop;

    [ZendazoConstructor]     public ContentPresenter(Engine  engine, LoadContext loadcontext) : this(engine,loadcontext, "contentpresenter") { }

    public ContentPresenter(Engine  r, LoadContext loadcontext, string widgettype) : base(r, loadcontext, widgettype) { }


    [ZendazoProperty("widget", Required=true, Type=typeof(Widget))]
    public object __brooonly_widget { set {_widgetprop.Set(this, value); } }


    protected override void _Dispose() {
      base._Dispose();
      _widgetprop.Dispose();
    }

    protected override void _Update() {
      base._Update();
      if(_widgetprop.IfDirtyDoClean()) {
        updatechild();
      }
    }

    protected override  void OnVisibilityChanged() {
      base.OnVisibilityChanged();
      // A presenter that becomes visible again reruns updatechild, reclaiming its widget if
      // something else took it in the meantime.
      if(ReallyVisible) {
        updatechild();
      }
    }

    /// <summary>
    /// Removes the old child only while it is still parented here, and detaches the new widget from
    /// any other parent before adding it, since a widget has one parent at a time.
    /// </summary>
    private void updatechild() {
      var newChild = _widgetprop.Value;
      var child = _child;

      if(newChild != child) {
        if(child != null) {
          if(child.Parent == this) {
            child.Parent.RemoveChild(child);
            RequestLayout();
          }
        }
        if(newChild != null) {
          if(newChild.Parent != null) newChild.Parent.RemoveChild(newChild);
          AddChild(newChild);
          RequestLayout();
        }

      }
    }
  }


  [ZendazoObject("componentpanel")]
  public class ComponentPanel : RawContainer {

    ReferenceObjectZendazoProperty<Component>   _componentprop;
    Component                               _component;

    [ZendazoConstructor]     public ComponentPanel(Engine  engine, LoadContext loadcontext) : this(engine,loadcontext, "componentpanel") { }

    public ComponentPanel(Engine  r, LoadContext loadcontext, string widgettype) : base(r, loadcontext, widgettype) { }


    [ZendazoProperty("component", Required=true, Type=typeof(Component))]
    public object __brooonly_component { set {_componentprop.Set(this, value); } }


    protected override void _Dispose() {
      // Ownership is released only for a named component, and ReleaseOwner acts only if this panel
      // still owns it.
      if(_component?.Name != null) {
        _component.ReleaseOwner(this);
      }
      base._Dispose();
      _componentprop.Dispose(); 
    }

    public  void Disown(Component c) {
      RemoveChild(c.Widget);
      RequestLayout();
    }
    public  void Own(Component c) {
      AddChild(c.Widget);
      RequestLayout();
    }

    protected override  void OnVisibilityChanged() {
      base.OnVisibilityChanged();
      if(ReallyVisible) {
        if(_component != null && _component.Owner != this) {
          _component.SetOwner(this);
        }
      }
    }

    /// <summary>
    /// When the component value changes, the old component is released and the new one is taken
    /// through SetOwner, which adds its widget as this panel's child.
    /// </summary>
    protected override  void _Update() {
      base._Update();
      if(_componentprop.IfDirtyDoClean()) {
        var newc = _componentprop.Value;
        if(newc != _component) {
          if(_component != null) {
            _component.SetOwner(null);
          }
          _component = newc;
          if(_component != null) {
            _component.SetOwner(this);
          }
        }
      }
    }

    /// <summary>
    /// Measures the same way as WrapperContainer, but from the component's widget rather than the
    /// first child.
    /// </summary>
    protected override void OnMeasure(Mezz w, Mezz h, RectangleF clip) {
      var p = GetPadding();
      float width = p.TotalWidth;
      float height = p.TotalHeight;

      if(_component != null) {
        var c = _component.Widget;
        if(c != null && c.ReallyVisible) {
          Mezz.MeasureChild(c, p, LayoutSize.New(LayoutSize.Fill, LayoutSize.Fill), w, 0, h, 0, clip);
          width = Math.Max(p.TotalWidth + c.MeasuredWidth, width);
          height = Math.Max(p.TotalHeight + c.MeasuredHeight, height);
        }
      }

      SetMeasureSize(Mezz.Resolve(width, w, Engine), Mezz.Resolve(height, h, Engine));
    }

    protected override void OnLayout(float x, float y, int z, float w, float h, float scrolledx, float scrolledy, float clipx, float clipy, float clipw, float cliph) {
      base.OnLayout(x, y, z, w, h, scrolledx, scrolledy, clipx, clipy, clipw, cliph);

      if(_component != null) {
        var c = _component.Widget;
        if(c != null && c.ReallyVisible) {
          var p = GetPadding();
          c.Layout(x + p.Left, y + p.Top, z + BaseThickness + 1, c.MeasuredWidth, c.MeasuredHeight, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
        }
      }
    }

    protected override void OnChildVisibilityChanged(Widget child) {
      RequestLayout();
    }
  }
}
