/*
 * Abstract base for text-entry widgets that display their text in an internal LabelWidget while
 * subclasses supply the native OS input box through ShowInput, ChangeInput, HideInput and
 * CommitInput. One input is active across all instances at a time, tracked by the static
 * __currhasinput through the __hasinput setter. Activation is deferred: method_activate or
 * ExplicitActivate set _needsactivate and mark the widget dirty, _Update then requests layout, and
 * OnLayout deactivates the previous widget, runs the activated action and opens the native box.
 * The submit callback given to ShowInput stores the entered text, runs the scripted action, cancel
 * and unactivated handlers, and moves focus along the "next" chain on Tab. The label shows entered
 * text first, then the text property, then the empty text.
 */
using System.Drawing;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Zendazo;
using Zendazo.Runtime;

namespace QuameRio {
	public abstract class InputWidget : RawContainer {
		/// <summary>
		/// −1 small, 0 normal, 1 large, 2 huge. It selects the native box height and the label's
		/// horizontal inset.
		/// </summary>
		protected int _nativefontsize;
		LabelWidget _tw;
		StringZendazoProperty _textprop, _emptytextprop;
		ReferenceObjectZendazoProperty<InputWidget> _nextprop;
		/// <summary>
		/// Text entered by the user or set by script. Null means nothing has been entered, so the
		/// text property is shown instead; a submit can store "", which shows the empty text.
		/// </summary>
		string _str;
		/// <summary>
		/// Shared by every InputWidget; it is read and written only through __hasinput.
		/// </summary>
		static InputWidget __currhasinput;
		/// <summary>
		/// Set by the activate methods and consumed by the next OnLayout.
		/// </summary>
		bool _needsactivate;
		/// <summary>
		/// True when activation came from a touch or from Tab navigation, false for script
		/// activation via method_activate.
		/// </summary>
		protected bool _explicitactivate;
		StringZendazoProperty _bgcolorprop, _textcolorprop, _emptytextcolorprop;
		/// <summary>
		/// _emptytextcolor stays null until the style or the emptytextcolor property supplies one.
		/// </summary>
		string _bgcolor = "#ffffff", _textcolor = "#000000", _emptytextcolor;
		StringZendazoProperty _fontprop;
		string _fontname;

		public InputWidget(Engine engine, LoadContext loadcontext, string widgettype) : base(engine, loadcontext, widgettype) {
			_tw = new LabelWidget(_engine, loadcontext);
			_tw.__alignmentprop = "topleft";
			AddInternalChild(_tw);
		}

		protected LabelWidget Label { get { return _tw; } }
		protected string FontName { get { return _fontname; } }

		protected bool LabelVisibility { get { return _tw.Visible; } set { _tw.Visible = value; } }

		/// <summary>
		/// When true, the realtime callback writes each edit into the label and the label is
		/// refreshed after submit or cancel.
		/// </summary>
		protected bool MirrorTextWhileEditing {
			get {
				return _engine.DeviceTarget.OpenGlCapabilities.NativeChildWindowsObscured || HiddenWindow.Enabled;
			}
		}

		[ZendazoProperty("maxchars")]
		public int MaxChars { get; set; }

		[ZendazoProperty("nativefontsize")]
		public string __nativefontsize {
			set {
				// Any value other than the four names throws, so a typo fails at load time instead
				// of silently picking a size.
				if (value == "small")
					_nativefontsize = -1;
				else if (value == "normal")
					_nativefontsize = 0;
				else if (value == "large")
					_nativefontsize = 1;
				else if (value == "huge")
					_nativefontsize = 2;
				else
					throw new Exception("invalid nativefontsize= on text input widget: " + value);
			}
		}

		[ZendazoProperty("text", Type = typeof(string))]
		public object __textprop {
			set { _textprop.Set(this, value); }
		}

		[ZendazoProperty("emptytext", Type = typeof(string))]
		public object __emptytextprop {
			set { _emptytextprop.Set(this, value); }
		}

		[ZendazoProperty("activated")]
		public IAction ActionActivated { get; set; }

		[ZendazoProperty("unactivated")]
		public IAction ActionUnactivated { get; set; }

		[ZendazoProperty("activateonshow")]
		public bool _activateonshow { get; set; }

