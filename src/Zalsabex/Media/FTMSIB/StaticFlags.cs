/*
 * Process-wide public static boolean switches, all false by default, changeable from anywhere.
 */
namespace Zalsabex.Media.FTMSIB {
    public class StaticFlags {

        public static bool disableKeepAliveForTidal = false;
        public static bool extraLoggingEnabled = false;
        public static bool enabledOpenEndedRequests = false;

    }
}
