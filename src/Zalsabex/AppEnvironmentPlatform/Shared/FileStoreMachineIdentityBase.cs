/*
 * Keeps the machine identifier in a ".rmembid" file inside a subclass-chosen directory. Reads and
 * writes swallow every exception.
 */
namespace Zalsabex.AppEnvironmentPlatform.Shared;

public abstract class FileStoreMachineIdentityBase : DesktopMachineIdentityBase
{
    protected FileStoreMachineIdentityBase() { }

    protected abstract string? StoreDirectory { get; }

    protected virtual void OnStoreWritten(string path) { }

    /// <summary>
    /// There are three outcomes. If StoreDirectory is null it returns an empty string. If the file
    /// exists and can be read it returns the trimmed first line. In every other case it returns
    /// null, including an empty file, where ReadLine yields null and the following Trim throws
    /// inside the try.
    /// </summary>
    public override string? ReadStoredIdentifier()
    {
        try
        {
            var storeDir = StoreDirectory;
            if (storeDir == null)
                return "";

            var storagePath = Path.Combine(storeDir, ".rmembid");
            if (File.Exists(storagePath))
            {
                try
                {
                    using var reader = new StreamReader(storagePath);
                    return reader.ReadLine()!.Trim();
                }
                catch
                {
                }
            }
        }
        catch
        {
        }

        return null;
    }

    public override void WriteStoredIdentifier(string addressOrGuid)
    {
        try
        {
            var storeDir = StoreDirectory;
            if (storeDir == null)
                return;

            var storagePath = Path.Combine(storeDir, ".rmembid");
            // OnStoreWritten runs only after the write succeeds, because a failure throws past it
            // into the outer catch.
            WriteFileAtomic(storagePath, addressOrGuid);
            OnStoreWritten(storagePath);
        }
        catch
        {
        }
    }

    private static void WriteFileAtomic(string path, string contents)
    {
        // The process id in the temp name keeps processes writing at the same time from sharing a
        // temp file. The move with overwrite set then replaces the target in one step. On failure
        // the temp file is removed and the error is rethrown to the caller.
        var tmp = path + "." + Environment.ProcessId + ".tmp";
        try
        {
            File.WriteAllText(tmp, contents);
            File.Move(tmp, path, true);
        }
        catch
        {
            try { File.Delete(tmp); } catch { }
            throw;
        }
    }
}
