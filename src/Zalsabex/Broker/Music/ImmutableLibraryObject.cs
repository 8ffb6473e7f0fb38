/*
 * Abstract base for a library object that tracks a reference count and dirty flags and offers
 * empty lifecycle hooks (alive, dead, compute, changed) for subclasses to override, while
 * subclasses must implement Dirty.
 */
using Zalsabex.Core.OrderedCache;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
    public abstract class ImmutableLibraryObject : LibraryObject, IRefCounted
    {
        public abstract void Dirty(LibraryMutationEnv env);


        /// <summary>
        /// True only while RefCount is positive, so zero or a negative count both report no
        /// references.
        /// </summary>
        public bool HasReferences => RefCount > 0;

        public int RefCount { get; set; }

        public DirtyFlag DirtyFlags { get; set; }

        public virtual void OnAlive(LibraryMutationEnv env)
        {
        }

        public virtual void OnDead(LibraryMutationEnv env)
        {
        }

        public virtual void OnCompute(LibraryMutationEnv env)
        {
        }
        
        public virtual void OnChanged()
        {
        }
    }
}
