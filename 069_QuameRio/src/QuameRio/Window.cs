using System;
using System.Threading;

namespace QuameRio
{
	/// <summary>
	/// The engine's window: the native window the device target draws into, in engine units (device
	/// pixels divided by ScaleFactor). OpenGlWindow is the Windows one.
	/// </summary>
	public interface Window
	{
		float ScaleFactor { get; }
		Base.DeviceClass DeviceClass { get; }
		int LongPressMS { get; }
		SizeF RenderAreaSize { get; }
		SizeF WindowSize { get; set; }
		Padding Padding { get; }
		PointF Location { get; set; }
		bool Visible { get; }
		bool IsFullScreen { get; }
		bool IsMinimized { get; }
		/// <summary>The native window's handle (HWND on Windows).</summary>
		IntPtr NativeHandle { get; }
		string Title { set; }
		bool ShowCursor { set; }
		event Action SizeChanged;
		void Show();
		void BringToFront();
		void FullScreen();
		void Maximize();
		void Restore();
		/// <summary>Closes the window without letting its closing handler veto the close.</summary>
		void ForceClose();
		void ShowTextInput(System.Drawing.Color bg, System.Drawing.Color fg, bool multiline, int maxchars, PointF p, SizeF s, string str, int relativefontsize, bool userinitiated, bool hasnext, bool hasprevious, SubmitWindowInputHandler cb, WindowInputHandler realtimecb);
		void HideTextInput();
		void CommitTextInput();
		void ChangeTextInput(PointF? p, SizeF? s);
		void ShowPasswordInput(System.Drawing.Color bg, System.Drawing.Color fg, int maxchars, PointF p, SizeF s, string str, int relativefontsize, bool userinitiated, bool hasnext, bool hasprevious, SubmitWindowInputHandler cb, WindowInputHandler realtimecb);
		void HidePasswordInput();
		void CommitPasswordInput();
		void ChangePasswordInput(PointF? p, SizeF? s);
	}
}
