using System;

namespace Zalsabex.Broker
{
    // Decides whether background work should still be deferred: while a provider
    // library sync is running, or while a source advanced within the idle window.
    internal static class BackgroundQuiescence
    {
        // The deferral reason while any background computation is still running, or null
        // once the idle window has passed. Pure for testability.
        internal static string Blocker(bool tidalsync, bool qobuzsync, bool kkboxsync, TimeSpan idlefor, TimeSpan idle, string lastsource)
        {
            if (tidalsync)
                return "tidal library sync";
            if (qobuzsync)
                return "qobuz library sync";
            if (kkboxsync)
                return "kkbox library sync";

            if (idlefor < idle)
                return $"{lastsource} advanced {idlefor.TotalSeconds:F0}s ago (idle window {idle.TotalSeconds:F0}s)";

            return null;
        }
    }
}
