using System;
using System.IO;

namespace LevelDb;

/// <summary>
/// A LevelDB fault. A fault whose storage failed (a full, read-only or refusing disk, or a missing
/// directory) reports as <see cref="IsStorageUnavailable"/>; everything else stands as corruption.
/// </summary>
public class Exception : System.Exception
{
    /// <summary>
    /// 64 MiB. A directory with less free space than this is answered OutOfSpace without a probe
    /// write; for example, 50 MiB free is OutOfSpace and 100 MiB goes on to the probe.
    /// </summary>
    const long LowFreeSpaceBytes = 64L * 1024 * 1024;
    const string IOErrorPrefix = "IO error: ";

    public Exception(string s) : base(s)
    {
    }

    public Exception(string s, string databasePath) : base(s) => DatabasePath = databasePath;

    /// <summary>The database directory the fault was raised against, when known.</summary>
    public string DatabasePath { get; }

    /// <summary>
    /// True when the fault is the store's storage failing -- the disk refused a write, or the
    /// directory is gone -- which is distinct from corruption.
    /// </summary>
    public bool IsStorageUnavailable => Verdict != StorageVerdict.Available;

    /// <summary>True when the store was not simply refused but unable to make room for another write.</summary>
    public bool IsOutOfSpace => Verdict == StorageVerdict.OutOfSpace;

    /// <summary>The storage verdict, classified once on first use.</summary>
    StorageVerdict? _verdict;
    /// <summary>
    /// Classified on first read and cached. The platform's disk-check flag is read at that moment,
    /// so later reads of the property never touch the disk again.
    /// </summary>
    StorageVerdict Verdict => _verdict ??= ClassifyStorage(Message, DatabasePath, LevelDbAccess.StorageCheck.ChecksDiskOnIOError);

    /// <summary>
    /// Reads the verdict from the message first. An IO error that names no known cause is checked
    /// against the database directory when <paramref name="checkDisk"/> is set; anything else
    /// stands as available.
    /// </summary>
    public static StorageVerdict ClassifyStorage(string message, string databasePath, bool checkDisk,
        Func<string, long?> freeSpace = null)
    {
        // Out of space is tested first because every out-of-space cause is also a
        // storage-unavailable cause; in the other order OutOfSpace could never be returned.
        if (IsOutOfSpaceMessage(message))
            return StorageVerdict.OutOfSpace;
        if (IsStorageUnavailableMessage(message))
            return StorageVerdict.Unavailable;
        // Only an IO error that names no known cause reaches the disk. Any other message,
        // including a corruption message, stands as available without a check.
        if (!checkDisk || message is null || !message.StartsWith(IOErrorPrefix, StringComparison.Ordinal))
            return StorageVerdict.Available;
        return CheckDirectory(databasePath, freeSpace);
    }

