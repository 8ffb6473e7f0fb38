/*
 * String key-value store that is read through Data and changed by key with Put and Delete.
 */
namespace Zalsabex.Broker.Api
{
    using Remoting;
    using System;
    [ByRef]
    public interface ClientData
    {
        DataDictionary<string, string> Data { get; }
        void Put(string key, string value);
        void Delete(string key);
        event Action<ClientData> Changed;
    }
}
