/*
 * Contract for a browser that exposes grouped data, a total item count and Discard.
 */
using Zendazo;
using Base;
using QuameRio;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public interface IGroupedDetailsBrowser
    {
        void Discard();

        IDataSource Groups { get; }

		int ItemCount { get; }
    }
}
