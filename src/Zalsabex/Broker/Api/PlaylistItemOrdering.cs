/*
 * Sort orders for playlist items: by stored index or by track.
 */
namespace Zalsabex.Broker.Api
{
	public enum PlaylistItemOrdering
	{
		PlaylistItemIndex = 0,
		Track = 1,
	}
}
