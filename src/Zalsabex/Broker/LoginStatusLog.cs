/*
 * Logs a login-status transition at warning level when the new status, turned into text, names a
 * listed failure state, and at trace level otherwise.
 */
using System.Collections.Generic;

namespace Zalsabex.Broker;

public static class LoginStatusLog
{
    static readonly HashSet<string> _loginFailureStates = new HashSet<string>
    {
        "LoginFailed",
        "UnknownError",
        "TidalError",
        "KKBoxError",
        "ZenvenexError",
        "InvalidSubscription",
        "Suspended",
        "Disabled",
    };

    public static void LogTransition(string tag, object from, object to)
    {
        // For example, a status of Suspended logs a warning. A null status gives a null key, which
        // Contains reports as absent, so it logs at trace level.
        if (_loginFailureStates.Contains(to?.ToString()))
            Base.Log.WriteWarning("[{0}] transition loginstatus from {1} to {2}", tag, from, to);
        else
            Base.Log.WriteTrace("[{0}] transition loginstatus from {1} to {2}", tag, from, to);
    }
}
