using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api {
    /// <summary>
    /// By reference, so Parent and Subgenres are live links into the same genre tree.
    /// </summary>
    [ByRef]
    public interface GenreLite {

        /// <summary>
        /// Name of the genre (e.g., Classical|Baroque)
        /// </summary>
        string     Name      { get; }

        /// <summary>
        /// Boolean indicating if a genre is currently in use in the library
        /// </summary>
        bool       IsAvailable       { get; }

        /// <summary>
        /// Boolean indiciating if this genre applied to music that Zalsabex could not assign
        /// a more specific genre to. Should be set on only one Genre returned by Broker::SearchGenres.
        /// </summary>
        bool       IsDefaultGenre { get; }

        /// <summary>
        /// The parent genre (that is, the more general); null indicates no parent.
        /// </summary>
        GenreLite   Parent      { get; }

        /// <summary>
        /// Integer representing the nesting level of this genre, where 0 is a top-level genre.
        /// </summary>
        int        Level      { get; }

        /// <summary>
        /// The number of subgenres belonging to this genre
        /// </summary>
        int        SubgenreCount      { get; }

        /// <summary>
        /// Tags attached to this genre, kept as lightweight TagLite entries.
        /// </summary>
        DataList<TagLite> Tags {      get; }
        
        /// <summary>
        /// Fires any time any property on either this object or any objects owned by it changes.
        /// </summary>
        event Action<GenreLite> Changed;
    }

    /// <summary>
    /// Sort order for genre searches; the numeric values are part of the wire contract.
    /// </summary>
    public enum GenreOrdering {
        Name      = 0,
        /// <summary>
        /// Ranks by match against a search rather than alphabetically.
        /// </summary>
        Relevance = 1
    };
}
