/*
 * Password variant of InputWidget that routes native box calls to the engine window's
 * password-input methods and masks label text with one bullet per character. The label stays
 * visible except while the native box is open without mirroring.
 */
using System.Drawing;
using Newtonsoft.Json;
using Zendazo;

namespace QuameRio {
	[ZendazoObject ("passwordinput")]
	public class PasswordInputWidget : InputWidget {
		[ZendazoConstructor]
		public PasswordInputWidget(Engine engine, LoadContext loadcontext) : base(engine, loadcontext, "passwordinput") {
			LabelVisibility = true;
		}

		/// <summary>
		/// A call with the same position and size as the cached values is skipped. Null arguments
		/// are still forwarded but leave the cache as it is.
		/// </summary>
		protected override void ChangeInput (PointF? pos, SizeF? size) {
			if (pos != null && pos == _last_os_pos && size != null && size == _last_os_size)
				return;
			_engine.Window.ChangePasswordInput (pos, size);
			if (pos != null)
				_last_os_pos = pos;
			if (size != null)
				_last_os_size = size;
		}

		protected override void HideInput() {
			LabelVisibility = true;
			_engine.Window.HidePasswordInput ();
		}

		protected override void CommitInput() {
			LabelVisibility = true;
			_engine.Window.CommitPasswordInput();
		}

		/// <summary>
		/// The label is hidden during editing unless mirroring is on. The native box is told
		/// whether a next and a previous widget exist in the chain.
		/// </summary>
		protected override void ShowInput(Color bg, Color fg, PointF p, SizeF s, string str, SubmitWindowInputHandler cb, WindowInputHandler realtimecb) {
			LabelVisibility = MirrorTextWhileEditing;
			_engine.Window.ShowPasswordInput(bg, fg, MaxChars, p, s, str, _nativefontsize, _explicitactivate, ComputeNextWidget() != null, ComputePreviousWidget() != null, cb, realtimecb);
		}

		protected override string ProcessText(string text) {
			// Only the length of the text is kept, so "abc" becomes three bullets.
			return new string ('•', text.Length); 
		}

		protected override void NotifyInputFocusChanged(bool focusAcquired) {
			// Losing focus brings the masked label back into view.
			if (!focusAcquired)
				LabelVisibility = true;
		}
	}
}
