/*
 * Splits a pixel span along one axis among flex items in whole pixels. Allocate compares the sum
 * of clamped bases with the span: if the sum is smaller it hands off to AllocateGrowth, if equal
 * it returns the bases, and if larger it shrinks. Either way, items whose share would pass a bound
 * are frozen at that bound, and the shares are recomputed on the rest from what remains. The
 * surviving shares are then floored or rounded up, and RoundToTargetTotal fixes up the total one
 * pixel at a time, largest fraction first. GetBounds clamps every item's sizes first, and no
 * result leaves its item's clamped minimum and maximum.
 */
namespace QuameRio
{
    /// <summary>
    /// Distributes integer pixels between flex items using CSS-like iterative freezing.
    /// </summary>
    internal static class BoxPanelFlexAllocator
    {
        /// <summary>
        /// Starts every item at its clamped basis and adds pixels only to items with a positive
        /// finite grow factor, never past their maximum; with too little room every item keeps its
        /// basis. Example: span 100, A basis 20 max 100 grow 1, B basis 20 max 30 grow 3; extra is
        /// 60, B's share of 45 exceeds its room of 10 so B freezes at 30, then A alone takes the
        /// remaining 50 and ends at 70.
        /// </summary>
        internal static int[] AllocateGrowth(int availablePixels, BoxPanelFlexItem[] items)
        {
            ArgumentNullException.ThrowIfNull(items);

            int itemCount = items.Length;
            int[] allocatedPixels = new int[itemCount];
            if (itemCount == 0)
            {
                return allocatedPixels;
            }

            int[] basisPixels = new int[itemCount];
            int[] maximumPixels = new int[itemCount];
            double[] grows = new double[itemCount];
            bool[] receivesMoreSpace = new bool[itemCount];
            bool[] receivesRemainder = new bool[itemCount];
            double[] remainders = new double[itemCount];
            // Totals are long so that summing many int sizes cannot overflow.
            long basisPixelsTotal = 0L;
            long grownPixelsTotal = 0L;

            // Stage one establishes the floor. Zero and non-finite weights are non-growing.
            for (int itemIndex = 0; itemIndex < itemCount; itemIndex++)
            {
                BoxPanelFlexItem item = items[itemIndex];
                GetBounds(item, out int minimumPixel, out int maximumPixel, out int basisPixel);
                double grow = IsPositiveFinite(item.Grow) ? item.Grow : 0.0;

                basisPixels[itemIndex] = basisPixel;
                maximumPixels[itemIndex] = maximumPixel;
                grows[itemIndex] = grow;
                allocatedPixels[itemIndex] = basisPixel;
                basisPixelsTotal += basisPixel;
                // A growing item can reach its maximum and a fixed one only its basis, so this sum
                // caps how far the total can grow.
                grownPixelsTotal += grow > 0.0 ? maximumPixel : basisPixel;
            }

            // A negative span is treated as zero.
            long target = Math.Max((long)availablePixels, 0L);
            if (basisPixelsTotal >= target)
            {
                return allocatedPixels;
            }

            // This is the maximum extra space that can still fit within the offered span.
            long reachableTarget = Math.Min(target, grownPixelsTotal);
            long extra = reachableTarget - basisPixelsTotal;
            if (extra <= 0)
            {
                return allocatedPixels;
            }

            // Only growing items with room left below their maximum take part; all others are
            // frozen from the start.
            for (int itemIndex = 0; itemIndex < itemCount; itemIndex++)
            {
                receivesMoreSpace[itemIndex] =
                    grows[itemIndex] > 0.0 && basisPixels[itemIndex] < maximumPixels[itemIndex];
            }

            long remainingExtra = extra;
            // Each pass either freezes at least one item and repeats with the leftover, or floors
            // every share and ends; freezing every eligible item uses up all reachable extra, so
            // itemCount passes suffice.
            for (int iteration = 0; iteration < itemCount && remainingExtra > 0; iteration++)
            {
                // We intentionally normalize to the unfrozen set's largest factor before
                // multiplying.
                double largestGrow = 0.0;
                for (int itemIndex = 0; itemIndex < itemCount; itemIndex++)
                {
                    if (receivesMoreSpace[itemIndex] && grows[itemIndex] > largestGrow)
                    {
                        largestGrow = grows[itemIndex];
                    }
                }

                if (largestGrow <= 0.0)
                {
                    break;
                }

                double weightTotal = 0.0;
                for (int itemIndex = 0; itemIndex < itemCount; itemIndex++)
                {
                    if (receivesMoreSpace[itemIndex])
                    {
                        weightTotal += NormalizeWeight(grows[itemIndex], largestGrow);
                    }
                }

                // The leftover is snapshotted so every share in this pass is measured against the
                // same amount while freezes reduce remainingExtra.
                long distributionBasis = remainingExtra;
                bool frozeMaximum = false;

                // Freeze all maximum violations in one pass.
                for (int itemIndex = 0; itemIndex < itemCount; itemIndex++)
                {
                    if (!receivesMoreSpace[itemIndex])
                    {
                        continue;
                    }

                    double weight = NormalizeWeight(grows[itemIndex], largestGrow);
                    double grant = distributionBasis * weight / weightTotal;
                    long maximumDampable = (long)maximumPixels[itemIndex] - basisPixels[itemIndex];
                    // An item whose share meets or exceeds its room is pinned at its maximum and
                    // only that room leaves the leftover; since each room is at most its share,
                    // the leftover never goes negative.
                    if (grant >= maximumDampable)
                    {
                        allocatedPixels[itemIndex] = maximumPixels[itemIndex];
                        remainingExtra -= maximumDampable;
                        receivesMoreSpace[itemIndex] = false;
                        frozeMaximum = true;
                    }
                }

                // After any freeze the remaining items' shares are recomputed from the smaller
                // leftover and that set's largest factor.
                if (frozeMaximum)
                {
                    continue;
                }

                // No share here reaches its item's room, so basis plus the floored share stays
                // below the maximum and one more pixel from rounding still fits.
                for (int itemIndex = 0; itemIndex < itemCount; itemIndex++)
                {
                    if (!receivesMoreSpace[itemIndex])
                    {
                        continue;
                    }

                    double weight = NormalizeWeight(grows[itemIndex], largestGrow);
                    double exactGrant = distributionBasis * weight / weightTotal;
                    long floorGrant = (long)Math.Floor(exactGrant);
                    allocatedPixels[itemIndex] = (int)(basisPixels[itemIndex] + floorGrant);
                    // The dropped fraction ranks the item when RoundToTargetTotal hands back the
                    // pixels lost to flooring.
                    remainders[itemIndex] = exactGrant - floorGrant;
                    receivesRemainder[itemIndex] = true;
                }

                // Every non-limited recipient has been floored, so no viewport pixels remain.
                remainingExtra = 0;
            }

            // Restores the pixels lost to flooring, at most one per floored item and never past
            // maximumPixels.
            RoundToTargetTotal(allocatedPixels, remainders, receivesRemainder, maximumPixels, reachableTarget);
            return allocatedPixels;
        }

