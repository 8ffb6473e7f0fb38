/*
 * Two equality comparers make collections match Zone and Endpoint objects by ID alone, ignoring
 * their other fields; each exposes a shared static instance.
 */
using System.Collections.Generic;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.ZalsabexApi;

internal class ZoneIdComparer : IEqualityComparer<Zone>
{
  public static readonly ZoneIdComparer Instance = new();

  public bool Equals(Zone a, Zone b)
  {
    // Either side null, even both, counts as unequal.
    if (a == null || b == null) return false;
    return a.ZoneId == b.ZoneId;
  }

  public int GetHashCode(Zone z)
  {
    // Hashing only ZoneId keeps this consistent with Equals.
    return z == null ? 0 : z.ZoneId.GetHashCode();
  }
}

internal class EndpointIdComparer : IEqualityComparer<Endpoint>
{
  public static readonly EndpointIdComparer Instance = new();

  public bool Equals(Endpoint a, Endpoint b)
  {
    if (a == null || b == null) return false;
    return a.EndpointId == b.EndpointId;
  }

  public int GetHashCode(Endpoint e)
  {
    return e == null ? 0 : e.EndpointId.GetHashCode();
  }
}
