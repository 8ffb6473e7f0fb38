using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Stores a biography.
    /// </summary>
    [ByVal]
    public sealed class Biography
    {
        /// <summary>
        /// The text of the biography.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Author of the biography.
        /// </summary>
        public string Author { get; set; }
    }
}
