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

        /// <summary>
        /// InitAsync for a program that needs its name and version before it goes on: returns once
        /// the version has been read.
        /// </summary>
        public static void Init(string appname)
        {
            InitAsync(appname).Wait();
        }
    }
}
