using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Base;

/// <summary>
/// Compares by reference identity, so two equal but distinct objects are different keys.
/// </summary>
public sealed class ReferenceEqualityComparer<T> : IEqualityComparer<T>
{
    public bool Equals(T x, T y) => ReferenceEquals(x, y);

    public int GetHashCode(T obj) => RuntimeHelpers.GetHashCode(obj);
}
