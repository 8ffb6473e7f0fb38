using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Criteria used when fetching works connected to a specific performer.
    /// </summary>
    [ByVal]
    public sealed class PerformerWorkQueryCriteria
    {
        public PerformerWorkQueryCriteria()
        {
            // Starts with a default ordering so an empty criteria object still yields ordered
            // results.
            Ordering = new WorkQueryOrdering();
        }

        /// <summary>
        /// Specific ordering to apply to returned items.
        /// </summary>
        public WorkQueryOrdering Ordering { get; set; }

        /// <summary>
        /// Filter to limit or filter results based on all matchable strings.
        /// </summary>
        public string TextFilter { get; set; }

        /// <summary>
        /// Order of languages to prefer. For example, "taichu-a" for taichu historical.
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
