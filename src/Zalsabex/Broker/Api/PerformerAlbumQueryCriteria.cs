using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Criteria for use when querying a performer's albums.
    /// </summary>

    [ByVal]
    public sealed class PerformerAlbumQueryCriteria
    {
        /// <summary>
        /// Unlike the other criteria types, Ordering is left null here, so the server must supply a
        /// default ordering.
        /// </summary>
        public PerformerAlbumQueryCriteria()
        {
        }

        /// <summary>
        /// Order to apply to album results.  
        /// </summary>
        public AlbumQueryOrdering Ordering { get; set; }

        /// <summary>
        /// Indicates if hidden works should be included. May only be specified for the "Self" performer.
        /// </summary>
        public bool IncludeHidden { get; set; }

        /// <summary>
        /// When this flag is set the query will exclude albums that are already in the library.
        /// </summary>
        public bool ExcludeIsInLibrary { get; set; }

        /// <summary>
        /// Order of languages to prefer. For example, "taichu-s" for simplified Chinese.
        /// </summary>
        public IList<string> LanguagePreferences { get; set; }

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
    }
}
