// Stand-in for the Windows window host this machine lacks: the global hot keys (media keys) the
// Windows window registers with the system. There is no window system here: nothing is registered
// and KeyPressed is never raised.
using System;
using System.Windows.Forms;

namespace QuameRio
{
    [Flags]
    public enum HotKeyModifierKeys
    {
        None = 0,
    }

    public class HotKeyPressedEventArgs : EventArgs
    {
        public HotKeyPressedEventArgs(Keys key)
        {
            Key = key;
        }

        public Keys Key { get; }
    }

    internal class KeyboardHook
    {
        public event EventHandler<HotKeyPressedEventArgs> KeyPressed;

        public void RegisterHotKey(HotKeyModifierKeys modifier, Keys key)
        {
        }
    }
}
