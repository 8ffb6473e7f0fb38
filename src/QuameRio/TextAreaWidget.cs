/*
 * Declares the textarea widget: a text input whose label wraps and whose height is measured
 * between minlines and maxlines. When UsesNativeEditor holds, a native multi-line editor does the
 * editing. Each override checks that condition or whether the controller's session is active, and
 * otherwise defers to TextInputWidget's single-line behaviour. ShowInput starts a session with
 * style and options built from the current padding, font and properties, and TrackSession then
 * follows it; HideInput and CommitInput end it. OnLayout stores the label box and layer values
 * that the mirrored marks use.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Timers;
using Zendazo;
using Caltevia;
using Zalsabex;

namespace QuameRio
{
	// A multi-line text input that grows from a minimum to a maximum number of
	// lines. Where the window offers a native multi-line editor, that editor
	// edits the text; otherwise the single-line text input is used.
	[ZendazoObject("textarea")]
	public partial class TextAreaWidget : TextInputWidget, ITextAreaHost
	{
		private readonly TextAreaController _controller;

		#region Properties
		/// <summary>
		/// Defaults: 3 to 10 lines, submit key "modenter", spellcheck on, sentence capitalization,
		/// and the lab flag off.
		/// </summary>
		private IntZendazoProperty _minlinesprop = new IntZendazoProperty (3);
		[ZendazoProperty("minlines", Type=typeof(int))]
		public object __minlinesprop {
			set { _minlinesprop.Set (this, value); }
		}
		private IntZendazoProperty _maxlinesprop = new IntZendazoProperty (10);
		[ZendazoProperty("maxlines", Type=typeof(int))]
		public object __maxlinesprop {
			set { _maxlinesprop.Set (this, value); }
		}
		private StringZendazoProperty _submitkeyprop = new StringZendazoProperty ("modenter");
		[ZendazoProperty("submitkey", Type=typeof(string))]
		public object __submitkeyprop {
			set { _submitkeyprop.Set (this, value); }
		}
		private BoolZendazoProperty _spellcheckprop = new BoolZendazoProperty (true);
		[ZendazoProperty("spellcheck", Type=typeof(bool))]
		public object __spellcheckprop {
			set { _spellcheckprop.Set (this, value); }
		}
		private StringZendazoProperty _autocapitalizeprop = new StringZendazoProperty ("sentences");
		[ZendazoProperty("autocapitalize", Type=typeof(string))]
		public object __autocapitalizeprop {
			set { _autocapitalizeprop.Set (this, value); }
		}
		private BoolZendazoProperty _labprop = new BoolZendazoProperty (false);
		[ZendazoProperty("lab", Type=typeof(bool))]
		public object __labprop {
			set { _labprop.Set (this, value); }
		}
		#endregion

		[ZendazoConstructor]
		public TextAreaWidget (Engine engine, LoadContext loadcontext) : base (engine, loadcontext, "textarea")
		{
			_controller = new TextAreaController (this);
			// A text input stops at the first line break; a text area shows them.
			Label.__wrapprop = true;
			Label.UseUserTextLayout ();
		}

		protected override bool NeedsHitTest {
			get { return true; }
		}

		internal bool UsesNativeEditor {
			// True only when the window implements INativeTextAreaWindow and either reports text
			// area support or the lab property is set.
			get { return _engine.Window is INativeTextAreaWindow nat && (nat.TextAreaSupported || _labprop.Value); }
		}

		internal bool HasNativeSession { get { return _controller.Active; } }

		protected override void _Update ()
		{
			base._Update ();
			// The non-short-circuit | cleans both line properties even when the first was dirty.
			// Submit key, spellcheck and capitalization need no layout, since BuildOptions reads
			// them when a session opens. The lab flag can change UsesNativeEditor, so it triggers
			// a relayout.
			bool relayout = _minlinesprop.IfDirtyDoClean () | _maxlinesprop.IfDirtyDoClean ();
			_submitkeyprop.IfDirtyDoClean ();
			_spellcheckprop.IfDirtyDoClean ();
			_autocapitalizeprop.IfDirtyDoClean ();
			if (relayout | _labprop.IfDirtyDoClean ())
				RequestLayout ();
		}

		protected override void _Dispose ()
		{
			// Unsubscribes the session handlers before the base disposal and before hiding the
			// controller.
			TrackSession (false);
			base._Dispose ();
			_controller.Hide ();
			_minlinesprop.Dispose ();
			_maxlinesprop.Dispose ();
			_submitkeyprop.Dispose ();
			_spellcheckprop.Dispose ();
			_autocapitalizeprop.Dispose ();
			_labprop.Dispose ();
		}

		// Records the tap point so the editor can open with its caret there.
		public override void TouchDone (TouchDoneEvent ev)
		{
			// Only a tap made while still pressed is recorded; ShowInput consumes it once.
			if (Pressed)
				_tapAt = new PointF (ev.X, ev.Y);
			base.TouchDone (ev);
			Pressed = false;
			InitiallyPressed = false;
		}

		/// <summary>
		/// The label is measured across the width less the padding and 2 more units. The controller
		/// turns its height into a height between minlines and maxlines line heights and reports
		/// whether the editor must scroll internally. Width resolves from a 40-unit minimum plus
		/// padding.
		/// </summary>
		protected override void OnMeasure (Mezz mw, Mezz mh, RectangleF clip)
		{
			if (!UsesNativeEditor) {
				base.OnMeasure (mw, mh, clip);
				return;
			}
			var pad = GetPadding ();
			Mezz.MeasureChild (Label, default, LayoutSize.New (LayoutSize.Fill, LayoutSize.Auto), mw, pad.TotalWidth + 2, Mezz.Unspecified, 0f, clip);
			float h = _controller.MeasureHeight (Label.LineHeight, _minlinesprop.Value, _maxlinesprop.Value, Label.MeasuredHeight, out _innerScroll);
			SetMeasureSize (Mezz.Resolve (40f + pad.TotalWidth, mw, this.Engine), Mezz.Resolve (h + pad.TotalHeight, mh, this.Engine));
		}

		protected override void OnLayout (float x, float y, int z, float w, float h, float scrolledx, float scrolledy, float clipx, float clipy, float clipw, float cliph)
		{
			base.OnLayout (x, y, z, w, h, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
			if (!UsesNativeEditor)
				return;
			var pad = GetPadding ();
			// The label is clipped to the padded box so scrolled text stays inside it.
			var box = new RectangleF (x + pad.Left, y + pad.Top, w - pad.TotalWidth, h - pad.TotalHeight);
			Label.EnsureSelfNode ();
			// The scissor is replaced and the node dirtied only when the box changes.
			if (Label.Nodes.Self.Scissor != box) {
				Label.Nodes.Self.Scissor = box;
				Label.Nodes.Self.MarkDirty ();
			}
			_labelBox = new RectangleF (Label.Location, Label.Size);
			// Marks sit BaseThickness + 2 layers above the widget's z.
			_markLayout = (z + BaseThickness + 2, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
			PlaceMirror ();
		}

		protected override float GetNativeInputHeight ()
		{
			if (!UsesNativeEditor)
				return base.GetNativeInputHeight ();
			// The native editor fills the full padded height instead of the base input height.
			return Size.Height - GetPadding ().TotalHeight;
		}

		public override void UpdateOSInputBox (RectangleF scissor)
		{
			// Without a session, the parameterless overload handles the single-line input.
			if (!_controller.Active) {
				UpdateOSInputBox ();
				return;
			}
			_scissor = scissor;
			_controller.UpdateGeometry (NativeFrame (), scissor, _occluded);
		}

		private RectangleF NativeFrame ()
		{
			var pad = GetPadding ();
			GetRealLocation (out float x, out float y);
			return new RectangleF (x + pad.Left, y + pad.Top, Size.Width - pad.TotalWidth, GetNativeInputHeight ());
		}

		/// <summary>
		/// Ends a session as a cancel: OnEnded runs with null text, which the submit callback
		/// receives with the Normal type.
		/// </summary>
		protected override void HideInput ()
		{
			if (!_controller.Active) {
				base.HideInput ();
				return;
			}
			LabelVisibility = true;
			_controller.Hide ();
			((ITextAreaHost) this).OnEnded (null, TextAreaEndReason.Cancel);
		}

		protected override void CommitInput ()
		{
			if (!_controller.Active) {
				base.CommitInput ();
				return;
			}
			LabelVisibility = true;
			// The controller ends the session with reason Blur.
			_controller.End (TextAreaEndReason.Blur);
		}

		protected override void ShowInput (Color bg, Color fg, PointF p, SizeF s, string str, SubmitWindowInputHandler cb, WindowInputHandler realtimecb)
		{
			// The tap point is taken and cleared whether or not a native session opens.
			var tapAt = _tapAt;
			_tapAt = null;
			LabelVisibility = MirrorTextWhileEditing;

			// Falls back to the single-line text input where no native editor
			// takes the session.
			if (UsesNativeEditor) {
				// Colours are stored before SetMarkColors so existing marks pick up the new
				// foreground.
				_bg = bg;
				_fg = fg;
				SetMarkColors ();
				_cb = cb;
				_rtcb = realtimecb;
				var frame = new RectangleF (p, s);
				// If Activate fails, the single-line input is shown with the same callbacks. The
				// initial clip equals the frame until UpdateOSInputBox supplies a scissor.
				if (_controller.Activate (_engine.Window as INativeTextAreaWindow, frame, frame, str ?? "", tapAt, BuildStyle (), BuildOptions (), _labprop.Value)) {
					TrackSession (true);
					return;
				}
			}
			base.ShowInput (bg, fg, p, s, str, cb, realtimecb);
		}

		private TextAreaStyle BuildStyle ()
		{
			var pad = GetPadding ();
			PointF lp = Label.Location;
			// Insets are the label's offset from the padded box. Example: with padding 8 on each
			// side and a 200-wide widget, a label 10 units in and 180 wide gives Left 10-8 = 2 and
			// Right 200-8-(10+180) = 2.
			float insetLeft = lp.X - Location.X, insetTop = lp.Y - Location.Y;
			var style = new TextAreaStyle {
				Background = _bg,
				Text = _fg,
				LineSpacing = Label.ExtraLineSpacing,
				// Where the text sits within the padded box.
				Inset = new TextAreaInset {
					Left = insetLeft - pad.Left,
					Top = insetTop - pad.Top,
					Right = Size.Width - pad.Right - (insetLeft + Label.Size.Width),
				},
			};
			// Font size and file are set only when FontName resolves; the size is scaled by the
			// effective font scale.
			if (FontName != null && _engine.TryGetFont (FontName, out TextFont tf)) {
				style.FontSize = tf.Size * _engine.FontEngine.FontScaleEffective;
				style.FontFile = Caltevia.FtCache.PrimaryFontFile (tf.FontName);
			}
			return style;
		}

		private TextAreaOptions BuildOptions ()
		{
			// Any submit key or capitalization value other than "none" turns that feature on.
			return new TextAreaOptions {
				MaxChars = MaxChars,
				SubmitOnModEnter = _submitkeyprop.Value != "none",
				SpellCheck = _spellcheckprop.Value,
				CapitalizeSentences = _autocapitalizeprop.Value != "none",
				InnerScroll = _innerScroll,
				Unseen = MirrorTextWhileEditing,
			};
		}
	}
}
