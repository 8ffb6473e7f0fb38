/*
 * Single-line text input driving the window's text input box. Showing it hides the label unless
 * the text is mirrored, and hiding, committing or losing focus shows the label again.
 */
using System.Drawing;
using Zalsabex;
using Zendazo;

namespace QuameRio
{
	[ZendazoObject("textinput")]
	public class TextInputWidget : InputWidget
	{
		[ZendazoConstructor]
		public TextInputWidget (Engine engine, LoadContext loadcontext) : base (engine, loadcontext, "textinput")
		{
		}

		protected TextInputWidget (Engine engine, LoadContext loadcontext, string widgettype) : base (engine, loadcontext, widgettype)
		{
		}

		protected override void ChangeInput (PointF? pos, SizeF? size)
		{
			// Skips the window call only when both position and size are given and match the last
			// ones sent. A null part always calls through, and only the non-null parts are
			// remembered.
			if (pos is { } a && a == _last_os_pos && size is { } b && b == _last_os_size)
				return;

			_engine.Window.ChangeTextInput (pos, size);

			if (pos is { } p)
				_last_os_pos = p;
			if (size is { } s)
				_last_os_size = s;
		}

		protected override void HideInput ()
		{
			LabelVisibility = true;
			_engine.Window.HideTextInput ();
		}

		protected override void CommitInput ()
		{
			LabelVisibility = true;
			_engine.Window.CommitTextInput ();
		}

		protected override void ShowInput (Color bg, Color fg, PointF p, SizeF s, string str, SubmitWindowInputHandler cb, WindowInputHandler realtimecb)
		{
			LabelVisibility = MirrorTextWhileEditing;
			// Also tells the window whether a next and a previous widget exist.
			_engine.Window.ShowTextInput (bg, fg, false, MaxChars, p, s, str, _nativefontsize, _explicitactivate, null != ComputeNextWidget (), null != ComputePreviousWidget (), cb, realtimecb);
		}

		protected override void NotifyInputFocusChanged (bool focusAcquired)
		{
			if (!focusAcquired)
				LabelVisibility = true;
		}
	}
}
