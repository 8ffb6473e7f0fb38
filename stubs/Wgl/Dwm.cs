// Stand-in for dwmapi (Windows' desktop window manager) as QuameRio's Windows window calls it:
// there is no compositor here, so the timing query leaves the structure as it was (no refresh
// period) and setting a window attribute fails (E_FAIL).
using System;

namespace QuameRio
{
    public enum DwmWindowAttribute
    {
        DWMWA_USE_IMMERSIVE_DARK_MODE_OLD = 19,
        DWMWA_USE_IMMERSIVE_DARK_MODE = 20,
    }

    public static class Dwm
    {
        const int E_FAIL = unchecked((int)0x80004005);

        public struct DwmTimingInfo
        {
            public uint cbSize;
            public ulong qpcRefreshPeriod;
        }

        public static int DwmGetCompositionTimingInfo(IntPtr hwnd, ref DwmTimingInfo timingInfo)
        {
            return E_FAIL;
        }

        public static int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size)
        {
            return E_FAIL;
        }
    }
}
