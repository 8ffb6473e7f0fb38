using Eldelin.Broker.Base.Model;
using Eldelin.Concurrency;
using Zalsabex.Core.OrderedCache;

namespace Eldelin.Broker.Music
{
  /// <summary>
  /// A base library object.
  /// </summary>
  public abstract class ImmutableLibraryObject : LibraryObject, IRefCounted
  {
    /// <summary>
    /// An object counts as referenced only while RefCount is above zero, so a zero or negative
    /// count reads as unreferenced.
    /// </summary>
    public bool HasReferences { get { return RefCount > 0; } }
    public abstract void Dirty(LibraryMutationEnv env);

    /// <summary>
    /// Setting RefCount has no side effects here, so alive and dead hooks run only when callers
    /// invoke them.
    /// </summary>
    public int RefCount { get; set; }

    public DirtyFlag DirtyFlags { get; set; }

    public virtual void OnAlive(LibraryMutationEnv env) { }
    public virtual void OnDead(LibraryMutationEnv env) { }

    public virtual void OnCompute(LibraryMutationEnv env) { }

    public virtual void OnChanged() { }

    /// <summary>
    /// Initializes a new instance of the <see cref="ImmutableLibraryObject"/> class.
    /// </summary>
    protected ImmutableLibraryObject() { }
  }
}
