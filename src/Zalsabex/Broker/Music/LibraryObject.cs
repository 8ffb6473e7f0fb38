/*
 * Generic base for library objects built on SharedObject<T, MediaThread>; it keeps the same
 * reference count and dirty flags, adds an IsIndexed flag, and leaves OnChanged and Dirty for
 * subclasses to implement.
 */
using Zalsabex.Concurrency;
using Zalsabex.Core.OrderedCache;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
    public abstract class LibraryObject<T> : SharedObject<T, MediaThread>, LibraryObject, IRefCounted where T : LibraryObject<T>
    {
        public abstract void OnChanged();

        public abstract void Dirty(LibraryMutationEnv env);

        public bool HasReferences => RefCount > 0;

        public int RefCount { get; set; }

        public DirtyFlag DirtyFlags { get; set; }

        public bool IsIndexed { get; set; }

        /// <summary>
        /// Same test as HasReferences, but run through the base class's Read callback instead of
        /// reading RefCount directly.
        /// </summary>
        public bool SafeHasReferences => Read(self => self.HasReferences);

        public virtual void OnAlive(LibraryMutationEnv env)
        {
        }

        public virtual void OnDead(LibraryMutationEnv env)
        {
        }

        public virtual void OnCompute(LibraryMutationEnv env)
        {
        }
    }
}