        /// <summary>
        /// Sizes items to the span, shrinking items with a positive finite shrink factor toward
        /// their minimum when the clamped bases overflow it. Example: span 60, A basis 50 min 0, B
        /// basis 30 min 25, both shrink 1; the deficit is 20, basis-scaled weights are 1 and 0.6,
        /// B's share of 7.5 exceeds its room of 5 so B freezes at 25, and A alone gives up the
        /// other 15, ending at 35.
        /// </summary>
        internal static int[] Allocate(int availablePixels, BoxPanelFlexItem[] items)
        {
            ArgumentNullException.ThrowIfNull(items);

            int itemCount = items.Length;
            if (itemCount == 0)
            {
                return new int[itemCount];
            }

            long preferredPixelsTotal = 0L;
            for (int itemIndex = 0; itemIndex < itemCount; itemIndex++)
            {
                GetBounds(items[itemIndex], out _, out _, out int preferredPixel);
                preferredPixelsTotal += preferredPixel;
            }

            long target = Math.Max((long)availablePixels, 0L);
            if (preferredPixelsTotal < target)
            {
                // AllocateGrowth recomputes the bounds itself from the same items.
                return AllocateGrowth(availablePixels, items);
            }

            if (preferredPixelsTotal == target)
            {
                int[] exactPixels = new int[itemCount];
                for (int itemIndex = 0; itemIndex < itemCount; itemIndex++)
                {
                    GetBounds(items[itemIndex], out int minimumPixel, out int maximumPixel, out int preferredPixel);
                    exactPixels[itemIndex] = preferredPixel;
                }

                return exactPixels;
            }

            int[] allocatedPixels = new int[itemCount];
            int[] preferredPixels = new int[itemCount];
            int[] minimumPixels = new int[itemCount];
            double[] shrinks = new double[itemCount];
            bool[] receivesMoreDeficit = new bool[itemCount];
            bool[] receivesRemainder = new bool[itemCount];
            double[] remainders = new double[itemCount];
            // Sums how far every shrinkable item can fall, from its basis down to its minimum.
            long protectedDeficitTotal = 0L;

            for (int itemIndex = 0; itemIndex < itemCount; itemIndex++)
            {
                BoxPanelFlexItem item = items[itemIndex];
                GetBounds(item, out int minimumPixel, out _, out int preferredPixel);
                double shrink = IsPositiveFinite(item.Shrink) ? item.Shrink : 0.0;

                minimumPixels[itemIndex] = minimumPixel;
                preferredPixels[itemIndex] = preferredPixel;
                shrinks[itemIndex] = shrink;
                allocatedPixels[itemIndex] = preferredPixel;
                if (shrink > 0.0 && preferredPixel > minimumPixel)
                {
                    protectedDeficitTotal += (long)preferredPixel - minimumPixel;
                }
            }

            // The total cannot drop below what is left once every shrinkable item is at its minimum.
            long shrinkFloor = preferredPixelsTotal - protectedDeficitTotal;
            long reachableTarget = Math.Max(target, shrinkFloor);
            long remainingDeficit = preferredPixelsTotal - reachableTarget;
            // Since the bases overflow the span, this holds only when no item can shrink; every
            // item then keeps its basis even though the total exceeds the span.
            if (remainingDeficit <= 0)
            {
                return allocatedPixels;
            }

            for (int itemIndex = 0; itemIndex < itemCount; itemIndex++)
            {
                receivesMoreDeficit[itemIndex] =
                    shrinks[itemIndex] > 0.0 && preferredPixels[itemIndex] > minimumPixels[itemIndex];
            }

            for (int iteration = 0; iteration < itemCount && remainingDeficit > 0; iteration++)
            {
                double largestShrink = 0.0;
                int largestBasis = 0;
                for (int itemIndex = 0; itemIndex < itemCount; itemIndex++)
                {
                    if (!receivesMoreDeficit[itemIndex])
                    {
                        continue;
                    }

                    if (shrinks[itemIndex] > largestShrink)
                    {
                        largestShrink = shrinks[itemIndex];
                    }

                    if (preferredPixels[itemIndex] > largestBasis)
                    {
                        largestBasis = preferredPixels[itemIndex];
                    }
                }

                // Both stay zero only when no unfrozen item is left, because each unfrozen item
                // sits above a non-negative minimum.
                if (largestShrink == 0.0 || largestBasis == 0)
                {
                    break;
                }

                double weightTotal = 0.0;
                for (int itemIndex = 0; itemIndex < itemCount; itemIndex++)
                {
                    if (receivesMoreDeficit[itemIndex])
                    {
                        // Each weight is the shrink factor scaled by the item's basis, both
                        // relative to the largest among unfrozen items, so larger items give up
                        // more pixels for the same factor.
                        weightTotal += NormalizeBasisWeight(
                            shrinks[itemIndex],
                            preferredPixels[itemIndex],
                            largestShrink,
                            largestBasis);
                    }
                }

                long distributionBasis = remainingDeficit;
                bool frozeMinimum = false;

                for (int itemIndex = 0; itemIndex < itemCount; itemIndex++)
                {
                    if (!receivesMoreDeficit[itemIndex])
                    {
                        continue;
                    }

                    double weight = NormalizeBasisWeight(
                        shrinks[itemIndex],
                        preferredPixels[itemIndex],
                        largestShrink,
                        largestBasis);
                    double grant = distributionBasis * weight / weightTotal;
                    long maximumDampable = (long)preferredPixels[itemIndex] - minimumPixels[itemIndex];

                    // An item whose share meets or exceeds its room is pinned at its minimum, and
                    // only that room leaves the deficit.
                    if (grant >= maximumDampable)
                    {
                        allocatedPixels[itemIndex] = minimumPixels[itemIndex];
                        remainingDeficit -= maximumDampable;
                        receivesMoreDeficit[itemIndex] = false;
                        frozeMinimum = true;
                    }
                }

                if (frozeMinimum)
                {
                    continue;
                }

                for (int itemIndex = 0; itemIndex < itemCount; itemIndex++)
                {
                    if (!receivesMoreDeficit[itemIndex])
                    {
                        continue;
                    }

                    double weight = NormalizeBasisWeight(
                        shrinks[itemIndex],
                        preferredPixels[itemIndex],
                        largestShrink,
                        largestBasis);
                    double exactGrant = distributionBasis * weight / weightTotal;
                    long floorGrant = (long)Math.Floor(exactGrant);
                    double fraction = exactGrant - floorGrant;

                    // A fractional share is rounded up, taking one pixel too many, and the
                    // overshoot 1 - fraction is kept for RoundToTargetTotal to give pixels back
                    // by; since the share is below the item's room, this never drops it under its
                    // minimum. Example: span 50 with three items of basis 20 and equal weight
                    // gives shares of 3.33; each falls to 16, the total is 2 short, and the first
                    // two by index return to 17.
                    if (fraction > 0.0)
                    {
                        allocatedPixels[itemIndex] = (int)(preferredPixels[itemIndex] - floorGrant - 1);
                        remainders[itemIndex] = 1.0 - fraction;
                        receivesRemainder[itemIndex] = allocatedPixels[itemIndex] < preferredPixels[itemIndex];
                    }
                    else
                    {
                        allocatedPixels[itemIndex] = (int)(preferredPixels[itemIndex] - floorGrant);
                    }
                }

                remainingDeficit = 0;
            }

            // Here the limits are the bases, so giving pixels back never lifts an item above its
            // preferred size.
            RoundToTargetTotal(allocatedPixels, remainders, receivesRemainder, preferredPixels, reachableTarget);
            return allocatedPixels;
        }

