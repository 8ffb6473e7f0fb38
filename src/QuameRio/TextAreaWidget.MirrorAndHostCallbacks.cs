/*
 * Mirrors a native text-area editing session onto the widget. While MirrorTextWhileEditing is set,
 * the label shows the text shifted by the editor's scroll. Child widgets draw the caret and up to
 * three selection rectangles, and a repeating timer blinks the caret. TrackSession subscribes to
 * layering, scale and keyboard events for the session's lifetime, and ReevaluateOcclusion puts the
 * last text in the label when a higher dialog covers the widget. OnEnded tears the session down,
 * hands the final text to the submit callback and restores the label.
 */
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using QuameRio.WebView;
using System;
using Zendazo;

namespace QuameRio
{
	// The text area's editor session: the drawn caret and selection marks,
	// their blink, and the callbacks from the native editor.
	public partial class TextAreaWidget
	{
		#region Host bridge state
		/// <summary>
		/// Submit callback of the current session; OnEnded clears it before invoking it.
		/// </summary>
		private SubmitWindowInputHandler _cb;
		private WindowInputHandler _rtcb;
		/// <summary>
		/// Set by the controller's MeasureHeight in OnMeasure and passed on through BuildOptions.
		/// </summary>
		private bool _innerScroll;
		private Color _bg, _fg;
		/// <summary>
		/// True while a higher dialog covers this widget; reset to false each time TrackSession
		/// runs.
		/// </summary>
		private bool _occluded;
		/// <summary>
		/// Set when occlusion put the session's last text into the label, so OnEnded knows to
		/// restore the label text.
		/// </summary>
		private bool _labelShowsEdit;
		private DummyWidget _caretMark;
		/// <summary>
		/// Created with three entries in PlaceMirror, so any rectangle beyond the third from
		/// MirrorMarks is not drawn.
		/// </summary>
		private DummyWidget[] _selectionMarks;
		private int _blinkTimer;
		private bool _caretOn;
		private RectangleF _labelBox;
		/// <summary>
		/// Layer and scroll/clip values from the last OnLayout, reused for every mark placement;
		/// the label is laid out one layer below the marks.
		/// </summary>
		private (int unit, float sx, float sy, float cx, float cy, float cw, float ch) _markLayout;
		/// <summary>
		/// Last scissor from UpdateOSInputBox, kept so occlusion and scale changes can recompute
		/// the clip.
		/// </summary>
		private RectangleF _scissor = RectangleF.All;
		#endregion

		#region Selection marks
		/// <summary>
		/// Lays out the label and the marks for the current state. Marks are created only once a
		/// session shows them, and are then kept and hidden by placing them at an empty rectangle.
		/// When show is false the marks are cleared and the label is unshifted. Nothing happens
		/// before the first layout gives the label a width.
		/// </summary>
		private void PlaceMirror ()
		{
			bool show = MirrorTextWhileEditing && _controller.Active && !_occluded;
			if ( _labelBox.Width <= 0 )
				return;
			if ( _caretMark is null ) {
				if (!show)
					return;
				_caretMark = NewMark ();
				_selectionMarks = new [] { NewMark (), NewMark (), NewMark () };
				SetMarkColors ();
			}
			var (unit, sx, sy, cx, cy, cw, ch) = _markLayout;
			// While editing, the label is shifted by the editor's scroll offset.
			float offset = show ? _controller.ScrollY : 0f;
			Label.Layout (_labelBox.X, _labelBox.Y - offset, unit - 1, _labelBox.Width,
				TextAreaLogic.MirroredLabelHeight (_labelBox.Height, offset, Label.MeasuredHeight),
				sx, sy, cx, cy, cw, ch);
			GetRealLocation (out float rx, out float ry);
			// Offset between layout and on-screen position, used to bring the marks computed from
			// the native frame back into layout coordinates.
			float dx = Location.X - rx, dy = Location.Y - ry;
			var (marks, caretRect) = show ? TextAreaLogic.MirrorMarks (_controller.Caret, _controller.StartCaret,
				_controller.SelectionLength, _caretOn, NativeFrame (),
				_labelBox.X - dx, _labelBox.Right - dx, new PointF (dx, dy)) : (new List<RectangleF> (), RectangleF.Empty);
			// Example: a selection across two lines gives two rectangles, so the third mark gets
			// RectangleF.Empty.
			for (int i = 0; i < _selectionMarks.Length; i++)
				PlaceMark (_selectionMarks[i], i < marks.Count ? marks[i] : RectangleF.Empty);
			PlaceMark (_caretMark, caretRect);
			// Forces a redraw, since the blink timer calls this outside any layout pass.
			_engine.ForceUpdate = true;
		}

