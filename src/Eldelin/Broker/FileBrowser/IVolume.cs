/*
 * Declares a mountable volume with its file system provider, identity, titles, mount directory and
 * state flags. It offers an asynchronous connect attempt, a keep-connected call and a JSON form.
 */
using System;
using System.Threading.Tasks;

namespace Eldelin.Broker.FileBrowser {

public interface IVolume
{
    Zalsabex.FileSystem.IFileSystemProvider FSP { get; }
    string VolumeId { get; }
    string Title { get; }
    string Subtitle { get; }
    string MountDir { get; }
    bool IsRemovable { get; }
    bool IsAvailable { get; }
    bool IsReadyForUse { get; }
    Drive Drive { get; }

    event Action AvailabilityChanged;
    event Action RemovableChanged;

    Task<bool> TryConnect();
    void KeepConnected();
    Base.JDictionary ToJSON();
}

}
