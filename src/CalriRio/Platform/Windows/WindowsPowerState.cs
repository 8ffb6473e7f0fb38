/*
 * Reports whether the machine runs on mains power and can keep Windows from idle sleep. Watch sets
 * the initial plugged-in state, then handles power-broadcast window messages to report changes.
 * PreventIdleSleep calls SetThreadExecutionState and keeps the state it returned, so a later call
 * with false can restore it.
 */
using Base;
using WinUtils;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Zalsabex;

namespace CalriRio.Platform.Windows
{
    public sealed class WindowsPowerState : IPowerState
    {
        private const int WM_POWERBROADCAST = 0x0218;
        private const int PBT_APMPOWERSTATUSCHANGE = 10;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// Null when no prevention is active; otherwise holds the execution state to restore.
        /// </summary>
        private uint? _oldexecutionstate;

        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;

        public void Watch(IPowerStateReport report)
        {
            report.IsPluggedIn = SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Online;
            if (!WindowHelper.ApplicationWillCreateWindow)
            {
                WindowHelper.CreateHiddenWindow();
            }
            // The handler stays subscribed, so each call to Watch adds another one and repeats
            // reports.
            WindowHelper.WndProc += delegate(ref Message msg)
            {
                if (msg.Msg == WM_POWERBROADCAST)
                {
                    if (msg.WParam.ToInt32() == PBT_APMPOWERSTATUSCHANGE)
                    {
                        report.OnChanged(SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Online);
                    }
                }
            };
        }

        public void PreventIdleSleep(bool prevent, string reason)
        {
            if (prevent)
            {
                uint previous = SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED);
                // Only the first value is kept, so repeated prevent calls still restore the state
                // from before prevention began rather than this class's own setting.
                if (_oldexecutionstate == null)
                {
                    _oldexecutionstate = previous;
                }
                // SetThreadExecutionState returns zero when it fails.
                if (previous == 0)
                {
                    Log.WriteWarning("Failed to lock idle sleep");
                }
            }
            else if (_oldexecutionstate != null)
            {
                // The saved value is cleared even if restoring fails, so the next prevent call
                // stores a fresh previous state.
                if (SetThreadExecutionState(_oldexecutionstate.Value) == 0)
                {
                    Log.WriteWarning("Failed to ulock idle sleep");
                }
                _oldexecutionstate = null;
            }
        }
    }
}
