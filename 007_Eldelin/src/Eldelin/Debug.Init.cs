using System.Threading.Tasks;

namespace Eldelin
{
    public static partial class Debug
    {
        /// <summary>
        /// Names the program and reads its version from the VERSION asset, in the background; the
        /// caller waits for the task before it relies on Version.
        /// </summary>
        public static Task InitAsync(string appname)
        {
            AppName = appname;
            return Task.Run(() => {
                Utils.GetVersionFromAsset("VERSION", out var v);
                Version = v;
            });
        }
    }
}
