using System;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Api
{
    /***
     * Functionally equivalent to Browser<TSelf, TGroup, TItem> except the root level returns
     * Browser<TItem>s grouped into TGroup (e.g. grouping albums into album artists)
     */
    [ByRef]
    public interface GroupedBrowser<TSelf, TGroup, TItem> where TGroup : class, Browser<TGroup, TItem>
                                                          where TItem : class
                                                          where TSelf : GroupedBrowser<TSelf, TGroup, TItem>
    {
        /// <summary>
        /// Should have the same value as Browser&lt;TSelf&gt;::Items and should be filled with
        /// Browsers that have been filtered by GroupedBrowser&lt;TSelf&gt;::ItemLevel
        /// </summary>
        DataList<TGroup>         Groups                         {       get; }

        /// <summary>
        /// Raised with the concrete TSelf type, so handlers need no cast.
        /// </summary>
        event              Action<TSelf>     Changed;

        /// <summary>
        /// Releases the by-reference browser on the broker; until then its groups stay alive.
        /// </summary>
        void Discard();
    }
}
