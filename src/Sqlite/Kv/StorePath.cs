namespace Sqlite.Kv;

using System.IO;

/// <summary>
/// The path set for one non-fledged store: base path + SQLite sidecar suffixes.
/// </summary>
/// <remarks>
/// SQLite owns the exact three sibling files:
///
/// - main database file: store.sqlite
/// - WAL file:           store.sqlite-wal
/// - shared-memory file: store.sqlite-shm
///
/// This type deliberately exposes only the relationships that are mechanically
/// fixed by SQLite's filename convention. It does not open, migrate, repair, or
/// configure anything. Callers still own the SQL/PRAGMA order.
///
/// The sidecar invariant is the point of this type: -wal and -shm are derived
/// recovery/index state, not independent user data. Delete them only as a group
/// with the main file or after proving the main file is either gone or becoming
/// the source of truth.
/// </remarks>
public readonly record struct StorePath(string MainFile)
{
    /// <summary>
    /// Write-ahead log sidecar. WAL mode stores committed page changes here
    /// before checkpoint writes them back into MainFile.
    /// </summary>
    public string Wal => MainFile + "-wal";

    /// <summary>
    /// Shared-memory index sidecar. WAL coordination state lives here and is
    /// cheap to discard when no connections are active.
    /// </summary>
    public string Shm => MainFile + "-shm";

    /// <summary>
    /// The two sidecars: -wal, then -shm.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<string> Sidecars
        => new[] { Wal, Shm };

    /// <summary>
    /// The whole path set: MainFile, then -wal, then -shm.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<string> Files
        => new[] { MainFile, Wal, Shm };

    /// <summary>
    /// Only the main file decides existence; sidecars alone do not make a store exist.
    /// </summary>
    public bool Exists => File.Exists(MainFile);

    /// <summary>
    /// Bytes on disk across the whole path set, 0 for any path that does not exist.
    /// </summary>
    public long Size
    {
        get
        {
            // Missing files add nothing, so a store with no files reports 0 rather than throwing.
            long total = 0;
            foreach (var f in Files)
                if (File.Exists(f))
                    total += new FileInfo(f).Length;
            return total;
        }
    }

    /// <summary>
    /// Remove both sidecars and refuse if either survives. Unlike
    /// File.Delete's silent no-op on a missing file, a surviving sidecar here
    /// would be replayed by SQLite into the store the caller believes it is
    /// replacing, so it is an error rather than a shrug.
    /// </summary>
    public void DeleteSidecars()
    {
        foreach (var f in Sidecars)
        {
            File.Delete(f);
            // File.Delete does not throw on a missing path, so this check is what catches a
            // sidecar that is still present after the call.
            if (File.Exists(f))
                throw new IOException($"'{f}' survived its delete; SQLite would replay it into '{MainFile}'");
        }
    }

    /// <summary>
    /// Refuse only for a *non-empty* -wal, then delete both sidecars.
    /// A zero-byte -wal is a leftover of journal_mode switches, not data:
    /// rows live in pages, and a fresh connection's first wal_checkpoint
    /// truncates it back to zero without loss either way.
    /// </summary>
    public void DiscardEmptySidecars()
    {
        // A missing -wal passes this check, and so does a zero-byte one; only a file with length
        // above zero blocks the discard.
        if (File.Exists(Wal) && new FileInfo(Wal).Length > 0)
            throw new IOException($"'{Wal}' holds pages that '{MainFile}' lacks");
        // Shm is deleted without a size check because it holds only coordination state.
        File.Delete(Wal);
        File.Delete(Shm);
    }

    /// <summary>
    /// Move this fully-checkpointed store onto dest via the publish seam.
    /// Returns true when the move landed. Refuses when dest already exists,
    /// and clears dest's sidecars before publishing.
    /// </summary>
    public bool MoveOnto(StorePath dest, PublishSteps publish)
    {
        // Run this first so a non-empty -wal aborts the move before dest is touched; leftover
        // pages would otherwise stay behind while MainFile moves without them.
        DiscardEmptySidecars();
        if (dest.Exists)
            throw new IOException($"'{dest.MainFile}' already exists; not replacing it with '{MainFile}'");
        // Runs only once dest's main file is proven absent, so these can only be orphaned sidecars
        // that SQLite would replay into the moved file.
        dest.DeleteSidecars();
        return publish.Publish(MainFile, dest.MainFile);
    }
}
