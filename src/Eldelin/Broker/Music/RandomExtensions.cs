namespace Eldelin.Broker.Music
{
    /// <summary>
    /// Some additional random number generator tricks.
    /// </summary>
    public static class RandomExtensions
    {
        /// <summary>
        /// Gets a random that is lean towards the lower ints.
        /// </summary>
        public static int NextLeanTowardsFront(
            this System.Random r,
            int max)
        {
            // A zero count returns zero, which is not below the count, so callers must not index
            // an empty list with it.
            if(max==0)
            {
                return 0;
            }
            double firstDouble=r.NextDouble();
            // Squaring a uniform value in [0,1) biases toward zero, so index 0 is likeliest. With
            // max 10, a draw of 0.5 gives 2.
            return (int)System.Math.Floor(firstDouble*firstDouble*max);
        }
    }
}
