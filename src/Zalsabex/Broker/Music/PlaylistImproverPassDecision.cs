/*
 * Pairs the state a pass is in with the action chosen for it.
 */
using System;
using System.Collections.Concurrent;
using Zalsabex.Broker.Api;
using Zalsabex.Logging;

namespace Zalsabex.Broker.Music
{
    internal readonly record struct PlaylistImproverPassDecision(
        PlaylistImproverPassState State,
        PlaylistImproverPassAction Action);
}
