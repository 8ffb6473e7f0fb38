/*
 * Lays out child widgets in a single row or column, with grid-fitted spacing, optional separator
 * drawables between neighbours, and per-child margin, gravity, size, peg, grow and shrink
 * settings. Children are either added explicitly or stamped from an item template, one per entry
 * of a bound data source, and RefreshDataItems keeps the two counts in step. Property setters only
 * store raw values; _Update later cleans the dirty ones, rebinds data and requests layout.
 * OnMeasure takes a flex path when the main axis is exact and grow or shrink weights are visible,
 * and otherwise a legacy pass. OnLayout then places children, separators and pegged children, and
 * the selection helpers map clicked items through an optional selectionobject expression.
 */
using System;
using System.Collections.Generic;
using Zendazo;

using Base;

namespace QuameRio {
  /// <summary>
  /// OnLoaded is named here as the load callback; it rejects invalid combinations of explicit
  /// children, item template and data.
  /// </summary>
  [ZendazoObject("boxpanel", OnLoaded = "OnLoaded", ScopeNoDepsVariables = ["selectionobject"])]
  public class BoxPanel : RawContainer {

    #region Broo Properties
    /// <summary>
    /// Returns the DisplayProperties instance that the constructor creates, the same object as
    /// Display.
    /// </summary>
    public DisplayProperties property_display => Display;
    #endregion

    #region Constructors (Broo)
    /// <summary>
    /// Display is created before anything can read it, and the scope is kept so
    /// ConvertSelectionObject can write the selectionobject variable into it.
    /// </summary>
    [ZendazoConstructor]
    public BoxPanel(Engine engine, LoadContext loadcontext, IScope scope, string widgettype) : base(engine, loadcontext, widgettype) {
      Display = new(this);
      _listscope = scope;
    }
    #endregion

    #region Properties
    /// <summary>
    /// Holds the displayed-item count, which both measure paths rewrite on every measure pass.
    /// </summary>
    public DisplayProperties Display { get; private set; }

    // Template to use for lists (broo)
    Template<BoxPanelItemTemplateInstance> _template;

    // True if we have children added directly (e.g. via <boxpanel>[child])
    // These aren't allowed to coexist with <item> and <data> templates
    bool _hasexplicitchildren = false;

    // Contains the instantiated children
    List<BoxPanelItemTemplateInstance> _items = [];

    // The child objectwhose props we are modifying (broo)
    ReferenceObjectZendazoProperty<object> _selectionobjectprop;

    /// <summary>
    /// When its value becomes true, _Update creates a FlexProbeState so the measurement counters
    /// start running; false drops the state and stops counting.
    /// </summary>
    BoolZendazoProperty _flexprobeprop = new(false);
    /// <summary>
    /// Null means counting is off; every reader copies it into a local first so its null check and
    /// its use see the same object.
    /// </summary>
    FlexProbeState _flexProbe;
    /// <summary>
    /// Set only by ChildProps.Consume, when a child receives grow or shrink. Nothing in the shown
    /// code clears it, so it works as a cheap gate before OnMeasure scans the children.
    /// </summary>
    bool _everHadFlexProps;
    /// <summary>
    /// Limits flex-degradation warnings to one per panel instance.
    /// </summary>
    bool _flexWarningLogged;

    /// <summary>
    /// Scope into which ConvertSelectionObject publishes the raw clicked object before evaluating
    /// the selectionobject property.
    /// </summary>
    IScope _listscope;
    /// <summary>
    /// Count of children whose peg value is nonzero, rebuilt from zero on every _Update.
    /// </summary>
    int _pegged;

    /// <summary>
    /// Grid-fitted spacing; the real gap between children is the larger of this value and _sepsize.
    /// </summary>
    float _spacing;
    DoubleZendazoProperty _spacingprop;
    /// <summary>
    /// Offset added to the first peg line in vertical layout.
    /// </summary>
    int _pegstart;
    IntZendazoProperty _pegstartprop;
    /// <summary>
    /// Grid-fitted intrinsic height of the separator drawable, used as separator thickness along
    /// either axis.
    /// </summary>
    float _sepsize;
    /// <summary>
    /// Separator name currently in force, coming either from the explicit property or, when that is
    /// unset, from the style.
    /// </summary>
    string _separatorname;
    StringZendazoProperty _separatorprop;
    /// <summary>
    /// Main-axis flag; the default false agrees with _orientation's default of "horizontal".
    /// </summary>
    protected bool _vertical;
    protected string _orientation = "horizontal";
    StringZendazoProperty _orientationprop;
    /// <summary>
    /// Currently bound data source, subscribed to Changed with evc_datachanged.
    /// </summary>
    IDataSource _data;
    DataSourceZendazoProperty _dataprop;

    protected override bool NeedsHitTest => true;
    #endregion

    /// <summary>
    /// Pegged children are positioned against scrolledy in OnLayout, so any nonzero peg makes
    /// scrolling require a fresh layout.
    /// </summary>
    public override bool NeedsRelayoutOnScroll => _pegged != 0;

    #region Broo Properties (Setters)
    /// <summary>
    /// Each setter in this region only forwards the raw value into its property object; the effect
    /// is applied later, when _Update cleans the dirty property.
    /// </summary>
    [ZendazoProperty("selectionobject")]
    public object _selectionobjecteq { set { _selectionobjectprop.Set(this, value); } }

    [ZendazoProperty("spacing", Type=typeof(double))]
    public object __spacingprop { set { _spacingprop.Set(this, value); } }

    [ZendazoProperty("pegstart", Type=typeof(int))]
    public object __pegstartprop { set { _pegstartprop.Set(this, value); } }

    [ZendazoProperty("separator", Type=typeof(string))]
    public object Separator { set { _separatorprop.Set(this, value); } }

    [ZendazoProperty("orientation", Type=typeof(string))]
    public object __orientationprop { set { _orientationprop.Set(this, value); } }

    [ZendazoProperty("flexprobe", Type=typeof(bool))]
    public object __flexprobeprop { set { _flexprobeprop.Set(this, value); } }

    [ZendazoProperty("data")]
    public object _datasourceeq { set { _dataprop.Set(this, value); } }
    #endregion

    #region Properties (Child)
    /// <summary>
    /// Per-child layout settings stored in Widget.ChildProperties. Grow and shrink are only
    /// allocated when supplied, so every reader null-checks them.
    /// </summary>
    public class ChildProps : IWidgetChildPropertiesLifetime {
      public LayoutSizeZendazoProperty SizeProp;
      public PaddingZendazoProperty MarginProp;
      public StringZendazoProperty GravityProp;
      public DoubleZendazoProperty PegProp;
      internal BoxPanelFlexWeightProperty GrowProp;
      internal BoxPanelFlexWeightProperty ShrinkProp;

      /// <summary>
      /// Separator drawn before this child; OnLayout hides it for the first visible child.
      /// </summary>
      public DrawNode sepnode;

      public ChildProps() {
        // With this default, _GetChildSize maps the width sentinel to Auto on the main axis and
        // Fill across it.
        SizeProp = new(-3, -3); // -3 is fill
      }

      /// <summary>
      /// Each property is cleaned into its own variable before combining. Writing `a || b || ...`
      /// directly would short-circuit and leave later properties dirty once an earlier one reported
      /// dirty.
      /// </summary>
      public bool IfDirtyDoClean() {
        bool dl0 = SizeProp.IfDirtyDoClean();
        bool dl1 = GravityProp.IfDirtyDoClean();
        bool dl2 = MarginProp.IfDirtyDoClean();
        bool dl3 = PegProp.IfDirtyDoClean();
        // Grow and shrink may be null when they were never supplied, and then count as clean.
        bool dl4 = GrowProp != null && GrowProp.IfDirtyDoClean();
        bool dl5 = ShrinkProp != null && ShrinkProp.IfDirtyDoClean();
        return dl0 || dl1 || dl2 || dl3 || dl4 || dl5;
      }

      /// <summary>
      /// Nulling after Dispose makes a repeat call harmless and makes later IsSet checks treat the
      /// weights as absent.
      /// </summary>
      internal void DisposeFlexProps() {
        if (GrowProp != null) {
          GrowProp.Dispose();
          GrowProp = null;
        }

        if (ShrinkProp != null) {
          ShrinkProp.Dispose();
          ShrinkProp = null;
        }
      }

