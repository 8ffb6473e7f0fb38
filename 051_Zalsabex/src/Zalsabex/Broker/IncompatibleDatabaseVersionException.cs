using System;
using System.Collections.Concurrent;
using Base;
using Zalsabex.Broker.Api;
using ZalsabexImage;
using Zalsabex.Broker.Concurrency;
using Eldelin;
using Broker = Zalsabex.Broker.Api;
using Broker.Messages.Core;
using Broker.Messages.Core.SearchService;

namespace Zalsabex.Broker
{
    /// <summary>
    /// Signals that the stored database version cannot be used by this code. It carries no message
    /// or version detail.
    /// </summary>
    public class IncompatibleDatabaseVersionException : Exception
    {
        public IncompatibleDatabaseVersionException()
        { }
    }
}
