/*
 * Takes a per-directory lock by holding broker.lock open for writing while sharing it for reading
 * only, and writing this process's id into it. A static set of full paths stops one process from
 * taking the same lock twice. Acquire adds a path after locking and Dispose removes it, both under
 * the set's own lock. Failures become StoreLockException, flagged as storage unavailable when
 * LevelDb.Exception.IsStorageUnavailableMessage accepts their text. StoreLease holds a lock until
 * Take hands it on or Dispose releases it.
 */
using System.ComponentModel;
using System.Globalization;
using Zalsabex.Kv;

namespace Zalsabex.Broker;

public sealed class StoreLockException : StorageOpenRefusedException
{
    public bool IsStorageUnavailable { get; }

    public StoreLockException(string message, bool isStorageUnavailable, Exception inner = null)
        : base(message, inner)
    {
        IsStorageUnavailable = isStorageUnavailable;
    }
}

public sealed class StoreLock : IDisposable
{
    public const string FileName = "broker.lock";

    private const int EACCES = 13;
    private const int ERROR_SHARING_VIOLATION = 32;
    private const int ERROR_LOCK_VIOLATION = 33;

    /// <summary>
    /// Compares paths case-insensitively on Windows, so two spellings of one path count as the same
    /// lock there.
    /// </summary>
    private static readonly HashSet<string> s_held = new(
        OperatingSystem.IsWindows() ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);

    private readonly string _fullpath;
    private FileStream _stream;
    private bool _disposed;

    private StoreLock(string fullpath) => _fullpath = fullpath;

    public static StoreLock Acquire(string dbdir)
    {
        string fullpath;
        try
        {
            fullpath = Path.GetFullPath(Path.Combine(dbdir, FileName));
        }
        catch (Exception e)
        {
            throw Failure(Path.Combine(dbdir, FileName), e);
        }
        lock (s_held)
        {
            // A second Acquire in this process for the same path is refused here, before the file
            // is touched.
            if (s_held.Contains(fullpath))
            {
                throw Refused(fullpath, "lock held by this process");
            }
            try
            {
                Directory.CreateDirectory(dbdir);
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                throw Failure(fullpath, e);
            }
            var held = new StoreLock(fullpath);
            held.Lock();
            // The path is added only after Lock succeeds, so a failed Acquire leaves no entry
            // behind.
            s_held.Add(fullpath);
            return held;
        }
    }

    /// <summary>
    /// Returns false once disposed, and uses the same case rule as s_held.
    /// </summary>
    internal bool Covers(string dbdir) => !_disposed && s_held.Comparer.Equals(_fullpath, Path.GetFullPath(Path.Combine(dbdir, FileName)));

    private static StoreLockException Refused(string path, string text) => new("IO error: " + path + ": " + text, false);

    private static StoreLockException Failure(string path, int code, Exception inner = null)
    {
        var text = "IO error: " + path + ": " + new Win32Exception(code).Message;
        return new(text, LevelDb.Exception.IsStorageUnavailableMessage(text), inner);
    }

    private static StoreLockException Failure(string path, Exception e)
    {
        // Picks a numeric error code: the low 16 bits of HResult on Windows; elsewhere EACCES for
        // access denial, the HResult itself when it lies in 1..65535, or 0 to fall back to the
        // exception's message.
        var code = OperatingSystem.IsWindows()
            ? (e.HResult & 0xFFFF)
            : e is UnauthorizedAccessException ? EACCES : e.HResult is > 0 and < 0x10000 ? e.HResult : 0;
        if (code != 0)
        {
            return Failure(path, code, e);
        }
        var text = "IO error: " + path + ": " + e.Message;
        return new(text, LevelDb.Exception.IsStorageUnavailableMessage(text), e);
    }

    private void Lock()
    {
        try
        {
            // Read sharing lets HolderFailure read the id while refusing any other writer. A
            // buffer size of 0 makes writes go straight to the file.
            _stream = new FileStream(
                _fullpath,
                FileMode.OpenOrCreate,
                FileAccess.ReadWrite,
                FileShare.Read,
                bufferSize: 0);
        }
        catch (IOException e) when ((e.HResult & 0xFFFF) is ERROR_SHARING_VIOLATION or ERROR_LOCK_VIOLATION)
        {
            throw Refused(_fullpath, "lock held by another process");
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            throw Failure(_fullpath, e);
        }
        try
        {
            // Truncates first, so a shorter id leaves no trailing digits: an old 12345 replaced by
            // 87 reads 87, not 87345.
            _stream.SetLength(0);
            var bytes = System.Text.Encoding.ASCII.GetBytes(Environment.ProcessId.ToString(CultureInfo.InvariantCulture));
            _stream.Write(bytes, 0, bytes.Length);
            _stream.Flush(flushToDisk: true);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // Closes the stream before throwing, so a failed write does not leave the file held.
            Release();
            throw Failure(_fullpath, e);
        }
    }

    private void Release()
    {
        _stream?.Dispose();
        _stream = null;
    }

    public void Dispose()
    {
        // Runs only once; a second call returns without touching s_held.
        lock (s_held)
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            Release();
            s_held.Remove(_fullpath);
        }
    }
}

/// <summary>
/// Take hands ownership to the caller and leaves Dispose with nothing to do; a second Take throws.
/// </summary>
public sealed class StoreLease : IDisposable
{
    private StoreLock _lock;

    public StoreLease(StoreLock held) => _lock = held ?? throw new ArgumentNullException(nameof(held));

    public StoreLock Take()
    {
        var held = _lock ?? throw new InvalidOperationException("the lease was already taken");
        _lock = null;
        return held;
    }

    public void Dispose()
    {
        _lock?.Dispose();
        _lock = null;
    }
}
