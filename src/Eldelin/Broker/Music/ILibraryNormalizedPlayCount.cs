/*
 * Declares a play count normalized per profile id, plus a hidden flag.
 */
using Eldelin.Broker.Misc;
using Zalsabex;
using System;

namespace Eldelin.Broker.Music
{
    public interface ILibraryNormalizedPlayCount
    {
        int GetNormalizedPlayCount(Guid profileid);
        bool IsHidden { get; }
    }
}
