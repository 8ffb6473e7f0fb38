using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Stores the lyrics resulting from a text search in metadata
    /// </summary>
    [ByVal]
    public sealed class Lyrics
    {
        /// <summary>
        /// Optional Identifier of the lyrics match
        /// </summary>
        public Sooid? LyricsSooid { get; set; }

        /// <summary>
        /// The text of the lyrics. The text will in general be supplied if high quality rich lyrics are not provided through the LRC member. The
        /// text will frequently be supplied to provide an accessibility version of the lyrics for voice over applications.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// The timestamped rich lyrics. If there are both HTML and LRC returned from the lyrics source this member will be populated
        /// and will supply a higher quality lyrics experience in the Zalsabex Client. See https://en.wikipedia.org/wiki/LRC_(file_format)
        /// for a description of the LRC format. Use of the timestamps easily detected with /\[\d+:\d+.\d+\]/ regular expression.
        /// </summary>
        public string LRC { get; set; }

        /// <summary>
        /// Author of the lyrics, if known.
        /// </summary>
        public string Author { get; set; }

        /// <summary>
        /// Publisher of the lyrics, if known.
        /// </summary>
        public string Publisher { get; set; }
    }
}
