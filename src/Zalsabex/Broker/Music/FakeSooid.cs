/*
 * Builds a Sooid from a long typed by its low byte, and reads LongData back.
 */
namespace Zalsabex.Broker.Music
{
    public static class FakeSooid
    {
        private static byte _GetType(long s) => (byte)(s & 0xff);
        public static Sooid Get(long s) => new(_GetType(s), s);
        public static long Get(Sooid s) => s.LongData;
    }
}
