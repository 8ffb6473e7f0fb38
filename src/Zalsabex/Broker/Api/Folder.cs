/*
 * Folder node with a Parent link, favorite and banned flags wrapped in ProfileData, and an image.
 */
namespace Zalsabex.Broker.Api
{
    using Remoting;
    [ByRef]
    public interface Folder : FolderBase, FolderItem
    {
        Folder Parent { get; }
        ProfileData<bool> IsFavorite { get; }
        ProfileData<bool> IsBanned { get; }
        Image Image { get; }
        /// <summary>
        /// Fully qualified as System.Action because this file has no using System directive.
        /// </summary>
        event System.Action<Folder> Changed;
    }
}
