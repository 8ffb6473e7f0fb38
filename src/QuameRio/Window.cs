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

		// What the desktop shell (RootDesktop) asks of its window; OpenGlWindow is the Windows one.
		System.Drawing.Icon Icon { set; }
		bool IsMaximized { get; }
		/// <summary>The primary screen's size in engine units.</summary>
		SizeF PrimaryScreenSize { get; }
		bool ShowOnScreenKeyboard { get; set; }
		bool TouchscreenKeyboardIsShowing { get; set; }
		event ThreadStart LocationChanged;
		event ThreadStart Closed;
		void Close();
		void Minimize();
		void MinimizeToTray();
		/// <summary>Shows the window off screen without activating it (the hidden-window mode).</summary>
		void ShowHidden();

		// What the engine's main loop asks of its window each turn.
		void ObtainUiThreadScheduling();
		/// <summary>Handles the window's pending events, waiting up to timeout seconds for one.</summary>
		void DrainEventLoopOrWait(double timeout);
		/// <summary>Whether the next frame is due (paced to the display's refresh).</summary>
		bool ReadyForFrame();
		/// <summary>The timestamp, in seconds, of the frame ReadyForFrame granted.</summary>
		double GetFrameTimestamp();
		void SwapBuffers();
		void SetChromeDark(bool dark);
		void SetIsOkToCloseHandler(WindowClosingHandler handler);
		void SetDragDropHandlers(DragDropIsOkHandler isokhandler, DragDropEnterExitHandler enterexithandler, DragDropDroppedHandler droppedhandler);
		/// <summary>Whether the upper-left corner of the rectangle lies on one of the screens.</summary>
		bool IsRectangleOnDesktop(PointF upperleft, SizeF size);
	}
}
