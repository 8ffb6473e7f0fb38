/*
 * Names ten featured-album categories with explicit values 0 to 9, so each name maps to a fixed
 * integer.
 */
using System.Net.Http;
using Zalsabex.ServiceProxies.MetadataService2;

namespace Zalsabex.ServiceProxies.DiscoverService
{
	public enum FeaturedAlbumsType
	{
		MostStreamed = 0,
		BestSellers = 1,
		NewReleases = 2,
		PressAwards = 3,
		EditorPicks = 4,
		MostFeatured = 5,
		NewReleasesFull = 6,
		RecentReleases = 7,
		IdealDiscography = 8,
		Discoverissims = 9
	}
}
