/*
 * Holds a network path and a mount directory, set by the constructor and read-only to callers.
 */
namespace Zalsabex.FileSystem;

public sealed class CIFSMountRef
{
    public CIFSMountRef(string networkpath, string mountdir)
    { 
        NetworkPath = networkpath;
        MountDir = mountdir;
    }

    public string NetworkPath { get; private set; }
    public string MountDir { get; private set; }
}
