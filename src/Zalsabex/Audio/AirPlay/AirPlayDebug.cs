/*
 * Holds a bool-returning gate, fetched once from BitsManagement.Bits, for AirPlay debug checks.
 */
using System;

namespace Zalsabex.Audio.AirPlay
{
    public static class AirPlayDebug
    {
        public static readonly Func<bool> Gate = BitsManagement.Bits.Gate("zalsabex.broker.transport.airplay_debug");
    }
}
