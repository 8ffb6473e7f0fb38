/*
 * Orders tag items by Type or by AddedTimestamp.
 */
using Zalsabex.Broker.Remoting;
using Base;
using System;

namespace Zalsabex.Broker.Api
{
    public enum TagItemOrdering
    {
        Type,
        AddedTimestamp
    }
}
