using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Criteria for queries of works' performances.
    /// </summary>
    [ByVal]
    public sealed class WorkPerformanceQueryCriteria
    {
        public WorkPerformanceQueryCriteria()
        {
            // Ordering is never null on a new object, so the server can read it without a check; a
            // caller may still set it to null.
            @Ordering = new PerformanceQueryOrdering();
        }

        /// <summary>
        /// A string giving the "wire" language identifier that defines a unique description for performers, 
        /// albums, and other multi-lingual properties.  For example :
        ///     - "en-us",  for US Localization
        ///     - "en-gb",  for UK Localization
        ///     - "jp-jp", For Japanese Localization
        /// 
        /// If no UiLanguage is specified, Zalsabex will consult the LanguagePreferences property and fall back to
        /// account-wide settings to determine the UI/content language of result items.
        /// </summary>
        public string UiLanguage { get; set; }
        
        /// <summary>
        /// Criteria for ordering. 
        /// </summary>
        public PerformanceQueryOrdering Ordering { get; set; }

        /// <summary>
        /// If this flag is set the query will include hidden performances. This flag cannot be set for performers other than "Self".
        /// </summary>
        public bool IncludeHidden { get; set; }

        /// <summary>
        /// Filters the result set by performance or performer name (case-insensitive). This may actually filter by any indexed performance name.
        /// </summary>
        public string TextFilter { get; set; }
    }
}
