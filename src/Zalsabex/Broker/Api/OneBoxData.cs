/*
 * Holds the payloads for four one-box panels, each marked ByVal. Each pairs a subject with related
 * items: performers with tracks or albums, a genre with performers, or albums with a
 * similarity-type string. They are plain property bags with no logic.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    [ByVal]
    public sealed class OneBox_FeaturedCollaboration
    {
        public DataList<PerformerLite> Performers { get; set; }
        public DataList<TrackLite> Tracks { get; set; }
    }

    [ByVal]
    public sealed class OneBox_MoreFromCollaborators
    {
        public DataList<PerformerLite> Performers { get; set; }
        public DataList<AlbumLite> Albums { get; set; }
    }

    [ByVal]
    public sealed class OneBox_GenreForYou
    {
        public GenreLite Genre { get; set; }
        public DataList<PerformerLite> Performers { get; set; }
    }

    [ByVal]
    public sealed class OneBox_SimilarAlbums
    {
        public string SimilarityType { get; set; }
        public DataList<AlbumLite> Albums { get; set; }
    }
}
