/*
 * Extends GenreLite with nullable album and performer counts, small sample lists and an image for
 * browsing.
 */
namespace Zalsabex.Broker.Api
{
    using Remoting;
    [ByRef]
    public interface BrowserGenre : GenreLite
    {
        int? AlbumCount { get; }
        int? MainPerformerCount { get; }
        DataList<PerformerLite> SamplePerformers { get; }
        DataList<AlbumLite> SampleAlbums { get; }
        Image Image { get; }
    }
}
