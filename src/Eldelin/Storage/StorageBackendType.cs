/*
 * Values run from PermanentDrive = 0 in declaration order, so Tidal is 15 and KKBox 17.
 */
namespace Eldelin.Storage
{
    public enum StorageBackendType
    {
        PermanentDrive = 0,
        RemovableDrive,
        OpticalDisk,
        Folder,
        ITunes,
        Spotify,
        Rara,
        OrganizedDirectory,
        DefaultMusicFolder,
        DeviceSync,
        Universal,
        IPod,
        CIFSShare,
        OrganizedCIFSShare,
        AppFolder,
        Tidal,
        Qobuz,
        KKBox
    }
}