      public void Dispose() {
        DisposeFlexProps();
        SizeProp.Dispose();
        GravityProp.Dispose();
        MarginProp.Dispose();
        PegProp.Dispose();
      }

      /// <summary>
      /// Old flex weights are always disposed. A new ChildProps is built only when some value
      /// differs from the defaults; otherwise the existing ChildProperties stays attached, minus
      /// its flex weights. Example: margin = default Padding, size = default NullSize and the rest
      /// null leaves the child without new props, so the _GetChild* helpers supply the defaults.
      /// </summary>
      public static void Consume(BoxPanel parent, Widget c, object margin, object gravity, object size, object peg, object grow, object shrink) {
        ChildProps oldCp = c.ChildProperties as ChildProps;
        if (oldCp != null) {
          oldCp.DisposeFlexProps();
        }

        // Margin and size count as non-default when they are not of their expected type or differ
        // from that type's default value.
        if (gravity != null || peg != null || grow != null || shrink != null || !(margin is Padding) || (Padding)margin != default(Padding) || !(size is NullSize) || (NullSize)size != default(NullSize)) {
          ChildProps cp = new();

          if (size != null) { cp.SizeProp.Set(parent,size); }
          if (gravity != null) { cp.GravityProp.Set(parent,gravity); }
          if (margin != null) { cp.MarginProp.Set(parent,margin); }
          if (peg != null) { cp.PegProp.Set(parent,peg); }

          if (grow != null) {
            cp.GrowProp = new();
            cp.GrowProp.Set(parent, grow);
          }

          if (shrink != null) {
            cp.ShrinkProp = new();
            cp.ShrinkProp.Set(parent, shrink);
          }

          (c.ChildProperties as IWidgetChildPropertiesLifetime)?.Dispose();
          // The previous lifetime object was disposed on the line above, so only the new props own
          // live property objects.
          c.ChildProperties = cp;

          // Records that flex weights appeared, which OnMeasure needs before it tries the flex
          // path.
          if (cp.GrowProp != null || cp.ShrinkProp != null) {
            parent._everHadFlexProps = true;
          }
        }
      }
    }
    #endregion

    #region Methods (Broo)
    /// <summary>
    /// Subscribed in _Update; re-syncs the template items with the source's new contents, then
    /// relayouts.
    /// </summary>
    void evc_datachanged(IDataSource d) {
      RefreshDataItems();
      RequestLayout();
    }

    /// <summary>
    /// Releases every property object and hands the data subscription to Widget.ReleaseData along
    /// with the handler that was attached.
    /// </summary>
    protected override void _Dispose() {
      base._Dispose();
      _flexprobeprop.Dispose();
      _flexProbe = null;
      _selectionobjectprop.Dispose();
      _spacingprop.Dispose();
      _pegstartprop.Dispose();
      _separatorprop.Dispose();
      _orientationprop.Dispose();

      _dataprop.Dispose();
      Widget.ReleaseData(ref _data, evc_datachanged);
    }
    #endregion

    #region Methods (child)
    /// <summary>
    /// Only stores the template; RefreshDataItems stamps it once per data entry.
    /// </summary>
    [ZendazoChildObject("item", Count = ChildCount.One)]
    public void AddItemTemplate(Template<BoxPanelItemTemplateInstance> template) {
      // We have a child/children design pattern (where these are template which will be stamped `n` times)
      _template = template;
    }

    /// <summary>
    /// Adds a stamped template instance. Peg is passed as null, so template items never peg. The
    /// context index set here is _items.Count after the add, a 1-based position that
    /// RefreshDataItems replaces with the 0-based data index.
    /// </summary>
    public void AddTemplateChild(BoxPanelItemTemplateInstance ti) {
      AddChild(ti.Widget);
      ChildProps.Consume(this, ti.Widget, ti.Margin, ti.Gravity, ti.Size, null, ti.Grow, ti.Shrink);
      _items.Add(ti);
      ti.ctx = new(_loadcontext.BrooContext, _items.Count, this);
      ti.Scope.Set("ctx", ti.ctx);

      if (_separatorname != null) {
        // Starting at the newest child index creates a separator node only for the child just
        // added.
        _UpdateSepNodes(Drawable.Parse(_loadcontext,_separatorname), _children.Count - 1);
      }

      RequestLayout();
    }

    /// <summary>
    /// Explicit children set _hasexplicitchildren, which OnLoaded checks against the template and
    /// data.
    /// </summary>
    [ZendazoChildObject]
    public void AddChild(Widget c, [BrooChildProperty("peg", Type = typeof(int))]object peg, [BrooChildProperty("margin", Type = typeof(Padding))]object margin, [BrooChildProperty("gravity", Type = typeof(string))]object gravity, [BrooChildProperty("size", Type = typeof(NullSize))]object size, [BrooChildProperty("grow", Type = typeof(double?))]object grow, [BrooChildProperty("shrink", Type = typeof(double?))]object shrink) {
      _hasexplicitchildren = true;
      AddChild(c);
      ChildProps.Consume(this, c, margin, gravity, size, peg, grow, shrink);
      RequestLayout();
      Dirty();
    }
    
    /// <summary>
    /// Data and item template must come as a pair, and explicit children may not coexist with
    /// either; any violation throws when loading.
    /// </summary>
    public void OnLoaded() {
      if (_dataprop.IsSet && _template == null) { throw new Exception($"{_widgettype} '{Name}' has <data>, but no <item> template"); }
      if (!_dataprop.IsSet && _template != null) { throw new Exception($"{_widgettype} '{Name}' has <item> template, but not <data>"); }
      if (_hasexplicitchildren) {
        if (_dataprop.IsSet || _template != null) {
          throw new Exception($"{_widgettype} '{Name}' has child widgets, but also has a <item> template and/or <data>. You can only have item+data or children, but not both.");
        }
      }
    }
    #endregion

    #region Methods (Button)
    /// <summary>
    /// Child props are cleaned first so _pegged is rebuilt; data is rebound before base._Update,
    /// and the panel's own properties after it. Each change requests layout only when the value
    /// actually changed.
    /// </summary>
    protected override void _Update() {
      // Reset so removed or unpegged children don't stay counted.
      _pegged = 0;
      for (int i = 0; i < _children.Count; i++) {
        Widget child = _children.Items[i];
        ChildProps cp = child.ChildProperties as ChildProps;
        if (cp != null) {
          // A dirty child setting forces layout on both the child and this panel.
          if (cp.IfDirtyDoClean()) {
            child.RequestLayout();
            RequestLayout();
          }

          if(cp.PegProp.Value != 0) { _pegged++; }
        }
      }

      // The old source is unsubscribed before replacement, so a rebound panel stops reacting to
      // its previous source.
      if (_dataprop.IfDirtyDoClean()) {
        if (_data != null) { _data.Changed -= evc_datachanged; }
        if (_dataprop.Value == null) { _data = null; }
        else {
          _data = _dataprop.Value;
          if (_data != null) { _data.Changed += evc_datachanged; }
        }
        RefreshDataItems();
        RequestLayout();
      }
      base._Update();

      // A new state is created only when probing turns on, so counters keep accumulating across
      // updates while it stays enabled.
      if (_flexprobeprop.IfDirtyDoClean()) {
        bool value = _flexprobeprop.Value;
        if (value != (_flexProbe != null)) {
          _flexProbe = value ? new() : null;
        }
      }

      if (_pegstartprop.IfDirtyDoClean()) {
        int pegstart = _pegstartprop.Value;
        if (pegstart != _pegstart) {
          _pegstart = pegstart;
          RequestLayout();
        }
      }

      if (_spacingprop.IfDirtyDoClean()) {
        // Spacing is grid-fitted before comparing, so values that fit to the same grid step cause
        // no relayout.
        float spacing = this.Engine.GridFitClosest((float)_spacingprop.Value);
        if (spacing != _spacing) {
          _spacing = spacing;
          RequestLayout();
        }
      }

      if (_separatorprop.IfDirtyDoClean()) {
        string separatorname = _separatorprop.Value;
        if (_separatorname != separatorname) {
          _separatorname = separatorname;
          // A separator change rebuilds nodes for every child, starting at index 0.
          _UpdateSepNodes(Drawable.Parse(_loadcontext,_separatorname), 0);
          RequestLayout();
        }
      }

      if (_orientationprop.IfDirtyDoClean()) {
        string orientation = _orientationprop.Value;
        if (orientation != _orientation) {
          // The new raw value is compared against the stored trimmed one, and matching is
          // case-insensitive; anything other than horizontal or vertical throws.
          _orientation = orientation.Trim();
          bool vertical = false;
          if (_orientation.ToLower() == "vertical") { vertical = true; }
          else if (_orientation.ToLower() != "horizontal") { throw new Exception("orientation property must be horizontal or vertical, instead we got: "+_orientation); }
          // This is the last block of _Update, so returning early here skips nothing else.
          if (_vertical == vertical) { return; }
          _vertical = vertical;
          RequestLayout();
        }
      }
    }

