/*
 * Holds one cached directory's direct children, subdirectory nodes and file nodes, each keyed by
 * its full path rather than by its name. Both maps use the owning cache's PathComparer, so lookups
 * follow the same case and Unicode-normalization rules as the cache's own directory map. The cache
 * creates these nodes, links them under their parents, and looks files up here after finding the
 * parent.
 */
using System;
using System.Collections.Generic;

namespace Eldelin.Storage
{
    public class DirectoryNode
    {
        public DirectoryNode(FileSystemCache owner, string dirpath) {
            _files =
                new Dictionary<String, FileNode>(owner.PathComparer);
            _dirs =
                new Dictionary<String, DirectoryNode>(owner.PathComparer);
            Path = dirpath;
            Seq = 0;
        }
        
        public IEnumerable<DirectoryNode> Subdirectories {
            get { return _dirs.Values; }
        }

        public IEnumerable<FileNode> Files {
            get {
                return _files.Values;
            }
        }

        /// <summary>
        /// Adding a node whose path is already present replaces the earlier entry; AddFile behaves
        /// the same way for files.
        /// </summary>
        public void AddSubdirectory(DirectoryNode dir) {
            _dirs[dir.Path] = dir;
        }

        public void RemoveSubdirectory(string dirpath) {
            _dirs.Remove(dirpath);
        }

        public void AddFile(FileNode file) {
            _files[file.Path] = file;
        }

        public void RemoveFile(string filepath) {
            _files.Remove(filepath);
        }

        public bool ContainsFile(string filepath) {
            return _files.ContainsKey(filepath);
        }

        /// <summary>
        /// Throws KeyNotFoundException when the path is absent; TryGetFile is the non-throwing
        /// form.
        /// </summary>
        public FileNode GetFile(string filepath) {
            return _files[filepath];
        }

        public bool TryGetFile(string filepath, out FileNode fn) {
            return _files.TryGetValue(filepath, out fn);
        }

        public void TrimExcessIfNeeded() {
            _dirs.TrimExcessIfNeeded();
        }

        public string Path;
        public Int32 Seq;

        private Dictionary<String, FileNode> _files;
        private Dictionary<String, DirectoryNode> _dirs;
    }
}
