namespace QuameRio
{
    /// <summary>
    /// Picks the rotation order for the presenter's surfaces; it holds no state.
    /// </summary>
    internal static class SurfaceRing
    {
        /// <summary>
        /// The next surface to draw into: the current one is skipped, and the others are tried in ring order starting
        /// with the one written longest ago. Returns -1 when every other surface is still in use.
        /// </summary>
        public static int NextFree(int current, bool[] inUse)
        {
            // Starting at offset 1 skips the current slot and wraps around. With 4 slots and
            // current 2, slots 3, 0 and 1 are checked in that order.
            for (var offset = 1; offset < inUse.Length; offset++)
            {
                var index = (current + offset) % inUse.Length;
                if (!inUse[index])
                {
                    return index;
                }
            }
            return -1;
        }
    }
}
