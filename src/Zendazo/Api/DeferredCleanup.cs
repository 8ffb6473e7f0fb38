using System;

namespace Zendazo.Api
{
    /// <summary>
    /// Cleanup whose lifetime is independent of the event that requested it.
    /// If scheduling the completion fails, it runs on the caller's thread and the
    /// failure is rethrown; a successful schedule finishes after the caller returns.
    /// </summary>
    internal static class DeferredCleanup
    {
        public static void Begin(
            Action requestStop,
            Action complete,
            Action<Action> schedule)
        {
            if (requestStop == null) throw new ArgumentNullException(nameof(requestStop));
            if (complete == null) throw new ArgumentNullException(nameof(complete));
            if (schedule == null) throw new ArgumentNullException(nameof(schedule));

            // The stop is requested synchronously, so the server is closed before the caller tries
            // to rebind the port.
            requestStop();
            try
            {
                schedule(complete);
            }
            catch
            {
                // If scheduling throws, the cleanup runs inline so shutdown still finishes, and
                // the scheduling error is then rethrown.
                complete();
                throw;
            }
        }
    }
}
