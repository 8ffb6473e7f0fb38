/*
 * Album browser for a work, with album filter details through FilterInfo.
 */
namespace Zalsabex.Broker.Api
{
[Remoting.ByRef]
public interface WorkAlbumsBrowser : Browser<WorkAlbumsBrowser, AlbumBrowserItem>
{
    AlbumBrowserFilterInfo FilterInfo {get;}
}
}
