/*
 * Declares an exception type with no members of its own, built only through a parameterless
 * constructor with the base Exception defaults.
 */
using System;
using System.Collections.Concurrent;
using Base;
using Zalsabex.Broker.Api;
using ZalsabexImage;
using Zalsabex;
using Eldelin;
using Broker = Zalsabex.Broker.Api;
using MusicDb;
using Broker.Messages.Core.SearchService;

namespace Zalsabex.Broker
{
    public class IncompatibleDatabaseVersionException : Exception
    {
        public IncompatibleDatabaseVersionException()
        { }
    }
}