    /// <summary>
    /// Style-driven spacing and separator apply only while the explicit property is unset, so
    /// explicit values always win.
    /// </summary>
    protected override void OnStylePropertyChanged() {
      base.OnStylePropertyChanged();
      if (!_spacingprop.IsSet) {
        float spacing = this.Engine.GridFitClosest((float)Style.GetSpacing(_styleproperty.Value, State));
        if (spacing != _spacing) {
          _spacing = spacing;
          RequestLayout();
        }
      }

      if (!_separatorprop.IsSet) {
        string separatorname = Style.GetSeparator(_styleproperty.Value, State);
        if (_separatorname != separatorname) {
          _separatorname = separatorname;
          _UpdateSepNodes(Drawable.Parse(_loadcontext,_separatorname), 0);
          RequestLayout();
        }
      }
    }

    /// <summary>
    /// Recomputes separator thickness, then creates or updates separator nodes for children from
    /// idx onward. Children without ChildProps get one with neutral size, gravity and margin so
    /// they can hold a node. With one child or none, only the thickness is updated.
    /// </summary>
    void _UpdateSepNodes(Drawable sepdrawable, int idx) {
      if (_sepsize != sepdrawable.IntrinsicSize.Height) {
        _sepsize = this.Engine.GridFitClosest(sepdrawable.IntrinsicSize.Height);
      }

      if (_children.Count <= 1) { return; }

      // The self node must exist before CreateHelper is asked to attach to Nodes.Self.
      EnsureSelfNode();

      while (idx < _children.Count) {
        Widget child = _children.Items[idx++];
        ChildProps cp = child.ChildProperties as ChildProps;
        if (cp == null) {
          cp = new();
          cp.SizeProp.Set(this,NullSize.Null);
          cp.GravityProp.Set(this,null);
          cp.MarginProp.Set(this,Padding.ZeroPadding);
          child.ChildProperties = cp;
        }
        // The previous node is passed in along with the drawable and current state.
        cp.sepnode = DrawNode.CreateHelper(this, sepdrawable, State, cp.sepnode, Nodes.Self);
      }
    }

    /// <summary>
    /// Starts at index 1 because the first child's separator is never shown, and yields only
    /// non-null nodes.
    /// </summary>
    IEnumerable<DrawNode> SepNodes {
      get {
        int i = 1;
        while (i < _children.Count) {
          DrawNode d = _GetChildSepnode((_children.Items[i++]).ChildProperties as ChildProps);
          if (d != null) { yield return d; }
        }
      }
    }

    /// <summary>
    /// Missing props mean zero margin; otherwise the margin is grid-fitted to the engine scale.
    /// </summary>
    private Padding _GetChildMargin(ChildProps props) {
      if (props == null) { return Padding.ZeroPadding; }
      return props.MarginProp.Value.GridFitClosest(this.Engine.ScaleFactor);
    }

    private string _GetChildGravity(ChildProps props) {
      if (props == null) { return null; }
      return props.GravityProp.Value;
    }

    /// <summary>
    /// Width -3 is the fill sentinel that ChildProps uses by default; it becomes Auto along the
    /// main axis and Fill across it. Horizontal gives (Auto, Fill), vertical (Fill, Auto). Children
    /// without props get the same result.
    /// </summary>
    private LayoutSize _GetChildSize(ChildProps props) {
      if (props != null) {
        if (props.SizeProp.Value.Width == -3) {
          if (!_vertical) {
            return LayoutSize.New(LayoutSize.Auto, LayoutSize.Fill);
          } else {
            return LayoutSize.New(LayoutSize.Fill, LayoutSize.Auto);
          }
        }
        return props.SizeProp.Value.GridFitClosest(this.Engine.ScaleFactor);
      }

      if (_vertical) {
        return LayoutSize.New(LayoutSize.Fill, LayoutSize.Auto);
      } else {
        return LayoutSize.New(LayoutSize.Auto, LayoutSize.Fill);
      }
    }

    private DrawNode _GetChildSepnode(ChildProps props) {
      if (props == null) { return null; }
      return props.sepnode;
    }

    /// <summary>
    /// Peg is 0 unless explicitly set; the double value is truncated toward zero by the int cast.
    /// </summary>
    private void _GetChildPeg(ChildProps props, out int peg) {
      peg = 0;
      if (props == null) { return; }
      if (props.PegProp.IsSet) { peg = (int)props.PegProp.Value; }
    }

    /// <summary>
    /// The field is copied to a local so the null check and the Interlocked increment act on the
    /// same state object; the same pattern repeats in the counters below.
    /// </summary>
    void _CountFlexProbeMeasure() {
      FlexProbeState probe = _flexProbe;
      if (probe != null) {
        System.Threading.Interlocked.Increment(ref probe.MeasureCalls);
      }
    }

    void _CountFlexProbePass() {
      FlexProbeState probe = _flexProbe;
      if (probe != null) {
        System.Threading.Interlocked.Increment(ref probe.FlexPasses);
      }
    }

    void _CountFlexProbeBasis() {
      FlexProbeState probe = _flexProbe;
      if (probe != null) {
        System.Threading.Interlocked.Increment(ref probe.BasisCalls);
      }
    }

    void _CountFlexProbeFinal() {
      FlexProbeState probe = _flexProbe;
      if (probe != null) {
        System.Threading.Interlocked.Increment(ref probe.FinalCalls);
      }
    }

    void _CountFlexProbeCrossFill() {
      FlexProbeState probe = _flexProbe;
      if (probe != null) {
        System.Threading.Interlocked.Increment(ref probe.CrossFillCalls);
      }
    }

    /// <summary>
    /// Returns false with a default snapshot when probing is off. Interlocked.Read keeps each
    /// 64-bit read whole.
    /// </summary>
    internal bool TryGetFlexProbeSnapshot(out FlexProbeSnapshot snapshot) {
      FlexProbeState probe = _flexProbe;
      if (probe == null) {
        snapshot = default;
        return false;
      }

      snapshot = new(
        System.Threading.Interlocked.Read(in probe.MeasureCalls),
        System.Threading.Interlocked.Read(in probe.FlexPasses),
        System.Threading.Interlocked.Read(in probe.BasisCalls),
        System.Threading.Interlocked.Read(in probe.FinalCalls),
        System.Threading.Interlocked.Read(in probe.CrossFillCalls));
      return true;
    }