		/// <summary>
		/// Each widget reuses one instance of this class and overwrites its fields before every
		/// run, so a script should read it during the run rather than keep it.
		/// </summary>
		public class actionhandlerargs : ImmutableScriptObject {
			public string Text;
			public bool Submitted;
			public bool ByKeyboard;
			public InputWidget Self;

			public string property_text { get { return Text; } }
			public bool property_submitted { get { return Submitted; } }
			public bool property_by_keyboard { get { return ByKeyboard; } }
			public Widget property_self { get { return Self; } }

			/// <summary>
			/// Clears the argument's text and the widget's entered text, returning the label to the
			/// text property or the empty text.
			/// </summary>
			public void method_reset() {
				Text = null;
				Self.method_reset();
			}
		}

		[ZendazoProperty("action")]
		public IAction Action { get; set; }

		public class changehandlerargs : ImmutableScriptObject {
			public string Text;
			public InputWidget Self;

			public string property_text { get { return Text; } }
			public Widget property_self { get { return Self; } }

			public void method_reset() {
				Text = null;
				Self.method_reset();
			}
		}

		[ZendazoProperty("actionchange")]
		public IAction ActionChange { get; set; }

		private changehandlerargs _changehandlerargs = new changehandlerargs();
		private actionhandlerargs _actionhandlerargs = new actionhandlerargs();

		public class cancelhandlerargs : ImmutableScriptObject {
			public InputWidget Self;

			public Widget property_self { get { return Self; } }

			public void method_reset() {
				Self.method_reset();
			}
		}

		[ZendazoProperty("cancel")]
		public IAction Cancel { get; set; }
		private cancelhandlerargs _cancelhandlerargs = new cancelhandlerargs();

		[ZendazoProperty("next", Type = typeof(InputWidget))]
		public object __nexteqprop {
			set { _nextprop.Set(NullZendazoPropertyHost.Instance, value); }
		}

		/// <summary>
		/// Walks forward along the effective next chain until it reaches a widget whose next is
		/// this one. For A → B → C → A, asking on B visits C (its next is A) and then A (its next
		/// is B), and returns A. A cycle that never comes back to this widget is caught by the
		/// visited set and yields null.
		/// </summary>
		internal InputWidget ComputePreviousWidget() {
			var visited = new HashSet<InputWidget>();
			var w = ComputeNextWidget();
			while (w != null && w != this) {
				if (!visited.Add(w))
					return null;
				var next = w.ComputeNextWidget();
				if (w.Sensitive && w.ReallyVisible && next == this)
					return w;
				w = next;
			}
			return null;
		}

		/// <summary>
		/// Follows this widget's "next" chain to the first sensitive, visible widget under the
		/// same toplevel, or null if the chain ends, leaves the toplevel, or runs too long.
		/// </summary>
		internal InputWidget ComputeNextWidget() {
			// Caps the walk at 500 steps so a cycle made only of hidden or insensitive widgets
			// cannot loop forever.
			int remaining = 500;
			var w = _nextprop.Value;
			while (remaining-- > 0) {
				// The chain stops, rather than jumping, when it reaches a widget under a different
				// toplevel.
				if (w == null || w.ToplevelParent != ToplevelParent)
					return null;
				if (w.Sensitive && w.ReallyVisible)
					return w;
				w = w._nextprop.Value;
			}
			return null;
		}

		public override bool NeedsHover (Hit hit)
		{
			if (!Sensitive)
				return false;
			return true;
		}

		public override Nullable<CursorType> GetCursorState (HitList hits)
		{
			if (!Sensitive)
				return CursorType.Default;
			return CursorType.TextInput;
		}

		protected virtual string ProcessText(string text) {
			return text;
		}

		/// <summary>
		/// A touch that ends on a pressed widget is consumed and activates it as an explicit
		/// activation.
		/// </summary>
		public override void TouchDone(TouchDoneEvent ev) {
			if (Pressed) {
				ev.Block = true;
				ExplicitActivate();
			}
		}

		/// <summary>
		/// The setter marks the old widget unselected and the new one selected, and it clears the
		/// cached native box geometry so the next ChangeInput is not skipped as a repeat.
		/// </summary>
		static InputWidget __hasinput {
			get { return __currhasinput; }
			set {
				var old = __currhasinput;
				__currhasinput = value;
				if (old != null)
					old.property_selected2 = false;
				if (__currhasinput != null)
					__currhasinput.property_selected2 = true;

				_last_os_pos = null;
				_last_os_size = null;
			}
		}

