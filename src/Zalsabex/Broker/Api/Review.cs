using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Stores a textual review
    /// </summary>
    [ByVal]
    public sealed class Review
    {
        /// <summary>
        /// The text of the review
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Author of the review
        /// </summary>
        public string Author { get; set; }
    }
}
