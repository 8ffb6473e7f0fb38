using System;

namespace QuameRio
{
    /// <summary>
    /// Window size rules.
    /// </summary>
    public static class WindowLogic
    {
        /// <summary>
        /// Whether the window's shorter side is at least 600.
        /// </summary>
        public static bool IsWide(double width, double height)
        {
            // The shorter side decides, so rotating the window never changes the answer.
            return Math.Min(width, height) >= 600;
        }

        public static bool AllowsAllOrientations(bool isTablet, bool wideWindow)
        {
            // Either condition alone lifts the orientation restriction.
            return isTablet || wideWindow;
        }
    }
}