        /// <summary>
        /// Adds single pixels to marked items below their limit, biggest fraction first, until the
        /// total reaches targetTotal or the candidates run out; no item gains more than one pixel,
        /// and a total already at or above targetTotal is left unchanged.
        /// </summary>
        private static void RoundToTargetTotal(
            int[] result,
            double[] fractions,
            bool[] receivesRemainder,
            int[] limits,
            long targetTotal)
        {
            long currentTotal = 0;
            List<int> remainderRecipients = [];
            for (int itemIndex = 0; itemIndex < result.Length; itemIndex++)
            {
                currentTotal += result[itemIndex];
                if (receivesRemainder[itemIndex] && result[itemIndex] < limits[itemIndex])
                {
                    remainderRecipients.Add(itemIndex);
                }
            }

            long remainingPixels = targetTotal - currentTotal;

            // Equal fractional parts use child order.
            remainderRecipients.Sort(
                (left, right) =>
                {
                    int byFraction = fractions[right].CompareTo(fractions[left]);
                    return byFraction != 0 ? byFraction : left.CompareTo(right);
                });

            for (int recipientIndex = 0; remainingPixels > 0 && recipientIndex < remainderRecipients.Count; recipientIndex++)
            {
                int itemIndex = remainderRecipients[recipientIndex];
                if (result[itemIndex] < limits[itemIndex])
                {
                    result[itemIndex]++;
                    remainingPixels--;
                }
            }
        }

