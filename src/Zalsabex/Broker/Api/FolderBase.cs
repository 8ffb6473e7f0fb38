using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    ///  An instance of Folder represents a user-accessible folder in the filesystem on a file server.
    ///  A Folder instance is akin to a node in a tree structure. Instances of Folder nested inside
    ///  instances of Folder form a tree. The root node of the tree is the root folder, which is a
    ///  Datalist of Folder accessible via FolderBrowserToplevel::RootFolders.
    /// </summary>
    [ByRef]
    public interface FolderBase
    {
        /// <summary>
        /// Broker that owns this folder; any handle taken from it is valid only while that broker
        /// connection lasts.
        /// </summary>
        Broker             Broker {                get; }
        /// <summary>
        /// Media source the folder belongs to, so two folders with the same path on different
        /// sources stay distinct.
        /// </summary>
        MediaSource        Source {                get; }
    }
}