		private DummyWidget NewMark ()
		{
			var mark = new DummyWidget (_engine, _loadcontext);
			AddInternalChild (mark);
			return mark;
		}

		private void PlaceMark (DummyWidget mark, RectangleF r)
		{
			var (unit, sx, sy, cx, cy, cw, ch) = _markLayout;
			mark.Layout (r.X, r.Y, unit, r.Width, r.Height, sx, sy, cx, cy, cw, ch);
		}

		/// <summary>
		/// The caret uses the foreground colour as is, and selection marks use 30% of its alpha.
		/// For example, alpha 255 gives 255*3/10 = 76, written "#4c" followed by the RGB digits.
		/// Does nothing until the marks exist; PlaceMirror calls it when it creates them.
		/// </summary>
		private void SetMarkColors ()
		{
			if (_caretMark is null)
				return;
			_caretMark.Background = $"#{_fg.A:x2}{_fg.R:x2}{_fg.G:x2}{_fg.B:x2}";
			foreach (var mark in _selectionMarks)
				mark.Background = $"#{_fg.A * 3 / 10:x2}{_fg.R:x2}{_fg.G:x2}{_fg.B:x2}";
		}

		/// <summary>
		/// Stops any running blink and shows the caret steadily. With blink true and HiddenWindow
		/// not enabled, it then toggles the caret every 530 ms and redraws it.
		/// </summary>
		private void RestartBlink (bool blink)
		{
			blink &= !HiddenWindow.Enabled;
			_engine.Timers.Remove (_blinkTimer);
			_blinkTimer = 0;
			_caretOn = true;
			if (!blink)
				return;
			_blinkTimer = _engine.Timers.AddRepeating (530, _ => {
				_caretOn = !_caretOn;
				PlaceMirror ();
			});
		}
		#endregion

		#region Session tracking
		// The point of the tap that opened the editor, if any.
		private PointF? _tapAt;

		/// <summary>
		/// Detaches all handlers first so repeated calls with true never subscribe twice, then for
		/// on reattaches them and checks occlusion at once. The UI object is notified after either
		/// change.
		/// </summary>
		private void TrackSession (bool on)
		{
			var nat = _engine.Window as INativeTextAreaWindow;
			_engine.WebViewHost.LayeringChanged -= ReevaluateOcclusion;
			_engine.ScaleFactorChanged -= ShowAgainAfterScaleChange;
			if (nat != null)
				nat.KeyboardHeightChanged -= FollowCaret;
			_occluded = false;
			RestartBlink (on && MirrorTextWhileEditing);
			if (on) {
				_engine.WebViewHost.LayeringChanged += ReevaluateOcclusion;
				_engine.ScaleFactorChanged += ShowAgainAfterScaleChange;
				if (nat != null)
					nat.KeyboardHeightChanged += FollowCaret;
				ReevaluateOcclusion ();
			}
			if (_engine.UI != null)
				_loadcontext.BrooContext.NotifyChanged (_engine.UI);
		}

		/// <summary>
		/// Keyboard height changes reuse the caret-scroll logic with the controller's current caret
		/// rectangle.
		/// </summary>
		private void FollowCaret ()
		{
			((ITextAreaHost) this).OnCaretChanged (_controller.Caret);
		}

