/*
 * Contract that converts concrete items to messages, with optional diffing between two messages.
 */
using System;
using Messaging;
using Zalsabex.Broker;

namespace Eldelin.Broker
{
    public interface IQueryMessageOps<CONCRETEDATATYPE>
    {
        IMessage ToMessage(CONCRETEDATATYPE item);

        Boolean SupportsDiff { get; }
        IMessage Diff(IMessage a, IMessage b);
    }
}
