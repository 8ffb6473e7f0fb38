/*
 * Declares the contract for reference-counted library objects: a settable reference count, dirty
 * flags, and lifecycle hooks, most taking a LibraryMutationEnv, for becoming alive, dead,
 * recomputed or dirtied.
 */
using Base;
using Zalsabex.Core;
using Zalsabex.Core.OrderedCache;
using IMessage = global::Messaging.IMessage;
using System;
using Zalsabex.Broker.Music;
using Zalsabex.Broker.Api;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
  public interface LibraryObject : IRefCounted
  {
    int RefCount { get; set; }
    bool HasReferences { get; }
    DirtyFlag DirtyFlags { get; set; }
    void OnAlive(LibraryMutationEnv env);
    void OnDead(LibraryMutationEnv env);
    void OnCompute(LibraryMutationEnv env);
    void OnChanged();
    void Dirty(LibraryMutationEnv env);
  }
}
