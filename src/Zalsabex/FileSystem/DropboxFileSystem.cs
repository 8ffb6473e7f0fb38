// Stand-in for the Dropbox online service (a host this machine can't reach): it names
// directories like the service does, but refuses every sign-in and every call that would go to
// the service, so the broker's Dropbox module runs and reports no account.
using Base;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Zalsabex.FileSystem;

public class DropboxFileSystem : IFileSystemOAuthService
{
    string _creds;

    public DropboxFileSystem(IDropboxTokenRefreshHelper refreshhelper)
    {
    }

    public string Credentials { get { return _creds; } }

    public event Action NotLoggedIn;

    public bool Init(string creds)
    {
        _creds = creds;
        return true;
    }

    /// <summary>
    /// No sign-in page is served by the stand-in.
    /// </summary>
    public string RequestOAuthUrl() { return null; }

    public Task<Result> FinishOAuth(string code, CancellationToken canceltoken) { return _Refuse(); }

    public Task<Result> CheckAuth(CancellationToken canceltoken) { return _Refuse(); }

    public Task<Result<JDictionary>> CheckAuthExtendedInfo(CancellationToken canceltoken) { return _Refuse<JDictionary>(); }

    public Task<Result<JDictionary>> RefreshToken(CancellationToken canceltoken) { return _Refuse<JDictionary>(); }

    public IFileSystemDir GetDir(string fullpath)
    {
        return new DropboxFileSystemDir { Path = fullpath, Service = this };
    }

    public IFileSystemDir GetDir(IFileSystemDir parent, string dirname)
    {
        return GetDir(((DropboxFileSystemDir)parent).Path.TrimEnd('/') + "/" + dirname);
    }

    public Task<Result<IFileSystemDir>> MkDir(string fullpath, CancellationToken canceltoken) { return _Refuse<IFileSystemDir>(); }

    public Task<Result<IFileSystemDir>> MkDir(IFileSystemDir dir, CancellationToken canceltoken) { return _Refuse<IFileSystemDir>(); }

    public Task<Result<IFileSystemDir>> MkDir(IFileSystemDir parent, string dir_name_or_partial_path, CancellationToken canceltoken) { return _Refuse<IFileSystemDir>(); }

    public Task<Result<List<IFileSystemEntry>>> LsDir(IFileSystemDir dir, CancellationToken canceltoken) { return _Refuse<List<IFileSystemEntry>>(); }

    public Task<Result<FileSystemSpace>> GetSpace(IFileSystemDir dir, CancellationToken canceltoken) { return _Refuse<FileSystemSpace>(); }

    public Task<Result> RmFile(IFileSystemDir parent, string file_name_or_partial_path, CancellationToken canceltoken) { return _Refuse(); }

    public Task<Result> RmDir(IFileSystemDir parent, string dir_name_or_partial_path, CancellationToken canceltoken) { return _Refuse(); }

    public Task<Result<FileSystemEntryType>> Exists(IFileSystemDir parent, string name_or_partial_path, CancellationToken canceltoken) { return _Refuse<FileSystemEntryType>(); }

    public Task<Result> GetFile(IFileSystemDir parent, string name_or_partial_path, Stream copyto, CancellationToken canceltoken) { return _Refuse(); }

    public Task<Result> PutFile(Stream src, IFileSystemDir destdir, string dest_file_name_or_partial_path, bool overwrite, CancellationToken canceltoken) { return _Refuse(); }

    public Task<Result> Move(IFileSystemDir parent, string name_or_partial_path, IFileSystemDir newparent, string new_name_or_partial_path, CancellationToken canceltoken) { return _Refuse(); }

    public void Dispose() { }

    static Task<Result> _Refuse()
    {
        return Task.FromResult(new Result(Status.Unauthorized, "the Dropbox service is not available here"));
    }

    static Task<Result<T>> _Refuse<T>()
    {
        return Task.FromResult(new Result<T>(Status.Unauthorized, "the Dropbox service is not available here"));
    }
}
