using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Class that defines a file that is not imported
    /// </summary>
    [ByVal]
    public sealed class SkippedFile
    {
        /// <summary>
        /// Location containing the file
        /// </summary>
        public ContentLocation ContentLocation { get; set; }

        /// <summary>
        /// Explain why the file has been skipped
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// Size of the file
        /// </summary>
        public long? FileSize { get; set; }

        /// <summary>
        /// Creation date
        /// </summary>
        public DateTime? CreationTime { get; set; }

        /// <summary>
        /// Last update date
        /// </summary>
        public DateTime? ModificationTime { get; set; }
    }
}