    /// <summary>
    /// Only visible children with explicitly set grow or shrink count; Fill sizes alone never send
    /// measurement down the flex path.
    /// </summary>
    bool _HasVisibleFlexWeights() {
      for (int i = 0; i < _children.Count; i++) {
        Widget child = _children.Items[i];
        ChildProps props = child.ChildProperties as ChildProps;
        if (!child.ReallyVisible || props == null) { continue; }

        if ((props.GrowProp != null && props.GrowProp.IsSet) ||
            (props.ShrinkProp != null && props.ShrinkProp.IsSet)) {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Logs at most once per panel, with or without the detail text.
    /// </summary>
    void _WarnFlexMeasurement(string reason, string detail = null) {
      if (_flexWarningLogged) { return; }

      _flexWarningLogged = true;
      if (detail == null) {
        Log.WriteWarning("BoxPanel '{0}' flex measurement degraded: {1}", Name, reason);
      } else {
        Log.WriteWarning("BoxPanel '{0}' flex measurement degraded: {1} {2}", Name, reason, detail);
      }
    }

    /// <summary>
    /// Signals range problems inside flex measurement; OnMeasure catches only this type and falls
    /// back to the legacy pass, so other exceptions propagate.
    /// </summary>
    private sealed class FlexMeasurementRangeException : Exception {
      internal FlexMeasurementRangeException(string message) : base(message) { }
      internal FlexMeasurementRangeException(string message, OverflowException innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Plain fields rather than properties, because Interlocked needs refs to them.
    /// </summary>
    private sealed class FlexProbeState {
      internal long MeasureCalls;
      internal long FlexPasses;
      internal long BasisCalls;
      internal long FinalCalls;
      internal long CrossFillCalls;
    }

    /// <summary>
    /// Immutable copy of the probe counters, taken at one moment by TryGetFlexProbeSnapshot.
    /// </summary>
    internal readonly struct FlexProbeSnapshot {
      internal readonly long MeasureCalls;
      internal readonly long FlexPasses;
      internal readonly long BasisCalls;
      internal readonly long FinalCalls;
      internal readonly long CrossFillCalls;

      internal FlexProbeSnapshot(long measureCalls, long flexPasses, long basisCalls, long finalCalls, long crossFillCalls) {
        MeasureCalls = measureCalls;
        FlexPasses = flexPasses;
        BasisCalls = basisCalls;
        FinalCalls = finalCalls;
        CrossFillCalls = crossFillCalls;
      }
    }

    /// <summary>
    /// Scales to engine pixels and rounds half away from zero, then checks the result fits a long.
    /// Example: 1.25 at scale 2 gives 2.5, which rounds to 3. 9223372036854775808 is 2^63;
    /// long.MaxValue is not exactly representable as a double, so the test uses &gt;= on the next
    /// power of two.
    /// </summary>
    long _FlexPixelsWide(float value, string dimension) {
      if (float.IsNaN(value) || float.IsInfinity(value)) {
        throw new FlexMeasurementRangeException("BoxPanel flex " + dimension + " is not finite.");
      }

      float scaled = value * this.Engine.ScaleFactor;
      if (float.IsNaN(scaled) || float.IsInfinity(scaled)) {
        throw new FlexMeasurementRangeException("BoxPanel flex " + dimension + " exceeds the engine pixel range.");
      }

      double rounded = Math.Round(scaled, MidpointRounding.AwayFromZero);
      if (rounded < long.MinValue || rounded >= 9223372036854775808d) {
        throw new FlexMeasurementRangeException("BoxPanel flex " + dimension + " exceeds the engine pixel range.");
      }

      return (long)rounded;
    }

    /// <summary>
    /// Runs the wide conversion as an int range check, then returns Engine.ConvertToPixels of the
    /// original value.
    /// </summary>
    int _FlexPixels(float value, string dimension) {
      long pixels = _FlexPixelsWide(value, dimension);
      if (pixels < int.MinValue || pixels > int.MaxValue) {
        throw new FlexMeasurementRangeException("BoxPanel flex " + dimension + " exceeds the allocator pixel range.");
      }

      return this.Engine.ConvertToPixels(value);
    }

    /// <summary>
    /// NaN or infinity throws, negatives clamp to 0, and the grid-fitted result must fit a
    /// non-negative int.
    /// </summary>
    int _FlexMinimumPixels(float value) {
      if (float.IsNaN(value) || float.IsInfinity(value)) {
        throw new FlexMeasurementRangeException("BoxPanel flex minimum size is not finite.");
      }

      value = this.Engine.GridFitClosest(Math.Max(0f, value));
      long pixels = _FlexPixelsWide(value, "minimum size");
      if (pixels < 0 || pixels > int.MaxValue) {
        throw new FlexMeasurementRangeException("BoxPanel flex minimum size exceeds the allocator pixel range.");
      }

      return (int)pixels;
    }

    /// <summary>
    /// NaN, non-positive or infinite maxima mean unbounded, reported as int.MaxValue. Example:
    /// MaxSize 0 imposes no limit. Large finite values saturate at int.MaxValue.
    /// </summary>
    int _FlexMaximumPixels(float value) {
      if (float.IsNaN(value) || value <= 0f || float.IsNegativeInfinity(value)) { return int.MaxValue; }
      if (float.IsPositiveInfinity(value)) { return int.MaxValue; }

      value = this.Engine.GridFitClosest(value);
      // Re-checked because grid fitting can turn a small positive value into 0.
      if (float.IsNaN(value) || value <= 0f || float.IsPositiveInfinity(value)) { return int.MaxValue; }
      long pixels = _FlexPixelsWide(value, "maximum size");
      return pixels < int.MaxValue ? (int)pixels : int.MaxValue;
    }

    /// <summary>
    /// Scratch record for one visible child during a flex pass; AllocatedPixels starts as the
    /// clamped preferred size and is then replaced by the allocator's result.
    /// </summary>
    private sealed class FlexMeasureChild {
      internal Widget Widget;
      internal ChildProps Props;
      internal LayoutSize Size;
      internal Padding Margin;
      internal int AllocatedPixels;

      internal FlexMeasureChild(Widget widget, ChildProps props, LayoutSize size, Padding margin) {
        Widget = widget;
        Props = props;
        Size = size;
        Margin = margin;
      }
    }

    /// <summary>
    /// The main axis is left unspecified so the child reports its natural size; the cross axis
    /// keeps the parent's constraint minus padding.
    /// </summary>
    void _MeasureFlexBasis(FlexMeasureChild child, Mezz mw, Mezz mh, Padding mypadding, RectangleF clip) {
      _CountFlexProbeBasis();
      if (_vertical) {
        Mezz.MeasureChild(child.Widget, child.Margin, child.Size, mw, mypadding.TotalWidth, Mezz.Unspecified, 0, clip);
      } else {
        Mezz.MeasureChild(child.Widget, child.Margin, child.Size, Mezz.Unspecified, 0, mh, mypadding.TotalHeight, clip);
      }
    }

    /// <summary>
    /// Re-measures the child with its main size set to the allocation converted back from pixels,
    /// and warns once if the child's pixel size disagrees.
    /// </summary>
    void _MeasureFlexChild(FlexMeasureChild child, int allocatedPixels, Mezz mw, Mezz mh, Padding mypadding, RectangleF clip) {
      _CountFlexProbeFinal();
      LayoutSize size = child.Size;
      if (_vertical) {
        size.Height = this.Engine.ConvertFromPixels(allocatedPixels);
      } else {
        size.Width = this.Engine.ConvertFromPixels(allocatedPixels);
      }

      if (_vertical) {
        Mezz.MeasureChild(child.Widget, child.Margin, size, mw, mypadding.TotalWidth, mh, 0, clip);
      } else {
        Mezz.MeasureChild(child.Widget, child.Margin, size, mw, 0, mh, mypadding.TotalHeight, clip);
      }

      float measured = _vertical ? child.Widget.MeasuredHeight : child.Widget.MeasuredWidth;
      if (_FlexPixels(measured, "final main-axis measurement") != allocatedPixels) {
        _WarnFlexMeasurement("a child did not honor its bounded exact main-axis measurement; continuing with its measured size.");
      }
    }

    /// <summary>
    /// The cross axis becomes exact at the full content span, while the main size stays at the
    /// allocation.
    /// </summary>
    void _MeasureFlexCrossFill(FlexMeasureChild child, float crossContentSpan, Mezz mw, Mezz mh, RectangleF clip) {
      _CountFlexProbeCrossFill();
      LayoutSize size = child.Size;
      if (_vertical) {
        size.Height = this.Engine.ConvertFromPixels(child.AllocatedPixels);
        Mezz.MeasureChild(child.Widget, child.Margin, size, Mezz.Exactly(crossContentSpan), 0, mh, 0, clip);
      } else {
        size.Width = this.Engine.ConvertFromPixels(child.AllocatedPixels);
        Mezz.MeasureChild(child.Widget, child.Margin, size, mw, 0, Mezz.Exactly(crossContentSpan), 0, clip);
      }

      float measured = _vertical ? child.Widget.MeasuredHeight : child.Widget.MeasuredWidth;
      if (_FlexPixels(measured, "cross-fill main-axis measurement") != child.AllocatedPixels) {
        _WarnFlexMeasurement("cross-fill changed a child's allocated main-axis size; continuing with its measured size.");
      }
    }

    /// <summary>
    /// Collects visible children and display indices, derives each child's preferred, minimum and
    /// maximum pixels plus grow and shrink, subtracts padding, margins and gaps from the exact main
    /// constraint in checked long arithmetic, lets BoxPanelFlexAllocator split the rest,
    /// re-measures each child at its share, then sizes the panel from the measured results.
    /// </summary>
    void _MeasureFlex(Mezz mw, Mezz mh, Mezz mm, Mezz mo, Padding mypadding, RectangleF clip) {
      _CountFlexProbePass();
      List<FlexMeasureChild> measureChildren = new();
      int displayCount = 0;
      int index = 0;
      while (index < _children.Count) {
        Widget child = _children.Items[index];
        // Without data, hidden children are skipped entirely. With data, they still take a display
        // index and count toward Display.Count, matching the legacy pass.
        if (_data == null && !child.ReallyVisible) {
          index++;
          continue;
        }

        // Template items share indices with _children, so only indices inside _items have a
        // context to update.
        if (index < _items.Count) {
          _items[index].ctx.Display.Index = displayCount;
        }
        displayCount++;

        if (child.ReallyVisible) {
          ChildProps childProps = child.ChildProperties as ChildProps;
          measureChildren.Add(new(child, childProps, _GetChildSize(childProps), _GetChildMargin(childProps)));
        }

        index++;
      }

      Display.Count = displayCount;
      int childCount = measureChildren.Count;
      var items = new BoxPanelFlexItem[childCount];

      for (int i = 0; i < childCount; i++) {
        FlexMeasureChild child = measureChildren[i];
        // Auto sizes are measured for a natural basis; Fill starts at basis 0 and, unless grow is
        // set explicitly, grows with weight 1.
        float basis = _vertical ? child.Size.Height.Value : child.Size.Width.Value;
        bool fillsMainAxis = basis == LayoutSize.Fill;
        if (basis == LayoutSize.Auto) {
          _MeasureFlexBasis(child, mw, mh, mypadding, clip);
          basis = _vertical ? child.Widget.MeasuredHeight : child.Widget.MeasuredWidth;
        } else if (fillsMainAxis) {
          basis = 0;
        }

        SizeF childMinSize = child.Widget.MinSize.GridFitClosest(this.Engine.ScaleFactor);
        SizeF childMaxSize = child.Widget.MaxSize.GridFitClosest(this.Engine.ScaleFactor);
        float minimumMain = _vertical ? childMinSize.Height : childMinSize.Width;
        float maximumMain = _vertical ? childMaxSize.Height : childMaxSize.Width;
        int minimum = _FlexMinimumPixels(minimumMain);
        int maximum = _FlexMaximumPixels(maximumMain);
        if (float.IsNaN(basis)) {
          throw new FlexMeasurementRangeException("BoxPanel flex preferred main-axis size is not a number.");
        }

        basis = this.Engine.GridFitClosest(basis);
        // Non-positive maximum means unbounded, and a maximum below the minimum is raised to it.
        // Example: min 10, max 5 gives upper 10, so basis 3 becomes 10.
        float upperLimit = maximumMain > 0 ? maximumMain : float.PositiveInfinity;
        if (upperLimit < minimumMain) { upperLimit = minimumMain; }
        if (basis < Math.Max(0, minimumMain)) { basis = Math.Max(0, minimumMain); }
        if (basis > upperLimit) { basis = upperLimit; }
        // An Auto child measuring infinite with no maximum reaches this throw.
        if (float.IsNaN(basis) || float.IsInfinity(basis)) {
          throw new FlexMeasurementRangeException("BoxPanel flex preferred main-axis size exceeds the allocator pixel range.");
        }

        int preferred = _FlexPixels(basis, "preferred main-axis size");
        double grow = 0;
        double shrink = 0;
        // Explicit grow overrides the Fill default, so a Fill child with grow 0 stays at its
        // basis.
        if (child.Props != null && child.Props.GrowProp != null && child.Props.GrowProp.IsSet) {
          grow = child.Props.GrowProp.Value;
        } else if (fillsMainAxis) {
          grow = 1;
        }

        if (child.Props != null && child.Props.ShrinkProp != null && child.Props.ShrinkProp.IsSet) {
          shrink = child.Props.ShrinkProp.Value;
        }

        // Clamped again in pixel space, with the maximum raised to the minimum when they cross.
        int effectiveMaximum = Math.Max(maximum, minimum);
        preferred = Math.Max(minimum, Math.Min(preferred, effectiveMaximum));
        items[i] = new(preferred, minimum, maximum, grow, shrink);
        child.AllocatedPixels = preferred;
      }

      // Overhead starts as the main-axis padding and then adds each child's main-axis margins.
      long layoutPixels = 0;
      long panelMain = _FlexPixelsWide(_vertical ? mypadding.Top : mypadding.Left, "panel padding");
      long panelFar = _FlexPixelsWide(_vertical ? mypadding.Bottom : mypadding.Right, "panel padding");
      try {
        layoutPixels = checked(panelMain + panelFar);
      } catch (OverflowException ex) {
        throw new FlexMeasurementRangeException("BoxPanel flex panel padding sum overflowed.", ex);
      }

      for (int i = 0; i < childCount; i++) {
        Padding margin = measureChildren[i].Margin;
        long childMain = _FlexPixelsWide(_vertical ? margin.Top : margin.Left, "child margin");
        long childFar = _FlexPixelsWide(_vertical ? margin.Bottom : margin.Right, "child margin");
        long childOverhead;
        try {
          childOverhead = checked(childMain + childFar);
        } catch (OverflowException ex) {
          throw new FlexMeasurementRangeException("BoxPanel flex child margin sum overflowed.", ex);
        }

        try {
          layoutPixels = checked(layoutPixels + childOverhead);
        } catch (OverflowException ex) {
          throw new FlexMeasurementRangeException("BoxPanel flex layout overhead overflowed.", ex);
        }
      }

      // Gap matches the legacy pass and OnLayout. Example: a 4px gap with 3 children adds 8px of
      // overhead.
      float gap = Math.Max(_spacing, _sepsize);
      long gapPixels = _FlexPixelsWide(gap, "inter-child spacing");
      long gapTotal;
      try {
        gapTotal = checked(gapPixels * Math.Max(0, childCount - 1));
      } catch (OverflowException ex) {
        throw new FlexMeasurementRangeException("BoxPanel flex inter-child spacing overflowed.", ex);
      }

      try {
        layoutPixels = checked(layoutPixels + gapTotal);
      } catch (OverflowException ex) {
        throw new FlexMeasurementRangeException("BoxPanel flex layout overhead overflowed.", ex);
      }

      long mainConstraintPixels = _FlexPixelsWide(mm.Span, "exact main-axis constraint");
      long available;
      try {
        // Example: an exact 300px constraint with 40px of overhead leaves 260px; overhead above
        // the constraint clamps to 0.
        available = Math.Max(0L, checked(mainConstraintPixels - layoutPixels));
      } catch (OverflowException ex) {
        throw new FlexMeasurementRangeException("BoxPanel flex available content size overflowed.", ex);
      }

      if (available > int.MaxValue) {
        throw new FlexMeasurementRangeException("BoxPanel flex available content exceeds the allocator pixel range.");
      }

      // Allocations are read back by the same index as the items array, and the child is
      // re-measured at each one.
      int[] allocated = BoxPanelFlexAllocator.Allocate((int)available, items);
      for (int i = 0; i < childCount; i++) {
        FlexMeasureChild child = measureChildren[i];
        child.AllocatedPixels = allocated[i];
        _MeasureFlexChild(child, allocated[i], mw, mh, mypadding, clip);
      }

      // Extents come from measured sizes rather than allocations, so a child that ignored its
      // allocation still shapes the panel.
      double crossContent = 0;
      bool hasFillCrossAlignment = false;
      double mainContent = _vertical ? mypadding.Top + (double)mypadding.Bottom : mypadding.Left + (double)mypadding.Right;

      for (int i = 0; i < childCount; i++) {
        FlexMeasureChild child = measureChildren[i];

        if (i > 0) { mainContent += gap; }
        if (_vertical) {
          mainContent += child.Margin.Top + (double)child.Widget.MeasuredHeight + child.Margin.Bottom;
          double crossOuter = (double)child.Widget.MeasuredWidth + (double)child.Margin.Left + child.Margin.Right;
          crossContent = Math.Max(crossContent, crossOuter);
          if (child.Size.Width.Value == LayoutSize.Fill) { hasFillCrossAlignment = true; }
        } else {
          mainContent += child.Margin.Left + (double)child.Widget.MeasuredWidth + child.Margin.Right;
          double crossOuter = (double)child.Widget.MeasuredHeight + (double)child.Margin.Top + child.Margin.Bottom;
          crossContent = Math.Max(crossContent, crossOuter);
          if (child.Size.Height.Value == LayoutSize.Fill) { hasFillCrossAlignment = true; }
        }
      }

      float totalCrossPadding = _vertical ? mypadding.TotalWidth : mypadding.TotalHeight;
      // Natural cross extent resolved against the cross spec gives the span used for stretching
      // Fill children.
      float unspecifiedCross = Mezz.Resolve(_FlexFloat(crossContent + totalCrossPadding, "cross-axis extent"), mo, this.Engine);
      // Cross Fill children are stretched only when the cross axis is not exact, mirroring the
      // legacy second pass; crossContent is then rebuilt from the new sizes.
      if (hasFillCrossAlignment && mo.Spec != MeasureSpec.Exactly) {
        float crossContentSpan = Math.Max(0, unspecifiedCross - totalCrossPadding);
        for (int i = 0; i < childCount; i++) {
          FlexMeasureChild child = measureChildren[i];
          float crossSize = _vertical ? child.Size.Width.Value : child.Size.Height.Value;
          if (crossSize != LayoutSize.Fill) { continue; }

          _MeasureFlexCrossFill(child, crossContentSpan, mw, mh, clip);
        }

        crossContent = 0;
        for (int i = 0; i < childCount; i++) {
          FlexMeasureChild child = measureChildren[i];
          double crossOuter = _vertical ? (double)child.Widget.MeasuredWidth + (double)child.Margin.Left + child.Margin.Right : (double)child.Widget.MeasuredHeight + (double)child.Margin.Top + child.Margin.Bottom;
          crossContent = Math.Max(crossContent, crossOuter);
        }
      }

      // The main extent already includes padding; the cross extent gets it added here.
      float measuredCross = Mezz.Resolve(_FlexFloat(crossContent + totalCrossPadding, "final cross-axis extent"), mo, this.Engine);
      float measuredMain = Mezz.Resolve(_FlexFloat(mainContent, "final main-axis extent"), mm, this.Engine);
      if (_vertical) {
        SetMeasureSize(measuredCross, measuredMain);
      } else {
        SetMeasureSize(measuredMain, measuredCross);
      }
    }

    /// <summary>
    /// Narrows a double to float, throwing the range exception if it would not fit.
    /// </summary>
    float _FlexFloat(double value, string dimension) {
      if (double.IsNaN(value) || double.IsInfinity(value) || value < float.MinValue || value > float.MaxValue) {
        throw new FlexMeasurementRangeException("BoxPanel flex " + dimension + " exceeds the engine measurement range.");
      }

      return (float)value;
    }

    /// <summary>
    /// Every call is counted. mm and mo are the main and cross specs for the current orientation. A
    /// range exception in the flex path warns once and falls through to the legacy measurement
    /// below.
    /// </summary>
    protected override void OnMeasure(Mezz mw, Mezz mh, RectangleF clip) {
      _CountFlexProbeMeasure();
      Mezz mm = _vertical ? mh : mw;
      Mezz mo = _vertical ? mw : mh;
      Padding mypadding = GetPadding();

      if (mm.Spec == MeasureSpec.Exactly && _everHadFlexProps && _HasVisibleFlexWeights()) {
        try {
          _MeasureFlex(mw, mh, mm, mo, mypadding, clip);
          return;
        }
        catch (FlexMeasurementRangeException ex) {
          _WarnFlexMeasurement("range guard triggered. Falling back to legacy measurement.", ex.Message);
        }
      }

      // measuredm accumulates padding, gaps and the outer sizes of non-Fill children along the
      // main axis, while size tracks the largest cross outer size; main-axis Fill children are
      // deferred.
      float measuredm = 0;
      bool first = true;
      List<Widget> deferredChildren = new();
      float size = 0;

      bool fillem = false;

      if (_vertical) { measuredm += mypadding.TotalHeight; }
      else { measuredm += mypadding.TotalWidth; }
      int displayCount = 0;
      int index = 0;
      while (index < _children.Count) {
        Widget child = _children.Items[index];
        if (_data == null && !child.ReallyVisible) {
          index++;
          continue;  // skip
        }

        if (index < _items.Count) {
          _items[index].ctx.Display.Index = displayCount;
        }
        displayCount++;

        if (child.ReallyVisible) {
          ChildProps childprops = child.ChildProperties as ChildProps;
          LayoutSize cs = _GetChildSize(childprops);

          if (_vertical? (cs.Width.Value == LayoutSize.Fill):(cs.Height.Value == LayoutSize.Fill)) {
            fillem = true;
          }

          // The gap is added before every visible child except the first.
          if (!first) {
            measuredm += Math.Max(_spacing, _sepsize);
          } else { first = false; }

          if (_vertical? (cs.Height.Value == LayoutSize.Fill):(cs.Width.Value == LayoutSize.Fill)) {
            deferredChildren.Add(child);
          }
          else {
            Padding margin = _GetChildMargin(childprops);

            if (mm.Spec == MeasureSpec.Exactly) {
              if (_vertical) {
                // Passing measuredm as used space measures the child against what remains of the
                // main constraint.
                Mezz.MeasureChild(child, margin, cs, mw, mypadding.TotalWidth, mh, measuredm, clip);
                size = Math.Max(size, child.MeasuredWidth + margin.TotalWidth);
              } else {
                Mezz.MeasureChild(child, margin, cs, mw, measuredm, mh, mypadding.TotalHeight, clip);
                size = Math.Max(size, child.MeasuredHeight + margin.TotalHeight);
              }
            } else {
              if (_vertical) {
                Mezz.MeasureChild(child, margin, cs, mw, mypadding.TotalWidth, mh, measuredm, clip);
                size = Math.Max(size, child.MeasuredWidth + margin.TotalWidth);
              } else {
                Mezz.MeasureChild(child, margin, cs, mw, measuredm, mh, mypadding.TotalHeight, clip);
                size = Math.Max(size, child.MeasuredHeight + margin.TotalHeight);
              }
            }
            measuredm += _vertical? child.MeasuredHeight + margin.TotalHeight : child.MeasuredWidth + margin.TotalWidth;
          }
        }

        index++;
      }

      Display.Count = displayCount;

      int numDeferred = deferredChildren.Count;
      if (numDeferred > 0) {
        if (mm.Spec == MeasureSpec.Exactly) {
          int each, extra;
          // Remaining pixels are divided evenly, and the remainder goes one pixel each to the
          // first deferred children. Example: 100px over 3 children gives 34, 33 and 33.
          each = Math.DivRem(_engine.ConvertToPixels(mm.Span - measuredm), numDeferred, out extra);
          foreach (Widget child in deferredChildren) {
            ChildProps childprops = child.ChildProperties as ChildProps;
            LayoutSize cs = _GetChildSize(childprops);
            Padding margin = _GetChildMargin(childprops);

            // Post-decrement hands out the extra pixel while extra is still positive.
            float eachinches = _engine.ConvertFromPixels(each + (extra-- > 0 ? 1 : 0));
            float measuredwm;

            if (_vertical) {
              Mezz.MeasureChild(child, margin, cs, mw, mypadding.TotalWidth, Mezz.Exactly(eachinches), 0, clip);
              measuredwm = child.MeasuredHeight;
              size = Math.Max(size, child.MeasuredWidth + margin.TotalWidth);
            } else {
              Mezz.MeasureChild(child, margin, cs, Mezz.Exactly(eachinches), 0, mh, mypadding.TotalHeight, clip);
              measuredwm = child.MeasuredWidth;
              size = Math.Max(size, child.MeasuredHeight + margin.TotalHeight);
            }

            measuredm += (_vertical ? child.MeasuredHeight + margin.TotalHeight : child.MeasuredWidth + margin.TotalWidth);
            // A child that took less than offered frees space, so the rest is re-divided among the
            // remaining deferred children.
            if ((--numDeferred > 0) && (measuredwm < eachinches)) {
              each = Math.DivRem(_engine.ConvertToPixels(mm.Span - measuredm), numDeferred, out extra);
            }
          }
        } else {
          // Without an exact main constraint there is nothing to share, so Fill is measured as
          // Auto.
          foreach (Widget child in deferredChildren) {
            ChildProps childprops = child.ChildProperties as ChildProps;
            Padding margin = _GetChildMargin(childprops);
            LayoutSize cs = _GetChildSize(childprops);
            if (_vertical) {
              cs.Height = LayoutSize.Auto;
            } else {
              cs.Width = LayoutSize.Auto;
            }
            if (_vertical) {
              Mezz.MeasureChild(child, margin, cs, mw, mypadding.TotalWidth, mh, measuredm, clip);
              size = Math.Max(size, child.MeasuredWidth + margin.TotalWidth);
            } else {
              Mezz.MeasureChild(child, margin, cs, mw, measuredm, mh, mypadding.TotalHeight, clip);
              size = Math.Max(size, child.MeasuredHeight + margin.TotalHeight);
            }
            measuredm += (_vertical ? child.MeasuredHeight + margin.TotalHeight : child.MeasuredWidth + margin.TotalWidth);
          }
        }
      }

      // second pass for Fill alignment
      if (fillem && mo.Spec != MeasureSpec.Exactly) {
        // Cross-Fill children narrower than the largest cross extent are re-measured at that
        // extent, keeping their main size fixed.
        index = 0;
        while (index < _children.Count) {
          Widget child = _children.Items[index++];
          ChildProps childprops = child.ChildProperties as ChildProps;
          LayoutSize cs = _GetChildSize(childprops);
          if (child.ReallyVisible) {
            if (_vertical && (cs.Width == LayoutSize.Fill) && (child.MeasuredWidth < size)) {
              Mezz.MeasureChild(child, Padding.ZeroPadding, cs, Mezz.Exactly(size), 0, Mezz.Exactly(child.MeasuredHeight), 0, clip);
            } else if (!_vertical && (cs.Height == LayoutSize.Fill) && (child.MeasuredHeight < size)) {
              Mezz.MeasureChild(child, Padding.ZeroPadding, cs, Mezz.Exactly(child.MeasuredWidth), 0, Mezz.Exactly(size), 0, clip);
            }
          }
        }
      }

      measuredm = Mezz.Resolve(measuredm, mm, this.Engine);
      if (_vertical) {
        // Padding is added only after the second pass, so that pass compared against content size.
        size += mypadding.TotalWidth;
      } else {
        size += mypadding.TotalHeight;
      }

      if (_vertical) {
        SetMeasureSize(Mezz.Resolve(size, mw, this.Engine), measuredm);
      } else {
        SetMeasureSize(measuredm, Mezz.Resolve(size, mh, this.Engine));
      }

    }

    /// <summary>
    /// Walks visible children with a cursor, places separators and works out gravity positions,
    /// lays out unpegged children at once, then handles pegged children in vertical mode.
    /// </summary>
    protected override void OnLayout(float ox, float oy, int oz, float w, float h, float scrolledx, float scrolledy, float clipx, float clipy, float clipw, float cliph) {
      base.OnLayout(ox,oy,oz,w,h,scrolledx,scrolledy,clipx,clipy,clipw,cliph);
      Padding mypadding = GetPadding();

      int childbasez;

      // Children and separators are placed above the panel's own thickness.
      childbasez = oz + BaseThickness + 1;

      float curx;
      float cury;
      float finalx;
      float finaly;
      int i;
      bool first;
      List<Tuple<Widget,int,float,float>> setsizes;

      curx = ox + mypadding.Left;
      cury = oy + mypadding.Top;

      setsizes = new List<Tuple<Widget,int,float,float>>();

      first = true;
      i = 0;
      while (i < _children.Count) {
        Widget child = _children.Items[i++];
        ChildProps childprops = (child.ChildProperties as ChildProps);

        // A hidden child also hides its separator.
        if (!child.ReallyVisible) {
          if (_GetChildSepnode(childprops) != null) { _GetChildSepnode(childprops).Hide(); }
          continue;
        }

        Padding childmargin = _GetChildMargin(childprops);

        if (!first) {
          // The separator is centred in the gap. Example: spacing 10 and sepsize 2 give a 10px gap
          // with a 4px offset. It spans the full panel cross size from ox or oy, ignoring padding.
          if (_GetChildSepnode(childprops) != null) {
            // this only works for fixed size separatorgaps
            float sizeofgap = this.Engine.GridFitClosest((Math.Max(_spacing, _sepsize) - _sepsize)/2f);
            if (sizeofgap < 0) { sizeofgap = 0; }

            if (_vertical) {
              _GetChildSepnode(childprops).Show(Nodes.Self, ox, cury + sizeofgap, w, _sepsize, childbasez);
            } else {
              _GetChildSepnode(childprops).Show(Nodes.Self, curx + sizeofgap, oy, _sepsize, h, childbasez);
            }
          }

          if (_vertical) {
            cury += Math.Max(_spacing, _sepsize);
          } else {
            curx += Math.Max(_spacing, _sepsize);
          }
        } else {
          first  = false;
          // The first visible child never shows a separator.
          if (_GetChildSepnode(childprops) != null) { _GetChildSepnode(childprops).Hide(); }
        }

        if (_vertical) {
          _GetChildPeg(childprops, out int childpeg);

          // Left gravities align to the left margin, right gravities to the right edge, and
          // anything else centres, grid-fitted down. The recorded x includes the margin, while the
          // top margin is added later.
          if ((_GetChildGravity(childprops) == "topleft" || _GetChildGravity(childprops) == "middleleft" || _GetChildGravity(childprops) == "bottomleft")) {
            finalx = curx + childmargin.Left;
            setsizes.Add(Tuple.Create(child, childpeg, finalx, cury));
          } else if ((_GetChildGravity(childprops) == "topright" || _GetChildGravity(childprops) == "middleright" || _GetChildGravity(childprops) == "bottomright")) {
            finalx = curx + (w - mypadding.TotalWidth) - (childmargin.Right + child.MeasuredWidth);
            setsizes.Add(Tuple.Create(child, childpeg, finalx, cury));
          } else {
            float totalchildw = child.MeasuredWidth + childmargin.TotalWidth;
            finalx = this.Engine.GridFitDown(curx + ((w - mypadding.TotalWidth) / 2) + childmargin.Left - (totalchildw/2));
            setsizes.Add(Tuple.Create(child, childpeg, finalx, cury));
          }

          cury += childmargin.Top + child.MeasuredHeight + childmargin.Bottom;
        } else {
          _GetChildPeg(childprops, out int childpeg);

          // Horizontal mirrors the vertical case: the recorded y includes the cross margin, and
          // the left margin is added when laying out.
          if ((_GetChildGravity(childprops) == "topleft" || _GetChildGravity(childprops) == "topright" || _GetChildGravity(childprops) == "topcenter")) {
            finaly = cury + childmargin.Top;
            setsizes.Add(Tuple.Create(child, childpeg, curx, finaly));
          } else if ((_GetChildGravity(childprops) == "bottomleft" || _GetChildGravity(childprops) == "bottomcenter" || _GetChildGravity(childprops) == "bottomright")) {
            finaly = cury + (h - mypadding.Bottom) - (childmargin.Bottom + child.MeasuredHeight);
            setsizes.Add(Tuple.Create(child, childpeg, curx, finaly));
          } else {
            float totalchildh = child.MeasuredHeight + childmargin.TotalHeight;
            finaly = this.Engine.GridFitDown(cury + ((h - mypadding.TotalHeight) / 2) + childmargin.Top - (totalchildh/2));
            setsizes.Add(Tuple.Create(child, childpeg, curx, finaly));
          }

          curx += childmargin.Left + child.MeasuredWidth + childmargin.Right;
        }
      }

      // Peg 0 lays out now; the others wait for the pegging pass.
      List<Tuple<Widget,int,float,float>> peggedChildren = new();
      foreach (Tuple<Widget,int,float,float> t in setsizes) {
        if (t.Item2 != 0) {
          peggedChildren.Add(t);
        } else {
          Widget child = t.Item1;
          ChildProps childprops = child.ChildProperties as ChildProps;
          Padding childmargin = _GetChildMargin(childprops);
          // Positions are grid-fitted before the main-axis margin is added.
          finalx = this.Engine.GridFitClosest(t.Item3);
          if (!_vertical) { finalx += childmargin.Left; }
          finaly = this.Engine.GridFitClosest(t.Item4);
          if (_vertical) { finaly += childmargin.Top; }
          child.Layout(finalx, finaly, childbasez, child.MeasuredWidth, child.MeasuredHeight, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
        }
      }

      List<Tuple<Widget,int,float,float>> delayedChildren = new();

      // The pegging pass runs only in vertical orientation.
      if (_vertical) {

        // alreadyPegged[k-1] is the line a child with peg k sticks to. Slot 0 is the visible top
        // plus _pegstart, and each stuck child sets the next slot below itself. Indexing reads
        // slot peg-1 and writes slot peg, so pegs from 1 to 19 fit the 20 slots.
        float[] alreadyPegged = new float[20];
        alreadyPegged[0] = oy + scrolledy + _pegstart;
        cury = oy + mypadding.Top;

        i = 0;
        while (i < peggedChildren.Count) {
          Tuple<Widget,int,float,float> t = peggedChildren[i++];
          Widget child = t.Item1;
          int childpeg = t.Item2;

          finalx = this.Engine.GridFitClosest(t.Item3);
          cury = this.Engine.GridFitClosest(t.Item4);

          ChildProps childprops = child.ChildProperties as ChildProps;
          Padding childmargin = _GetChildMargin(childprops);

          // A child whose position would scroll above its line is stuck there instead. Example:
          // line at 100, child at 80 with outer height 30 sticks at 100 and moves the next line to
          // 130.
          if ((cury - alreadyPegged[childpeg-1]) <= 0) {
            delayedChildren.Add(Tuple.Create(child, childpeg, finalx, alreadyPegged[childpeg-1]));
            alreadyPegged[childpeg] = alreadyPegged[childpeg-1] + childmargin.Top + child.MeasuredHeight + childmargin.Bottom;
          } else {
            child.Layout(finalx, cury + childmargin.Top, childbasez, child.MeasuredWidth, child.MeasuredHeight, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
            cury += childmargin.Top + child.MeasuredHeight + childmargin.Bottom;
          }
        }

        // Each stuck child is checked against later pegged entries with a lower peg that are also
        // at their line; on a collision it goes to -1000, which the comment below describes as
        // offscreen.
        i = 0;
        // may not resolve colliding, in which case it just ends up offscreen
        while (i < delayedChildren.Count) {
          Tuple<Widget,int,float,float> t = delayedChildren[i++];
          Widget child = t.Item1;
          int childpeg = t.Item2;
          finalx = this.Engine.GridFitClosest(t.Item3);
          cury = this.Engine.GridFitClosest(t.Item4);

          bool nocollide = true;

          int j = i;
          while (j < peggedChildren.Count) {
            Tuple<Widget,int,float,float> t2 = peggedChildren[j++];
            int peg2 = t2.Item2;
            float cur2 = t2.Item4;
            if (peg2 < childpeg && (cur2 - alreadyPegged[peg2] <= 0)) {
              nocollide = false;
              break;
            }
          }

          if (nocollide) {
            child.Layout(finalx, cury, childbasez, child.MeasuredWidth, child.MeasuredHeight, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
          } else {
            cury = -1000;
            child.Layout(finalx, cury, childbasez, child.MeasuredWidth, child.MeasuredHeight, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
          }
        }
      }
    }

    /// <summary>
    /// Separators and display indices depend on visibility, so any visibility change relayouts.
    /// </summary>
    protected override void OnChildVisibilityChanged(Widget child) {
      RequestLayout();
    }

    /// <summary>
    /// Existing items are rebound by their index, items are stamped while data outnumbers children,
    /// then trailing children are removed until only j remain; with no data source j stays 0.
    /// Example: 5 items and 3 entries rebind 0 to 2 and remove two; 7 entries add two.
    /// </summary>
    void RefreshDataItems() {
      int i = 0;
      int j = 0;

      if (_data == null) { while (i < _items.Count) { _items[i++].ctx.Data = null; } }
      else {
        while (i < _items.Count) { // iterate each old instantiated item first
          BoxPanelItemTemplateInstance t = _items[i++];
          // Entries past the new data count lose their data; the trailing removal below then drops
          // them.
          if (t.ctx.Data != null) {
            if (t.ctx.Index < _data.Count) {
              t.ctx.Data = _data[t.ctx.Index];
            } else {
              t.ctx.Data = null;
            }
          } else {
            if (t.ctx.Index < _data.Count) {
              t.ctx.Data = _data[t.ctx.Index];
            }
          }
        }
        j = _data.Count;
        while (i < j) {
          // The comparison is against the child count, so stamping starts only after every
          // existing child has a slot.
          if (i >= _children.Count) { // more data than children, add more children
            AddTemplateChild(_template.Instantiate());
            // Replaces the 1-based index set in AddTemplateChild with the 0-based data index.
            _items[_items.Count-1].ctx.Index = i;
            _items[_items.Count-1].ctx.Data = _data[i];
          }
          i++;
        }
      }

      while (j < _children.Count) { // finally: if there are more children than data
        // Removes from the end: hide the separator, detach, dispose, and drop the matching item.
        Widget child = _children.Items[_children.Count-1];      
        ChildProps childprops = child.ChildProperties as ChildProps;
        if (_GetChildSepnode(childprops) != null) { _GetChildSepnode(childprops).Hide(); }
        RemoveChild(child);
        child.Dispose();
        _items.RemoveAt(_items.Count-1);
      }
    }

    /// <summary>
    /// When selectionobject is set, the raw object is published in the scope and the cached value
    /// cleared so the expression re-evaluates for it; otherwise the object passes through
    /// unchanged.
    /// </summary>
    object ConvertSelectionObject(object o) {
      if (_selectionobjectprop.IsSet) {
        _listscope.Set("selectionobject", o);
        _selectionobjectprop.ClearCache();
        return _selectionobjectprop.Value;
      }
      return o;
    }

    /// <summary>
    /// Toggles the converted object and records it as the next range anchor.
    /// </summary>
    public void SelectionClick(Selection selection, object o, string type) {
      o = ConvertSelectionObject(o);
      selection.Toggle(o, type);
      selection.LastObject = o;
    }

    /// <summary>
    /// Requires a bound data source. Items are scanned in data order, and everything between the
    /// anchor and the clicked item, both included, gets one action: removed if the clicked item was
    /// already selected, otherwise added. Example: data A B C D, anchor B, clicking an unselected D
    /// adds B, C and D.
    /// </summary>
    public void SelectionClickRange(Selection selection, object o, string type) {
      object converted = ConvertSelectionObject(o);
      object anchor = selection.LastObject;
      if (anchor == null || converted == anchor) {
        // Passes the original object, because SelectionClick converts it again.
        SelectionClick(selection, o, type);
        return;
      }

      selection.LastObject = converted;
      bool inrange = true;
      int i = 0;
      bool che = selection.Contains(converted);

      while (i < _data.Count) {
        object item = ConvertSelectionObject(_data[i++]);
        if (inrange) {
          // When the anchor is met first, the endpoints swap so the scan stops at the clicked
          // item; otherwise it stops at the anchor. Comparison is by reference.
          if (item == anchor) {
            inrange = false;
            
            // (swap anchor to current
            if (che) { selection.Remove(item); } else { selection.Add(item, type); }
            object tmp = anchor;
            anchor = converted;
            converted = tmp;
          } else if (item == converted) {
            inrange = false;
            if (che) { selection.Remove(item); } else { selection.Add(item, type); }
          }
        } else {
          if (che) { selection.Remove(item); } else { selection.Add(item, type); }
          if (item == anchor) { break; }
        }
      }
    }
    #endregion

    #region Selection Revamp
    /// <summary>
    /// Exposes the bound data source.
    /// </summary>
    public object property_data => _data;

    /// <summary>
    /// Notifies the load context only when the count changes, since both measure paths assign it on
    /// every pass.
    /// </summary>
    public class DisplayProperties {
      BoxPanel _parent;
      int _count;
      public DisplayProperties(BoxPanel parent) { _parent = parent; }
      public int Count { get => _count; set {
        if (_count == value) { return; }
        _count = value;
        _parent.LoadContext.BrooContext.NotifyChanged(this);
      } }
      public int property_count => _count;
    }
    #endregion
  }
}
