/*
 * Creator has no properties; Parse ignores its argument and returns an empty instance.
 */
namespace Eldelin.Tidal {
    using Zalsabex.JSONExtensions;

    public class Creator {
        public static Creator Parse(object o) {
            return new Creator {

            };
        }
    }
}
