/*
 * Process-wide provider for a single DropboxFileSystem built around a token refresh helper.
 * InitInstance must run first, because Instance throws until it has. Both Use methods return the
 * same file system for any user. Init forwards credentials to it.
 */
using System;

namespace Zalsabex.FileSystem;

public class DropboxFileSystemProvider : IFileSystemProvider
{

    DropboxFileSystem _fs;
    static DropboxFileSystemProvider _instance;
    public static DropboxFileSystemProvider Instance
    {
        get
        {
            if (_instance == null)
                throw new InvalidOperationException("DropboxFileSystemProvider.InitInstance must be called before this can be accessed");
            return _instance;
        }
    }

    DropboxFileSystemProvider(IDropboxTokenRefreshHelper refreshhelper)
    {
        _fs = new DropboxFileSystem(refreshhelper);
    }

    public static DropboxFileSystemProvider InitInstance(IDropboxTokenRefreshHelper refreshhelper)
    {
        // Each call replaces the previous instance, so references taken earlier keep the old
        // provider and its file system.
        _instance = new DropboxFileSystemProvider(refreshhelper);
        return _instance;
    }

    /// <summary>
    /// The explicit interface implementation lets the public Use return the narrower
    /// IFileSystemOAuthService while the interface still gets IFileSystemService.
    /// </summary>
    IFileSystemService IFileSystemProvider.Use(string user)
    {
        return _Use(user);
    }

    public IFileSystemOAuthService Use(string user)
    {
        return _Use(user);
    }

    DropboxFileSystem _Use(string user)
    {
        if (_fs != null)
            return _fs;
        return _fs = new DropboxFileSystem(null);
    }

    public void Init(string creds)
    {
        if (_fs != null)
        {
            _fs.Init(creds);
        }
    }
}
