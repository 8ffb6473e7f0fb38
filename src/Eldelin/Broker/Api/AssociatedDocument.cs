using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

namespace Eldelin.Broker.Api
{
    /// <summary>
    /// Generic interface for documents which may be associated with a shelf
    /// item.  Allows UI to access related documents
    /// </summary>
    [ByRef]
    public interface AssociatedDocument
    {
        /// <summary>
        /// Gets the aux file which corresponds to the document itself.
        /// </summary>
        AuxFile AuxFile { get; }
    }
}
