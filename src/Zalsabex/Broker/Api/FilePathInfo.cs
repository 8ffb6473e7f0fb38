using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Represents a given file path, as seen by the local filesystem and as sent to the outside
    /// </summary>
    [ByVal]
    public sealed class FilePathInfo
    {
        /// <summary>
        /// The file path as people are used to see. Example: c:\users\username\music\album
        /// </summary>
        public string UserVisiblePath { get; set; }

        /// <summary>
        /// The file path constructed when using .Net file system classes. This path includes a long-path indicator on
        /// windows environments. Example: \\?\c:\users\username\music\album
        /// This path should be opaque for Zalsabex, as such it should never be reported into logs or sent to the outside.
        /// </summary>
        public string LocalPath { get; set; }
    }
}
