/*
 * Declares no members of its own; everything comes from VirtualQuery over PerformerLite and
 * PerformerBase.
 */
using System.ServiceModel;
using Messaging;
using Base;
using Zalsabex.Broker.Primitives;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    public interface VirtualPerformerLiteQuery : VirtualQuery<PerformerLite, PerformerBase> {
    }
}
