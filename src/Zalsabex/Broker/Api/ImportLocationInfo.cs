/*
 * Reports total and free space in whole megabytes as ints and raises Changed.
 */
using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api {
    [ByRef]
    public interface ImportLocationInfo
    {
        int TotalSpaceMb { get; }
        int FreeSpaceMb { get; }

        event Action<ImportLocationInfo> Changed;
    }
}
