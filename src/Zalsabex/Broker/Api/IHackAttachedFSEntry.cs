/*
 * Returns an entry's file system provider, its directory and a string together in one tuple.
 */
using System;
using Zalsabex.FileSystem;

namespace Zalsabex.Broker.Api
{
    /***
    * Hacks for share mount
    */
    public interface IHackAttachedFSEntry {
        Tuple<IFileSystemProvider,IFileSystemDir,string> GetAttachedFSPath();
    }
}
