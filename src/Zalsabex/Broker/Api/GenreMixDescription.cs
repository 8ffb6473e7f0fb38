using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Description of a genre mix block in Daily Picks
    /// </summary>
    [ByVal]
    public sealed class GenreMixDescription
    {
        /// <summary>
        /// Names the genre this Daily Picks block is built on.
        /// </summary>
        public string GenreName { get; set; }

        /// <summary>
        /// A genre block can carry several images, unlike the performer block.
        /// </summary>
        public DataList<Image> Images { get; set; }

        public DataList<string> Touchstones { get; set; }
    }
}
