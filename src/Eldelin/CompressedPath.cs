using System.Collections.Generic;

namespace Eldelin
{
    /// <summary>
    /// A file path held as its directory, shared through the library's string table with every
    /// other path in that directory, and its own name. ToString gives the path back as it was.
    /// </summary>
    public sealed class CompressedPath
    {
        private readonly string _directory;
        private readonly string _name;

        public CompressedPath(string path, Dictionary<string, string> deduper)
        {
            if (path == null)
                return;

            int split = path.LastIndexOfAny(new[] { '/', '\\' }) + 1;
            string directory = path.Substring(0, split);
            // The first path seen in a directory puts the directory into the table; later ones
            // take that same instance.
            if (!deduper.TryGetValue(directory, out _directory))
                deduper[directory] = _directory = directory;
            _name = path.Substring(split);
        }

        public override string ToString()
        {
            return _directory == null ? null : _directory + _name;
        }
    }
}
