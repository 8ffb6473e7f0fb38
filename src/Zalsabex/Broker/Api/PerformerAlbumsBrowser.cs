/*
 * Grouped browser of a performer's albums, typed to PerformerAlbumsGroup groups and
 * AlbumBrowserItem items, with filter info.
 */
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface PerformerAlbumsBrowser : GroupedBrowser<PerformerAlbumsBrowser,PerformerAlbumsGroup,AlbumBrowserItem>
	{
		// Accessors
		// --- State ---
		AlbumBrowserFilterInfo FilterInfo
		{
			get;
		}
	}
	#endregion
}
