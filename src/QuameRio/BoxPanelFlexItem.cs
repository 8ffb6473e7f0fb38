/*
 * Immutable per-item size request, with basis, minimum and maximum pixels plus grow and shrink
 * factors, read by BoxPanelFlexAllocator.
 */
namespace QuameRio
{
    /// <summary>
    /// One flex item offered to <c>BoxPanel</c>'s main-axis distributor.
    /// </summary>
    internal readonly struct BoxPanelFlexItem
    {
        /// <summary>
        /// Shrink defaults to 0, which the allocator treats as non-shrinking, so the item never
        /// drops below its clamped basis.
        /// </summary>
        internal BoxPanelFlexItem(int basisPixels, int minPixels, int maxPixels, double grow)
            : this(basisPixels, minPixels, maxPixels, grow, 0)
        {
        }

        internal BoxPanelFlexItem(int basisPixels, int minPixels, int maxPixels, double grow, double shrink)
        {
            BasisPixels = basisPixels;
            MinPixels = minPixels;
            MaxPixels = maxPixels;
            Grow = grow;
            Shrink = shrink;
        }

        internal int BasisPixels { get; }

        internal int MinPixels { get; }

        internal int MaxPixels { get; }

        internal double Grow { get; }

        internal double Shrink { get; }
    }
}
