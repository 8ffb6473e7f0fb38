using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Represents a catalog number of a particular release
    /// </summary>
    [ByVal]
    public sealed class CatalogNumber
    {
        /// <summary>
        /// A unique, system name describing the cataloging system (e.g. dg for the Deutsche Grammophon system, bwv for Bach's system, rv for Vivaldi,...).
        /// </summary>
        public string SystemName { get; set; }

        /// <summary>
        /// The catalog number.
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// Indicated that this is a partial catalog number, which does not uniquely identify the release.  When IsPartial is not present in the JSON object, a value of false SHOULD be assumed.
        /// </summary>
        public bool IsPartial { get; set; }
    }
}
