/*
 * Implements the file system service over local paths. Directory handles only wrap a path, and
 * every operation combines a parent path with a name and then runs System.IO code inside Run or
 * RunAsync. Those helpers catch every exception and map it through StatusOf to a Result status
 * that carries the exception message, so callers get failures as results instead of throws.
 * Synchronous work moves to the thread pool with Task.Run, and file copies use the async stream
 * APIs directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Base;

namespace Zalsabex.FileSystem;

/// <summary>
/// A directory of an attached (local or mounted) file system, by its full path.
/// </summary>
public class AttachedFileSystemDir : IFileSystemDir
{
    public string Path { get; set; }
    public IFileSystemService Service { get; set; }

    public override string ToString()
    {
        return string.Format("AttachedDir:{0}", Path ?? "<<NULL>>");
    }
}

class AttachedFileSystemEntry : IFileSystemEntry
{
    public string Name { get; set; }
    /// <summary>
    /// Zero for directories; only files get their length.
    /// </summary>
    public long Size { get; set; }
    /// <summary>
    /// Set for a directory, null for a file.
    /// </summary>
    public IFileSystemDir Directory { get; set; }
    public bool IsHidden { get; set; }
}

/// <summary>
/// The file system service over the machine's own (attached) file systems: every call works
/// directly on the paths with System.IO. A missing file or directory gives NotFound, a refused
/// one Unauthorized, and any other failure UnexpectedError with its text.
/// </summary>
public class AttachedFileSystem : IFileSystemService
{
    /// <summary>
    /// Makes a handle without touching the disk, so the path need not exist.
    /// </summary>
    public IFileSystemDir GetDir(string fullpath)
    {
        return new AttachedFileSystemDir { Path = fullpath, Service = this };
    }

    public IFileSystemDir GetDir(IFileSystemDir parent, string dirname)
    {
        return GetDir(System.IO.Path.Combine(PathOf(parent), dirname));
    }

    public Task<Result<IFileSystemDir>> MkDir(string fullpath, CancellationToken canceltoken)
    {
        return Run<IFileSystemDir>(() =>
        {
            // CreateDirectory also creates any missing parents and succeeds when the directory
            // already exists.
            Directory.CreateDirectory(fullpath);
            return GetDir(fullpath);
        });
    }

    public Task<Result<IFileSystemDir>> MkDir(IFileSystemDir dir, CancellationToken canceltoken)
    {
        return MkDir(PathOf(dir), canceltoken);
    }

    public Task<Result<IFileSystemDir>> MkDir(IFileSystemDir parent, string dir_name_or_partial_path, CancellationToken canceltoken)
    {
        return MkDir(System.IO.Path.Combine(PathOf(parent), dir_name_or_partial_path), canceltoken);
    }

    public Task<Result<List<IFileSystemEntry>>> LsDir(IFileSystemDir dir, CancellationToken canceltoken)
    {
        return Run(() =>
        {
            var entries = new List<IFileSystemEntry>();
            foreach (var info in new DirectoryInfo(PathOf(dir)).EnumerateFileSystemInfos())
            {
                // Checked once per entry, so a cancel stops the listing between entries and comes
                // back as Canceled.
                canceltoken.ThrowIfCancellationRequested();
                // An entry counts as hidden if it has the Hidden attribute or if its name starts
                // with a dot.
                entries.Add(new AttachedFileSystemEntry
                {
                    Name = info.Name,
                    Size = info is FileInfo file ? file.Length : 0,
                    Directory = info is DirectoryInfo ? GetDir(info.FullName) : null,
                    IsHidden = (info.Attributes & FileAttributes.Hidden) != 0 || info.Name.StartsWith('.'),
                });
            }
            return entries;
        });
    }

    public Task<Result<FileSystemSpace>> GetSpace(IFileSystemDir dir, CancellationToken canceltoken)
    {
        return Run(() =>
        {
            var drive = new DriveInfo(System.IO.Path.GetFullPath(PathOf(dir)));
            return new FileSystemSpace { TotalBytes = (ulong)drive.TotalSize, AvailableBytes = (ulong)drive.AvailableFreeSpace };
        });
    }

    public Task<Result> RmFile(IFileSystemDir parent, string file_name_or_partial_path, CancellationToken canceltoken)
    {
        var path = System.IO.Path.Combine(PathOf(parent), file_name_or_partial_path);
        return Run(() =>
        {
            // File.Delete does not fail on a missing file, so this check is what turns a missing
            // file into NotFound.
            if (!File.Exists(path))
                throw new FileNotFoundException(path);
            File.Delete(path);
        });
    }

    public Task<Result> RmDir(IFileSystemDir parent, string dir_name_or_partial_path, CancellationToken canceltoken)
    {
        // Deletes the directory with all of its contents; a missing directory gives NotFound.
        return Run(() => Directory.Delete(System.IO.Path.Combine(PathOf(parent), dir_name_or_partial_path), recursive: true));
    }

    public Task<Result<FileSystemEntryType>> Exists(IFileSystemDir parent, string name_or_partial_path, CancellationToken canceltoken)
    {
        var path = System.IO.Path.Combine(PathOf(parent), name_or_partial_path);
        return Run(() =>
        {
            if (Directory.Exists(path))
                return FileSystemEntryType.Directory;
            if (File.Exists(path))
                return FileSystemEntryType.File;
            // A path that is neither a directory nor a file comes back as a NotFound failure, not
            // as a value.
            throw new FileNotFoundException(path);
        });
    }

    public async Task<Result> GetFile(IFileSystemDir parent, string name_or_partial_path, Stream copyto, CancellationToken canceltoken)
    {
        var path = System.IO.Path.Combine(PathOf(parent), name_or_partial_path);
        // Not wrapped in Task.Run: the file is opened on the caller's thread, and the copy is
        // awaited.
        return await RunAsync(async () =>
        {
            using var src = File.OpenRead(path);
            await src.CopyToAsync(copyto, canceltoken);
        });
    }

    public async Task<Result> PutFile(Stream src, IFileSystemDir destdir, string dest_file_name_or_partial_path, bool overwrite, CancellationToken canceltoken)
    {
        var path = System.IO.Path.Combine(PathOf(destdir), dest_file_name_or_partial_path);
        return await RunAsync(async () =>
        {
            // Without overwrite, an existing file gives Duplicate. Missing parent folders are
            // created, and FileMode.Create truncates any file it replaces.
            if (!overwrite && File.Exists(path))
                throw new DuplicateException(path);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            using var dest = new FileStream(path, FileMode.Create, FileAccess.Write);
            await src.CopyToAsync(dest, canceltoken);
        });
    }

    public Task<Result> Move(IFileSystemDir parent, string name_or_partial_path, IFileSystemDir newparent, string new_name_or_partial_path, CancellationToken canceltoken)
    {
        var from = System.IO.Path.Combine(PathOf(parent), name_or_partial_path);
        var to = System.IO.Path.Combine(PathOf(newparent), new_name_or_partial_path);
        return Run(() =>
        {
            // Directories are checked first and anything else is moved as a file, so a missing
            // source fails in File.Move and gives NotFound.
            if (Directory.Exists(from))
                Directory.Move(from, to);
            else
                File.Move(from, to);
        });
    }

    public void Dispose()
    {
        Dispose(true);
    }

    protected virtual void Dispose(bool disposing)
    {
    }

    /// <summary>
    /// Every handle passed in must be an AttachedFileSystemDir; any other kind throws
    /// InvalidCastException. Where that cast happens outside Run, the exception reaches the caller
    /// directly instead of becoming a Result.
    /// </summary>
    static string PathOf(IFileSystemDir dir)
    {
        return ((AttachedFileSystemDir)dir).Path;
    }

    sealed class DuplicateException : IOException
    {
        public DuplicateException(string path) : base("Already exists: " + path) { }
    }

    /// <summary>
    /// TaskCanceledException derives from OperationCanceledException, so a cancelled copy also maps
    /// to Canceled. DuplicateException is private, so only PutFile produces Duplicate.
    /// </summary>
    static Status StatusOf(Exception e)
    {
        return e switch
        {
            FileNotFoundException or DirectoryNotFoundException => Status.NotFound,
            UnauthorizedAccessException => Status.Unauthorized,
            DuplicateException => Status.Duplicate,
            OperationCanceledException => Status.Canceled,
            _ => Status.UnexpectedError,
        };
    }

    /// <summary>
    /// A normal return becomes a successful Result holding the value; a thrown exception becomes a
    /// failed Result with the mapped status and the exception's message.
    /// </summary>
    static Task<Result<T>> Run<T>(Func<T> work)
    {
        return Task.Run(() =>
        {
            try { return new Result<T>(work()); }
            catch (Exception e) { return new Result<T>(StatusOf(e), e.Message); }
        });
    }

    static Task<Result> Run(Action work)
    {
        return Task.Run(() =>
        {
            try { work(); return new Result(Status.Success); }
            catch (Exception e) { return new Result(StatusOf(e), e.Message); }
        });
    }

    /// <summary>
    /// Uses the same mapping as Run, but awaits the work on the current context instead of starting
    /// it on the thread pool.
    /// </summary>
    static async Task<Result> RunAsync(Func<Task> work)
    {
        try { await work(); return new Result(Status.Success); }
        catch (Exception e) { return new Result(StatusOf(e), e.Message); }
    }
}
