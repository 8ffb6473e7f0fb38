/*
 * Read-only view of a Zenvenex account: username, user id, subscription state, desired stream
 * format, and a Changed event carrying the account.
 */
#nullable enable
using System;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker.Api {
    public interface Zenvenex {
        event Action<Zenvenex>? Changed;

        string? Username { get; }
        string? UserId { get; }
        string? SubscriptionType { get; }
        bool HasValidSubscription { get; }

        ZenvenexStreamFormat DesiredStreamFormat { get; }
    }
}
