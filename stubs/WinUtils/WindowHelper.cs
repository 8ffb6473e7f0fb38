// Stand-in for the WinUtils window helper (Windows-only). There are no window messages here:
// the hidden window watches the power line status instead and hands its handlers the
// WM_POWERBROADCAST / PBT_APMPOWERSTATUSCHANGE message a window would get when it changes.
using System;
using System.Threading;
using System.Windows.Forms;

namespace WinUtils
{
    public delegate void WndProcDelegate(ref Message msg);

    public static class WindowHelper
    {
        private const int WM_POWERBROADCAST = 0x0218;
        private const int PBT_APMPOWERSTATUSCHANGE = 10;
        private const int PollMs = 5000;

        private static Form _hidden;
        private static Timer _timer;
        private static PowerLineStatus _lastStatus;

        /// <summary>
        /// Set by an application that makes its own window, which then receives the messages.
        /// </summary>
        public static bool ApplicationWillCreateWindow { get; set; }

        public static event WndProcDelegate WndProc;

        /// <summary>
        /// Makes the hidden window on the calling thread; its messages are raised there.
        /// </summary>
        public static void CreateHiddenWindow()
        {
            if (_hidden != null)
            {
                return;
            }
            _hidden = new Form();
            _lastStatus = SystemInformation.PowerStatus.PowerLineStatus;
            _timer = new Timer(_ => _hidden.BeginInvoke(new Action(CheckPower)), null, PollMs, PollMs);
        }

        private static void CheckPower()
        {
            var status = SystemInformation.PowerStatus.PowerLineStatus;
            if (status == _lastStatus)
            {
                return;
            }
            _lastStatus = status;
            var msg = new Message { Msg = WM_POWERBROADCAST, WParam = new IntPtr(PBT_APMPOWERSTATUSCHANGE) };
            WndProc?.Invoke(ref msg);
        }
    }
}
