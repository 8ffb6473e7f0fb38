/*
 * Supplies one lazily created Google Drive file system per provider, reachable through both the
 * general and the OAuth service interface, plus simple directory and entry records.
 */
using System;

using System.IO;
using System.Net.Http;

using Base;
using Zalsabex.Platform;

namespace Zalsabex.FileSystem
{
    public class GoogleDriveFileSystemProvider : IFileSystemProvider
    {
        GoogleDriveFileSystem _fs;

        IFileSystemService IFileSystemProvider.Use(string user) {
            return _Use(user);
        }

        public IFileSystemOAuthService Use(string user) {
            return _Use(user);
        }

        /// <summary>
        /// Creates the file system on the first call and returns that same instance afterwards, so
        /// both Use overloads share it.
        /// </summary>
        private IFileSystemOAuthService _Use(string user)
        {
            if (_fs != null)
            {
                return _fs;
            }
            return _fs = new GoogleDriveFileSystem();
        }

        /// <summary>
        /// Credentials reach the file system only after a Use call has created it; before that,
        /// this call has no effect.
        /// </summary>
        public void Init(string creds)
        {
            if (_fs != null)
            {
                _fs.Init(creds);
            }
        }
    }

    class GoogleDriveFileSystemDir : IFileSystemDir
    {
        public string Path { get; set; }
        public string Id { get; set; }

        public IFileSystemService Service { get; set; }

        public override string ToString()
        {
            // A null Id prints a marker, e.g. "GoogleDriveDir:<<NULL>>,/docs".
            return String.Format("GoogleDriveDir:{0},{1}", Id ?? "<<NULL>>", Path ?? "<<NULL>>");
        }
    }

    class GoogleDriveFileSystemDirEntry : IFileSystemEntry
    {
        public string Name { get; set; }
        public long Size { get; set; }
        public IFileSystemDir Directory { get; set; }
        /// <summary>
        /// Entries are never reported as hidden.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                return false;
            }
        }
    }
}
