/*
 * Extension that calls TrimExcess only when a dictionary is under 90% full; a capacity of 0 makes
 * the ratio NaN, which fails the test and skips trimming.
 */
namespace PetitSearch
{
    public static class DictionaryUtils
    {
        private const double LOADFACTOR = 0.9;

        public static void TrimExcessIfNeeded<T, U>(this Dictionary<T, U> self)
        {
            if ((double)self.Count / (double)self.Capacity < LOADFACTOR)
            {
                self.TrimExcess();
            }
        }
    }
}
