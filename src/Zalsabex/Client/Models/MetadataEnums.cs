/*
 * Lists the artist and album query kinds; AllArtists is pinned to zero and the rest count up from
 * it.
 */
namespace Zalsabex.Client.Models
{
	public enum ZenvenexArtistQueryType
	{
		AllArtists = 0,
		FeaturedArtists,
		FavoriteArtists,
		RecommendedArtists,
		ArtistsByYear,
	}

	public enum ZenvenexAlbumQueryType
	{
		ArtistReleases,
		RecentReleases,
		PopularReleases,
		RecommendedReleases,
		FavoriteReleases,
		ArtistShowsByYear,
		SongReleases,
		SimilarReleases
	}
}
