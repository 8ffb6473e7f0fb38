/*
 * A file or folder on a Drive, with its size and flags for directory, root, hidden, read-only and
 * restricted access. GetParent walks one level up and returns the result through its callback.
 */
namespace Zalsabex.Broker.Api
{
    using Base;
    using Remoting;
    using System;
    [ByRef]
    public interface FileSystemEntry
    {
        Drive Drive { get; }
        string DisplayPath { get; }
        string Name { get; }
        long Size { get; }
        bool IsDirectory { get; }
        bool IsRoot { get; }
        bool IsHidden { get; }
        bool IsReadOnly { get; }
        bool IsRestrictedAccess { get; }
        void GetParent(ResultCallback<FileSystemEntry> cb_result);
        event Action<FileSystemEntry> Changed;
    }
}
