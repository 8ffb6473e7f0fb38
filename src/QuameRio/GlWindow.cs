// Stand-in for the Windows window host this machine lacks: the Windows Forms form OpenGlWindow
// wraps, which would own the WGL context, the pixel format and the native input. Here there is no
// window and no WGL context; its events are never raised by a real window system. Properties
// store their values; what would drive the OS does nothing or returns what a window without a
// context would (no device context, no second context, no extensions).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace QuameRio
{
    internal class GlWindow : Form
    {
        public GlWindow(OpenGlWindow window)
        {
        }

        public static IntPtr GetDC(IntPtr hwnd) => IntPtr.Zero;

        public static int ReleaseDC(IntPtr hwnd, IntPtr hdc) => 0;

        public event MouseEventHandler PointerDown;
        public event MouseEventHandler PointerUpdate;
        public event MouseEventHandler PointerUp;
        public event MouseEventHandler Tilt;
        public event MouseEventHandler Swipe;
        public event MouseWheelHandler DirectManipulation;
        public event EventHandler<HotKeyPressedEventArgs> AppCommand;
        public event Action<float> ScaleChanged;
        public event Action DisplayChange;

        public HashSet<string> WglExtHash { get; } = new HashSet<string>();

        public CursorType CursorType { get; set; }

        public bool ColorSpaceAware { get; }

        public bool DeepColor { get; }

        public Engine Engine { get; set; }

        public bool ShowOnScreenKeyboard { get; set; }

        public bool TouchscreenKeyboardIsShowing { get; set; }

        public QuameRio.SizeF MinimumClientSize { get; set; }

        public QuameRio.SizeF MaximumClientSize { get; set; }

        public bool ShowCursor { get; set; }

        public void Init()
        {
        }

        public bool SetSecondContext() => false;

        public bool UnsetSecondContext() => false;

        public void UpdateDirectManipulation(double frameTimestamp)
        {
        }

        public void SwapBuffers()
        {
        }

        public void ShowTextInput(Color bg, Color fg, bool multiline, int maxchars, Point p, Size s, string str, int relativefontsize, float scalefactor, SubmitWindowInputHandler cb, WindowInputHandler realtimecb)
        {
        }

        public void HideTextInput()
        {
        }

        public void CommitTextInput()
        {
        }

        public void ChangeTextInput(Point? p, Size? s, float scalefactor)
        {
        }

        public void ShowPasswordInput(Color bg, Color fg, int maxchars, Point p, Size s, string str, int relativefontsize, float scalefactor, SubmitWindowInputHandler cb, WindowInputHandler realtimecb)
        {
        }

        public void HidePasswordInput()
        {
        }

        public void CommitPasswordInput()
        {
        }

        public void ChangePasswordInput(Point? p, Size? s)
        {
        }

        public void SetDragDropHandlers(DragDropIsOkHandler isokhandler, DragDropEnterExitHandler enterexithandler, DragDropDroppedHandler droppedhandler)
        {
        }

        public void TextAreaShow(System.Drawing.Rectangle frame, System.Drawing.Rectangle clip, string text, Point? caretAt, TextAreaStyle style, TextAreaOptions options, float scalefactor, ITextAreaCallbacks callbacks)
        {
        }

        public void TextAreaChange(System.Drawing.Rectangle frame, System.Drawing.Rectangle clip, bool visible, bool innerScroll)
        {
        }

        public void TextAreaFinish(TextAreaEndReason reason)
        {
        }

        public void TextAreaHide(bool animate)
        {
        }
    }
}
