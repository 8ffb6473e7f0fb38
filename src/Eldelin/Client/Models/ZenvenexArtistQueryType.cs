/*
 * The kinds of artist query, from all artists to artists by year.
 */
namespace Eldelin.Client.Models
{
    public enum ZenvenexArtistQueryType
    {
        AllArtists,
        FeaturedArtists,
        FavoriteArtists,
        RecommendedArtists,
        ArtistsByYear          // Product constrained. 
    }
}