    /// <summary>
    /// A missing directory whose parent is missing too is unavailable; too little free space is out
    /// of space; otherwise a probe write decides. Anything unexpected stands as available.
    /// </summary>
    public static StorageVerdict CheckDirectory(string dir, Func<string, long?> freeSpace = null)
    {
        freeSpace ??= AvailableFreeSpace;
        // Any failure of the check itself answers Available, so the fault falls back to being
        // treated as corruption.
        try
        {
            // With no path, as for a fault built without a database path, nothing can be checked.
            if (string.IsNullOrEmpty(dir))
                return StorageVerdict.Available;
            if (!Directory.Exists(dir))
            {
                // The trailing separator is trimmed first, so "a/b/" yields "a" rather than "a/b".
                // A missing directory under a parent that still exists reads as a removed store,
                // not lost storage. A path with no parent also stands as available.
                var parent = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(dir));
                return !string.IsNullOrEmpty(parent) && !Directory.Exists(parent)
                    ? StorageVerdict.Unavailable
                    : StorageVerdict.Available;
            }

            // Too little free space on the volume is a verdict of its own.
            var available = freeSpace(dir);
            // Null means the free space is unknown, and the probe decides instead.
            if (available is { } room && room < LowFreeSpaceBytes)
                return StorageVerdict.OutOfSpace;

            // A fresh random name with CreateNew, so the probe never opens or overwrites an
            // existing file.
            var probe = Path.Combine(dir, $"write-probe-{Guid.NewGuid():N}.tmp");
            try
            {
                // DeleteOnClose, so no outcome of the write leaves a probe file behind.
                using var stream = new FileStream(probe, FileMode.CreateNew, FileAccess.Write,
                    FileShare.None, 4096, FileOptions.DeleteOnClose);
                // Not one byte: room for data is room for the database, an inode is not.
                stream.Write(new byte[64 * 1024]);
                // The page cache would accept the write against an unmounted device.
                stream.Flush(true);
            }
            catch (UnauthorizedAccessException) { return StorageVerdict.Unavailable; }
            catch (IOException e) { return IsDiskFullHResult(e.HResult) ? StorageVerdict.OutOfSpace : StorageVerdict.Unavailable; }
            // The write and the flush to disk both succeeded.
            return StorageVerdict.Available;
        }
        catch (System.Exception) { return StorageVerdict.Available; }
    }

    /// <summary>
    /// ERROR_HANDLE_DISK_FULL and ERROR_DISK_FULL folded into an HRESULT (0x80070000 | code), or a
    /// raw ENOSPC (28).
    /// </summary>
    public static bool IsDiskFullHResult(int hresult) => hresult is
        unchecked((int)0x80070027) or //  ERROR_HANDLE_DISK_FULL
        unchecked((int)0x80070070) or //  ERROR_DISK_FULL
        28;

    /// <summary>
    /// Null when the platform cannot tell, which skips the free-space test.
    /// </summary>
    public static long? AvailableFreeSpace(string dir) => LevelDbAccess.StorageCheck.AvailableFreeSpace(dir);

    /// <summary>
    /// True for an IO error whose cause reads as the store's storage failing rather than the store
    /// being corrupt.
    /// </summary>
    public static bool IsStorageUnavailableMessage(string message)
    {
        if (message is null || !message.StartsWith(IOErrorPrefix, StringComparison.Ordinal))
            return false;
        // Trailing whitespace or a newline on the engine's message would otherwise defeat the
        // suffix match.
        var trimmed = message.TrimEnd();
        // A cause matches only as an exact, case-sensitive suffix of the message.
        foreach (var cause in StorageUnavailableCauses)
            if (trimmed.EndsWith(cause, StringComparison.Ordinal))
                return true;
        return false;
    }

    /// <summary>
    /// The out-of-space subset of <see cref="IsStorageUnavailableMessage"/>: a full disk or an
    /// exceeded quota.
    /// </summary>
    public static bool IsOutOfSpaceMessage(string message)
    {
        // This also requires the "IO error: " prefix, so an out-of-space message is always a
        // storage-unavailable message as well.
        if (!IsStorageUnavailableMessage(message))
            return false;
        var trimmed = message.TrimEnd();
        foreach (var cause in OutOfSpaceCauses)
            if (trimmed.EndsWith(cause, StringComparison.Ordinal))
                return true;
        return false;
    }

    /// <summary>
    /// Suffixes exactly as they end the engine's message; the Windows entries keep their final full
    /// stop.
    /// </summary>
    static readonly string[] StorageUnavailableCauses =
    [
        "No space left on device",
        "Read-only file system",
        "Disk quota exceeded",
        "Quota exceeded",
        "Disc quota exceeded",
        "Permission denied",
        // EPERM.
        "Operation not permitted",
        // EMFILE / ENFILE.
        "Too many open files",
        "Too many open files in system",
        "No file descriptors available",
        // The Windows messages for a full disk.
        "There is not enough space on the disk.",
        "The disk is full.",
        // ERROR_WRITE_PROTECT.
        "The media is write protected.",
        // ERROR_ACCESS_DENIED.
        "Access is denied.",
    ];

    /// <summary>
    /// Every entry must also appear in StorageUnavailableCauses; otherwise IsOutOfSpaceMessage can
    /// never match it.
    /// </summary>
    static readonly string[] OutOfSpaceCauses =
    [
        "No space left on device",
        "Disk quota exceeded",
        "Disc quota exceeded",
        // The Windows messages for a full disk.
        "There is not enough space on the disk.",
        "The disk is full.",
    ];

    /// <summary>
    /// What a fault says about the store's storage.
    /// </summary>
    public enum StorageVerdict
    {
        /// <summary>The storage is sound, or nothing on disk says otherwise.</summary>
        Available,

        /// <summary>The storage cannot be reached or written.</summary>
        Unavailable,

        /// <summary>The store cannot be written because the disk is full, not because the store is gone.</summary>
        OutOfSpace,
    }
}
