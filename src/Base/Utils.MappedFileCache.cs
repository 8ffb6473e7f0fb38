/*
 * Keeps one read-only memory map per full path in a static dictionary guarded by a single lock,
 * and counts the leases handed out on it. On the first acquire of a path, AcquireMappedFile
 * creates the map, a whole-file view and a raw pointer into it; every acquire then increments the
 * lease count and returns a MappedFile. Disposing a MappedFile decrements the count once, and at
 * zero removes the entry, releases the pointer and disposes the view and the map. A pointer from
 * Bytes stays valid only while at least one lease on that path is undisposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace Base;

public static partial class Utils
{
    /// <summary>
    /// Read-only memory maps of files, shared by path: each AcquireMappedFile hands out a lease,
    /// and the map is closed when the last lease of that path is disposed.
    /// </summary>
    public static class MappedFileCache
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<string, Entry> _entries = new Dictionary<string, Entry>();

        /// <summary>
        /// Shared state for one path. Leases counts the undisposed MappedFile objects, and for an
        /// empty file File, View and Bytes stay null.
        /// </summary>
        internal sealed unsafe class Entry
        {
            public MemoryMappedFile File;
            public MemoryMappedViewAccessor View;
            public byte* Bytes;
            public long Size;
            public int Leases;
        }

        public sealed unsafe class MappedFile : IDisposable
        {
            private readonly string _path;
            /// <summary>
            /// Set to null on Dispose, so a second Dispose returns early without decrementing
            /// again. After Dispose, Bytes and Size throw because _entry is null.
            /// </summary>
            private Entry _entry;

            internal MappedFile(string path, Entry entry)
            {
                _path = path;
                _entry = entry;
            }

            public byte* Bytes => _entry.Bytes;
            public IntPtr BytesPtr => (IntPtr)_entry.Bytes;
            public long Size => _entry.Size;

            public void Dispose()
            {
                lock (_lock)
                {
                    if (_entry == null)
                        return;
                    if (--_entry.Leases == 0)
                    {
                        _entries.Remove(_path);
                        // View is null only for an empty file, which has no pointer or map to
                        // release.
                        if (_entry.View != null)
                        {
                            // ReleasePointer balances the AcquirePointer call in AcquireMappedFile
                            // and comes before the view is disposed.
                            _entry.View.SafeMemoryMappedViewHandle.ReleasePointer();
                            _entry.View.Dispose();
                            _entry.File.Dispose();
                        }
                    }
                    _entry = null;
                }
            }
        }

        /// <summary>
        /// mapName names the map for other processes (null: unnamed).
        /// </summary>
        public static unsafe MappedFile AcquireMappedFile(string path, string mapName = null)
        {
            // Normalising to a full path makes relative and absolute spellings of the same file
            // share one entry.
            path = Path.GetFullPath(path);
            lock (_lock)
            {
                if (!_entries.TryGetValue(path, out var entry))
                {
                    // The size is read once, when the entry is created. Later acquires of the same
                    // path reuse this entry and its size.
                    entry = new Entry { Size = new FileInfo(path).Length };
                    // An empty file cannot be mapped; it is leased with no bytes.
                    if (entry.Size > 0)
                    {
                        // The map and view are read-only, starting at offset 0 and covering the
                        // whole file. mapName is passed through to the map.
                        entry.File = MemoryMappedFile.CreateFromFile(path, FileMode.Open, mapName, 0, MemoryMappedFileAccess.Read);
                        entry.View = entry.File.CreateViewAccessor(0, entry.Size, MemoryMappedFileAccess.Read);
                        byte* p = null;
                        entry.View.SafeMemoryMappedViewHandle.AcquirePointer(ref p);
                        // AcquirePointer yields the start of the mapped region. Adding
                        // PointerOffset moves Bytes to the view's first requested byte, which is
                        // file offset 0.
                        entry.Bytes = p + entry.View.PointerOffset;
                    }
                    // The entry is stored only after mapping succeeds, so if CreateFromFile or
                    // CreateViewAccessor throws, nothing is cached and no lease is taken.
                    _entries[path] = entry;
                }
                // The increment happens under the same lock as the decrement in Dispose, so the
                // count matches the number of live MappedFile objects.
                entry.Leases++;
                return new MappedFile(path, entry);
            }
        }
    }
}
