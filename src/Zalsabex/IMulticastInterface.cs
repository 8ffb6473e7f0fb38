using System.Collections.Generic;
using System.Net;

namespace Zalsabex;

/// <summary>
/// Enumerates the host's network interfaces so multicast queries can be sent on the right one.
/// </summary>
public interface IMulticastInterface
{
    /// <summary>
    /// <c>true</c> when interfaces are identified by index.
    /// </summary>
    bool NamesInterfaceByIndex { get; }

    /// <summary>
    /// Returns the host's <see cref="IPAddress"></see> → interface-index map.
    /// </summary>
    Dictionary<IPAddress, int> LookupInterfaceIndexes();
}