		/// <summary>
		/// Last position and size sent to the native box. They are static because only one native
		/// input is live at a time.
		/// </summary>
		protected static PointF? _last_os_pos;
		protected static SizeF? _last_os_size;

		public bool HasOSInputBox { get { return __hasinput == this; } }
		/// <summary>
		/// Moves the native box to the widget's real location inside the padding. The height is the
		/// native input height, not the widget height.
		/// </summary>
		public void UpdateOSInputBox() {
			var padding = GetPadding();
			float x, y;
			GetRealLocation (out x, out y);
			ChangeInput (new PointF (x + padding.Left, y + padding.Top), new SizeF (Size.Width - padding.TotalWidth, GetNativeInputHeight ()));
		}

		/// <summary>
		/// The base version ignores the scissor rectangle.
		/// </summary>
		public virtual void UpdateOSInputBox(RectangleF scissor) {
			UpdateOSInputBox ();
		}

		public static void DeactivateAll () {
			if (__hasinput == null)
				return;
			__hasinput.method_deactivate ();
		}

		/// <summary>
		/// True while the active input is a TextAreaWidget with a live native session.
		/// </summary>
		public static bool NativeTextAreaActive {
			get {
				var tai = __hasinput as TextAreaWidget;
				return tai != null && tai.HasNativeSession;
			}
		}

		/// <summary>
		/// Re-applies the native input box of the active TextAreaWidget when the culled widget
		/// is one of its ancestors.
		/// </summary>
		internal static void OnSubtreeCulled(Widget culled) {
			var tai = __hasinput as TextAreaWidget;
			if (tai == null || !tai.HasNativeSession)
				return;
			// Only a culled ancestor of the active text area causes its native box to be
			// re-applied; unrelated subtrees leave it alone.
			for (Widget w = tai.Parent; w != null; w = w.Parent) {
				if (w == culled) {
					tai.UpdateOSInputBox(RectangleF.Empty);
					break;
				}
			}
		}

		/// <summary>
		/// Commits the active input, if any, without deactivating it.
		/// </summary>
		public static void CommitIfActive () {
			if (__hasinput == null)
				return;
			__hasinput._CommitIfActive ();
		}

		void _CommitIfActive () {
			if (__hasinput != this)
				return;
			CommitInput ();
		}

		/// <summary>
		/// Only the active widget can deactivate itself. The unactivated action runs while this
		/// widget is still registered as active, and the active slot is cleared only afterwards.
		/// </summary>
		public void method_deactivate() {
			if (__hasinput != this)
				return;
			HideInput ();
			if (ActionUnactivated != null && ReallyVisible) {
				var scope = ActionUnactivated.CreateScope ();
				_cancelhandlerargs.Self = this;
				scope.Set ("args", _cancelhandlerargs);
				scope.Run ();
			}
			__hasinput = null;
		}

		public void method_activate() {
			_needsactivate = true;
			_explicitactivate = false;
			Dirty ();
		}

		void ExplicitActivate() {
			_needsactivate = true;
			_explicitactivate = true;
			Dirty ();
		}

		protected abstract void ChangeInput (PointF? p, SizeF? size);

		protected abstract void HideInput();
		protected abstract void CommitInput();

		protected abstract void ShowInput(
			Color bg, Color fg, PointF p, SizeF s, string str,
			SubmitWindowInputHandler cb, WindowInputHandler realtimecb);

		/// <summary>
		/// Heights: small 17, large 23, huge 30; normal and any other value give 19.
		/// </summary>
		protected virtual float GetNativeInputHeight() {
			if (_nativefontsize == -1) return 17.0f;
			else if (_nativefontsize == 1) return 23.0f;
			else if (_nativefontsize == 2) return 30.0f;
			else return 19.0f;
		}

		/// <summary>
		/// The label is measured to fill the widget, while the widget itself asks for 40 wide and
		/// one native input line high, plus padding.
		/// </summary>
		protected override void OnMeasure(Mezz mw, Mezz mh, RectangleF clip) {
			var padding = GetPadding();

			Mezz.MeasureChild(_tw,
				default(Padding),
				LayoutSize.New(LayoutSize.Fill, LayoutSize.Fill),
				mw, 0.0f, mh, 0.0f, clip);

			SetMeasureSize(
				Mezz.Resolve(40.0f + padding.TotalWidth, mw, Engine),
				Mezz.Resolve(GetNativeInputHeight() + padding.TotalHeight, mh, Engine));
		}

