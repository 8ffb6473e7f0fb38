/*
 * Paged browser contract: Load asks for count Items starting at offset, and the TSelf constraint
 * lets Changed pass the concrete browser type.
 */
namespace Zalsabex.Broker.Api
{
    using Base;
    using Remoting;
    using System;
    [ByRef]
    public interface Browser<TSelf, TItem> where TSelf : Browser<TSelf, TItem> where TItem : class
    {
        DataList<TItem> Items { get; }
        void Load(int offset, int count, ResultCallback cb_result);
        event Action<TSelf> Changed;
        void Discard();
    }
}
