using System;
using System.IO;

namespace Base.IO;

/// <summary>
/// Publishes a fully written file over its final name in one rename.
/// </summary>
/// <remarks>
/// The failure this exists to prevent: a delete-then-move implementation
/// that crashes between those two calls leaves nothing at the final name.
/// <see cref="File.Move(string, string, bool)"/> with overwrite replaces the
/// destination in one step: either the old or the new content exists, never
/// neither. Both paths must be in the same directory, which is checked
/// before the move.
/// </remarks>
public static class AtomicFile
{
    public static void Publish(string temp, string final)
    {
        string? tempDir;
        string? finalDir;
        try
        {
            // GetFullPath resolves relative paths, so "a.tmp" and "./a" compare as the same
            // directory.
            tempDir = Path.GetDirectoryName(Path.GetFullPath(temp));
            finalDir = Path.GetDirectoryName(Path.GetFullPath(final));
        }
        catch (Exception ex)
        {
            // Invalid path text fails here, before anything on disk is touched.
            throw new IOException($"atomic file publish failed: {temp} -> {final}", ex);
        }

        // The comparison is ordinal, so paths that differ only in case count as different
        // directories even on a case-insensitive file system.
        if (!string.Equals(tempDir, finalDir, StringComparison.Ordinal))
        {
            // Refuse a cross-directory move, so the promise on this type holds.
            throw new IOException(
                $"publish is not a rename: {temp} and {final} are in different directories");
        }

        try
        {
            // overwrite: true makes the move replace an existing final file instead of throwing.
            File.Move(temp, final, overwrite: true);
        }
        catch (Exception ex)
        {
            // Log once at the source, then rethrow with both paths.
            Log.WriteError($"Atomic File Publish: {temp} -> {final} failed: {ex.Message}");
            // The original exception stays as the inner exception, so its type and stack are kept.
            throw new IOException($"atomic file publish failed: {temp} -> {final}", ex);
        }
    }
}
