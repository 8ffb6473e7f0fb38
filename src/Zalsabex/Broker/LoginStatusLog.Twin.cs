/*
 * Logs a login status change as a warning when the new status's ToString text exactly matches a
 * listed failure name, and as a trace otherwise. A null new status is looked up as null, which the
 * set does not hold, so it logs at trace.
 */
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker
{
    public static class LoginStatusLog
    {
        private static readonly HashSet<string> _loginFailureStates = new HashSet<string>
        { "LoginFailed", "UnknownError", "TidalError", "KKBoxError", "ZenvenexError", "InvalidSubscription", "Suspended", "Disabled" };

        public static void LogTransition(string tag, object from, object to)
        {
            if (_loginFailureStates.Contains(to?.ToString()))
                Log.WriteWarning("[{0}] transition loginstatus from {1} to {2}", tag, from, to);
            else
                Log.WriteTrace("[{0}] transition loginstatus from {1} to {2}", tag, from, to);
        }
    }
}