        /// <summary>
        /// A negative minimum becomes 0, a maximum below the minimum is raised to it, and the basis
        /// is pulled into that range. Example: Min -5, Max 3, Basis 10 gives 0, 3 and 3.
        /// </summary>
        private static void GetBounds(
            BoxPanelFlexItem item,
            out int minimum,
            out int maximum,
            out int basis)
        {
            minimum = Math.Max(item.MinPixels, 0);
            maximum = Math.Max(item.MaxPixels, minimum);
            basis = Math.Max(minimum, Math.Min(item.BasisPixels, maximum));
        }

        /// <summary>
        /// Dividing by the largest factor puts every weight in (0, 1] without changing their
        /// ratios; callers only reach this with a positive largestWeight.
        /// </summary>
        private static double NormalizeWeight(double weight, double largestWeight)
        {
            return weight / largestWeight;
        }

        /// <summary>
        /// A shrink of 1 on a 25-pixel item thus weighs half as much as on a 50-pixel one when 50
        /// is the largest basis.
        /// </summary>
        private static double NormalizeBasisWeight(
            double weight,
            int basis,
            double largestWeight,
            int largestBasis)
        {
            return NormalizeWeight(weight, largestWeight) * ((double)basis / largestBasis);
        }

        /// <summary>
        /// Zero, negative, NaN and infinite factors all fail, and callers then use 0.
        /// </summary>
        private static bool IsPositiveFinite(double value)
        {
            return value > 0.0 && !double.IsNaN(value) && !double.IsInfinity(value);
        }
    }
}
