using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    ////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Querying virtual items can return enormous result sets.  This API gives
    /// the client a way to get a *new* broker-side query handle over an existing
    /// set of items, page by page.
    /// </summary>
    [ByVal]
    public sealed class VirtualQueryParameters
    {
        /// <summary>
        /// Query will page by PageSize.
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// Cloned query will have the items selection state.
        /// </summary>
        public object CopySelectionState { get; set; }
    }

    /// <summary>
    /// One labelled section of a virtual query's results, with the number of items it holds.
    /// </summary>
    [ByVal]
    public sealed class VirtualQuerySection
    {
        public string Label { get; set; }

        public string ShortLabel { get; set; }

        public int ItemCount { get; set; }
    }
}
