/*
 * Maps a file path to the folder that groups it with related files: when its parent folder is a
 * disc folder, or, for auxiliary files, an art-style folder, the grandparent is returned instead.
 */
using Base.IO;

namespace Zalsabex.Broker.Music
{
    public static class ClumpingUtils
    {
        public static string GetClumpingDirectory(string path, bool is_auxfile = false)
        {
            if (path is null) return null;

            string dir = LongPath.GetDirectoryName(path);
            char ch;
            string filename;
            // When the directory equals the path itself, the folder name and directory become
            // empty and '/' serves as the separator.
            if (dir == path)
            {
                dir = string.Empty;
                filename = string.Empty;
                ch = '/';
            }
            else
            {
                filename = LongPath.GetFileName(dir);
                // Reuses whichever separator the path itself has right after its directory part.
                ch = path[dir.Length];
            }

            if (MusicTagsUtils.TryGetDiscFolder(filename, out _, out string extra))
            {
                if (extra.Length == 0)
                    return LongPath.GetDirectoryName(dir);
                else
                    return $"{LongPath.GetDirectoryName(dir)}{ch}{extra}";
            }

            if (is_auxfile)
            {
                string f = filename.ToLowerInvariant();
                return f switch
                {
                    "art" or "artwork" or "scans" or "extras" => LongPath.GetDirectoryName(dir),
                    _ => dir,
                };
            }

            return dir;
        }
    }
}
