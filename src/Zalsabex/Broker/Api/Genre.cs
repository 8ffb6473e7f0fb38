using System;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;


namespace Zalsabex.Broker.Api {
    /// <summary>
    /// An instance of Genre represents a genre in the library.
    /// Genres can be nested within one another. This is represented by parent genres
    /// containing subgenres in GenreLite::Subgenres, and subgenres having a parent taken from
    /// GenreLite::Parent.
    /// </summary>
    [ByRef]
    public interface Genre : GenreLite {

        /// <summary>
        /// Total albums associated with this genre.
        /// </summary>
        int?   AlbumCount {       get; }

        /// <summary>
        /// Total performers associated with this genre.
        /// </summary>
        int?   MainPerformerCount { get; }

        /// <summary>
        /// Sample of notable performers associated with this genre.
        /// </summary>
        DataList<PerformerLite>   SamplePerformers {       get; }

        /// <summary>
        /// Sample of notable albums associated with this genre.
        /// </summary>
        DataList<AlbumLite>       SampleAlbums {       get; }

        /// <summary>
        /// Free-text description of this genre from the service
        /// </summary>
        string     Description {       get; }

        /// <summary>
        /// The subgenres belonging to this genre
        /// 
        /// Should be the same as GenreLite::Subgenres.
        /// </summary>
        DataList<BrowserGenre>   Subgenres {       get; }

        /// <summary>
        /// The image associated with this genre, if available
        /// </summary>
        Image      Image {       get; }

        /// <summary>
        /// Removes the genre from the library; subscribers then receive Deleted.
        /// </summary>
        void       Destroy();

        /// <summary>
        /// Raised with the genre being removed; after it fires the instance should not be used.
        /// </summary>
        event      Action<Genre> Deleted;
    }
}
