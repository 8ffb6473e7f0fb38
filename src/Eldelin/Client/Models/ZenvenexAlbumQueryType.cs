/*
 * The kinds of album query, such as an artist's releases, recent or similar releases.
 */
namespace Eldelin.Client.Models
{
    public enum ZenvenexAlbumQueryType
    {
        ArtistReleases,
        RecentReleases,
        PopularReleases,
        RecommendedReleases,
        FavoriteReleases,
        ArtistShowsByYear,
        SongReleases,
        SimilarReleases,
    }
}
