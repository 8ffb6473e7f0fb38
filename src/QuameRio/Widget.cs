/*
 * Abstract base for widgets. It stores markup-settable properties, turns them into render nodes,
 * and takes part in the visibility, measure, layout and input passes. Property setters only record
 * values and call Dirty. Update then runs _PreUpdate, and for really visible dirty widgets also
 * _Update, where each property is consumed once through IfDirtyDoClean. Visibility is computed
 * top-down by update_really_visible, which maps or unmaps render nodes and runs show and hide
 * actions. Layout requests bubble up to the owning window, and Measure and Layout run OnMeasure
 * and OnLayout only when their inputs changed. Tooltip display state lives in static fields shared
 * by all widgets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;

using Base;
using Meltelio;
using Zendazo;
using Zendazo.Runtime;
using QuameRio;
using System;

namespace QuameRio
{
	/// <summary>
	/// Subclasses override OnMeasure, OnLayout, _Update, _Map/_Unmap and the On...Changed hooks.
	/// The base versions position backgrounds, padding, transitions and the hit quad.
	/// </summary>
	public abstract class Widget : ScriptObject, IZendazoPropertyHost, ILayoutTransitionHost, IDisposable
	{
		/// <summary>
		/// Per-instance id taken from the static counter __id in the constructor, so the first
		/// widget gets 1. It appears in Name, so widgets with the same name or type can be told
		/// apart.
		/// </summary>
		ulong _id;
		static ulong __id = 1;
		/// <summary>
		/// Tooltip state shared by all widgets: the tooltip widget currently on screen, the widget
		/// and engine that last asked for a tooltip, and the pending hover timer id, where 0 means
		/// no timer is pending.
		/// </summary>
		private static ToolTipWidget __currtooltipwidget;
		private static Engine __lasttooltipengine;
		private static Widget __lasttooltipwidget;
		private static int __lasttooltiphovertimer;
		protected readonly LoadContext _loadcontext;
		protected Engine _engine;
		private Widget _parent;
		private ToolTipWidget _tooltipwidget;
		private object _tooltip;
		private string _tooltipdir = "top";
		private bool _tooltipnearmouse;
		private bool _tooltipenabled = true;
		private SizeF _tooltippadding;
		private string _name = "";
		/// <summary>
		/// Created on first registration. Entries are stored under this widget, and each key string
		/// maps to one callback, with "" tried after the exact key as a catch-all.
		/// </summary>
		private Dictionary<Widget, Dictionary<string, Func<KeyEvent, bool>>> _keyhandlers;
		private FastArray<Trigger> _triggers;
		/// <summary>
		/// Children added through AddChild/AddChildBefore; _internal_children holds widgets added
		/// with AddInternalChild. Both lists take part in visibility, dirty flushing and disposal,
		/// but only _children is searched for key handlers.
		/// </summary>
		public FastArray<Widget> _children;
		public FastArray<Widget> _internal_children;
		protected string _widgettype;
		public StyleRoot InlineStyle;
		private Zendazo.IAction _seen_action;
		private string _backgroundname;
		private DrawNode _background;
		private string _innerbackgroundname;
		private DrawNode _innerbackground;
		private string _overlayname;
		private DrawNode _overlay;
		/// <summary>
		/// Render-node pair: Self carries this widget's transform, clip, backgrounds and hit quad,
		/// and Children parents the children's nodes. When SelfIsOurs is false, Self is the
		/// parent's Children node, shared rather than owned.
		/// </summary>
		public struct WidgetNodes
		{
			public RenNode Self;
			public RenNode Children;
			public bool SelfIsOurs;
		}
		public WidgetNodes Nodes;
		/// <summary>
		/// Bit set built from Flags. A new widget starts visible and sensitive but not
		/// ReallyVisible; update_really_visible computes that once the widget is parented.
		/// </summary>
		protected int _flags = Widget.Flags.Sensitive | Widget.Flags.Visible;
		protected class Flags
		{
			public const int Dirty = 0x1;
			public const int Sensitive = 0x2;
			public const int Selected = 0x4;
			public const int Selected2 = 0x8;
			public const int Marked = 0x10;
			public const int Checked = 0x20;
			public const int Subscribed = 0x40;
			public const int Pressed = 0x80;
			public const int Hovered = 0x100;
			public const int Visible = 0x200;
			public const int ReallyVisible = 0x400;
			public const int ForceLayout = 0x800;
			public const int LayoutRequired = 0x1000;
			public const int Debug = 0x2000;
			public const int InitiallyPressed = 0x4000;
			public const int LongPressed = 0x8000;
			public const int HideOverride = 0x10000;
			public const int BlockKeys = 0x20000;
			public const int Floated = 0x40000;
			public const int Mapped = 0x80000;
			public const int Pegged = 0x100000;
			public const int BackGroundShadow = 0x200000;
		}

		public WidgetState State;
		public object ChildProperties;

		public const int BITS_FOR_WIN = 3;
		public const int BITS_FOR_WIDGET = 6;
		public const int BITS_FOR_OPS = 6;
		public const int WINDEPTH_MAX = 4095;
		public const int WIDGETDEPTH_MAX = 63;
		internal const byte StateGateFieldsDeclared = 0;

		protected PointF _rootlocation;
		/// <summary>
		/// Tooltip markup properties. The setters only store the value, and _Update copies dirty
		/// ones into the _tooltip* fields. tooltip and tooltipobject write the same property.
		/// </summary>
		ReferenceObjectZendazoProperty<ToolTipWidget> _tooltipwidgetprop;
		[ZendazoProperty("tooltipwidget", Type = typeof(object))] public object __tooltipwidgetprop { set { _tooltipwidgetprop.Set(this, value); } }
		ReferenceObjectZendazoProperty<object> _tooltipprop;
		[ZendazoProperty("tooltip", Type = typeof(string))] public object __tooltipprop { set { _tooltipprop.Set(this, value); } }
		[ZendazoProperty("tooltipobject", Type = typeof(object))] public object __tooltipobjprop { set { _tooltipprop.Set(this, value); } }
		StringZendazoProperty _tooltipdirprop = new StringZendazoProperty("top");
		[ZendazoProperty("tooltipdir", Type = typeof(string))] public object __tooltipdirprop { set { _tooltipdirprop.Set(this, value); } }
		BoolZendazoProperty _tooltipnearmouseprop = new BoolZendazoProperty(false);
		[ZendazoProperty("tooltipnearmouse", Type = typeof(bool))] public object __tooltipnearmouseprop { set { _tooltipnearmouseprop.Set(this, value); } }
		BoolZendazoProperty _tooltipenabledprop = new BoolZendazoProperty(true);
		[ZendazoProperty("tooltipenabled", Type = typeof(bool))] public object __tooltipenabledprop { set { _tooltipenabledprop.Set(this, value); } }
		SizeFZendazoProperty _tooltippaddingprop;
		[ZendazoProperty("tooltippadding", Type = typeof(SizeF))] public object __tooltippaddingprop { set { _tooltippaddingprop.Set(this, value); } }

		/// <summary>
		/// When this widget owns the current tooltip, the old tooltip widget is hidden before the
		/// swap. The new one is shown only if the old one was actually visible, so changing
		/// tooltipwidget does not pop up a tooltip that was closed.
		/// </summary>
		void OnToolTipWidgetChanged(ToolTipWidget widget)
		{
			if (this == __lasttooltipwidget) {
				var res = HideToolTip();
				_tooltipwidget = widget;
				if (res)
					ShowToolTip();
			} else {
				_tooltipwidget = widget;
			}
		}
		/// <summary>
		/// An open tooltip for this widget is closed and reopened, so the tooltip widget's data
		/// action runs again with the new content.
		/// </summary>
		void OnToolTipChanged(object val)
		{
			_tooltip = val;
			if (this == __lasttooltipwidget && HideToolTip())
				ShowToolTip();
		}

		/// <summary>
		/// A tooltip counts only when tooltips are on in the engine, enabled on this widget, and
		/// the content is non-null. A string of only whitespace, such as "  ", counts as none.
		/// </summary>
		public bool HasToolTip {
			get {
				if (!_engine.TooltipsEnabledGlobally)
					return false;
				if (!_tooltipenabled)						// This widget might not want it
					return false;
				if (_tooltip == null)
					return false;
				if (_tooltip is string && ((string)_tooltip).Trim() == "")
					return false;

				return true;
			}
		}

		/// <summary>
		/// Falls back to DefaultToolTipWidget.Default when no tooltipwidget is set, and throws when
		/// neither exists. The tooltip's DataAction runs first with tooltipeventargs carrying this
		/// widget and the content, so the tooltip fills its layout before show_near places it using
		/// direction, padding and the near-mouse flag. Returns false only when HasToolTip is false.
		/// </summary>
		public bool ShowToolTip()
		{
			if (!HasToolTip)
				return false;
			if (_tooltipwidget == null) {
				_tooltipwidget = DefaultToolTipWidget.Default;
				if (_tooltipwidget == null)
					throw new Exception(String.Format("widget {0} uses tooltip, but has no tooltipwidget='' or <defaulttooltiplayout> widget defined", Name));
			}

			var scope = _tooltipwidget.DataAction.CreateScope();
			scope.Set("args", new tooltipeventargs(null, this, _tooltip));
			scope.Run();

			_tooltipwidget.AssociatedWidget = this;
			__currtooltipwidget = _tooltipwidget;
			__currtooltipwidget.NearPadding = _tooltippadding;
			__currtooltipwidget.method_show_near_(this, _tooltipdir, _tooltipnearmouse);
			return true;
		}

		/// <summary>
		/// True only for the widget that last requested a tooltip, and only while the shared
		/// tooltip widget is visible.
		/// </summary>
		public bool IsToolTipShown {
			get { return this == __lasttooltipwidget && IsAnyToolTipShown; }
		}

		/// <summary>
		/// Claims the shared tooltip slot for this widget and shows the tooltip without the hover
		/// delay.
		/// </summary>
		public bool ShowToolTipImmediate()
		{
			__lasttooltipwidget = this;
			__lasttooltipengine = _engine;
			return ShowToolTip();
		}

		const int TOOLTIP_SHOW_DELAY = 300;

		/// <summary>
		/// Hover entry point. It claims the tooltip slot, cancels a timer pending on the previous
		/// engine, and schedules a check after TOOLTIP_SHOW_DELAY (300) ms. The callback clears the
		/// stored id first, so HideToolTip will not try to remove a timer that already fired.
		/// </summary>
		public void SoonShowTooltip()
		{
			__lasttooltipwidget = this;
			if (__lasttooltiphovertimer != 0)
				__lasttooltipengine.Timers.Remove(__lasttooltiphovertimer);
			__lasttooltipengine = _engine;
			__lasttooltiphovertimer = _engine.Timers.AddOnce(TOOLTIP_SHOW_DELAY, a => {
				__lasttooltiphovertimer = 0;
				// At fire time the tooltip is shown only if the mouse position is known, no popup
				// is open, and the top hit under the pointer is still the widget that claimed the
				// slot. Moving to another widget within 300 ms therefore shows nothing here.
				if (!__lasttooltipengine.CurrentMousePosition.HasValue)
					return;
				if (__lasttooltipengine.IsPopupShown())
					return;
				var mme = __lasttooltipengine.CurrentMousePosition.Value;
				var hits = RenderHelper.HitTest(__lasttooltipengine.RootRenNode, mme.X, mme.Y, HitFlags.None);
				if (hits.Count > 0 && hits[0].Widget == __lasttooltipwidget)
					ShowToolTip();
			});
		}

		/// <summary>
		/// Cancels any pending hover timer, then hides whichever tooltip is on screen and detaches
		/// it from its widget. Returns true when a tooltip was visible; callers use this to decide
		/// whether to show it again.
		/// </summary>
		public static bool HideToolTip()
		{
			if (__lasttooltiphovertimer != 0) {
				__lasttooltipengine.Timers.Remove(__lasttooltiphovertimer);
				__lasttooltiphovertimer = 0;
			}

			if (IsAnyToolTipShown) {
				__currtooltipwidget.Visible = false;
				__currtooltipwidget.AssociatedWidget = null;
				return true;
			}
			return false;
		}

		static bool IsAnyToolTipShown {
			get { return __currtooltipwidget != null && __currtooltipwidget.Visible; }
		}

		int _longpresstimer = 0;

		/// <summary>
		/// _transformdirty makes the next OnLayout rebuild the Self transform. It is set when the
		/// angle or the bound Y rotation changes, or when a perspective container invalidates this
		/// widget.
		/// </summary>
		bool _transformdirty = false;
		int _angle = 0;
		IntZendazoProperty _angleprop;
		[ZendazoProperty("angle", Type = typeof(int))] public object Angle { set { _angleprop.Set(this, value); } }

		/// <summary>
		/// Each transition setter also sets _transitionconfigdirty and calls Dirty, so
		/// UpdateTransitionConfiguration reconfigures the transition on the next _Update even if
		/// the stored value is unchanged.
		/// </summary>
		StringZendazoProperty _transitionfromprop = new StringZendazoProperty("default_enter");
		[ZendazoProperty("enter_from", Type = typeof(string))]
		public object TransitionFrom { set { _transitionfromprop.Set(this, value); _transitionconfigdirty = true; Dirty(); } }

		StringZendazoProperty _transitiontoprop = new StringZendazoProperty("identity");
		[ZendazoProperty("enter_to", Type = typeof(string))]
		public object TransitionTo { set { _transitiontoprop.Set(this, value); _transitionconfigdirty = true; Dirty(); } }

		IntZendazoProperty _transitiondurationprop = new IntZendazoProperty(200);
		[ZendazoProperty("transition_duration", Type = typeof(int))]
		public object TransitionDuration { set { _transitiondurationprop.Set(this, value); _transitionconfigdirty = true; Dirty(); } }

		StringZendazoProperty _transitioneasingprop = new StringZendazoProperty("cubic_out");
		[ZendazoProperty("transition_easing", Type = typeof(string))]
		public object TransitionEasing { set { _transitioneasingprop.Set(this, value); _transitionconfigdirty = true; Dirty(); } }

		StringZendazoProperty _transitionpropertiesprop = new StringZendazoProperty("");
		[ZendazoProperty("transition_properties", Type = typeof(string))]
		public object TransitionProperties { set { _transitionpropertiesprop.Set(this, value); _transitionconfigdirty = true; Dirty(); } }

		StringZendazoProperty _transitionscaleprop = new StringZendazoProperty("stretch");
		[ZendazoProperty("transition_scale", Type = typeof(string))]
		public object TransitionScale { set { _transitionscaleprop.Set(this, value); _transitionconfigdirty = true; Dirty(); } }

		StringZendazoProperty _transitionexiteasingprop = new StringZendazoProperty("mirror");
		[ZendazoProperty("transition_exit_easing", Type = typeof(string))]
		public object TransitionExitEasing { set { _transitionexiteasingprop.Set(this, value); _transitionconfigdirty = true; Dirty(); } }

		StringZendazoProperty _transitiononprop = new StringZendazoProperty("");
		[ZendazoProperty("transition_on", Type = typeof(string))]
		public object TransitionOn { set { _transitiononprop.Set(this, value); _transitionconfigdirty = true; Dirty(); } }

		DoubleZendazoProperty _rotateyprop;
		[ZendazoProperty("rotate_y", Type = typeof(double))]
		public object RotateY { set { _rotateyprop.Set(this, value); } }

		DoubleZendazoProperty _brightnessprop = new DoubleZendazoProperty(1.0);
		[ZendazoProperty("brightness", Type = typeof(double))]
		public object Brightness { set { _brightnessprop.Set(this, value); } }

		DoubleZendazoProperty _opacityprop = new DoubleZendazoProperty(1.0);
		[ZendazoProperty("opacity", Type = typeof(double))]
		public object __opacityprop { set { _opacityprop.Set(this, value); } }

		/// <summary>
		/// _transitionwhenconfigured records that transition_when was assigned at least once.
		/// UpdateTransitionConfiguration treats either it or IsSet as meaning the when condition is
		/// in use.
		/// </summary>
		BoolZendazoProperty _transitionwhenprop;
		[ZendazoProperty("transition_when", Type = typeof(bool))]
		public object TransitionWhen { set { _transitionwhenconfigured = true; _transitionwhenprop.Set(this, value); _transitionconfigdirty = true; Dirty(); } }

		WidgetTransition _transition;
		bool _transitionconfigdirty = false;
		bool _transitionwhenconfigured;
		/// <summary>
		/// Opacity last bound through SetBoundOpacity. It is passed to the transition whenever the
		/// transition is configured.
		/// </summary>
		double _boundOpacity = 1.0;

		DoubleZendazoProperty _cornerradiusprop;
		[ZendazoProperty("corner_radius", Type = typeof(double))]
		public object CornerRadius { set { _cornerradiusprop.Set(this, value); } }
		double _cornerRadius;

		DoubleZendazoProperty _perspectiveprop;
		[ZendazoProperty("perspective", Type = typeof(double))]
		public object Perspective { set { _perspectiveprop.Set(this, value); } }

		DoubleZendazoProperty _perspectiveoriginxprop = new DoubleZendazoProperty(0.5);
		[ZendazoProperty("perspective_origin_x", Type = typeof(double))]
		public object PerspectiveOriginX { set { _perspectiveoriginxprop.Set(this, value); } }

		DoubleZendazoProperty _perspectiveoriginyprop = new DoubleZendazoProperty(0.5);
		[ZendazoProperty("perspective_origin_y", Type = typeof(double))]
		public object PerspectiveOriginY { set { _perspectiveoriginyprop.Set(this, value); } }

		BoolZendazoProperty _layerprop = new BoolZendazoProperty(false);
		[ZendazoProperty("layer", Type = typeof(bool))]
		public object Layer { set { _layerprop.Set(this, value); } }

		BoolZendazoProperty _transitionlayoutprop = new BoolZendazoProperty(false);
		[ZendazoProperty("transition_layout", Type = typeof(bool))]
		public object TransitionLayout { set { _transitionlayoutprop.Set(this, value); } }

		BoolZendazoProperty _transitionsuspendprop = new BoolZendazoProperty(false);
		[ZendazoProperty("transition_suspend", Type = typeof(bool))]
		public object TransitionSuspend { set { _transitionsuspendprop.Set(this, value); } }

		BoolZendazoProperty _hittestprop = new BoolZendazoProperty(true);
		[ZendazoProperty("hittest", Type = typeof(bool))]
		public object __hittestprop_set { set { _hittestprop.Set(this, value); } }

		/// <summary>True when this widget may return hits. A widget with
		/// hittest="false" excludes itself and its whole subtree from hit testing.</summary>
		internal bool HitTestable { get { return _hitTestable && (_parent == null || _parent.HitTestable); } }
		/// <summary>
		/// Own hittest value, copied from _hittestprop by UpdateHitTestable during _Update.
		/// </summary>
		bool _hitTestable = true;

		double _boundRotateY = 0.0;
		double _boundBrightness = 1.0;
		double _perspective;
		double _perspectiveOriginX = 0.5;
		double _perspectiveOriginY = 0.5;

		internal bool TransitionAnimating => _transition != null && _transition.AnyRunning;

		public Engine Engine { get { return _engine; } }
		public LoadContext LoadContext { get { return _loadcontext; } }
		/// <summary>
		/// Setting Parent also moves this widget's uniform bounds-scale count to the new parent,
		/// then calls OnParentChanged. A WindowWidget throws here, so windows stay roots.
		/// </summary>
		public Widget Parent {
			get { return _parent; }
			set {
				if (this is WindowWidget) throw new Exception("trying to parent a <window> widget");
				_parent = value;
				SetBoundsScaleParent(value);
				OnParentChanged();
			}
		}
		internal virtual bool IsWindowRoot {
			get { return false; }
		}
		/// <summary>
		/// Follows Parent links up to the widget that has no parent; a window returns itself.
		/// </summary>
		public Widget ToplevelParent {
			get {
				if (_parent == null)
					return this;
				return _parent.ToplevelParent;
			}
		}
		[ZendazoProperty("zindex", Type = typeof(int))] public object ExtraZ { set { _extrazprop.Set(this, value); } }
		public int ExtraZValue { get { return _extrazprop.Value; } }

		[ZendazoProperty("hidden")] public bool Hidden { set { Visible = !value; } }

		[ZendazoProperty("transparenttowheel")] public bool IsTransparentToWheel { get; set; }
		[ZendazoProperty("eventroot")] public bool IsEventRoot { get; set; }

		StringZendazoProperty _backgroundprop;
		[ZendazoProperty("background", Type = typeof(string))] public object Background { set { _backgroundprop.Set(this, value); } }
		StringZendazoProperty _innerbackgroundprop;
		[ZendazoProperty("innerbackground", Type = typeof(string))] public object InnerBackground { set { _innerbackgroundprop.Set(this, value); } }
		StringZendazoProperty _overlayprop;
		[ZendazoProperty("overlay", Type = typeof(string))] public object Overlay { set { _overlayprop.Set(this, value); } }

		PaddingZendazoProperty _paddingproperty;
		Padding _padding_from_background;
		Padding _padding_from_style;
		[ZendazoProperty("padding", Type = typeof(Padding))] public object __paddingprop { set { _paddingproperty.Set(this, value); } }
		PaddingZendazoProperty _innerpaddingproperty;
		Padding _innerpadding_from_innerbackground;
		Padding _innerpadding_from_style;
		[ZendazoProperty("innerpadding", Type = typeof(Padding))] public object __innerpaddingprop { set { _innerpaddingproperty.Set(this, value); } }

		protected StyleZendazoProperty _styleproperty;
		// Inline style support
		[ZendazoChildObject("style")]	// This is not a real child object... it's a property
		public void SetInlineStyle(StyleRoot style) { this.InlineStyle = style; }
		[ZendazoProperty("stylerefs", Type = typeof(string))] public object __styleprop { set { _styleproperty.Set(this, value); } }

		SizeFZendazoProperty _maxsizeprop;
		[ZendazoProperty("maxsize", Type = typeof(SizeF))] public object __maxsizeprop { set { _maxsizeprop.Set(this, value); } }
		public SizeF MaxSize { get { return _maxsizeprop.Value; } }
		SizeFZendazoProperty _minsizeprop;
		[ZendazoProperty("minsize", Type = typeof(SizeF))] public object __minsizeprop { set { _minsizeprop.Set(this, value); } }
		/// <summary>
		/// Minimum size is the per-axis maximum of minsize and the intrinsic sizes of the
		/// background, inner background and overlay. Example: minsize 10x40 with a 24x24 background
		/// gives 24x40.
		/// </summary>
		public virtual SizeF MinSize {
			get {
				var ms = _minsizeprop.Value;
				if (_background != null) {
					var sz = _background.Drawable.IntrinsicSize;
					ms = new SizeF(Math.Max(sz.Width, ms.Width), Math.Max(sz.Height, ms.Height));
				}
				if (_innerbackground != null) {
					var sz = _innerbackground.Drawable.IntrinsicSize;
					ms = new SizeF(Math.Max(sz.Width, ms.Width), Math.Max(sz.Height, ms.Height));
				}
				if (_overlay != null) {
					var sz = _overlay.Drawable.IntrinsicSize;
					ms = new SizeF(Math.Max(sz.Width, ms.Width), Math.Max(sz.Height, ms.Height));
				}
				return ms;
			}
		}
		/// <summary>
		/// Outer padding adds three sources: the padding property, the style's padding, and the
		/// background drawable's own padding.
		/// </summary>
		protected Padding GetOuterPadding()
		{
			return _paddingproperty.Value + _padding_from_style + _padding_from_background;
		}
		protected Padding GetInnerPadding()
		{
			return _innerpaddingproperty.Value + _innerpadding_from_style + _innerpadding_from_innerbackground;
		}
		//This gets the different between the measured size and the regular size
		protected Padding GetPadding()
		{
			// Snaps the sum of outer and inner padding to the pixel grid for Engine.ScaleFactor.
			return (GetOuterPadding() + GetInnerPadding()).GridFitClosest(this.Engine.ScaleFactor);
		}

		public bool Visible {
			get { return 0 != (_flags & Widget.Flags.Visible); }
			set {
				// An unchanged value returns early, so subscribers are notified and visibility is
				// recomputed only on a real change.
				if ((0 != (_flags & Widget.Flags.Visible)) == value)
					return;
				if (value)
					_flags |= Widget.Flags.Visible;
				else
					_flags &= ~Widget.Flags.Visible;
				_NotifyChanged();
				update_really_visible();
				// Don't call RequestLayout() here, make update_really_visible() do that so the
				// parent panel is told first
			}
		}

		/// <summary>
		/// Effective visibility combines Visible and HideOverride on this widget with ReallyVisible
		/// on the parent. Only update_really_visible keeps it correct; the setter just flips the
		/// bit.
		/// </summary>
		public bool ReallyVisible {
			get { return 0 != (_flags & Widget.Flags.ReallyVisible); }
			protected set {
				if (value)
					_flags |= Flags.ReallyVisible;
				else
					_flags &= ~Flags.ReallyVisible;
			}
		}

		[ZendazoProperty("blockkeys")]
		public bool BlockKeys {
			get { return 0 != (_flags & Widget.Flags.BlockKeys); }
			set {
				if (value)
					_flags |= Widget.Flags.BlockKeys;
				else
					_flags &= ~Widget.Flags.BlockKeys;
			}
		}

		public bool property_block_keys { get { return BlockKeys; } }

		/// <summary>
		/// Subscribing only sets the flag that gates _NotifyChanged; the context argument is not
		/// stored.
		/// </summary>
		public void Subscribe(BrooContext cx)
		{
			_flags |= Flags.Subscribed;
		}
		public void Unsubscribe(BrooContext cx)
		{
			_flags &= ~Flags.Subscribed;
		}

		/// <summary>
		/// Script-side change notification, sent only while the Subscribed flag is set.
		/// </summary>
		protected void _NotifyChanged()
		{
			if ((_flags & Widget.Flags.Subscribed) != 0)
				this._loadcontext.BrooContext.NotifyChanged(this);
		}

		/// <summary>
		/// Position in root coordinates, assigned by OnLayout. A change notifies the script
		/// root_location object only if property_root_location has already created it.
		/// </summary>
		public PointF Location {
			get { return _rootlocation; }
			private set {
				if (_rootlocation == value) return;
				_rootlocation = value;
				if (_scriptrootlocation != null)
					_loadcontext.BrooContext.NotifyChanged(_scriptrootlocation);
			}
		}

		private SizeF _size;
		/// <summary>
		/// Layout size, assigned by OnLayout. A change notifies subscribed scripts, which read it
		/// through property_size.
		/// </summary>
		public SizeF Size {
			get { return _size; }
			set {
				if (_size == value) return;
				_size = value;
				_NotifyChanged();
			}
		}

		/// <summary>
		/// Every widget gets a fresh id and a style property keyed on its widget type.
		/// </summary>
		public Widget(Engine r, LoadContext loadcontext, string widgettype)
		{
			_id = __id++;
			_engine = r;
			_loadcontext = loadcontext;
			_widgettype = widgettype;
			_styleproperty = new StyleZendazoProperty(this, widgettype, null);
		}

		/// <summary>
		/// Detaching first forces the child hidden through HideOverride. That runs
		/// update_really_visible, which unmaps its nodes and runs its hide action. The child is
		/// then removed from both lists and from the bounds-scale tree.
		/// </summary>
		public void RemoveChild(Widget child)
		{
			child.HideOverride = true;
			this._children.Remove(child);
			this._internal_children.Remove(child);
			child.SetBoundsScaleParent(null);
			_engine.ForceUpdate = true;
			// The override bit is cleared directly, without another visibility pass. The detached
			// child keeps ReallyVisible false but can be shown normally if it is added again.
			child._flags &= ~Flags.HideOverride;
			child.ClearForceLayout();
			RequestLayout();
		}

		/// <summary>
		/// Clears leftover HideOverride and layout-request state from an earlier removal.
		/// _SetupChild then wires the nodes and computes visibility, and the child is appended
		/// after the existing children.
		/// </summary>
		protected void AddChild(Widget child)
		{
			child._flags &= ~Flags.HideOverride;
			child.ClearForceLayout();
			child.RequestLayout();
			_SetupChild(child);
			_children.Add(child);
		}

		/// <summary>
		/// Same as AddChild, except the child is inserted with _children.AddBefore.
		/// </summary>
		protected void AddChildBefore(Widget child)
		{
			child._flags &= ~Flags.HideOverride;
			child.ClearForceLayout();
			child.RequestLayout();
			_SetupChild(child);
			_children.AddBefore(child);
		}

		[ZendazoChildObject]
		public void AddTrigger(Trigger t)
		{
			_triggers.Add(t);
		}

		/// <summary>
		/// Internal children are set up like regular ones but stored separately, so key-handler
		/// search and DebugChildren skip them.
		/// </summary>
		protected void AddInternalChild(Widget child)
		{
			_internal_children.Add(child);
			_SetupChild(child);
		}

		/// <summary>
		/// Wires the render nodes and the parent link. A child without its own Self node borrows
		/// this widget's Children node as Self and hangs its own Children node under it. Parent is
		/// assigned before update_really_visible because visibility depends on the parent's
		/// ReallyVisible.
		/// </summary>
		void _SetupChild(Widget child)
		{
			EnsureChildrenNode();
			if (child.Nodes.SelfIsOurs) {
				// child has it's own Self node that we add to parent's children (us)
				Nodes.Children.Add(child.Nodes.Self);
			} else {
				// child uses ours, Self and Children
				child.Nodes.Self = Nodes.Children;
				if (child.Nodes.Children != null)
					child.Nodes.Self.Add(child.Nodes.Children);
				child.OnSelfNodeChanged();
			}
			child.Parent = this;
			child.update_really_visible();
		}

		void OnSelfNodeChanged()
		{
			RequestLayout();
		}

		/// <summary>
		/// Recomputes ReallyVisible. Only when it flips does the widget request layout, notify its
		/// parent, run OnVisibilityChanged (which maps or unmaps nodes and runs actions), raise
		/// VisibilityChanged and recurse into all children. An unchanged widget returns early
		/// without visiting its subtree.
		/// </summary>
		void update_really_visible()
		{
			// A detached non-window widget is forced hidden here. It skips the checks below, and
			// can be shown again once it has a visible parent.
			if (Parent == null && !(this is WindowWidget)) {
				if (!ReallyVisible)
					return;
				ReallyVisible = false;
				_engine.ForceUpdate = true;
			} else if (!Visible || HideOverride) {
				// Desired visibility is false
				if (!ReallyVisible)
					return;
				this.ReallyVisible = false;
				_engine.ForceUpdate = true;
			} else if (_parent == null || _parent.ReallyVisible) {
				// Parent also wants things to be visible, so show yourself
				if (this.ReallyVisible)
					return;
				this.ReallyVisible = true;
				// A widget that became dirty while hidden is queued now, because Dirty only queues
				// really visible widgets.
				if ((_flags & Flags.Dirty) != 0)
					_engine.AddDirtyWidget(this);
			} else {
				// Our parent is hidden, but we'd like to be visible.
				// This happens when we're an inner widget and an outer widget
				// got hidden, but we've not yet been traversed.  So traverse
				// ourselves as "hidden" and when the outer widget is later
				// traversed, update_really_visible will be invoked again on
				// all its children.
				if (!this.ReallyVisible)
					return;
				this.ReallyVisible = false;
				_engine.ForceUpdate = true;
			}

			// A parentless window reorders itself among windows when its visibility flips.
			if (Parent == null && this is WindowWidget)
				((WindowWidget)this).WindowOrder();

			RequestLayout();

			if (_parent != null)
				_parent.OnChildVisibilityChanged(this);

			OnVisibilityChanged();

			if (VisibilityChanged != null)
				VisibilityChanged();

			for (int i = 0; i < _children.Count; ++i)
				_children.Items[i].update_really_visible();
			for (int i = 0; i < _internal_children.Count; ++i)
				_internal_children.Items[i].update_really_visible();

			// Hidden widgets drop pending layout requests, so a later show starts from a clean
			// request state.
			if (!ReallyVisible)
				ClearForceLayout();
		}

		protected virtual void OnChildVisibilityChanged(Widget child)
		{
		}

		[ZendazoProperty("show_action")]
		public Zendazo.IAction ShowAction { get; set; }

		[ZendazoProperty("hide_action")]
		public Zendazo.IAction HideAction { get; set; }

		/// <summary>
		/// Registers with the engine's seen-action tracking, or unregisters when set to null.
		/// OnVisibilityChanged also adds or removes the widget as it is shown or hidden.
		/// </summary>
		[ZendazoProperty("seen_action")]
		public Zendazo.IAction SeenAction {
			get { return _seen_action; }
			set {
				_seen_action = value;
				if (value != null)
					_engine.AddSeenActionWidget(this);
				else
					_engine.RemoveSeenActionWidget(this);
			}
		}

		public bool Mapped {
			get { return 0 != (_flags & Flags.Mapped); }
			set {
				if (value)
					_flags |= Flags.Mapped;
				else
					_flags &= ~Flags.Mapped;
			}
		}
		/// <summary>
		/// Map and Unmap are guarded by the Mapped flag, so repeated visibility passes attach nodes
		/// only once.
		/// </summary>
		public void Map()
		{
			if (!Mapped) {
				_Map();
				Mapped = true;
			}
		}
		/// <summary>
		/// A widget that owns Self attaches it to the parent's Children node, or to the engine's
		/// root node when it has no parent. A widget sharing its parent's node only needs its own
		/// Children node attached, if it has one.
		/// </summary>
		protected virtual void _Map()
		{
			if (Nodes.SelfIsOurs) {
				if (Parent == null)
					_engine.RootRenNode.Add(Nodes.Self);
				else
					Parent.Nodes.Children.Add(Nodes.Self);
			} else {
				if (Nodes.Children != null) {
					if (Parent == null) {
						// This should never happen because if Parent is null we don't show or call Map() well ever
						Log.WriteError("unable to _Map() beacuse parent was null: {0}", new object[] { Name });
						Log.WriteError(Environment.StackTrace);
					} else
						Parent.Nodes.Children.Add(Nodes.Children);
				}
			}
		}
		/// <summary>
		/// Detaches whichever node _Map attached, after checking that the node still has a parent.
		/// </summary>
		protected virtual void _Unmap()
		{
			if (Nodes.SelfIsOurs) {
				if (Nodes.Self.Parent != null)
					Nodes.Self.Parent.Remove(Nodes.Self);
			} else {
				if (Nodes.Children != null && Nodes.Children.Parent != null)
					Nodes.Children.Parent.Remove(Nodes.Children);
			}
			Mapped = false;
		}

		/// <summary>
		/// Besides detaching nodes, unmapping tells the transition and drops any layout transition
		/// in progress, so a later show starts from a fresh size.
		/// </summary>
		public void Unmap()
		{
			if (Mapped) {
				_Unmap();
				Mapped = false;
				_transition?.OnMappingChanged();
				LayoutTransitionUnmapped();
			}
		}

		void LayoutTransitionUnmapped()
		{
			_layoutTransition?.Forget();
		}

		/// <summary>
		/// When shown, the widget runs show_action with uieventargs, re-registers for seen
		/// tracking, then maps. When hidden, it unmaps first, unregisters, then runs hide_action
		/// unless it is being disposed. The transition is notified last in both cases.
		/// </summary>
		protected virtual void OnVisibilityChanged()
		{
			if (ReallyVisible) {
				if (ShowAction != null) {
					var scope = ShowAction.CreateScope();
					scope.Set("args", new uieventargs(null, this));
					scope.Run();
				}
				if (SeenAction != null)
					_engine.AddSeenActionWidget(this);
				Map();
			} else {
				Unmap();
				if (SeenAction != null)
					_engine.RemoveSeenActionWidget(this);
				if (!_disposed && HideAction != null) {
					var scope = HideAction.CreateScope();
					scope.Set("args", new uieventargs(null, this));
					scope.Run();
				}
			}
			if (_transition != null)
				_transition.OnVisibilityChanged();
		}

		public event Action VisibilityChanged;

		/// <summary>
		/// Constraints from the last OnMeasure, seeded with float.MaxValue spans. Measure compares
		/// incoming constraints with them to skip repeat measurement.
		/// </summary>
		Mezz _oldmeasuredwidth = new Mezz() { Span = float.MaxValue };
		Mezz _oldmeasuredheight = new Mezz() { Span = float.MaxValue };
		LayoutRequest _layoutRequest;

		/// <summary>
		/// Re-measures when a layout was forced or a constraint differs from last time; otherwise
		/// the previous measured size stands. Each real measure sets LayoutRequired, so the next
		/// Layout call runs OnLayout. An OnMeasure call taking over 200 ms is logged.
		/// </summary>
		public void Measure(Mezz w, Mezz h, RectangleF clip)
		{
			bool forcelayout = (_flags & Widget.Flags.ForceLayout) != 0;
			// Read before ClearForceLayout resets _layoutRequest. It tells the layout transition
			// whether this widget itself asked for the relayout.
			bool relayout = _layoutRequest.Own;
			if (forcelayout || w != _oldmeasuredwidth || h != _oldmeasuredheight) {
				ClearForceLayout();
				var timer = Stopwatch.GetTimestamp();
				OnMeasure(w, h, clip);
				var measuretime = (long) Stopwatch.GetElapsedTime(timer).TotalMilliseconds; 
				if (measuretime > 200)
					Log.WriteWarning("[ui/slowness] widget {0} took {1}ms to OnMeasure", Name, measuretime);

				_flags |= Flags.LayoutRequired;
				_oldmeasuredwidth = w;
				_oldmeasuredheight = h;
				// With transition_layout on, the freshly measured size is replaced by the layout
				// transition's animated size.
				if (_transitionLayout)
					MeasuredForLayoutTransition(w.Spec == MeasureSpec.Exactly, h.Spec == MeasureSpec.Exactly, relayout);
			} else {
				ClearForceLayout();
				// No new measure is needed, but the layout transition may still hand back a size
				// from an earlier frame. Applying that size also forces OnLayout.
				if (_layoutTransition != null && _layoutTransition.TakeUnmeasured(out var unw, out var unh)) {
					SetMeasureSize(unw, unh);
					_flags |= Flags.LayoutRequired;
				}
			}
		}

		/// <summary>
		/// Creates the layout transition on first use and passes it several inputs: the measured
		/// size, whether each axis was exact, and whether the widget's own request (with a parent)
		/// started this pass. It also gets the duration, the easing and whether global relayout has
		/// settled. The size it returns becomes the measured size.
		/// </summary>
		void MeasuredForLayoutTransition(bool exactWidth, bool exactHeight, bool own)
		{
			_layoutTransition ??= new LayoutTransition(this);
			var settled = GlobalRelayout.Settled(Environment.TickCount64, _engine.LastGlobalRelayoutMs);
			var (mw, mh) = _layoutTransition.Measured(
				_measuredwidth, _measuredheight, exactWidth, exactHeight,
				own && Parent != null, WidgetTransition.Duration(_transitiondurationprop.Value),
				LayoutEasing(), settled);
			SetMeasureSize(mw, mh);
		}

		Func<double, double> _layoutEasing;
		string _layoutEasingName;
		/// <summary>
		/// The easing function is cached per easing name. An unknown name is logged once per change
		/// of name, and the default returned by WidgetTransition.Easing is used.
		/// </summary>
		Func<double, double> LayoutEasing()
		{
			var name = _transitioneasingprop.Value;
			if (_layoutEasing != null && name == _layoutEasingName)
				return _layoutEasing;
			_layoutEasingName = name;
			_layoutEasing = WidgetTransition.Easing(name, out var known);
			if (!known) Log.WriteError("[ui/transition] {0}: Unknown transition easing: {1}, using default.", new object[] { Name, name });
			return _layoutEasing;
		}

		/// <summary>
		/// The layout transition runs only while the widget is not disposed, really visible and
		/// mapped.
		/// </summary>
		bool ILayoutTransitionHost.Live => !_disposed && ReallyVisible && Mapped;
		long ILayoutTransitionHost.FrameMilliseconds => FrameClock.Ms(_engine.DeviceTarget.FrameTimestamp);
		long ILayoutTransitionHost.LayoutPass => _engine.LayoutPass;
		float ILayoutTransitionHost.GridFit(float v) => _engine.GridFitClosest(v);

		/// <summary>
		/// Called by the layout transition when its size changes, so the parent's request is tagged
		/// as transition-driven. With debug on, a finished transition logs its final size and frame
		/// count.
		/// </summary>
		void ILayoutTransitionHost.RelayoutParent()
		{
			Parent?.RequestLayoutForTransition();
			if (Debug && !_layoutTransition.Running)
				Log.WriteDebug("[ui/transition] {0}: layout landed at {1} after {2} frames",
					new object[] { Name, _layoutTransition.Size, _layoutTransition.Frames });
		}

		/// <summary>
		/// Wraps the transition's frame callback for the device target's frame scheduler.
		/// </summary>
		void ILayoutTransitionHost.RegisterFrame(Func<double, bool> frame)
		{
			_engine.DeviceTarget.RegisterFrameCall(ts => frame(ts));
		}
		public void SetMeasureSize(float w, float h)
		{
			_measuredwidth = w;
			_measuredheight = h;
		}
		protected int InnerBackgroundThickness { get; set; }
		protected int BackgroundThickness { get; set; }
		public int TotalBackgroundThickness { get { return BackgroundThickness + InnerBackgroundThickness; } }
		float _measuredwidth;
		public float MeasuredWidth { get { return _measuredwidth; } }
		float _measuredheight;
		public float MeasuredHeight { get { return _measuredheight; } }

		internal bool IsBoundsTransitionRunning => _transition?.IsBoundsRunning == true;

		protected virtual void OnMeasure(Mezz w, Mezz h, RectangleF clip)
		{
			//inheritors will call SetMeasureSize(float,float)
		}

		/// <summary>
		/// Sets ForceLayout and walks up the Parent links so each ancestor re-measures; the top
		/// window is queued with AddDirtyTopWidget. A hidden widget, or a request declined by
		/// _layoutRequest, stops the walk. Example: a label inside a panel inside a window flags
		/// all three and queues the window.
		/// </summary>
		public virtual void RequestLayout()
		{
			if (!ReallyVisible)
				return;
			if (!_layoutRequest.Request((_flags & Flags.ForceLayout) != 0))
				return;
			_flags |= Flags.ForceLayout;
			if (Parent != null) {
				Parent.RequestLayout();
				return;
			}
			var window = this as WindowWidget;
			if (window != null)
				_engine.AddDirtyTopWidget(window);
		}

		/// <summary>
		/// Clears both the flag and the request record. Measure calls this on every pass, so a
		/// request is consumed by the next measure.
		/// </summary>
		protected void ClearForceLayout()
		{
			_flags &= ~Flags.ForceLayout;
			_layoutRequest.Clear();
		}

		/// <summary>Tags the pass as transition-driven ancestor propagation.</summary>
		internal void RequestLayoutForTransition()
		{
			// Same walk as RequestLayout, but the request is recorded through ForTransition so the
			// pass is known to come from a transition.
			if (!ReallyVisible || !_layoutRequest.ForTransition((_flags & Flags.ForceLayout) != 0))
				return;
			_flags |= Flags.ForceLayout;
			if (Parent != null) {
				Parent.RequestLayoutForTransition();
				return;
			}
			if (this is WindowWidget window)
				_engine.AddDirtyTopWidget(window);
		}

		/// <summary>
		/// Tracks an ongoing horizontal wheel gesture for HorizontalWheelGate; it is reset when the
		/// mouse leaves.
		/// </summary>
		bool _hwheelActive;

		[ZendazoProperty("debug")]
		public bool Debug
		{
			get { return 0 != (_flags & Widget.Flags.Debug); }
			set {
				if (value)
					_flags |= Widget.Flags.Debug;
				else
					_flags &= ~Widget.Flags.Debug;
			}
		}

		[ZendazoProperty("name", IsNameProperty = true)]
		public string Name {
			// Display name for logs and errors. A named widget gives "ok(5)" for _name "ok" and id
			// 5, or "ok(5/x)" when _name2 is "x". An unnamed root of type window with id 1 gives
			// "|window(1)", and an unnamed label 7 inside it gives "|window(1) > label(7)".
			// Unnamed widgets rebuild the ancestor path on every call.
			get {
				if (_name != "")
					return _name + "(" + _id.ToString() + (_name2 == null ? "" : "/" + _name2) + ")";
				else if (Parent == null)
					return "|" + _widgettype + "(" + _id.ToString() + (_name2 == null ? "" : "/" + _name2) + ")";
				else
					return Parent.Name + " > " + _widgettype + "(" + _id.ToString() + (_name2 == null ? "" : "/" + _name2) + ")";
			}
			set { _name = value; }

		}
		public string RawName { get { return _name; } }
		public ulong Id { get { return _id; } }

		public string _name2 = null;

		StringZendazoProperty _automationidprop;
		[ZendazoProperty("automationid", Type = typeof(string))] public object _AutomationIdSet { set { _automationidprop.Set(this, value); } }
		public string AutomationId { get { return _automationidprop.Value; } }

		StringZendazoProperty _analyticsidprop;
		[ZendazoProperty("analyticsid", Type = typeof(string))] public object _AnalyticsIdSet { set { _analyticsidprop.Set(this, value); } }
		public string property_analyticsid { get { return _analyticsidprop.Value; } }

		StringZendazoProperty _automationvalueprop;
		[ZendazoProperty("automationvalue", Type = typeof(string))] public object _AutomationValueSet { set { _automationvalueprop.Set(this, value); } }
		public string AutomationValue { get { return _automationvalueprop.Value; } }

		[ZendazoProperty("canmoveout")]
		public bool CanMoveOut { get; set; }

		public string property_class { get { return _widgettype; } }

		BoolZendazoProperty _visibilityprop;
		bool _statedirty = false;

		/// <summary>
		/// The widget is queued directly instead of through Dirty. Visibility is applied in
		/// _PreUpdate, which runs even while the widget is hidden, whereas Dirty only queues really
		/// visible widgets.
		/// </summary>
		[ZendazoProperty("visibility", Type = typeof(bool))]
		public object _Visibility {
			set {
				_visibilityprop.Set(this, value);
				_engine.AddDirtyWidget(this);
			}
		}
		public bool Visibility { get { return _visibilityprop.Value; } }
		public bool HasVisibility { get { return _visibilityprop.IsSet; } }

		public bool property_visible {
			get { return Visible; }
			set { Visible = value; }
		}

		[ZendazoProperty("pegged")]
		public bool Pegged {
			get { return 0 != (_flags & Flags.Pegged); }
			set {
				if (value)
					_flags |= Flags.Pegged;
				else
					_flags &= ~Flags.Pegged;

				_NotifyChanged();
			}
		}

		public bool property_pegged { get { return Pegged; } }

		/// <summary>
		/// HideOverride hides the widget regardless of Visible. Only an actual change of the bit
		/// triggers a visibility pass.
		/// </summary>
		public bool HideOverride {
			get { return 0 != (_flags & Widget.Flags.HideOverride); }
			set {
				int oldflags = _flags;
				if (value)
					_flags |= Widget.Flags.HideOverride;
				else
					_flags &= ~Widget.Flags.HideOverride;
				if (oldflags != _flags)
					update_really_visible();
			}
		}

		/// <summary>
		/// The sensitivity, checked, selected, selected2 and marked properties are applied in
		/// _Update. Each flag is copied, its On...Changed hook adds or removes the matching style
		/// state, and subscribers are notified. The property_* setters do the same from script, but
		/// without the notification.
		/// </summary>
		BoolZendazoProperty _sensitivityprop = new BoolZendazoProperty(true);
		[ZendazoProperty("sensitivity", Type = typeof(bool))]
		public object _Sensitivity { set { _sensitivityprop.Set(this, value); } }

		public bool Sensitive {
			get { return 0 != (_flags & Widget.Flags.Sensitive); }
			set {
				if (value)
					_flags |= Widget.Flags.Sensitive;
				else
					_flags &= ~Widget.Flags.Sensitive;
			}
		}
		public bool property_sensitive {
			get { return Sensitive; }
			set {
				Sensitive = value;
				OnSensitivityChanged();
			}
		}

		/// <summary>
		/// The hooks map flags to style states: insensitive 64, checked 8, selected 1, selected2 2,
		/// marked 4. The Hovered, Pressed and LongPressed setters use 16, 32 and 128.
		/// </summary>
		protected virtual void OnSensitivityChanged()
		{
			if (!Sensitive)
				AddState(64);
			else
				RemoveState(64);
		}

		BoolZendazoProperty _checkedprop;
		[ZendazoProperty("checked", Type = typeof(bool))]
		public object _Checked { set { _checkedprop.Set(this, value); } }
		public bool Checked {
			get { return 0 != (_flags & Widget.Flags.Checked); }
			set {
				if (value)
					_flags |= Widget.Flags.Checked;
				else
					_flags &= ~Widget.Flags.Checked;
			}
		}
		public bool property_checked {
			get { return Checked; }
			set {
				Checked = value;
				OnCheckedChanged();
			}
		}
		protected virtual void OnCheckedChanged()
		{
			if (Checked)
				AddState(8);
			else
				RemoveState(8);
		}

		BoolZendazoProperty _selectedprop;
		[ZendazoProperty("selected", Type = typeof(bool))]
		public object _Selected { set { _selectedprop.Set(this, value); } }
		public bool Selected {
			get { return 0 != (_flags & Widget.Flags.Selected); }
			set {
				if (value)
					_flags |= Widget.Flags.Selected;
				else
					_flags &= ~Widget.Flags.Selected;
			}
		}
		public bool property_selected {
			get { return Selected; }
			set {
				Selected = value;
				OnSelectedChanged();
			}
		}
		protected virtual void OnSelectedChanged()
		{
			if (Selected)
				AddState(1);
			else
				RemoveState(1);
		}

		BoolZendazoProperty _selected2prop;
		[ZendazoProperty("selected2", Type = typeof(bool))]
		public object _Selected2 { set { _selected2prop.Set(this, value); } }
		public bool Selected2 {
			get { return 0 != (_flags & Widget.Flags.Selected2); }
			set {
				if (value)
					_flags |= Widget.Flags.Selected2;
				else
					_flags &= ~Widget.Flags.Selected2;
			}
		}
		public bool property_selected2 {
			get { return Selected2; }
			set {
				Selected2 = value;
				OnSelected2Changed();
			}
		}
		protected virtual void OnSelected2Changed()
		{
			if (Selected2)
				AddState(2);
			else
				RemoveState(2);
		}

		BoolZendazoProperty _markedprop;
		[ZendazoProperty("marked", Type = typeof(bool))]
		public object _Marked { set { _markedprop.Set(this, value); } }
		public bool Marked {
			get { return 0 != (_flags & Widget.Flags.Marked); }
			set {
				if (value)
					_flags |= Widget.Flags.Marked;
				else
					_flags &= ~Widget.Flags.Marked;
			}
		}
		public bool property_marked {
			get { return Marked; }
			set {
				Marked = value;
				OnMarkedChanged();
			}
		}
		protected virtual void OnMarkedChanged()
		{
			if (Marked)
				AddState(4);
			else
				RemoveState(4);
		}

		protected virtual void OnParentChanged()
		{
		}

		scriptsize _scriptsize;
		/// <summary>
		/// Created on first use. It reads Size live, so one instance serves for the widget's
		/// lifetime.
		/// </summary>
		public scriptsize property_size { get { if (_scriptsize == null) _scriptsize = new scriptsize(this); return _scriptsize; } }
		public class scriptsize : ImmutableScriptObject
		{
			private Widget _w;
			public scriptsize(Widget w) { _w = w; }
			public float property_width { get { return _w.Size.Width; } }
			public float property_height { get { return _w.Size.Height; } }
		}
		scriptrootlocation _scriptrootlocation;
		/// <summary>
		/// Created on first access; once it exists, the Location setter sends change notifications
		/// for it.
		/// </summary>
		public scriptrootlocation property_root_location { get { if (_scriptrootlocation == null) _scriptrootlocation = new scriptrootlocation(this); return _scriptrootlocation; } }
		public class scriptrootlocation : ScriptObject
		{
			private Widget _w;
			public scriptrootlocation(Widget w) { _w = w; }
			public float property_x { get { return _w._rootlocation.X; } }
			public float property_y { get { return _w._rootlocation.Y; } }
		}

		/// <summary>
		/// Maps the root-space Location through every render node transform from Self up to the
		/// root, giving the drawn position with rotations and transitions applied. Without a Self
		/// node, Location is returned unchanged. Click handlers subtract this position from event
		/// coordinates to get widget-local positions.
		/// </summary>
		public void GetRealLocation(out float x, out float y)
		{
			var s = new GlVector(Location.X, Location.Y, 0, 1);
			if (Nodes.Self != null) {
				var node = Nodes.Self;
				while (node != null) {
					s = node.Transform * s;
					node = node.Parent;
				}
			}
			x = s.m1;
			y = s.m2;
		}

		/// <summary>
		/// Adds a style state bit and marks the style dirty if the widget has an inline style,
		/// stylerefs or a default style for its type. Dirty then queues the _Update that recomputes
		/// backgrounds and padding. Nothing happens when the state is already present.
		/// </summary>
		public void AddState(int s)
		{
			if (State.ContainsPlus(s))
				return;

			State.Set(s, true);
			_statedirty = true;
			if (InlineStyle != null || _styleproperty.IsSet || DefaultStyle.GetDefaultStyle(_loadcontext, _widgettype) != null) 
				_styleproperty.ForceDirty(this);
			Dirty();
		}

		/// <summary>
		/// Mirror of AddState; it returns early when the state is absent.
		/// </summary>
		public void RemoveState(int s)
		{
			if (!State.ContainsPlus(s))
				return;
			State.Unset(s, true);
			_statedirty = true;
			if (InlineStyle != null || _styleproperty.IsSet || DefaultStyle.GetDefaultStyle(_loadcontext, _widgettype) != null)
				_styleproperty.ForceDirty(this);
			Dirty();
		}

		protected virtual void OnStateChanged() { }

		public IEnumerable<Widget> DebugInternalChildren {
			get {
				for (int i = 0; i < _internal_children.Count; ++i)
					yield return _internal_children.Items[i];
			}
		}

		public IEnumerable<Widget> DebugChildren {
			get {
				for (int i = 0; i < _children.Count; ++i)
					yield return _children.Items[i];
			}
		}

		/// <summary>
		/// Yields regular children first, then internal children.
		/// </summary>
		public IEnumerable<Widget> AllChildren {
			get {
				for (int i = 0; i < _children.Count; ++i)
					yield return _children.Items[i];
				for (int i = 0; i < _internal_children.Count; ++i)
					yield return _internal_children.Items[i];
			}
		}

		public override string ToString()
		{
			return Name;
		}
		public string property_name {
			get { return Name; }
		}

		public virtual void PreviewMouseEnter(MouseEnterEvent ev)
		{
		}
		public virtual void PreviewMouseLeave(MouseLeaveEvent ev)
		{
		}
		public virtual void PreviewMouseWheel(MouseWheelEvent ev)
		{
		}
		public virtual void PreviewTouchStart(TouchStartEvent ev)
		{
		}
		public virtual void PreviewTouchMove(TouchMoveEvent ev)
		{
		}
		public virtual void PreviewTouchDone(TouchDoneEvent ev)
		{
		}
		public virtual void PreviewTouchCancel()
		{
		}

		public virtual bool CanScrollInDirection(EventDirection dir)
		{
			return false;
		}

		public virtual void PreviewTouchRightClick(TouchRightClickEvent ev)
		{
		}

		public virtual void PreviewTouchDoubleClick(TouchDoubleClickEvent ev)
		{
		}

		/// <summary>
		/// Default wheel handling only forwards to the horizontal wheel action.
		/// </summary>
		public virtual void MouseWheel(QuameRio.MouseWheelEvent ev)
		{
			HorizontalWheel(ev);
		}

		/// <summary>
		/// Runs the hwheel action when HorizontalWheelGate admits the event. The gate weighs
		/// whether an action exists and the widget is sensitive, the direction, the line deltas,
		/// the gesture phase and the gesture state in _hwheelActive. After running, the horizontal
		/// delta is zeroed and marked handled, so later widgets handling the same event do not run
		/// it again.
		/// </summary>
		protected void HorizontalWheel(QuameRio.MouseWheelEvent ev)
		{
			// Final and Canceled phases both end a gesture.
			var endfinished =
				ev.Phase == WheelPhase.Final ||
				ev.Phase == WheelPhase.Canceled;
			var run = HorizontalWheelAction != null && Sensitive && !ev.HandledHorizontal;
			if (!HorizontalWheelGate.Admit(run, ev.Direction == EventDirection.Horizontal,
				ev.Direction == EventDirection.Vertical,
				ev.HorizontalLines, ev.VerticalLines,
				ev.Phase == WheelPhase.InProgress, endfinished,
				ref _hwheelActive))
				return;
			var scope = HorizontalWheelAction.CreateScope();
			scope.Set("args", new hwheeleventargs(this, ev.HorizontalLines, ev.IsPixels,
				endfinished, ev.Phase.HasValue));
			scope.Run();
			ev.HorizontalLines = 0;
			ev.HandledHorizontal = true;
			ev.RanHorizontalWheel = true;
		}

		public virtual void MouseEnter()
		{
			// Enter and leave actions run only for sensitive widgets.
			if (Sensitive && EnterAction != null) {
				var scope = EnterAction.CreateScope();
				scope.Set("args", new uieventargs(null, this));
				scope.Run();
			}
		}

		public virtual void MouseLeave()
		{
			// Leaving ends any horizontal wheel gesture, even when no leave action runs.
			_hwheelActive = false;
			if (Sensitive && LeaveAction != null) {
				var scope = LeaveAction.CreateScope();
				scope.Set("args", new uieventargs(null, this));
				scope.Run();
			}
		}

		[ZendazoProperty("enter")]
		public Zendazo.IAction EnterAction { get; set; }
		[ZendazoProperty("hwheel")]
		public Zendazo.IAction HorizontalWheelAction { get; set; }
		[ZendazoProperty("leave")]
		public Zendazo.IAction LeaveAction { get; set; }
		[ZendazoProperty("longpress", IsClickAction = true)]
		public Zendazo.IAction LongPressAction { get; set; }
		[ZendazoProperty("clickdown")]
		public Zendazo.IAction ClickDownAction { get; set; }
		[ZendazoProperty("clickdrag")]
		public Zendazo.IAction ClickDragAction { get; set; }
		[ZendazoProperty("clickmove")]
		public Zendazo.IAction ClickMoveAction { get; set; }
		[ZendazoProperty("clickup")]
		public Zendazo.IAction ClickUpAction { get; set; }
		[ZendazoProperty("click", IsClickAction = true)]
		public Zendazo.IAction ClickAction { get; set; }
		[ZendazoProperty("rightclick")]
		public Zendazo.IAction RightClickAction { get; set; }
		[ZendazoProperty("doubleclick", IsClickAction = true)]
		public Zendazo.IAction DoubleClickAction { get; set; }

		[ZendazoProperty("analytics")]
		public string AnalyticsPackage { get; set; }
		[ZendazoProperty("analytics-intent")]
		public string AnalyticsIntent { get; set; }
		[ZendazoProperty("analyticsid-key")]
		public string AnalyticsIdKey { get; set; }

		public virtual bool NeedsRelayoutOnScroll
		{
			get { return false; }
		}

		/// <summary>
		/// Hit testing is needed when the transition asks for it, when any pointer action or
		/// tooltip is set, or when the style needs it. ReconcileHitTest uses this to add or drop
		/// the hit quad.
		/// </summary>
		protected virtual bool NeedsHitTest {
			get {
				if (_transition != null && _transition.NeedsHitTest)
					return true;
				if (EnterAction != null || HorizontalWheelAction != null || LeaveAction != null || LongPressAction != null || ClickDownAction != null ||
				    ClickDragAction != null || ClickMoveAction != null || ClickUpAction != null || ClickAction != null ||
				    RightClickAction != null || DoubleClickAction != null || HasToolTip)
					return true;
				var style = _styleproperty.Value;
				if (style.NeedsHitTest)
					return true;
				return false;
			}
		}

		public bool Floated {
			get { return 0 != (_flags & Flags.Floated); }
			set {
				if ((0 != (_flags & Flags.Floated)) == value)
					return;
				if (value)
					_flags |= Flags.Floated;
				else
					_flags &= ~Flags.Floated;
			}
		}
		public bool property_hovered { get { return Hovered; } }
		/// <summary>
		/// Hover drives style state 16 and the transition's hover animation. An unchanged value
		/// returns early, so neither is retriggered.
		/// </summary>
		public bool Hovered {
			get { return 0 != (_flags & Widget.Flags.Hovered); }
			set {
				if ((0 != (_flags & Widget.Flags.Hovered)) == value)
					return;
				if (value) {
					_flags |= Widget.Flags.Hovered;
					AddState(16);
				} else {
					_flags &= ~Widget.Flags.Hovered;
					RemoveState(16);
				}
				_transition?.OnHoveredChanged(value);
			}
		}

		public bool LongPressed {
			get { return 0 != (_flags & Widget.Flags.LongPressed); }
			set {
				if ((0 != (_flags & Widget.Flags.LongPressed)) == value)
					return;
				if (value) {
					_flags |= Widget.Flags.LongPressed;
					AddState(128);
				} else {
					_flags &= ~Widget.Flags.LongPressed;
					RemoveState(128);
				}
			}
		}
		public bool Pressed {
			get { return 0 != (_flags & Widget.Flags.Pressed); }
			set {
				if ((0 != (_flags & Widget.Flags.Pressed)) == value)
					return;
				if (value) {
					_flags |= Widget.Flags.Pressed;
					AddState(32);
				} else {
					_flags &= ~Widget.Flags.Pressed;
					RemoveState(32);
				}
			}
		}
		public bool InitiallyPressed {
			get { return 0 != (_flags & Widget.Flags.InitiallyPressed); }
			set {
				if ((0 != (_flags & Widget.Flags.InitiallyPressed)) == value)
					return;
				if (value)
					_flags |= Widget.Flags.InitiallyPressed;
				else
					_flags &= ~Widget.Flags.InitiallyPressed;
			}
		}

		/// <summary>
		/// Script-triggered click: pulses the transition and runs the click action with a synthetic
		/// event at (0,0). The args offset is therefore the negated real location.
		/// </summary>
		public void method_click()
		{
			_transition?.OnClicked();
			if (ClickAction != null) {
				var scope = ClickAction.CreateScope();
				OnClickArgs(scope, new TouchDoneEvent { Shifted = false, X = 0, Y = 0 });
				scope.Run();
			}
		}

		/// <summary>
		/// Insensitive widgets ignore the press. Otherwise the widget enters the pressed state,
		/// runs clickdown with coordinates relative to GetRealLocation, and starts a long-press
		/// timer of Window.LongPressMS.
		/// </summary>
		public virtual void TouchStart(TouchStartEvent ev, Action cancelchildren)
		{
			if (Sensitive) {
				Pressed = true;
				InitiallyPressed = true;
				float x, y;
				GetRealLocation(out x, out y);
				if (ClickDownAction != null) {
					var scope = ClickDownAction.CreateScope();
					scope.Set("args", new clickeventargs(ev, this, ev.Shifted, ev.X - x, ev.Y - y));
					scope.Run();
				}
				// If the widget is still really visible when the timer fires, long-press state is
				// set and the longpress action runs, or the right-click action when there is no
				// longpress action. Either way the press is then cancelled here and in children
				// through cancelchildren, so TouchDone finds no press and no click follows. With
				// neither action, only LongPressed is set.
				_longpresstimer = _engine.Timers.AddOnce(_engine.Window.LongPressMS, delegate {
					_longpresstimer = 0;
					if (ReallyVisible) {
						LongPressed = true;
						if (LongPressAction != null) {
							var scope = LongPressAction.CreateScope();
							scope.Set("args", new clickeventargs(ev, this, ev.Shifted, ev.X - x, ev.Y - y));
							scope.Run();
							TouchCancel();
							cancelchildren();
						} else if (RightClickAction != null) {
							var scope = RightClickAction.CreateScope();
							scope.Set("args", new clickeventargs(ev, this, ev.Shifted, ev.X - x, ev.Y - y));
							scope.Run();
							TouchCancel();
							cancelchildren();
						}
					}
				});
			}
		}
		/// <summary>
		/// Only a press that started on this widget is tracked. Unless canmoveout is set, Pressed
		/// follows whether the pointer is still over the widget. Sliding off and back toggles the
		/// pressed style and decides whether release clicks.
		/// </summary>
		public virtual void TouchMove(TouchMoveEvent ev, Action cancelchildren)
		{
			if (Sensitive && InitiallyPressed) {
				if (!CanMoveOut) {
					bool ison = ev.Hits.GetHit(this) != null;
					if (Pressed && !ison)
						Pressed = false;
					else if (!Pressed && ison)
						Pressed = true;
				}
				if (ClickDragAction != null) {
					float x, y;
					GetRealLocation(out x, out y);
					var scope = ClickDragAction.CreateScope();
					scope.Set("args", new clickeventargs(ev, this, ev.Shifted, ev.X - x, ev.Y - y));
					scope.Run();
				}
			}
		}
		/// <summary>
		/// Cancels the long-press timer and clears press state. A press still over the widget gets
		/// clickup with plain uieventargs and no coordinates.
		/// </summary>
		public virtual void TouchCancel()
		{
			if (_longpresstimer != 0) {
				_engine.Timers.Remove(_longpresstimer);
				_longpresstimer = 0;
			}
			LongPressed = false;
			if (InitiallyPressed && Pressed) {
				InitiallyPressed = false;
				Pressed = false;
				if (ClickUpAction != null) {
					var scope = ClickUpAction.CreateScope();
					scope.Set("args", new uieventargs(null, this));
					scope.Run();
					return;
				}
			} else {
				Pressed = false;
				InitiallyPressed = false;
			}
		}
		/// <summary>
		/// Release ends a press that began here: long-press state and timer are cleared, and
		/// clickup runs with coordinates. Only if the pointer is still over the widget does
		/// ClickRelease decide whether to pulse the transition and whether to set ev.Block and run
		/// the click action.
		/// </summary>
		public virtual void TouchDone(TouchDoneEvent ev)
		{
			if (InitiallyPressed) {
				InitiallyPressed = false;
				LongPressed = false;
				if (_longpresstimer != 0) {
					_engine.Timers.Remove(_longpresstimer);
					_longpresstimer = 0;
				}

				if (ClickUpAction != null) {
					var scope = ClickUpAction.CreateScope();
					OnClickArgs(scope, ev);
					scope.Run();
				}
				if (Pressed) {
					Pressed = false;
					ClickRelease release = ClickRelease.Of(
						ReallyVisible, ClickAction != null,
						_transition?.NeedsClick == true);
					if (release.Pulse)
						_transition.OnClicked();
					if (release.Claims) {
						ev.Block = true;
						var scope = ClickAction.CreateScope();
						OnClickArgs(scope, ev);
						scope.Run();
					}
				}
			}
		}
		public virtual void TouchRightClick(TouchRightClickEvent ev)
		{
			if (Sensitive && RightClickAction != null) {
				float x, y;
				GetRealLocation(out x, out y);
				var scope = RightClickAction.CreateScope();
				scope.Set("args", new clickeventargs(ev, this, ev.Shifted, ev.X - x, ev.Y - y));
				scope.Run();
				ev.Block = true;
			}
		}
		public virtual void TouchDoubleClick(TouchDoubleClickEvent ev)
		{
			if (Sensitive && DoubleClickAction != null) {
				float x, y;
				GetRealLocation(out x, out y);
				var scope = DoubleClickAction.CreateScope();
				scope.Set("args", new clickeventargs(ev, this, ev.Shifted, ev.X - x, ev.Y - y));
				scope.Run();
				ev.Block = true;
			}
		}

		/// <summary>
		/// Fills args with clickeventargs whose X and Y are relative to the widget's transformed
		/// position. Overrides can add fields.
		/// </summary>
		protected virtual void OnClickArgs(Zendazo.IScope s, TouchDoneEvent ev)
		{
			float x, y;
			GetRealLocation(out x, out y);
			s.Set("args", new clickeventargs(ev, this, ev.Shifted, ev.X - x, ev.Y - y));

		}
		public virtual void OnHover(MouseEnterEvent ev)
		{
			if (ClickMoveAction != null) {
				float x, y;
				GetRealLocation(out x, out y);
				var scope = ClickMoveAction.CreateScope();
				scope.Set("args", new hovereventargs(this, ev.X - x, ev.Y - y));
				scope.Run();
			}
		}


		/// <summary>
		/// Asks for hover tracking only while sensitive, and only when the transition or a click,
		/// clickmove, clickdown or doubleclick action needs it.
		/// </summary>
		public virtual bool NeedsHover(Hit hit)
		{
			if (!Sensitive)
				return false;
			if (_transition != null && _transition.NeedsHover)
				return true;
			if (ClickAction != null)
				return true;
			if (ClickMoveAction != null)
				return true;
			if (ClickDownAction != null)
				return true;
			if (DoubleClickAction != null)
				return true;
			return false;
		}

		/// <summary>
		/// Insensitive widgets force the default cursor, and click or doubleclick actions give the
		/// clickable cursor; otherwise null is returned.
		/// </summary>
		public virtual CursorType? GetCursorState(HitList hits)
		{
			if (!Sensitive)
				return CursorType.Default;
			if (ClickAction != null)
				return CursorType.Clickable;
			if (DoubleClickAction != null)
				return CursorType.Clickable;
			return null;
		}

		/// <summary>
		/// Backgrounds draw into this widget's own Self node, so one is created first. CreateHelper
		/// receives the previous DrawNode and the current State. The resulting node's Thickness
		/// feeds BackgroundThickness, which is 0 when the string yields no node.
		/// </summary>
		void SetBackground(string background)
		{
			EnsureSelfNode();
			_debug_background = background;
			_background = DrawNode.CreateHelper(this, Drawable.Parse(_loadcontext, background), State, _background, Nodes.Self);
			if (_background != null)
				BackgroundThickness = _background.Thickness;
			else
				BackgroundThickness = 0;
		}
		void SetInnerBackground(string innerbackground)
		{
			EnsureSelfNode();
			_debug_innerbackground = innerbackground;
			_innerbackground = DrawNode.CreateHelper(this, Drawable.Parse(_loadcontext, innerbackground), State, _innerbackground, Nodes.Self);
			if (_innerbackground != null)
				InnerBackgroundThickness = _innerbackground.Thickness;
			else
				InnerBackgroundThickness = 0;
		}
		void SetOverlay(string overlay)
		{
			EnsureSelfNode();
			_debug_overlay = overlay;
			_overlay = DrawNode.CreateHelper(this, Drawable.Parse(_loadcontext, overlay), State, _overlay, Nodes.Self);
		}

		/// <summary>
		/// Creates the Children node once and parents it under Self if Self exists.
		/// </summary>
		protected void EnsureChildrenNode()
		{
			if (Nodes.Children == null)
			{
				Nodes.Children = new RenNode(this);
				if (Nodes.Self != null)
					Nodes.Self.Add(Nodes.Children);
			}
		}
		/// <summary>
		/// Switches from the parent's shared node to an owned Self node. The new node, named
		/// oldself, is added under the previous shared node only while really visible; otherwise
		/// _Map attaches it later. The existing Children node moves under it. SelfIsOurs is never
		/// reset here, so this runs once per widget.
		/// </summary>
		public void EnsureSelfNode()
		{
			if (!Nodes.SelfIsOurs) {
				Nodes.SelfIsOurs = true;
				var oldself = new RenNode(this);
				if (this.ReallyVisible && Nodes.Self != null)
					Nodes.Self.Add(oldself);
				if (Nodes.Children != null)
					oldself.Add(Nodes.Children);
				Nodes.Self = oldself;
				OnSelfNodeChanged();
			}
		}

		/// <summary>
		/// Applies everything marked dirty since the last update, each property consumed once by
		/// IfDirtyDoClean. State is handled before the style refresh, so OnStateChanged and the
		/// style see the new state. Explicit background, padding and transform properties are
		/// handled after the style.
		/// </summary>
		protected virtual void _Update()
		{
			if (_statedirty) {
				_statedirty = false;
				OnStateChanged();
			}

			if (_styleproperty.IfDirtyDoClean())
			    OnStylePropertyChanged();

			if (_sensitivityprop.IfDirtyDoClean()) {
				Sensitive = _sensitivityprop.Value;
				OnSensitivityChanged();
				_NotifyChanged();
			}
			if (_checkedprop.IfDirtyDoClean()) {
				Checked = _checkedprop.Value;
				OnCheckedChanged();
				_NotifyChanged();
			}
			if (_selectedprop.IfDirtyDoClean()) {
				Selected = _selectedprop.Value;
				OnSelectedChanged();
				_NotifyChanged();
			}
			if (_selected2prop.IfDirtyDoClean()) {
				Selected2 = _selected2prop.Value;
				OnSelected2Changed();
				_NotifyChanged();
			}
			if (_markedprop.IfDirtyDoClean()) {
				Marked = _markedprop.Value;
				OnMarkedChanged();
				_NotifyChanged();
			}

			if (_tooltipwidgetprop.IfDirtyDoClean())
				OnToolTipWidgetChanged(_tooltipwidgetprop.Value);
			if (_tooltipprop.IfDirtyDoClean())
				OnToolTipChanged(_tooltipprop.Value);
			// A null tooltipdir falls back to "top".
			if (_tooltipdirprop.IfDirtyDoClean())
				_tooltipdir = _tooltipdirprop.Value ?? "top";
			if (_tooltipnearmouseprop.IfDirtyDoClean())
				_tooltipnearmouse = _tooltipnearmouseprop.Value;
			if (_tooltipenabledprop.IfDirtyDoClean())
				_tooltipenabled = _tooltipenabledprop.Value;
			if (_tooltippaddingprop.IfDirtyDoClean())
				_tooltippadding = _tooltippaddingprop.Value;

			// An explicit background replaces the style's background. Work happens only when the
			// name differs from the one in use, and the padding hook fires only if the drawable's
			// padding differs.
			if (_backgroundprop.IfDirtyDoClean()) {
				string bg = _backgroundprop.Value;
				if (bg != _backgroundname) {
					_backgroundname = bg;
					SetBackground(bg);
					RequestLayout();
					var newpadding = _background == null ? Padding.ZeroPadding : _background.Drawable.Padding;
					if (_padding_from_background != newpadding) {
						_padding_from_background = newpadding;
						OnPaddingChanged();
					}
				}
			}
			if (_innerbackgroundprop.IfDirtyDoClean()) {
				string ibg = _innerbackgroundprop.Value;
				if (ibg != _innerbackgroundname) {
					_innerbackgroundname = ibg;
					SetInnerBackground(ibg);
					RequestLayout();
					var newinnerpadding = _innerbackground == null ? Padding.ZeroPadding : _innerbackground.Drawable.Padding;
					if (_innerpadding_from_innerbackground != newinnerpadding) {
						_innerpadding_from_innerbackground = newinnerpadding;
						OnInnerPaddingChanged();
					}
				}
			}
			if (_overlayprop.IfDirtyDoClean()) {
				string ol = _overlayprop.Value;
				if (ol != _overlayname) {
					_overlayname = ol;
					SetOverlay(ol);
					RequestLayout();
				}
			}
			if (_paddingproperty.IfDirtyDoClean())
				OnPaddingChanged();
			if (_innerpaddingproperty.IfDirtyDoClean())
				OnInnerPaddingChanged();
			if (_minsizeprop.IfDirtyDoClean())
				RequestLayout();
			if (_maxsizeprop.IfDirtyDoClean())
				RequestLayout();

			if (_angleprop.IfDirtyDoClean()) {
				int a = _angleprop.Value;
				if (a != _angle) {
					_angle = a;
					_transformdirty = true;
					RequestLayout();
				}
			}

			if (_extrazprop.IfDirtyDoClean()) {
				RequestLayout();
			}

			// The single | cleans every perspective property even when the first is dirty; ||
			// would leave the others dirty for a later pass.
			if (_perspectiveprop.IfDirtyDoClean() | _perspectiveoriginxprop.IfDirtyDoClean() | _perspectiveoriginyprop.IfDirtyDoClean()) {
				SetPerspective(_perspectiveprop.Value, _perspectiveoriginxprop.Value, _perspectiveoriginyprop.Value);
			}

			if (_cornerradiusprop.IfDirtyDoClean()) {
				_cornerRadius = _cornerradiusprop.Value;
				RequestLayout();
			}

			// layer=true forces an owned Self node so the layer flag has a node to live on.
			// layer=false only clears the flag when such a node already exists.
			if (_layerprop.IfDirtyDoClean()) {
				if (_layerprop.Value)
					EnsureSelfNode();
				if (Nodes.SelfIsOurs) {
					Nodes.Self.LayerRequested = _layerprop.Value;
					Nodes.Self.MarkDirty();
				}
			}

			// Turning transition_layout off drops any animated size in progress.
			if (_transitionlayoutprop.IfDirtyDoClean()) {
				_transitionLayout = _transitionlayoutprop.Value;
				if (!_transitionLayout)
					_layoutTransition?.Forget();
				RequestLayout();
			}

			// Transition configuration runs after the hit-test and suspend updates. It may create
			// the transition, which can change NeedsHitTest, so it reconciles hit testing itself.
			UpdateTransitionSuspend();
			UpdateHitTestable();
			UpdateTransitionConfiguration();

			// Bound rotation and brightness are applied together, and | keeps both properties
			// cleaned.
			if (_rotateyprop.IfDirtyDoClean() | _brightnessprop.IfDirtyDoClean()) {
				SetBoundScalars(_rotateyprop.Value, _brightnessprop.Value);
			}

			if (_opacityprop.IfDirtyDoClean()) {
				DynamicImageTransitionBinding.ForwardOpacity(this, _opacityprop.Value);
			}
		}

		/// <summary>
		/// Unhooks the handler from a data source and clears the reference; a null source is just
		/// left null.
		/// </summary>
		protected static void ReleaseData(ref System.IDataSource data, System.DataSourceChangedDelegate handler)
		{
			if (data != null)
				data.Changed -= handler;
			data = null;
		}

		/// <summary>
		/// Recomputes style-driven visuals for the current State. Style backgrounds and the overlay
		/// apply only where no explicit property is set, while style padding always applies. Each
		/// padding hook fires once even if several sources changed, and layout is requested when a
		/// drawable changed.
		/// </summary>
		protected virtual void OnStylePropertyChanged()
		{
			bool biggerpadding = false;
			bool biggerinnerpadding = false;
			bool changedthickness = false;
			if (!_backgroundprop.IsSet) {
				string bg = Style.GetBackground(_styleproperty.Value, State);
				if (_backgroundname != bg) {
					_backgroundname = bg;
					SetBackground(bg);
					changedthickness = true;
					var newpadding = _background == null ? Padding.ZeroPadding : _background.Drawable.Padding;
					if (_padding_from_background != newpadding) {
						_padding_from_background = newpadding;
						biggerpadding = true;
					}
				}
			}
			if (!_innerbackgroundprop.IsSet) {
				string ibg = Style.GetInnerBackground(_styleproperty.Value, State);
				if (_innerbackgroundname != ibg) {
					_innerbackgroundname = ibg;
					SetInnerBackground(ibg);
					changedthickness = true;
					var newpadding = _innerbackground == null ? Padding.ZeroPadding : _innerbackground.Drawable.Padding;
					if (_innerpadding_from_innerbackground != newpadding) {
						_innerpadding_from_innerbackground = newpadding;
						biggerinnerpadding = true;
					}
				}
			}
			if (!_overlayprop.IsSet) {
				string ol = Style.GetOverlay(_styleproperty.Value, State);
				if (_overlayname != ol) {
					_overlayname = ol;
					SetOverlay(ol);
					changedthickness = true;
				}
			}
			var newpadding2 = Style.GetPadding(_styleproperty.Value, State);
			if (_padding_from_style != newpadding2) {
				_padding_from_style = newpadding2;
				biggerpadding = true;
			}
			var newinnerpadding = Style.GetInnerPadding(_styleproperty.Value, State);
			if (_innerpadding_from_style != newinnerpadding) {
				_innerpadding_from_style = newinnerpadding;
				biggerinnerpadding = true;
			}

			if (biggerpadding)
				OnPaddingChanged();

			if (biggerinnerpadding)
				OnInnerPaddingChanged();

			if (changedthickness)
				RequestLayout();
		}

		public virtual void OnInnerPaddingChanged()
		{
			RequestLayout();
		}
		public virtual void OnPaddingChanged()
		{
			RequestLayout();
		}

		/// <summary>
		/// The first call sets the bit and queues the widget if it is really visible; later calls
		/// do nothing until IfDirtyDoClean clears the bit. A hidden widget keeps the bit and is
		/// queued by update_really_visible or FlushLatchedDirty once shown.
		/// </summary>
		public void Dirty()
		{
			var bit = Flags.Dirty;
			if ((_flags & bit) != 0)
				return;
			_flags |= bit;
			if (ReallyVisible) {
				_engine.AddDirtyWidget(this);
			}
		}

		/// <summary>
		/// Consumes the dirty bit only for a really visible widget, so hidden widgets keep their
		/// pending update.
		/// </summary>
		public bool IfDirtyDoClean()
		{
			var bit = Flags.Dirty;
			if (ReallyVisible && (_flags & bit) != 0) {
				_flags &= ~bit;
				return true;
			}
			return false;
		}

		/// <summary>Re-queues this widget and its visible subtree when they are
		/// still marked dirty.</summary>
		internal void FlushLatchedDirty()
		{
			if (!ReallyVisible)
				return;
			if ((_flags & Flags.Dirty) != 0)
				_engine.AddDirtyWidget(this);
			for (int i = 0; i < _children.Count; ++i)
				_children.Items[i].FlushLatchedDirty();
			for (int i = 0; i < _internal_children.Count; ++i)
				_internal_children.Items[i].FlushLatchedDirty();
		}

		/// <summary>
		/// Registering the same key again replaces the previous callback.
		/// </summary>
		public void method_register_key_handler(string key, Func<KeyEvent, bool> cb)
		{
			if (_keyhandlers == null)
				_keyhandlers = new Dictionary<Widget, Dictionary<string, Func<KeyEvent, bool>>>();
			Dictionary<string, Func<KeyEvent, bool>> handlers;
			if (!_keyhandlers.TryGetValue(this, out handlers))
				_keyhandlers[this] = handlers = new Dictionary<string, Func<KeyEvent, bool>>();
			handlers[key] = cb;
		}
		public void method_deregister_key_handler(string key)
		{
			if (_keyhandlers == null)
				return;
			Dictionary<string, Func<KeyEvent, bool>> handlers;
			if (_keyhandlers.TryGetValue(this, out handlers)) {
				handlers.Remove(key);
				if (handlers.Count == 0) {
					_keyhandlers.Remove(this);
				}
			}
		}

		/// <summary>
		/// Runs this widget's handlers only if it is really visible and sensitive. The exact key's
		/// handler runs first, then the "" catch-all, and true from either stops processing.
		/// </summary>
		bool _run_actual_key_handlers(KeyEvent ev)
		{
			if (!ReallyVisible)
				return false;
			if (!Sensitive)
				return false;
			if (_keyhandlers == null)
				return false;
			foreach (var pair in _keyhandlers) {
				if (pair.Key.ReallyVisible && pair.Key.Sensitive) {
					Func<KeyEvent, bool> handler;
					if (pair.Value.TryGetValue(ev.Key, out handler)) {
						if (handler(ev))
							return true;
					}
					if (pair.Value.TryGetValue("", out handler)) {
						if (handler(ev))
							return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Depth-first search through regular children only, so an earlier sibling's subtree wins.
		/// A widget whose own handlers are skipped still passes the event on to its children.
		/// </summary>
		bool _propogate_key_handlers(KeyEvent ev)
		{
			if (_run_actual_key_handlers(ev))
				return true;
			var cnt = _children.Count;
			for (int i = 0; i < cnt; ++i)
				if (_children.Items[i]._propogate_key_handlers(ev))
					return true;
			return false;
		}
		/// <summary>
		/// Dispatch always starts at the top of the tree, not at this widget, so any call reaches
		/// every handler found through regular children.
		/// </summary>
		public bool method_run_key_handlers(KeyEvent ev)
		{
			Widget root = this;
			while (root.Parent != null)
				root = root.Parent;
			return root._propogate_key_handlers(ev);
		}

		Zendazo.Runtime.ZendazoMap _methods_map;
		public Zendazo.Runtime.ZendazoMap property_methods { get {
				if (_methods_map == null)
					_methods_map = new Zendazo.Runtime.ZendazoMap(Array.Empty<string>(), Array.Empty<Zendazo.Runtime.Value>());
				return _methods_map;
			} }

		internal bool IsDisposed { get { return _disposed; } }

		bool _disposed;
		/// <summary>
		/// Disposal runs only once and follows this order: child properties, own properties and
		/// transition, seen-action and tooltip registrations, triggers, children and internal
		/// children recursively, and render nodes last. _disposed is set first, so
		/// OnVisibilityChanged skips the hide action and Update returns false during and after
		/// teardown.
		/// </summary>
		public void Dispose()
		{
			if (_disposed)
				return;
			_disposed = true;

			if (ChildProperties is IWidgetChildPropertiesLifetime childPropertiesLifetime)
				childPropertiesLifetime.Dispose();

			_Dispose();
			if (_seen_action != null)
				_engine.RemoveSeenActionWidget(this);
			// Clears the tooltip statics so they no longer point at this widget.
			if (__lasttooltipwidget == this) {
				HideToolTip();
				__lasttooltipwidget = null;
			}

			for (int i = 0; i < _triggers.Count; ++i)
				_triggers.Items[i].Dispose();

			for (int i = 0; i < _children.Count; ++i)
				_children.Items[i].Dispose();
			for (int i = 0; i < _internal_children.Count; ++i)
				_internal_children.Items[i].Dispose();

			if (Nodes.Self != null)
				Nodes.Self.Dispose();
			if (Nodes.Children != null)
				Nodes.Children.Dispose();
		}

		protected virtual void _Dispose()
		{
			// Leaves the bounds-scale tree without refreshing from the root, since this widget is
			// going away.
			SetBoundsScaleParent(null, /* refresh */ false);
			_transition?.Dispose();
			_transition = null;
			_tooltipwidgetprop.Dispose();
			_tooltipprop.Dispose();
			_tooltipdirprop.Dispose();
			_tooltipnearmouseprop.Dispose();
			_tooltipenabledprop.Dispose();
			_tooltippaddingprop.Dispose();
			_visibilityprop.Dispose();
			_sensitivityprop.Dispose();
			_checkedprop.Dispose();
			_selectedprop.Dispose();
			_selected2prop.Dispose();
			_markedprop.Dispose();
			_paddingproperty.Dispose();
			_innerpaddingproperty.Dispose();
			_styleproperty.Dispose();
			_minsizeprop.Dispose();
			_maxsizeprop.Dispose();
			_angleprop.Dispose();
			_rotateyprop.Dispose();
			_brightnessprop.Dispose();
			_opacityprop.Dispose();
			_hittestprop.Dispose();
			_perspectiveprop.Dispose();
			_cornerradiusprop.Dispose();
			_layerprop.Dispose();
			_transitionlayoutprop.Dispose();
			_transitionsuspendprop.Dispose();
			_perspectiveoriginxprop.Dispose();
			_perspectiveoriginyprop.Dispose();
			_extrazprop.Dispose();
			_transitionfromprop.Dispose();
			_transitiontoprop.Dispose();
			_transitiondurationprop.Dispose();
			_transitioneasingprop.Dispose();
			_transitiononprop.Dispose();
			_transitionpropertiesprop.Dispose();
			_transitionscaleprop.Dispose();
			_transitionexiteasingprop.Dispose();
			_transitionwhenprop.Dispose();
			_backgroundprop.Dispose();
			_innerbackgroundprop.Dispose();
			_overlayprop.Dispose();
			_automationidprop.Dispose();
			_analyticsidprop.Dispose();
			_automationvalueprop.Dispose();
		}

		/// <summary>
		/// Thickness below the content: both backgrounds, the overlay and the hit-test
		/// participation.
		/// </summary>
		public int BaseThickness {
			get {
				int thickness = BackgroundThickness + InnerBackgroundThickness;
				if (_overlay != null)
					thickness += _overlay.Thickness;
				thickness += _hittest.Thickness;
				return thickness;
			}
		}
		public virtual int ContentThickness => 0;

		public int Thickness => ContentThickness + BaseThickness + (_overlay != null ? _overlay.Thickness : 0);

		public string _debug_background;
		public string _debug_innerbackground;
		public string _debug_overlay;

		HitTestParticipation _hittest;

		/// <summary>
		/// Syncs hit-test participation with NeedsHitTest. Active participation needs an owned Self
		/// node with a four-vertex quad, which Layout fills. On release the quad and bounds are
		/// cleared. Any change requests layout so the quad and thickness are rebuilt.
		/// </summary>
		void ReconcileHitTest()
		{
			var change = _hittest.Reconcile(NeedsHitTest);
			if (_hittest.Active) {
				EnsureSelfNode();
				if (Nodes.Self.HitTestVertexes == null)
					Nodes.Self.HitTestVertexes = new Vertex[4];
			} else if (change == HitTestChange.Released && Nodes.SelfIsOurs && Nodes.Self != null) {
				Nodes.Self.HitTestVertexes = null;
				Nodes.Self.HitTestBounds = RectangleF.Empty;
				Nodes.Self.MarkDirty();
			}
			if (change != HitTestChange.None)
				RequestLayout();
		}

		/// <summary>
		/// _PreUpdate always runs; _Update and _PostUpdate run only when IfDirtyDoClean succeeds.
		/// Returns true when _Update ran. Each stage taking over 200 ms is logged, and exceptions
		/// are logged with the widget name and rethrown.
		/// </summary>
		public bool Update()
		{
			if (_disposed)
				return false;
			var pretimer = Stopwatch.GetTimestamp();
			_PreUpdate();
			var pretime = (long)Stopwatch.GetElapsedTime(pretimer).TotalMilliseconds;
			if (pretime > 200)
				Log.WriteWarning("[ui/slowness] widget {0} took {1}ms to _PreUpdate", new object[] { Name, pretime });
			if (IfDirtyDoClean()) {
				try {
					var timer = Stopwatch.GetTimestamp();
					_Update();
					var timer2 = (long)Stopwatch.GetElapsedTime(timer).TotalMilliseconds;
					if (timer2 > 200)
						Log.WriteWarning("[ui/slowness] widget {0} took {1}ms to _Update", Name, timer2);

					var timer22 = Stopwatch.GetTimestamp();
					_PostUpdate();
					var timer3 = (long)Stopwatch.GetElapsedTime(timer22).TotalMilliseconds;
					if (timer3 > 200)
						Log.WriteWarning("[ui/slowness] widget {0} took {1}ms to _PostUpdate", Name, timer3);
				} catch {
					Log.WriteError("Exception updating widget " + Name);
					throw;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Runs even for widgets that are not dirty or not visible. Hit testing is reconciled and
		/// the visibility property applied here, so a hidden widget can become visible. Exceptions
		/// are wrapped with the widget name.
		/// </summary>
		void _PreUpdate()
		{
			try {
				if (_disposed)
					return;
				ReconcileHitTest();
				if (_visibilityprop.IfDirtyDoClean())
					Visible = _visibilityprop.Value;
			} catch (Exception e) {
				throw new Exception("Exception preupdating widget " + Name, e);
			}
		}

		void _PostUpdate()
		{
			if (_disposed)
				return;
		}

		bool _transitionSuspend;

		void UpdateTransitionSuspend()
		{
			if (_transitionsuspendprop.IfDirtyDoClean())
				_transitionSuspend = _transitionsuspendprop.Value;
		}

		void UpdateHitTestable()
		{
			if (_hittestprop.IfDirtyDoClean())
				_hitTestable = _hittestprop.Value;
		}

		/// <summary>
		/// Skips OnLayout when nothing relevant changed: LayoutRequired is clear, position, size
		/// and combined z are the same, and the transition reports no parent bounds change.
		/// </summary>
		public void Layout(float x, float y, int z, float w, float h, float scrolledx, float scrolledy, float clipx, float clipy, float clipw, float cliph)
		{
			// zindex offsets the z given by the parent: z 10 with zindex 5 lays out at 15.
			int combinedz = z + _extrazprop.Value;
			if ((_flags & Flags.LayoutRequired) != 0 || x != Location.X || y != Location.Y || w != _size.Width || h != _size.Height || combinedz != _layoutZ || (_transition != null && _transition.ParentBoundsChanged)) {
				_flags &= ~Flags.LayoutRequired;
				if (Debug)
					Log.WriteDebug("[ui/layout] {0} at {1},{2} {3}x{4} frame {5:0.000}", new object[] { Name, x, y, w, h, _engine.DeviceTarget.FrameTimestamp });
				__layoutSw.Start();
				OnLayout(x: x, y: y, z: combinedz, w: w, h: h, scrolledx: scrolledx, scrolledy: scrolledy, clipx: clipx, clipy: clipy, clipw: clipw, cliph: cliph);
				var layouttime = __layoutSw.ElapsedMilliseconds;
				__layoutSw.Reset();
				if (layouttime > 200)
					Log.WriteWarning("[ui/slowness] widget {0} took {1}ms to OnLayout", new object[] { Name, layouttime });
				// After OnLayout the hit quad is refilled from the same rectangle and z, and
				// HitTestBounds is stored on the node.
				if (Nodes.Self != null && Nodes.Self.HitTestVertexes != null) {
					Nodes.Self.HitTestBounds = HitTestGeometry.PopulateQuad(Nodes.Self.HitTestVertexes, x, y, combinedz, w, h);
				}
			}
		}

		int _layoutZ;
		protected IntZendazoProperty _extrazprop;
		/// <summary>
		/// Stores location, size and z, rebuilds the Self transform, clip and perspective, then
		/// positions the background, inner background and overlay.
		/// </summary>
		protected virtual void OnLayout(float x, float y, int z, float w, float h, float scrolledx, float scrolledy, float clipx, float clipy, float clipw, float cliph)
		{
			_transition?.OnBoundsLayout(x, y, w, h);
			Location = new PointF(x, y);
			Size = new SizeF(w, h);
			_layoutZ = z;

			// While rotated, the transform is rebuilt on every layout, because the rotation center
			// depends on position and size.
			if (_transformdirty || _angle != 0 || _boundRotateY != 0) {
				_transformdirty = false;
				EnsureSelfNode();
				if (_angle == 0) {
					Nodes.Self.Transform = GlMatrix.Identity;
				} else {
					// Rotation is about the rectangle's center: x=0, y=0, 100x50 at angle 90
					// rotates by pi/2 about (50,25).
					var move1 = GlMatrix.NewTranslate(-(x + w / 2), -(y + h / 2), 0);
					var move2 = GlMatrix.NewTranslate(x + w / 2, y + h / 2, 0);
					Nodes.Self.Transform = move1 * GlMatrix.NewRotateZ((float)((_angle * Math.PI) / 180.0)) * move2;
				}
				AppendPerspective();
				Nodes.Self.Z = z;
				Nodes.Self.MarkDirty();
			}

			if (Nodes.SelfIsOurs)
				Nodes.Self.Z = z;
			RefreshPerspectiveDescendants();

			// Clipping is applied when a corner radius is set or a previous radius is still on the
			// node, so setting corner_radius back to 0 writes radius 0.
			if (_cornerRadius > 0 || (Nodes.SelfIsOurs && Nodes.Self.ClipRadius > 0)) {
				EnsureSelfNode();
				Nodes.Self.ClipRect = new RectangleF(x, y, w, h);
				Nodes.Self.ClipRadius = (float)Math.Max(0, _cornerRadius);
				Nodes.Self.MarkDirty();
			}

			RefreshInheritedBoundsScale(false);
			_transition?.OnLayout();

			if (_background != null)
				_background.Show(Nodes.Self, x, y, w, h, z);

			if (_innerbackground != null) {
				// The inner background is inset by the grid-fitted outer padding: x=10 with left
				// padding 4 draws it at 14, and its width shrinks by the total horizontal padding.
				var innerpadding = GetOuterPadding().GridFitClosest(this.Engine.ScaleFactor);
				_innerbackground.Show(Nodes.Self, _engine.GridFitClosest(x + innerpadding.Left), _engine.GridFitClosest(y + innerpadding.Top), _engine.GridFitClosest(w - innerpadding.TotalWidth), _engine.GridFitClosest(h - innerpadding.TotalHeight), z);
			}

			// The overlay's z is placed above the backgrounds, the hit quad and the content.
			if (_overlay != null)
				_overlay.Show(Nodes.Self, x, y, w, h, z + BaseThickness + ContentThickness);
		}

		private bool _transitionLayout;
		private LayoutTransition _layoutTransition;

		/// <summary>
		/// Bounds-scale tree: _boundsScaleParent follows Parent. _uniformBoundsSubtreeCount counts
		/// widgets with uniform transition scale in this subtree, including this one.
		/// _uniformBoundsChildren lists the direct children whose count is non-zero, so refreshes
		/// visit only those branches.
		/// </summary>
		Widget _boundsScaleParent;
		internal bool _uniformTransitionScale;
		int _uniformBoundsSubtreeCount;
		List<Widget> _uniformBoundsChildren;
		double _effectiveBoundsScaleX = 1;
		double _effectiveBoundsScaleY = 1;

		TransitionPose _drawPose = TransitionPoses.Identity;
		TransitionPose _drawBounds = TransitionPoses.Identity;

		/// <summary>
		/// Moves this subtree's uniform count from the old parent chain to the new one, then
		/// refreshes scales from the new root.
		/// </summary>
		internal void SetBoundsScaleParent(Widget parent, bool refresh = true)
		{
			if (_boundsScaleParent == parent)
				return;
			if (_uniformBoundsSubtreeCount != 0)
				_boundsScaleParent?.ChangeUniformBoundsCount(this, -_uniformBoundsSubtreeCount, false);
			_boundsScaleParent = parent;
			if (_uniformBoundsSubtreeCount != 0) {
				parent?.ChangeUniformBoundsCount(this, _uniformBoundsSubtreeCount, true);
				if (refresh)
					RefreshBoundsScaleFromRoot();
			}
		}

		/// <summary>
		/// Adds or removes this widget's own contribution of 1 to the counts up the chain, then
		/// recomputes scales from the root.
		/// </summary>
		internal void SetUniformTransitionScale(bool uniform)
		{
			if (_uniformTransitionScale == uniform)
				return;
			_uniformTransitionScale = uniform;
			_uniformBoundsSubtreeCount += uniform ? 1 : -1;
			_boundsScaleParent?.ChangeUniformBoundsCount(this, uniform ? 1 : -1, _uniformBoundsSubtreeCount != 0);
			RefreshBoundsScaleFromRoot();
		}

		/// <summary>
		/// Adds or drops the child from the list and adjusts the count, then repeats upward so each
		/// ancestor's count stays the sum over its subtree.
		/// </summary>
		void ChangeUniformBoundsCount(Widget child, int delta, bool include)
		{
			if (include) {
				if (_uniformBoundsChildren == null)
					_uniformBoundsChildren = new List<Widget>();
				if (!_uniformBoundsChildren.Contains(child))
					_uniformBoundsChildren.Add(child);
			} else {
				_uniformBoundsChildren.Remove(child);
			}
			_uniformBoundsSubtreeCount += delta;
			_boundsScaleParent?.ChangeUniformBoundsCount(this, delta, _uniformBoundsSubtreeCount != 0);
		}

		void RefreshBoundsScaleFromRoot()
		{
			Widget root = this;
			while (root._boundsScaleParent != null)
				root = root._boundsScaleParent;
			root.RefreshInheritedBoundsScale(true);
		}

		/// <summary>
		/// Effective scale is the parent's effective scale times this widget's transition bounds
		/// scale, and a uniform widget uses the smaller axis for both. Example: a 2x1 parent with
		/// identity bounds gives sx=2 and sy=1. A uniform widget then gets 1x1 and a draw transform
		/// with a correction for the mismatch. Subtrees without uniform widgets are skipped.
		/// </summary>
		void RefreshInheritedBoundsScale(bool force = false)
		{
			if (_uniformBoundsSubtreeCount == 0)
				return;
			double sx = (_boundsScaleParent?._effectiveBoundsScaleX ?? 1) * _drawBounds.ScaleX;
			double sy = (_boundsScaleParent?._effectiveBoundsScaleY ?? 1) * _drawBounds.ScaleY;
			double effx = _uniformTransitionScale ? Math.Min(sx, sy) : sx;
			double effy = _uniformTransitionScale ? Math.Min(sx, sy) : sy;
			bool changed = effx != _effectiveBoundsScaleX || effy != _effectiveBoundsScaleY;
			_effectiveBoundsScaleX = effx;
			_effectiveBoundsScaleY = effy;
			if (_uniformTransitionScale) {
				EnsureSelfNode();
				Nodes.Self.Transform = BuildTransitionDrawTransform(sx, sy);
				AppendPerspective();
				Nodes.Self.MarkDirty();
			}
			// Children are refreshed only when the effective scale changed or a forced refresh was
			// requested.
			if ((changed || force) && _uniformBoundsChildren != null) {
				for (int i = 0; i < _uniformBoundsChildren.Count; ++i)
					_uniformBoundsChildren[i].RefreshInheritedBoundsScale(force);
			}
		}

		/// <summary>
		/// Gravity from stack or box panel child properties, used to anchor the uniform correction;
		/// null for other parents.
		/// </summary>
		string TransitionGravity {
			get {
				if (ChildProperties is StackPanelBase.ChildProps stackprops)
					return stackprops.GravityProp.Value;
				if (ChildProperties is BoxPanel.ChildProps boxprops)
					return boxprops.GravityProp.Value;
				return null;
			}
		}

		/// <summary>
		/// Builds the pose transform with angle, then a correction when the axes differ, then the
		/// implicit bounds pose without angle.
		/// </summary>
		GlMatrix BuildTransitionDrawTransform(double sx, double sy)
		{
			var transform = TransitionTransform.BuildPoseTransform(_drawPose, Location.X, Location.Y, Size.Width, Size.Height, _angle);
			if (sx != sy)
				transform *= TransitionTransform.BuildUniformCorrection(sx, sy, Location.X, Location.Y, Size.Width, Size.Height, TransitionGravity, transform);
			return transform * TransitionTransform.BuildPoseTransform(_drawBounds, Location.X, Location.Y, Size.Width, Size.Height, 0);
		}

		/// <summary>
		/// Applied on each transition frame. It rebuilds the Self transform from the pose and the
		/// optional bounds pose, adds the Y-rotation perspective, sets brightness and opacity, and
		/// stores the poses for later scale refreshes. An active transition sets ForceUpdate on the
		/// engine.
		/// </summary>
		internal virtual void ApplyTransitionPose(TransitionPose pose, bool active, TransitionPose? implicitBounds = null, double? implicitOpacity = null)
		{
			EnsureSelfNode();
			Nodes.Self.Transform = TransitionTransform.BuildPoseTransform(pose, Location.X, Location.Y, Size.Width, Size.Height, _angle);
			if (implicitBounds.HasValue)
				Nodes.Self.Transform = Nodes.Self.Transform * TransitionTransform.BuildPoseTransform(implicitBounds.Value, Location.X, Location.Y, Size.Width, Size.Height, 0);
			AppendPerspective();
			Nodes.Self.Brightness = (float)DrawnBrightness;
			// _drawPose is stored before implicit opacity is applied, because ApplyImplicitOpacity
			// multiplies by it.
			_drawPose = pose;
			_drawBounds = implicitBounds ?? TransitionPoses.Identity;
			RefreshInheritedBoundsScale(false);
			Nodes.Self.Opacity = (float)pose.Opacity;
			if (implicitOpacity.HasValue)
				ApplyImplicitOpacity(implicitOpacity.Value);
			Nodes.Self.MarkDirty();
			if (active)
				_engine.ForceUpdate = true;
		}

		/// <summary>
		/// Final opacity is the pose opacity times the given value, so 0.5 times 0.8 gives 0.4.
		/// </summary>
		internal virtual void ApplyImplicitOpacity(double opacity)
		{
			EnsureSelfNode();
			Nodes.Self.Opacity = (float)(_drawPose.Opacity * opacity);
			Nodes.Self.MarkDirty();
		}

		internal bool TransitionSuspended => _transitionSuspend;

		double _appliedPerspective;
		float _appliedPerspectiveX;
		float _appliedPerspectiveY;

		/// <summary>Bound rotation about the widget's vertical axis, in degrees.</summary>
		internal double BoundRotateY => _boundRotateY;

		/// <summary>Bound brightness multiplier (1 = unchanged).</summary>
		internal double BoundBrightness => _boundBrightness;

		/// <summary>
		/// While a transition exists, its animated value takes precedence over the bound one.
		/// </summary>
		double DrawnRotateY => _transition?.DrawnRotateY ?? _boundRotateY;

		double DrawnBrightness => _transition?.DrawnBrightness ?? _boundBrightness;

		/// <summary>
		/// Without a transition, brightness is applied to the node at once, and a rotation change
		/// waits for the next OnLayout through _transformdirty. With a transition, the transition
		/// is told and applies the values.
		/// </summary>
		internal void SetBoundScalars(double rotateY, double brightness)
		{
			var rotChanged = rotateY != _boundRotateY;
			_boundRotateY = rotateY;
			_boundBrightness = brightness;
			if (_transition != null) {
				_transition.OnBoundScalarsChanged();
			} else {
				EnsureSelfNode();
				Nodes.Self.Brightness = (float)brightness;
				Nodes.Self.MarkDirty();
				if (rotChanged) {
					_transformdirty = true;
					RequestLayout();
				}
			}
		}

		/// <summary>Perspective distance in pixels (0 = disabled) and origin as
		/// fractions of this widget's layout rectangle.</summary>
		internal void SetPerspective(double distance, double originX, double originY)
		{
			_perspective = distance;
			_perspectiveOriginX = originX;
			_perspectiveOriginY = originY;
			// LayoutRequired makes the next Layout call run OnLayout even if the rectangle did not
			// move; RefreshPerspectiveDescendants then picks up the new values.
			_flags |= Flags.LayoutRequired;
			RequestLayout();
		}

		/// <summary>
		/// Called from every OnLayout, but returns at once unless this widget has or had
		/// perspective. The origin is in root space: Location.X 100, width 200 and origin 0.5 give
		/// 200. Only a change in distance or origin invalidates the descendants.
		/// </summary>
		void RefreshPerspectiveDescendants()
		{
			if (_perspective <= 0 && _appliedPerspective <= 0)
				return;
			double distance = Math.Max(_perspective, 0);
			float originx = Location.X + Size.Width * (float)_perspectiveOriginX;
			float originy = Location.Y + Size.Height * (float)_perspectiveOriginY;
			if (distance == _appliedPerspective && originx == _appliedPerspectiveX && originy == _appliedPerspectiveY)
				return;
			_appliedPerspective = distance;
			_appliedPerspectiveX = originx;
			_appliedPerspectiveY = originy;
			foreach (var child in AllChildren)
				child.InvalidatePerspectiveSubtree();
		}

		/// <summary>
		/// Marks rotated widgets for a new transform and sets LayoutRequired on them and on each
		/// widget on the path to them, so Layout reaches them without any size change. The walk
		/// does not descend past widgets with their own perspective, though such a widget's own
		/// rotation is still checked.
		/// </summary>
		bool InvalidatePerspectiveSubtree()
		{
			bool invalidated = false;
			if (_perspective <= 0) {
				foreach (var child in AllChildren)
					invalidated |= child.InvalidatePerspectiveSubtree();
			}
			if (_boundRotateY != 0 || DrawnRotateY != 0) {
				_transformdirty = true;
				invalidated = true;
			}
			if (invalidated)
				_flags |= Flags.LayoutRequired;
			return invalidated;
		}

		/// <summary>
		/// Nearest ancestor with positive perspective; it decides the projection used for rotate_y.
		/// </summary>
		Widget PerspectiveContainer {
			get {
				for (var w = Parent; w != null; w = w.Parent) {
					if (w._perspective > 0)
						return w;
				}
				return null;
			}
		}

		/// <summary>
		/// Appends the Y rotation to the current transform, around the center x projected through
		/// that transform. With no container it is a flat horizontal squeeze by cos(angle), so at
		/// 60 degrees the widget is drawn at half width. With a container, k = sin(angle)/distance
		/// adds projective terms: 30 degrees at distance 1000 gives k = 0.0005. At k = 0 the matrix
		/// reduces to the same cos squeeze about centerx.
		/// </summary>
		void AppendPerspective()
		{
			double angle = DrawnRotateY;
			if (angle == 0)
				return;
			var container = PerspectiveContainer;
			double radians = angle * Math.PI / 180.0;
			double distance = container != null ? container._perspective : 0;
			var transform = Nodes.Self.Transform;
			float centerx = GlVector.Projected(transform * new GlVector(Location.X + Size.Width / 2, Location.Y + Size.Height / 2, 0, 1)).m1;
			float cos = (float)Math.Cos(radians);
			if (container == null) {
				Nodes.Self.Transform = transform * GlMatrix.NewTranslate(-centerx, 0, 0) * GlMatrix.NewScale(cos, 1, 1) * GlMatrix.NewTranslate(centerx, 0, 0);
				return;
			}
			float originx = container.Location.X + container.Size.Width * (float)container._perspectiveOriginX;
			float originy = container.Location.Y + container.Size.Height * (float)container._perspectiveOriginY;
			float k = (float)(Math.Sin(radians) / distance);
			var perspective = new GlMatrix(
				originx * k + cos, originy * k, 0, k,
				0, 1, 0, 0,
				0, 0, 1, 0,
				centerx * (1 - cos) - originx * k * centerx, -originy * k * centerx, 0, 1 - k * centerx);
			Nodes.Self.Transform = transform * perspective;
		}

		/// <summary>
		/// Without a transition, the opacity goes straight to the node; otherwise the transition
		/// takes it over.
		/// </summary>
		internal void SetBoundOpacity(double opacity)
		{
			_boundOpacity = opacity;
			if (_transition == null) {
				ApplyImplicitOpacity(opacity);
				return;
			}
			_transition.OnBoundOpacityChanged(opacity);
		}

		/// <summary>
		/// The single | runs every IfDirtyDoClean, so all transition properties are consumed
		/// together. Any change creates the transition on first use and reconfigures it with all
		/// values, using a duration of 200 when transition_duration is unset and passing the bound
		/// opacity. Hit testing is reconciled because the transition can need it. A change to
		/// transition_when alone only calls OnWhenChanged.
		/// </summary>
		internal void UpdateTransitionConfiguration()
		{
			bool configdirty = _transitionconfigdirty;
			_transitionconfigdirty = false;
			bool changed = configdirty | _transitionfromprop.IfDirtyDoClean() | _transitiontoprop.IfDirtyDoClean() | _transitiondurationprop.IfDirtyDoClean() |
				_transitioneasingprop.IfDirtyDoClean() | _transitiononprop.IfDirtyDoClean() | _transitionpropertiesprop.IfDirtyDoClean() |
				_transitionscaleprop.IfDirtyDoClean() | _transitionexiteasingprop.IfDirtyDoClean();
			bool whenchanged = _transitionwhenprop.IfDirtyDoClean();
			if (changed) {
				if (_transition == null)
					_transition = new WidgetTransition(this);
				_transition.Configure(_transitionfromprop.Value, _transitiontoprop.Value, _transitiondurationprop.Value, _transitioneasingprop.Value,
					_transitiononprop.Value, _transitionwhenconfigured || _transitionwhenprop.IsSet, _transitionwhenprop.Value,
					_transitionpropertiesprop.Value, _transitiondurationprop.IsSet ? _transitiondurationprop.Value : 200, _boundOpacity,
					_transitionscaleprop.Value, _transitionexiteasingprop.Value);
				ReconcileHitTest();
				return;
			}
			if (whenchanged)
				_transition?.OnWhenChanged(_transitionwhenprop.Value);
		}

		/// <summary>
		/// One stopwatch shared by all widgets to time OnLayout; it is started and reset around
		/// each call.
		/// </summary>
		static readonly Stopwatch __layoutSw = new Stopwatch();

		/// <summary>
		/// Args for a tooltip widget's data action; data is the tooltip content set on the owning
		/// widget.
		/// </summary>
		public class tooltipeventargs : uieventargs
		{
			public object property_data { get { return _data; } }
			object _data;
			public tooltipeventargs(UIEvent ev, Widget self, object data)
				: base(ev, self)
			{
				_data = data;
			}
		}
	}
}
