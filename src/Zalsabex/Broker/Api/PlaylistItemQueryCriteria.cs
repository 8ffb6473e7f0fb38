using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Specifies the ordering to use for playlist item queries
    /// </summary>
    [ByVal]
    public sealed class PlaylistItemQueryOrdering
    {
        /// <summary>
        /// The primary ordering to use.
        /// </summary>
        public PlaylistItemOrdering Ordering { get; set; }

        /// <summary>
        /// The ordering to use when items are on the same disc and track.  If this is not specified, the ordering will be tracks sorted by track name.
        /// </summary>
        public TrackOrdering? TrackOrdering { get; set; }

        /// <summary>
        /// The direction of ordering.
        /// </summary>
        public OrderingDirection Direction { get; set; }

        /// <summary>
        /// Order the first name by last name.
        /// </summary>
        public bool OrderByLastFirstName { get; set; }

        /// <summary>
        /// Order the composer name by last name.
        /// </summary>
        public bool OrderComposersByLastFirstName { get; set; }

        /// <summary>
        /// The album date to use when determining album order.  This is only valid when the primary ordering type is the album name.
        /// </summary>
        public AlbumDatePreference AlbumDatePreference { get; set; }

        /// <summary>
        /// If "Various Artists" name is different in your language, you can use VariousArtistsSortKey to sort it in the chosen ordering.
        /// </summary>
        public string VariousArtistsSortKey { get; set; }

        /// <summary>
        /// Shallow copy, so an edited clone leaves the source criteria unchanged. All members are
        /// value types or strings, so no reference is shared.
        /// </summary>
        public PlaylistItemQueryOrdering Clone()
        {
            return (PlaylistItemQueryOrdering)this.MemberwiseClone();
        }
    }

    /// <summary>
    /// Class that defines a playlist item query
    /// </summary>
    [ByVal]
    public sealed class PlaylistItemQueryCriteria
    {
        /// <summary>
        /// Constructor that sets default values
        /// </summary>
        public PlaylistItemQueryCriteria()
        {
            // Every criteria object starts with an ordering in place, so a caller only has to set
            // the fields it wants to change.
            Ordering = new PlaylistItemQueryOrdering();
        }

        /// <summary>
        /// A string giving the "wire" language identifier that defines a unique description for performers, 
        /// albums, and other multi-lingual properties.  For example,
        ///     - "en-us",  for US Localization
        ///     - "en-gb",  for UK Localization
        ///     - "jp-jp", For Japanese Localization
        /// 
        /// If no UiLanguage is specified, Zalsabex will consult the LanguagePreferences property and fall back to
        /// account-wide settings to determine the UI/content language of result items.
        /// </summary>
        public string UiLanguage { get; set; }

        /// <summary>
        /// Specifies the ordering of the results.
        /// </summary>
        public PlaylistItemQueryOrdering Ordering { get; set; }

        /// <summary>
        /// The text filters below each narrow the results by one field. Null means no filter on
        /// that field.
        /// </summary>
        public string TrackTitleTextFilter { get; set; }
        public string AlbumTitleTextFilter { get; set; }
        public string AlbumPerformedByTextFilter { get; set; }
        public string TrackMainPerformerTextFilter { get; set; }
        public string TrackComposerTextFilter { get; set; }
        public string PathTextFilter { get; set; }
        /// <summary>
        /// When true, only items that have duplicates are returned.
        /// </summary>
        public bool RequireDuplicates { get; set; }

        /// <summary>
        /// Order of languages to prefer. For example, "taichu-s" for simplified Chinese.
        /// </summary>
        public IList<string> LanguagePreferences { get; set; }

    }
}
