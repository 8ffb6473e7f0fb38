/*
 * A browsable storage volume tied to a broker by BrokerId, with Root and Default entries to start
 * from. GetEntries lists the entries under a given entry and NewFolder creates a folder under a
 * parent, and both deliver their results through callbacks.
 */
namespace Zalsabex.Broker.Api
{
    using Base;
    using Remoting;
    using System;
    [ByRef]
    public interface Drive
    {
        string VolumeId { get; }
        Guid BrokerId { get; }
        DriveType Type { get; }
        string Title { get; }
        string Subtitle { get; }
        bool IsRemovable { get; }
        string Error { get; }
        FileSystemEntry Default { get; }
        FileSystemEntry Root { get; }
        void GetEntries(GetEntriesOptions options, FileSystemEntry entry, ResultCallback<System.Collections.Generic.IList<FileSystemEntry>> cb_result);
        void NewFolder(string name, FileSystemEntry parent, ResultCallback<FileSystemEntry> cb_result);
        event Action<Drive> Changed;
    }
}
