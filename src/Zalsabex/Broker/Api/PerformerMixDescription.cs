using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Description of a performer mix block in Daily Picks
    /// </summary>
    [ByVal]
    public sealed class PerformerMixDescription
    {
        /// <summary>
        /// Name shown for the performer at the head of this Daily Picks block.
        /// </summary>
        public string PerformerName { get; set; }

        public Image Avatar { get; set; }

        public Image Photo { get; set; }

        /// <summary>
        /// Touchstones are the names that characterize the mix.
        /// </summary>
        public DataList<string> Touchstones { get; set; }
    }
}
