/*
 * Measures the bytes held by local directory storage locations, and how many of those bytes fall
 * under their ignore patterns. Locations are captured as plain paths and pattern copies, and
 * network ones are dropped by mount or drive type. The first Read walks each remaining tree with
 * an explicit stack and caches the totals under a lock. File-system access goes through injectable
 * delegates that default to the real scanner, FileInfo and attribute lookups.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Zalsabex.Storage;

namespace Zalsabex.Broker.Music;

// A primitive-only snapshot of one storage location: full path + a detached
// pattern snapshot.
internal readonly struct Phase0StorageBackupSizeLocation
{
    public string BaseDir { get; }

    public string[] IgnorePatterns { get; }

    public Phase0StorageBackupSizeLocation(
        string base_dir,
        IEnumerable<string> ignore_patterns)
    {
        BaseDir = base_dir;
        // Null patterns are treated as none before normalizing, so a backend without ignore
        // patterns still yields a usable location.
        IgnorePatterns = StorageUtils.NormalizeIgnorePatterns(ignore_patterns ?? Array.Empty<string>());
    }
}

// Local storage locations only; network locations are skipped.
internal sealed class StorageBackupSizeCensus : IPhase0StorageBackupSizeSource
{
    /// <summary>
    /// Deepest directory level, counted from the base at 0, whose entries are still listed;
    /// subdirectories found at this level are not pushed, so their contents are left out of both
    /// totals.
    /// </summary>
    internal const int MaxDepth = 64;

    private readonly List<Phase0StorageBackupSizeLocation> _locations;
    private readonly Func<string, IList<Eldelin.IO.DirectoryEntry>> _scan;
    private readonly Func<string, FileInfo> _fileInfo;
    private readonly Func<string, FileAttributes> _directoryAttributes;
    private readonly Func<string, FileAttributes> _fileAttributes;
    private readonly Func<string, long> _fileLength;
    /// <summary>
    /// Called with the base directory, its patterns and an entry path; true marks that entry as
    /// ignored.
    /// </summary>
    private readonly Func<string, IEnumerable<string>, string, bool> _shouldIgnorePath;
    /// <summary>
    /// Guards _result and _hasRead so concurrent first calls to Read run the walk once.
    /// </summary>
    private readonly object _readLock = new object();
    private Phase0StorageBackupSize _result = Phase0StorageBackupSize.NotMeasured();
    private bool _hasRead;

    // Captures full paths + a detached pattern snapshot; a live DirectoryStorage
    // object is never kept.
    public StorageBackupSizeCensus(State state)
        : this(_CaptureLocations(state.Storage.StorageBackends))
    {
    }

    /// <summary>
    /// Most null delegates fall back to real file-system calls here; file_attributes and
    /// file_length stay null, and the walk then reads attributes and length from the FileInfo
    /// instead. Locations judged network by is_network_location are dropped now, so the list is
    /// fixed before any Read.
    /// </summary>
    internal StorageBackupSizeCensus(
        IEnumerable<Phase0StorageBackupSizeLocation> locations,
        Func<string, IList<Eldelin.IO.DirectoryEntry>> scan = null,
        Func<string, FileInfo> file_info = null,
        Func<string, FileAttributes> directory_attributes = null,
        Func<string, FileAttributes> file_attributes = null,
        Func<string, long> file_length = null,
        Func<string, IEnumerable<string>, string, bool> should_ignore_path = null,
        Func<string, bool> is_network_location = null)
    {
        _locations = new List<Phase0StorageBackupSizeLocation>();
        if (is_network_location == null)
        {
            is_network_location = IsNetworkLocation;
        }
        foreach (var loc in (locations ?? Array.Empty<Phase0StorageBackupSizeLocation>()))
        {
            if (!is_network_location(loc.BaseDir))
            {
                _locations.Add(loc);
            }
        }
        _scan = scan ?? Eldelin.IO.FastDirectoryScanner.Scan;
        _fileInfo = file_info ?? (path => new FileInfo(path));
        _directoryAttributes = directory_attributes ?? (path => Base.IO.LongPath.GetDirectoryInfo(path).Attributes);
        _fileAttributes = file_attributes;
        _fileLength = file_length;
        _shouldIgnorePath = should_ignore_path ?? StorageUtils.ShouldIgnorePath;
    }

    // Idempotent: later calls return the cached snapshot.
    public Phase0StorageBackupSize Read()
    {
        lock (_readLock)
        {
            // The cached result is returned even when it is NotMeasured, so an unreadable census
            // is not retried.
            if (_hasRead)
            {
                return _result;
            }

            var measured = _WalkAllLocations(_locations);
            // any_location is true once at least one directory of any location was listed; if
            // every base was unreadable the result is NotMeasured rather than a measured zero.
            _result = measured.any_location
                ? Phase0StorageBackupSize.Measured(measured.backup_size, measured.backup_print)
                : Phase0StorageBackupSize.NotMeasured();
            _hasRead = true;
            return _result;
        }
    }

    /// <summary>
    /// Only DirectoryStorage backends are captured; other backend kinds contribute nothing. As an
    /// iterator it runs lazily, when the constructor enumerates it.
    /// </summary>
    private static IEnumerable<Phase0StorageBackupSizeLocation> _CaptureLocations(
        IEnumerable<IStorageBackend> backends)
    {
        foreach (var backend in (backends ?? Array.Empty<IStorageBackend>()))
        {
            if (backend is DirectoryStorage directory_storage
                && !IsNetworkLocation(directory_storage.LocationOnDisk))
            {
                yield return new Phase0StorageBackupSizeLocation(
                    directory_storage.LocationOnDisk,
                    directory_storage.IgnorePatterns);
            }
        }
    }

    // Non-Windows: test the filesystem type of the longest matching mount point.
    // Windows: test the drive type of the path root.
    internal static bool IsNetworkLocation(string location_on_disk)
    {
        if (!OperatingSystem.IsWindows())
        {
            return IsNetworkLocation(
                location_on_disk,
                _GetMountedFileSystems);
        }

        return IsNetworkLocation(
            location_on_disk,
            path => Path.GetPathRoot(path),
            root => new DriveInfo(root).DriveType);
    }

    internal static bool IsNetworkLocation(
        string location_on_disk,
        Func<IEnumerable<(string MountPoint, string FileSystemType)>> mount_lookup)
    {
        // An empty path counts as local; a path starting with two backslashes or two slashes is a
        // UNC-style share and counts as network with no lookup.
        if (string.IsNullOrEmpty(location_on_disk))
        {
            return false;
        }
        if (location_on_disk.StartsWith(@"\\", StringComparison.Ordinal)
            || location_on_disk.StartsWith("//", StringComparison.Ordinal))
        {
            return true;
        }
        // Any failure in the mount lookup or path resolution answers false, so a location whose
        // type can't be determined is treated as local and measured.
        try
        {
            return _IsNetworkMount(location_on_disk, mount_lookup?.Invoke());
        }
        catch
        {
            return false;
        }
    }

    internal static bool IsNetworkLocation(
        string location_on_disk,
        Func<string, string> path_root,
        Func<string, DriveType> drive_type)
    {
        if (string.IsNullOrEmpty(location_on_disk))
        {
            return false;
        }
        if (location_on_disk.StartsWith(@"\\", StringComparison.Ordinal)
            || location_on_disk.StartsWith("//", StringComparison.Ordinal))
        {
            return true;
        }
        try
        {
            // Example: for Z:\Music the root is Z:\ and that drive's type decides; a relative path
            // has an empty root and counts as local.
            var root = path_root(location_on_disk);
            if (string.IsNullOrEmpty(root))
            {
                return false;
            }
            return drive_type(root) == DriveType.Network;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Drives whose name or format can't be read are left out instead of failing the whole lookup.
    /// </summary>
    private static IEnumerable<(string MountPoint, string FileSystemType)> _GetMountedFileSystems()
    {
        var result = new List<(string, string)>();
        foreach (var drive in DriveInfo.GetDrives())
        {
            try
            {
                result.Add((drive.Name, drive.DriveFormat));
            }
            catch
            {
            }
        }
        return result;
    }

    /// <summary>
    /// Finds the longest mount point that equals or contains the full path and judges by its
    /// filesystem type. Example: for /mnt/share/music with mounts / (ext4) and /mnt/share (nfs),
    /// both match, /mnt/share is longer (10 over 1), so the type is nfs and the answer is true. No
    /// match leaves best_type null, which counts as local.
    /// </summary>
    private static bool _IsNetworkMount(string location_on_disk, IEnumerable<(string MountPoint, string FileSystemType)> mounts)
    {
        if (string.IsNullOrEmpty(location_on_disk) || mounts == null)
        {
            return false;
        }

        var full_path = Path.GetFullPath(location_on_disk);
        string best_type = null;
        int best_length = -1;
        foreach (var mount in mounts)
        {
            if (string.IsNullOrEmpty(mount.MountPoint))
            {
                continue;
            }
            var mount_point = Path.GetFullPath(mount.MountPoint);
            var root = Path.GetPathRoot(mount_point);
            // Trailing separators are trimmed except on a bare root, so / stays / and /mnt/share/
            // becomes /mnt/share.
            if (mount_point.Length > root.Length)
            {
                mount_point = mount_point.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            }
            // Matching on mount point plus separator keeps /mnt/sharex from matching the mount
            // /mnt/share.
            var prefix = mount_point.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)
                ? mount_point
                : $"{mount_point}{Path.DirectorySeparatorChar}";
            if (!full_path.Equals(mount_point, StringComparison.Ordinal) && !full_path.StartsWith(prefix, StringComparison.Ordinal))
            {
                continue;
            }
            if (mount_point.Length > best_length)
            {
                best_length = mount_point.Length;
                best_type = mount.FileSystemType;
            }
        }

        return _IsNetworkFileSystem(best_type);
    }

    private static bool _IsNetworkFileSystem(string file_system_type)
    {
        var type = file_system_type?.ToLowerInvariant();
        return type == "afpfs"
            || type == "cifs"
            || type == "nfs"
            || type == "nfs4"
            || type == "smbfs"
            || type == "webdav";
    }

    /// <summary>
    /// Sums the per-location totals; any_location is true if any one location was listed.
    /// </summary>
    private (bool any_location, long backup_size, long backup_print) _WalkAllLocations(
        IEnumerable<Phase0StorageBackupSizeLocation> locations)
    {
        bool any_location = false;
        long backup_size = 0;
        long backup_print = 0;
        foreach (var location in locations)
        {
            var measured = _WalkOneLocation(location);
            any_location |= measured.any_location;
            backup_size += measured.backup_size;
            backup_print += measured.backup_print;
        }
        return (any_location, backup_size, backup_print);
    }

    private (bool any_location, long backup_size, long backup_print) _WalkOneLocation(Phase0StorageBackupSizeLocation location)
    {
        bool any_location = false;
        long backup_size = 0;
        long backup_print = 0;

        // An explicit stack replaces recursion, so deep trees don't grow the call stack; each item
        // carries its depth and whether an ancestor was already ignored.
        var stack = new Stack<(string path, int depth, bool ignored_context)>();
        stack.Push((location.BaseDir, 0, false));
        while (stack.Count > 0)
        {
            var item = stack.Pop();
            var dir = item.path;
            var depth = item.depth;
            var inherited_ignored_context = item.ignored_context;

            try
            {
                // A base or queued directory that is a reparse point, or whose attributes can't be
                // read, is skipped with a trace log and contributes nothing.
                var attributes = _directoryAttributes(dir);
                if ((attributes & FileAttributes.ReparsePoint) != 0)
                {
                    continue;
                }
            }
            catch (Exception e)
            {
                Base.Log.WriteTrace("[storagebackupsize] cannot inspect {0}: {1}", dir, e.Message);
                continue;
            }

            IList<Eldelin.IO.DirectoryEntry> listing;
            try
            {
                listing = _scan(dir);
            }
            catch (Exception e)
            {
                Base.Log.WriteTrace("[storagebackupsize] cannot iterate {0}: {1}", dir, e.Message);
                continue;
            }
            if (listing == null)
            {
                continue;
            }

            any_location = true;
            foreach (var entry in listing)
            {
                try
                {
                    // Directory paths are passed with a trailing separator, so the ignore check
                    // sees /base/cache/ rather than /base/cache.
                    var relative_check_path = entry.IsDirectory
                        ? $"{entry.FullPath}{Path.DirectorySeparatorChar}"
                        : entry.FullPath;
                    // Once a directory is ignored, everything below it inherits the flag and the
                    // pattern check is skipped by short-circuit.
                    var ignored = inherited_ignored_context
                        || _shouldIgnorePath(
                            location.BaseDir,
                            location.IgnorePatterns,
                            relative_check_path);

                    if (entry.IsDirectory)
                    {
                        if (depth >= MaxDepth)
                        {
                            continue;
                        }
                        // Subdirectory reparse points are skipped before being queued, so links to
                        // other trees are not followed.
                        if ((_directoryAttributes(entry.FullPath) & FileAttributes.ReparsePoint) != 0)
                        {
                            continue;
                        }
                        stack.Push((entry.FullPath, depth + 1, ignored));
                        continue;
                    }

                    FileInfo info = _fileInfo(entry.FullPath);
                    // Without an attribute delegate the FileInfo attributes decide; file reparse
                    // points contribute no bytes.
                    if (((_fileAttributes != null ? _fileAttributes(entry.FullPath) : info.Attributes) & FileAttributes.ReparsePoint) != 0)
                    {
                        continue;
                    }

                    var length = _fileLength != null ? _fileLength(entry.FullPath) : info.Length;
                    // backup_size counts every regular file reached; backup_print adds the same
                    // length only for files under an ignore pattern or an ignored directory.
                    backup_size += length;
                    if (ignored)
                    {
                        backup_print += length;
                    }
                }
                catch (Exception e)
                {
                    // A failure on one entry is traced and skipped; the rest of the listing is
                    // still processed and bytes already added stay counted.
                    Base.Log.WriteTrace("[storagebackupsize] cannot process {0}: {1}", entry.FullPath, e.Message);
                }
            }
        }

        return (any_location, backup_size, backup_print);
    }
}
