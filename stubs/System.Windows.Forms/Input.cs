// Stand-in for Windows Forms (not shipped by .NET on Linux): the key, mouse and closing event
// data a form's events carry, with Windows' values. No window system raises them here.
using System.ComponentModel;

namespace System.Windows.Forms
{
    [Flags]
    public enum Keys
    {
        None = 0,
        KeyCode = 0xFFFF,
        Back = 8,
        Tab = 9,
        Enter = 13,
        Escape = 27,
        Space = 32,
        PageUp = 33,
        PageDown = 34,
        End = 35,
        Home = 36,
        Left = 37,
        Up = 38,
        Right = 39,
        Down = 40,
        Delete = 46,
        F1 = 112,
        F2 = 113,
        F3 = 114,
        F4 = 115,
        F5 = 116,
        F6 = 117,
        F7 = 118,
        F8 = 119,
        F9 = 120,
        F10 = 121,
        F11 = 122,
        F12 = 123,
        BrowserBack = 166,
        BrowserForward = 167,
        BrowserSearch = 170,
        BrowserHome = 172,
        MediaNextTrack = 176,
        MediaPreviousTrack = 177,
        MediaStop = 178,
        MediaPlayPause = 179,
        Shift = 0x10000,
        Control = 0x20000,
        Alt = 0x40000,
    }

    public class KeyEventArgs : EventArgs
    {
        public KeyEventArgs(Keys keyData)
        {
            KeyData = keyData;
        }

        public Keys KeyData { get; }

        public Keys KeyCode => KeyData & Keys.KeyCode;

        public bool Shift => (KeyData & Keys.Shift) != 0;

        public bool Control => (KeyData & Keys.Control) != 0;

        public bool Alt => (KeyData & Keys.Alt) != 0;

        public bool Handled { get; set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    [Flags]
    public enum MouseButtons
    {
        Left = 0x100000,
        Right = 0x200000,
        XButton1 = 0x800000,
        XButton2 = 0x1000000,
    }

    public class MouseEventArgs : EventArgs
    {
        /// <summary>
        /// The clicks argument is dropped and there is no Clicks property, whereas Windows Forms
        /// keeps it as Clicks.
        /// </summary>
        public MouseEventArgs(MouseButtons button, int clicks, int x, int y, int delta)
        {
            Button = button;
            X = x;
            Y = y;
            Delta = delta;
        }

        public MouseButtons Button { get; }

        public int X { get; }

        public int Y { get; }

        public int Delta { get; }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public enum CloseReason
    {
        WindowsShutDown = 1,
        UserClosing = 3,
    }

    public class FormClosingEventArgs : CancelEventArgs
    {
        public FormClosingEventArgs(CloseReason closeReason, bool cancel)
            : base(cancel)
        {
            CloseReason = closeReason;
        }

        public CloseReason CloseReason { get; }
    }

    public delegate void FormClosingEventHandler(object sender, FormClosingEventArgs e);

    /// <summary>
    /// Windows Forms builds this from a CloseReason and exposes it as CloseReason; this one carries
    /// no data.
    /// </summary>
    public class FormClosedEventArgs : EventArgs
    {
    }

    public delegate void FormClosedEventHandler(object sender, FormClosedEventArgs e);
}