		// Whether a dialog above this widget's own top-level widget covers it.
		private void ReevaluateOcclusion ()
		{
			// Without a top-level parent the widget counts as not covered.
			var own = ToplevelParent;
			bool occluded = own != null && _engine.GetAllToplevelWidgets ().Any (layer =>
				LayerOcclusion.IsHigherDialog (layer, own, true));
			// Nothing happens unless the covered state flips.
			if (occluded == _occluded)
				return;
			_occluded = occluded;
			// When the widget becomes covered, the label shows the editor's last text.
			// _labelShowsEdit stays set until OnEnded, even if the dialog closes first.
			if (occluded) {
				ShowTextInLabel (_controller.LastText);
				_labelShowsEdit = true;
			}
			LabelVisibility = occluded || MirrorTextWhileEditing;
			_controller.UpdateGeometry (NativeFrame (), _scissor, _occluded);
			PlaceMirror ();
		}

		/// <summary>
		/// Re-activates the live session after a scale change with new geometry and style, keeping
		/// its text and selection; while the widget is covered the clip is empty. Inactive sessions
		/// are left alone.
		/// </summary>
		private void ShowAgainAfterScaleChange ()
		{
			if (!_controller.Active)
				return;
			var frame = NativeFrame ();
			var clip = _occluded ? RectangleF.Empty : RectangleF.Intersect (frame, _scissor);
			// Reopened over the live session's own text and selection.
			var opts = BuildOptions ();
			opts.SelectionStart = _controller.SelectionStart;
			opts.SelectionLength = _controller.SelectionLength;
			opts.KeepText = true;
			_controller.Activate (_engine.Window as INativeTextAreaWindow, frame, clip, _controller.LastText, null, BuildStyle (), opts, _labprop.Value);
		}
		#endregion

		#region ITextAreaHost
		/// <summary>
		/// Forwards each edit to the realtime callback, if one was given.
		/// </summary>
		void ITextAreaHost.OnTextChanged (string text)
		{
			_rtcb?.Invoke (text);
		}

		/// <summary>
		/// Unsubscribes and clears the marks before running the submit callback. Submit, Tab and
		/// ReverseTab map to their submit types, and any other reason, such as Cancel or Blur, maps
		/// to Normal.
		/// </summary>
		void ITextAreaHost.OnEnded (string text, TextAreaEndReason reason)
		{
			TrackSession (false);
			PlaceMirror ();
			_loadcontext.BrooContext.NotifyChanged (this);
			// The fields are cleared before the callback runs, so handlers stored by a session
			// that the callback opens are not wiped afterwards.
			var cb = _cb;
			_cb = null;
			_rtcb = null;
			cb?.Invoke (text, reason switch {
				TextAreaEndReason.Submit => InputSubmitType.Submit,
				TextAreaEndReason.Tab => InputSubmitType.Tab,
				TextAreaEndReason.ReverseTab => InputSubmitType.ReverseTab,
				_ => InputSubmitType.Normal,
			});
			if (_labelShowsEdit) {
				_labelShowsEdit = false;
				RestoreLabelText ();
			}
		}

		void ITextAreaHost.OnSelectionReported ()
		{
			// Ignored unless mirroring; otherwise the caret is shown at once and the blink
			// restarts from there.
			if (!MirrorTextWhileEditing)
				return;
			RestartBlink (true);
			PlaceMirror ();
		}

		void ITextAreaHost.OnHeightChanged ()
		{
			RequestLayout ();
		}

		// Scrolls the nearest vertical scroll panel so the caret stays clear
		// of the soft keyboard.
		void ITextAreaHost.OnCaretChanged (RectangleF caret)
		{
			// Zero-height caret rectangles are ignored. Only the first vertical ScrollPanel
			// ancestor is asked, and the keyboard height is 0 when the window has no native text
			// area support.
			if (caret.Height <= 0)
				return;
			for (Widget w = Parent; w != null; w = w.Parent) {
				if (w is ScrollPanel panel && panel.IsVertical) {
					float keyboard = (_engine.Window as INativeTextAreaWindow)?.KeyboardHeight ?? 0f;
					panel.EnsureVisible (caret, keyboard, Label.LineHeight);
					return;
				}
			}
		}
		#endregion
	}
}
