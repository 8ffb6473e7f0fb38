/*
 * Kinds of playlist folder, covering custom, profile, shared, imported and service folders; Custom
 * is zero.
 */
namespace Zalsabex.Broker.Api
{
	public enum PlaylistFolderType
	{
		Custom,
		Profile,
		Shared,
		Imported,
		ITunes,
		Tidal,
		Qobuz,
		KKBox,
		Legacy,
		ZalsabexWorkView,
		ZalsabexArtistView,
		AllAlbums,
		AllTracks,
		Radios,
		Mixes
	}
}
