/*
 * Builds a dialog window from markup. A single UI template is instantiated into the dialog's
 * content, and up to two title links, three right footer buttons and one left footer button are
 * collected as children. The dialog's update pass refreshes these buttons after its own, and
 * disposal releases them after its own. DialogUiTemplate carries the template's root widget and
 * scope, so the dialog can publish itself to that scope.
 */
using System;
using Zendazo;
using System.Linq;

namespace QuameRio {
  /// <summary>
  /// The constructor keeps the scope so AddUiTemplate can set _dialogctx in it once the template
  /// has been instantiated.
  /// </summary>
  [ZendazoObject(ScopeVariables = new string[]{"_dialogctx"}, ScopingBehavior = ScopingBehavior.Unscoped)]
  public class DialogUiTemplate {
    public Widget     Widget;
    public IScope     Scope;
    [ZendazoConstructor] public DialogUiTemplate(IScope scope) {
      Scope = scope;
    }
    // Assigning replaces any earlier widget, so only the last child added is kept.
    [ZendazoChildObject(Count=ChildCount.One)] public void AddChild(Widget c)          { Widget = c;    }
  }

  [ZendazoObject("_dialog")]
  public class Dialog : WindowWidget
  {
    DialogLeftFooterButton                  _left_footer_button;
    ListDataSource<DialogRightFooterButton> _right_footer_buttons = new ListDataSource<DialogRightFooterButton>();
    ListDataSource<DialogTitleLink> _title_links = new ListDataSource<DialogTitleLink>();

    [ZendazoConstructor]
    public Dialog(Engine engine, LoadContext loadcontext, IScope scope) : base(engine, loadcontext, "_dialog") {
    }


    [ZendazoChildObject("_uitemplate",Count=ChildCount.One)]
    public void AddUiTemplate(Template<DialogUiTemplate> template) {
      // The template's widget is added as a child before _dialogctx is set in its scope.
      var item = template.Instantiate();
      AddChild(item.Widget);
      // The dialog is exposed to its template scope as _dialogctx.
      item.Scope.Set("_dialogctx", this);
    }

    protected override bool NeedsHitTest {
      get { return true; }
    }


    /// <summary>
    /// These getters return the live lists and field, not copies, so later adds and clears show
    /// through them.
    /// </summary>
    public  ListDataSource<DialogTitleLink> property_title_links     { get { return _title_links;      } }
    public  ListDataSource<DialogRightFooterButton> property_right_footer_buttons     { get { return _right_footer_buttons;      } }
    public  DialogLeftFooterButton property_left_footer_button       { get { return _left_footer_button;      } }

    // BUTTON LIST
    [ZendazoChildObject("title_link",       Count=ChildCount.ZeroOrMore)] public void AddChildLinkTitle          (DialogTitleLink c)         { 
      // At most 2 title links are allowed. Adding a 3rd throws.
      if(_title_links.Count == 2) 
        throw new Exception("dialog must only have 2 or fewer title_link");
      _title_links.Add(c);
      // Only an accepted add changes the list and calls _NotifyChanged. A rejected one throws
      // before either happens.
      _NotifyChanged();
    }
    [ZendazoChildObject("right_footer_button",       Count=ChildCount.ZeroOrMore)] public void AddChildRightFooterButton          (DialogRightFooterButton c)         { 
      // At most 3 right footer buttons are allowed. Adding a 4th throws.
      if(_right_footer_buttons.Count == 3) 
        throw new Exception("dialog must only have 3 or fewer right_footer_button");
      _right_footer_buttons.Add(c);
      _NotifyChanged();
    }
    [ZendazoChildObject("left_footer_button",   Count=ChildCount.ZeroOrOne)] public void AddChildLeftFooterButton      (DialogLeftFooterButton c)     {
      // A second left footer button throws.
      if(_left_footer_button != null)
        throw new Exception("dialog must only have 1 left_footer_button");
      _left_footer_button = c;
      _NotifyChanged();
    }


    /// <summary>
    /// Lists are cleared after disposal so the disposed buttons are not updated again.
    /// </summary>
    protected override void _Dispose() {
      // Base disposal runs first. Each list is then disposed in full before it is cleared.
      base._Dispose();
      foreach(var l in _title_links) l.Dispose();
      _title_links.Clear();
      foreach(var l in _right_footer_buttons) l.Dispose();
      _right_footer_buttons.Clear();
      if(_left_footer_button != null)
        _left_footer_button.Dispose();
    }

    /// <summary>
    /// Base update runs first, then the children in a fixed order: title links, right footer
    /// buttons, then the left footer button if it exists.
    /// </summary>
    protected override void _Update() {
      base._Update();
      foreach(var l in _title_links) l.Update();
      foreach(var l in _right_footer_buttons) l.Update();
      if(_left_footer_button != null)
        _left_footer_button.Update();
    }


  }

  /// <summary>
  /// The three button classes differ only in type. Each Add method accepts just one of them, which
  /// keeps the three child lists apart.
  /// </summary>
  [ZendazoObject]
  public class DialogRightFooterButton : DialogButtonBase {
    [ZendazoConstructor]
    public DialogRightFooterButton(LoadContext loadcontext) : base(loadcontext) { }
  }

  [ZendazoObject]
  public class DialogLeftFooterButton : DialogButtonBase {
    [ZendazoConstructor]
    public DialogLeftFooterButton(LoadContext loadcontext) : base(loadcontext) { }
  }

  [ZendazoObject]
  public class DialogTitleLink : DialogButtonBase {
    [ZendazoConstructor]
    public DialogTitleLink(LoadContext loadcontext) : base(loadcontext) { }
  }

}
