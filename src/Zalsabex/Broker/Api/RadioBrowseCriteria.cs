using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Filters for browsing radio stations.
    /// </summary>
    [ByVal]
    public sealed class RadioBrowseCriteria
    {
        public RadioBrowseCriteria()
        {
            this.RequireLanguages = new List<string>();
        }

        /// <summary>
        /// Gets the ordering for the results
        /// </summary>
        public RadioBrowseOrdering Ordering { get; set; }

        /// <summary>
        /// Require and Exclude are separate flags; both false means no filter on that property.
        /// </summary>
        public bool RequireIsExplicit { get; set; }

        public bool ExcludeIsExplicit { get; set; }

        public bool RequireHasAdvertising { get; set; }

        public bool ExcludeHasAdvertising { get; set; }

        /// <summary>
        /// Filled by the constructor so Copy can clone it; setting it to null makes Copy throw.
        /// </summary>
        public IList<string> RequireLanguages { get; set; }

        /// <summary>
        /// Require stations within the given distance in km
        /// </summary>
        public int? MaxDistance { get; set; }

        /// <summary>
        /// Limit the results to this category, if specified
        /// </summary>
        public RadioCategory Category { get; set; }

        /// <summary>
        /// Limit the results to this genre, if specified
        /// </summary>
        public string Genre { get; set; }

        /// <summary>
        /// Makes a copy of the criteria object.
        /// </summary>
        /// <returns>The copy.</returns>
        public RadioBrowseCriteria Copy()
        {
            // Shallow copy. Only RequireLanguages gets its own list after this.
            var newCriteria = (RadioBrowseCriteria)this.MemberwiseClone();
            // clone these collections
            newCriteria.RequireLanguages = this.RequireLanguages.ToList();
            return newCriteria;
        }
    }
}
