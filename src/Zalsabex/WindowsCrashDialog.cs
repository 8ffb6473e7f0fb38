using System;
using System.Runtime.InteropServices;

namespace Zalsabex;

/// <summary>
/// Keeps a crashing process from opening Windows' error dialogs, so a headless server or a
/// canary child ends instead of waiting on a window nobody sees. Other systems show no such
/// dialog, so there is nothing to turn off.
/// </summary>
public static class WindowsCrashDialog {

    const uint SEM_FAILCRITICALERRORS = 0x0001;
    const uint SEM_NOGPFAULTERRORBOX = 0x0002;
    const uint SEM_NOOPENFILEERRORBOX = 0x8000;

    [DllImport("kernel32.dll")]
    static extern uint SetErrorMode(uint mode);

    public static void DisableWindowsCrashDialog() {
        if (OperatingSystem.IsWindows())
            SetErrorMode(SEM_FAILCRITICALERRORS | SEM_NOGPFAULTERRORBOX | SEM_NOOPENFILEERRORBOX);
    }
}
