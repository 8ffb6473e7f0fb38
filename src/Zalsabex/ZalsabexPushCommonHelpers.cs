using System.Linq;

namespace Zalsabex
{
    /// <summary>
    /// Helpers shared by the push commands.
    /// </summary>
    public static class ZalsabexPushCommonHelpers
    {
        /// <summary>
        /// Readies the process's push client: the platform's own process commands join the
        /// command table that pushes name their commands from.
        /// </summary>
        public static void InitInstance(ZalsabexPush push)
        {
            PlatformToolsAccess.ProcessPushCommands.RegisterProcessCommands(PushCommands.Instance);
        }

        static readonly char[] _unsafe = { '/', '\\', ':', '*', '?', '"', '<', '>', '|' };

        /// <summary>
        /// Makes one name safe as a single piece of a path (a folder or file name in an uploaded
        /// zip): separators, characters file systems refuse and control characters become '_'.
        /// </summary>
        public static string CleanPath(string name)
        {
            if (name == null)
                return null;
            return new string(name.Select(c => c < ' ' || _unsafe.Contains(c) ? '_' : c).ToArray());
        }
    }
}