		protected override void OnLayout(float x, float y, int z, float w, float h, float scrolledx, float scrolledy, float clipx, float clipy, float clipw, float cliph) {
			base.OnLayout(x, y, z, w, h, scrolledx, scrolledy, clipx, clipy, clipw, cliph);

			var padding = GetPadding();
			// Places the label one level above the widget's own thickness so it draws on top of
			// the background.
			int textz = z + BaseThickness + 1;

			// Large and huge sizes inset the label by 2 units and smaller sizes by 1, grid-fitted.
			if (_nativefontsize >= 1) {
				_tw.Layout (Engine.GridFitClosest (x + 2.0f + padding.Left), y + padding.Top, textz, Engine.GridFitClosest (w - (2.0f + padding.TotalWidth)), h - padding.TotalHeight, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
			} else {
				_tw.Layout (Engine.GridFitClosest (x + 1.0f + padding.Left), y + padding.Top, textz, Engine.GridFitClosest (w - (1.0f + padding.TotalWidth)), h - padding.TotalHeight, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
			}

			// Runs after base.OnLayout, so GetRealLocation and Size below reflect this layout
			// pass.
			if (_needsactivate) {
				_needsactivate = false;

				// Any other active widget is deactivated first, which runs its unactivated action
				// before this widget takes the slot.
				if (__hasinput != null) {
					if (__hasinput != this) {
						__hasinput.method_deactivate ();
					}
				}
				__hasinput = this;

				if (ActionActivated != null) {
					var scope = ActionActivated.CreateScope ();
					_cancelhandlerargs.Self = this;
					scope.Set ("args", _cancelhandlerargs);
					scope.Run ();
				}

				// The live-change callback exists only when an actionchange handler is set.
				// Mirroring wraps it so the label updates before the script runs.
				WindowInputHandler realtimecb = null;
				if (ActionChange != null)
					realtimecb = new WindowInputHandler (str => {
						var scope = ActionChange.CreateScope ();
						_changehandlerargs.Self = this;
						_changehandlerargs.Text = str;
						scope.Set ("args", _changehandlerargs);
						scope.Run ();
					});

				if (MirrorTextWhileEditing) {
					var actionchangecb = realtimecb;
					realtimecb = new WindowInputHandler (str => {
						ShowTextInLabel (str);
						if (actionchangecb != null)
							actionchangecb (str);
					});
				}

				float basex, basey;
				GetRealLocation (out basex, out basey);
				// The native box starts with the entered text, else the text property if it is
				// set, else an empty string.
				ShowInput (
					_loadcontext.ParseColor (_bgcolor, true),
					_loadcontext.ParseColor (_textcolor, true),
					new PointF (basex + padding.Left, basey + padding.Top),
					new SizeF (Size.Width - padding.TotalWidth, GetNativeInputHeight ()),
					_str ?? (_textprop.IsSet ? _textprop.Value : ""),
					new SubmitWindowInputHandler ((string str, InputSubmitType submitted) => {
						// The slot is cleared only if this widget still holds it, since another
						// widget may have been activated while the box was open.
						if (__hasinput == this)
							__hasinput = null;

						// A non-null string is a commit and null is a cancel. With no text
						// property, the committed text becomes _str; with one, _str is left alone
						// and the label is only refreshed when mirroring has overwritten it.
						if (str != null) {
							if (!_textprop.IsSet) {
								_str = str;
								_UpdateText ();
							} else if (MirrorTextWhileEditing) {
								_UpdateText ();
							}
							// submitted is true only for InputSubmitType.Submit; Tab and reverse
							// Tab commits run the action with submitted false.
							RunAction (submitted == InputSubmitType.Submit, str, true);
						} else {
							if (MirrorTextWhileEditing)
								_UpdateText ();
							if (Cancel != null && ReallyVisible) {
								var scope = Cancel.CreateScope ();
								_cancelhandlerargs.Self = this;
								scope.Set ("args", _cancelhandlerargs);
								scope.Run ();
							}
						}

						// Runs after the action or cancel handler, on every close while the widget
						// is visible.
						if (ActionUnactivated != null && ReallyVisible) {
							var scope = ActionUnactivated.CreateScope ();
							_cancelhandlerargs.Self = this;
							scope.Set ("args", _cancelhandlerargs);
							scope.Run ();
						}

						// Focus leaves this widget before the target is told it has gained focus.
						// The target activates through ExplicitActivate, so its native box opens
						// on its own next layout.
						if (submitted == InputSubmitType.Tab) {
							var nextwidget = ComputeNextWidget ();
							NotifyInputFocusChanged (false);
							if (nextwidget != null) {
								nextwidget.ExplicitActivate ();
								nextwidget.NotifyInputFocusChanged (true);
							}
						} else if (submitted == InputSubmitType.ReverseTab) {
							var prevwidget = ComputePreviousWidget ();
							NotifyInputFocusChanged (false);
							if (prevwidget != null) {
								prevwidget.ExplicitActivate ();
								prevwidget.NotifyInputFocusChanged (true);
							}
                        } else {
                            NotifyInputFocusChanged(false);
                        }
					}),
					realtimecb
				);
			}
		}

		protected abstract void NotifyInputFocusChanged(bool focusAcquired);

		/// <summary>
		/// Runs the action from script with the stored _str, which may be null, and with ByKeyboard
		/// false.
		/// </summary>
		public void method_run_action(bool submitted) {
			this.RunAction (submitted, _str, false);
		}

		public void method_run_action(bool submitted, string str) {
			this.RunAction (submitted, str, false);
		}

		void RunAction(bool submitted, string str, bool bykeyboard) {
			if (Action != null) {
				var scope = Action.CreateScope ();
				_actionhandlerargs.Text = str;
				_actionhandlerargs.Self = this;
				_actionhandlerargs.Submitted = submitted;
				_actionhandlerargs.ByKeyboard = bykeyboard;
				scope.Set ("args", _actionhandlerargs);
				scope.Run ();
			}
		}

		/// <summary>
		/// Hiding the active widget deactivates it; showing an inactive widget with activateonshow
		/// set schedules activation.
		/// </summary>
		protected override void OnVisibilityChanged () {
			base.OnVisibilityChanged ();
			if (__hasinput == this && ReallyVisible == false) {
				method_deactivate ();
			} else if (__hasinput != this && ReallyVisible && _activateonshow) {
				method_activate ();
			}
		}

		[ZendazoProperty("bgcolor", Type = typeof(string))]
		public object __bgcolor {
			set { _bgcolorprop.Set(this, value); }
		}

		[ZendazoProperty("textcolor", Type = typeof(string))]
		public object __textcolor {
			set { _textcolorprop.Set(this, value); }
		}

		[ZendazoProperty("emptytextcolor", Type = typeof(string))]
		public object __emptytextcolor {
			set { _emptytextcolorprop.Set(this, value); }
		}

		[ZendazoProperty("font", Type = typeof(string))]
		public object __font {
			set { _fontprop.Set(this, value); }
		}

		/// <summary>
		/// When this widget holds the active input, HideOverride is set before its properties are
		/// disposed.
		/// </summary>
		protected override void _Dispose() {
			if (__hasinput == this)
				HideOverride = true;

            _textprop.Dispose();
			_emptytextprop.Dispose();
			_nextprop.Dispose();
			_bgcolorprop.Dispose();
			_textcolorprop.Dispose();
			_emptytextcolorprop.Dispose();
			_fontprop.Dispose();

			base._Dispose();
		}

		/// <summary>
		/// Style values apply only to font and colours that were not set explicitly, and each
		/// change refreshes the label.
		/// </summary>
		protected override void OnStylePropertyChanged() {
			base.OnStylePropertyChanged();

			if (!_fontprop.IsSet) {
				var r = Style.GetFont(_styleproperty.Value, State);
				if (r != _fontname) {
					_fontname = r;
					_tw.__fontprop = _fontname;
					_UpdateText();
				}
			}

			if (!_textcolorprop.IsSet) {
				var r = Style.GetColor(_styleproperty.Value, State);
				if (r != _textcolor) {
					_textcolor = r;
					_UpdateText();
				}
			}

			if (!_emptytextcolorprop.IsSet) {
				var r = Style.GetInputEmptyColor(_styleproperty.Value, State);
				if (r != _emptytextcolor) {
					_emptytextcolor = r;
					_UpdateText();
				}
			}
		}

		protected override void _Update() {
			base._Update();

            // Collects every change that affects the label so _UpdateText runs once at the end.
            var textchanged = false;

			if (_textprop.IfDirtyDoClean()) {
				textchanged = true;
			}

			if (_emptytextprop.IfDirtyDoClean()) {
				textchanged = true;
			}

			if (_fontprop.IfDirtyDoClean()) {
				var n = _fontprop.Value;
				if (n != _fontname) {
					_fontname = n;
					_tw.__fontprop = _fontname;
				}
			}

			if (_bgcolorprop.IfDirtyDoClean()) {
				var n = _bgcolorprop.Value;
				// A blank or null color falls back to the default white, or to black for text color.
				if (string.IsNullOrWhiteSpace(n)) n = "#ffffff";
				if (n != _bgcolor) {
					_bgcolor = n;
					textchanged = true;
				}
			}

			if (_textcolorprop.IfDirtyDoClean()) {
				var n = _textcolorprop.Value;
				if (string.IsNullOrWhiteSpace(n)) n = "#000000";
				if (n != _textcolor) {
					_textcolor = n;
					textchanged = true;
				}
			}

			// The empty-text colour has no default, and null is stored as it stands.
			if (_emptytextcolorprop.IfDirtyDoClean()) {
				var n = _emptytextcolorprop.Value;
				if (n != _emptytextcolor) {
					_emptytextcolor = n;
					textchanged = true;
				}
			}

			if (textchanged)
				_UpdateText ();

            // A pending activation also requests layout, because OnLayout is where _needsactivate
            // is consumed.
            if (textchanged || _needsactivate)
                RequestLayout();
        }

		/// <summary>
		/// Chooses the label contents. With _str null, a non-empty text property is shown processed
		/// in the text colour; otherwise the empty text is shown in the empty colour, or "" if none
		/// is set. A non-empty _str is shown processed, so a password widget turns "abc" into three
		/// bullets. An empty _str falls back to the empty text.
		/// </summary>
		void _UpdateText() {
			if (_str == null) {
				if (_textprop.IsSet && _textprop.Value != null && _textprop.Value != "")
					_SetText (ProcessText (_textprop.Value), true);
				else if (_emptytextprop.IsSet)
					_SetText (_emptytextprop.Value, false);
				else
					_SetText ("", true);
			} else if (_str != "") {
				_SetText (ProcessText (_str), true);
			} else {
				if (_emptytextprop.IsSet)
					_SetText (_emptytextprop.Value, false);
				else
					_SetText (ProcessText(_str ?? ""), true);
			}
		}

		/// <summary>
		/// Used by the live mirror while editing; null or "" shows the empty text when one is set.
		/// </summary>
		protected void ShowTextInLabel(string str) {
			if (string.IsNullOrEmpty(str) && _emptytextprop.IsSet)
				_SetText(_emptytextprop.Value, false);
			else
				_SetText(ProcessText(str ?? ""), true);
		}

		protected void RestoreLabelText() {
			_UpdateText();
		}

		/// <summary>
		/// normal picks the text colour, otherwise the empty-text colour; every call notifies
		/// BrooContext of a change.
		/// </summary>
		void _SetText(string str, bool normal) {
			_tw.__textprop = str;
			_tw.__textcolorprop = normal ? _textcolor : _emptytextcolor;
			_loadcontext.BrooContext.NotifyChanged(this);
		}

		public string property_text {
			get { return _str; }
			// Null and "" are both stored as null. An unchanged value returns early, without
			// refreshing the label.
			set {
				if (value == null || value == "") {
					if (_str == null)
						return;
					_str = null;
				} else {
					if (_str == value)
						return;
					_str = value;
				}
				_UpdateText ();
			}
		}

		public string property_value {
			// Prefers the entered text; when nothing has been entered, an empty text property
			// reads as null.
			get {
				if (_str == null && _textprop.IsSet) {
					if (_textprop.Value != "")
						return _textprop.Value;
					return null;
				}
				return _str;
			}
		}

		public string property_empty_text {
			set { __emptytextprop = value; }
		}

		/// <summary>
		/// True once any non-empty text has been entered or set, and also after a commit of "".
		/// </summary>
		public bool property_changed {
			get { return _str != null; }
		}

		public void method_reset ()
		{
			property_text = null;
		}
	}
}
