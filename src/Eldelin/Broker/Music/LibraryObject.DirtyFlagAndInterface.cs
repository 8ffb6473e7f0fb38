/*
 * Defines nested dirty levels and the contract of a reference-counted library object. The object
 * holds dirty flags and receives alive, dead, compute, changed and dirty callbacks; all of these
 * except OnChanged take a mutation environment.
 */
using System;
using Base;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker;
using Zalsabex.Broker.Music;

namespace Eldelin.Broker.Music
{
    [Flags]
    public enum DirtyFlag
    {
        For_Refcount = 0x00,

        Query_Discrete = 0x01,
        Compute_Discrete = 0x02,
        Load_Discrete = 0x04,

        /// <summary>
        /// The levels are cumulative: Compute is 0x03 and Load is 0x07, so Query_Discrete is set at
        /// every dirty level. For_Refcount and None both equal 0.
        /// </summary>
        Query = Query_Discrete,
        Compute = Query_Discrete | Compute_Discrete,
        Load = Query_Discrete | Compute_Discrete | Load_Discrete,

        All = Query | Compute | Load,
        None = 0x00
    }

    public interface LibraryObject : Zalsabex.Core.OrderedCache.IRefCounted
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
