/*
 * Reports whether Zalsabex plays here, pauses it, and signals changes.
 */
using System;

namespace Zalsabex.Client.Models
{
    public interface IDropsZalsabexHere
    {
        bool ZalsabexPlayingHere { get; }

        void PauseZalsabexHere();

        event Action Changed;
    }
}
