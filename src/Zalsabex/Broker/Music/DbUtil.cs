/*
 * Builds a nine-byte key from a prefix byte followed by a 64-bit value in little-endian order,
 * writing into a buffer the caller keeps.
 */
namespace Zalsabex.Broker.Music {
    internal static class DbUtil {
        public static byte[] MakeKey(ref byte[] cache, byte first, long val) {
            // The buffer is allocated only on first use. Later calls overwrite and return the same
            // array, so an earlier key changes. For example, val 0x0102 writes 02, 01, then zeros.
            if (cache == null) {
                cache = new byte[9];
            }
            cache[0] = first;
            cache[1] = (byte)((val >> 0) & 0xFF);
            cache[2] = (byte)((val >> 8) & 0xFF);
            cache[3] = (byte)((val >> 16) & 0xFF);
            cache[4] = (byte)((val >> 24) & 0xFF);
            cache[5] = (byte)((val >> 32) & 0xFF);
            cache[6] = (byte)((val >> 40) & 0xFF);
            cache[7] = (byte)((val >> 48) & 0xFF);
            cache[8] = (byte)((val >> 56) & 0xFF);
            return cache;
        }
    }
}
