/*
 * Supplies a file system provider bound to one root and one volume id, together with plain holders
 * for a directory and a directory entry. Use builds a new RemoteBrokerFileSystem from the stored
 * root and volume id on each call.
 */
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using Base;
using Zalsabex.FileSystem;

namespace Zalsabex.Client
{
    public class RemoteBrokerFileSystemProvider : IFileSystemProvider
    {
        private RootBase _root;
        private string _volumeid;

        public RemoteBrokerFileSystemProvider(RootBase root, string volumeid)
        {
            _root = root;
            _volumeid = volumeid;
        }

        public IFileSystemService Use(string user)
        {
            return new RemoteBrokerFileSystem(_root, _volumeid);
        }
    }

    class RemoteBrokerFileSystemDir : IFileSystemDir
    {
        public string Path { get; set; }
        public IFileSystemService Service { get; set; }

        public override string ToString()
        {
            // Shows <<NULL>> in place of a missing path, so the text still identifies the object
            // as a directory.
            return string.Format("RemoteBrokerDir:{0}", Path ?? "<<NULL>>");
        }
    }

    class RemoteBrokerFileSystemDirEntry : IFileSystemEntry
    {
        public string Name { get; set; }
        public long Size { get; set; }
        public IFileSystemDir Directory { get; set; }
        public bool IsHidden { get; set; }
    }
}
