using System;
using System.Threading.Tasks;
using Base;
using Zalsabex.FileSystem;

namespace Zalsabex.Broker.FileBrowser {
    /// <summary>
    /// Something that browsing the filesystem can start on - built on a Zalsabex FileSystemProvider, but collects things
    /// like mount points & vm image file names
    /// </summary>
    public interface IVolume {
        /// <summary>
        /// Underlying provider that browsing is done through.
        /// </summary>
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

        /// <summary>
        /// Attempts to make the volume usable and reports whether it succeeded.
        /// </summary>
        Task<bool> TryConnect();
        void KeepConnected();
        /// <summary>
        /// Serializes the volume for the browser in Base's JDictionary form.
        /// </summary>
        JDictionary ToJSON();
    }
}
