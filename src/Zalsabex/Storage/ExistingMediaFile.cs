/*
 * Holds a file key with its creation and modification times in a value type whose fields are set
 * only by its constructor.
 */
namespace Zalsabex.Storage;

public struct ExistingMediaFile
{
    public readonly System.Sooid Key;
    public readonly System.Int64 CreationTime;
    public readonly System.Int64 ModificationTime;

    public ExistingMediaFile(System.Sooid filekey, System.Int64 ctime, System.Int64 mtime)
    {
        this.Key = filekey;
        this.CreationTime = ctime;
        this.ModificationTime = mtime;
    }
}
