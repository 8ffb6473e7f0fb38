using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Describes an item in detail
    /// </summary>
    [ByVal]
    public sealed class Description
    {
        /// <summary>
        /// The text of the description
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Author of the description
        /// </summary>
        public string Author { get; set; }
    }
}
