/*
 * Reference-type record of a file key with its creation and modification times, fixed at
 * construction by readonly fields.
 */
using System;

namespace Zalsabex.Storage;

public class MediaFileModification
{
    public readonly Sooid Key;
    public readonly Int64 CreationTime;
    public readonly Int64 ModificationTime;

    public MediaFileModification(Sooid filekey, Int64 ctime, Int64 mtime)
    {
        Key = filekey;
        CreationTime = ctime;
        ModificationTime = mtime;
    }
}
