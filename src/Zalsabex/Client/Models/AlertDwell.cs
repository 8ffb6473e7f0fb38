using System.Collections.Generic;

namespace Zalsabex.Client.Models
{
    // How long a transient banner stays after it appears, by its text key.
    public static class AlertDwell
    {
        // The short banner, for ordinary acknowledgements.
        public const int DefaultMs = 4000;

        // Longer, for banners that name something to act on.
        public const int ActionableMs = 15000;

        // Effectively "until it is closed": one day.
        public const int UntilClosedMs = 86400000;

        // Keyed on the produced text key.
        public static readonly IReadOnlySet<string> ActionableTextKeys =
            new HashSet<string> { "auth_error_hqplayer", "sig_error_hqplayer", "version_error_hqplayer" };

        public static readonly IReadOnlySet<string> UntilClosedTextKeys =
            new HashSet<string> { "airplay_unauthorized", "airplay_refuses_zalsabex", "airplay_not_accepted" };

        public static int For(string textkey)
        {
            // Until-closed keys are checked first, so a key in both sets gets the longer dwell.
            if (UntilClosedTextKeys.Contains(textkey))
                return UntilClosedMs;
            if (ActionableTextKeys.Contains(textkey))
                return ActionableMs;
            return DefaultMs;
        }
    }
}
