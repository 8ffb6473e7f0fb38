/*
 * Default iTunes hooks that report no install, no library path and unchanged aliases; the derived
 * base instead places the library in an iTunes folder under the user's Music folder.
 */
using System;
using System.IO;

namespace CalriRio.Platform.Shared
{
    public abstract class NoITunesBase : Zalsabex.IITunes
    {
        public virtual bool IsITunesInstalled() => false;

        public virtual string GetStandardITunesLibraryPath() => null;

        public virtual string ResolveAlias(string file) => file;
    }

    public abstract class MusicFolderITunesBase : NoITunesBase
    {
        /// <summary>
        /// Only the path changes here; IsITunesInstalled still returns false unless a subclass
        /// overrides it.
        /// </summary>
        public override string GetStandardITunesLibraryPath()
            => Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyMusic),
                "iTunes");
    }
}
