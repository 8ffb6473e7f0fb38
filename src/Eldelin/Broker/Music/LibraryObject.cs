using Eldelin.Broker.Base.Model;
using Eldelin.Concurrency;
using Zalsabex.Core.OrderedCache;

namespace Eldelin.Broker.Music
{
  /// <summary>
  /// A base library object.
  /// </summary>
  public abstract class LibraryObject<T> : SharedObject<T, MediaThread>, LibraryObject, IRefCounted where T : LibraryObject<T>
  {
    public abstract void OnChanged();
    public abstract void Dirty(LibraryMutationEnv env);
    /// <summary>
    /// This read is unguarded; from other threads use SafeHasReferences instead.
    /// </summary>
    public bool HasReferences { get { return RefCount > 0; } }

    public int RefCount { get; set; }

    public DirtyFlag DirtyFlags { get; set; }

    public bool IsIndexed { get; set; }

    /// <summary>
    /// Determines if it is safe to dispose of this object.
    /// </summary>
    public bool SafeHasReferences { get { return Read(self => self.HasReferences); } }

    /// <summary>
    /// Hooks do nothing by default; subclasses override only the transitions they need.
    /// </summary>
    public virtual void OnAlive(LibraryMutationEnv env) { }
    public virtual void OnDead(LibraryMutationEnv env) { }

    public virtual void OnCompute(LibraryMutationEnv env) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="LibraryObject{T}"/> class.
    /// </summary>
    protected LibraryObject() { }
  }
}
