/*
 * Defines Tidal-specific status values beside the shared Base.Status ones and turns integer error
 * codes from the Tidal service into a Base.Status through an extension method on int. Many codes
 * collapse onto one shared status, while others get a status of their own defined here. Codes the
 * switch does not list are logged as warnings and reported as UnexpectedError.
 */
namespace Zalsabex.Tidal
{
    /// <summary>
    /// The class is static so that ToStatus can be declared as an extension method on int.
    /// </summary>
    public static class TidalStatus
    {
        /// <summary>
        /// Each field holds one instance created when the class is first used, and ToStatus hands
        /// back these same objects rather than creating new ones.
        /// </summary>
        public static readonly Base.Status PagingError = new Base.Status("PagingError");
        public static readonly Base.Status BadRequest = new Base.Status("BadRequest");
        public static readonly Base.Status AccountSuspended = new Base.Status("AccountSuspended");
        public static readonly Base.Status InvalidAuthorizationCode = new Base.Status("InvalidAuthorizationCode");
        public static readonly Base.Status NoPlayTimeLeft = new Base.Status("NoPlayTimeLeft");
        public static readonly Base.Status PremiumOnly = new Base.Status("PremiumOnly");
        public static readonly Base.Status InvalidTrack = new Base.Status("InvalidTrack");
        public static readonly Base.Status InvalidSubscriptionForClient = new Base.Status("InvalidSubscriptionForClient");
        public static readonly Base.Status InvalidSubscription = new Base.Status("InvalidSubscription");
        public static readonly Base.Status InvalidSubscriptionForSoundQuality = new Base.Status("InvalidSubscriptionForSoundQuality");
        public static readonly Base.Status InvalidEmail = new Base.Status("InvalidEmail");
        public static readonly Base.Status InvalidPassword = new Base.Status("InvalidPassword");
        public static readonly Base.Status AccessTokenInvalid = new Base.Status("AccesTokenInvalid");
        public static readonly Base.Status MissingSessionId = new Base.Status("MissingSessionId");
        public static readonly Base.Status FavoritesLimitReached = new Base.Status("FavoritesLimitReached");

        /// <summary>
        /// Called as code.ToStatus(). The mapping is many-to-one, so the original code cannot be
        /// recovered from the returned status.
        /// </summary>
        public static Base.Status ToStatus(this int tidal_error)
        {
            switch (tidal_error)
            {
                // 999, 9001 and 11001 give the same result as the default branch but skip the
                // warning, which marks them as expected codes.
                case 999: return Base.Status.UnexpectedError;
                case 1001: return TidalStatus.PagingError;
                case 1002: return TidalStatus.BadRequest;
                case 2001: return Base.Status.NotFound;
                // Unauthorized is shared by 3001, 3009, 4006, 6002, 7001 and 9003, and NotFound by
                // 2001, 3002 and 3004.
                case 3001: return Base.Status.Unauthorized;
                case 3002: return Base.Status.NotFound;
                case 3004: return Base.Status.NotFound;
                case 3006: return TidalStatus.AccountSuspended;
                case 3009: return Base.Status.Unauthorized;
                case 3010: return TidalStatus.InvalidAuthorizationCode;
                case 4001: return TidalStatus.NoPlayTimeLeft;
                case 4002: return TidalStatus.PremiumOnly;
                case 4005: return TidalStatus.InvalidTrack;
                case 4006: return Base.Status.Unauthorized;
                case 5001: return TidalStatus.InvalidSubscriptionForClient;
                case 5002: return TidalStatus.InvalidSubscription;
                case 5003: return TidalStatus.InvalidSubscriptionForSoundQuality;
                // 6001 and 11003 both map to AccessTokenInvalid.
                case 6001: return TidalStatus.AccessTokenInvalid;
                case 6002: return Base.Status.Unauthorized;
                case 6005: return TidalStatus.MissingSessionId;
                case 7001: return Base.Status.Unauthorized;
                case 7002: return Base.Status.InvalidOperation;
                case 7004: return TidalStatus.FavoritesLimitReached;
                case 8001: return Base.Status.QuotaExceeded;
                case 9001: return Base.Status.UnexpectedError;
                case 9002: return TidalStatus.InvalidEmail;
                case 9003: return Base.Status.Unauthorized;
                case 9004: return TidalStatus.InvalidPassword;
                case 11001: return Base.Status.UnexpectedError;
                // 11002 and 11101 both mean NotLoggedIn.
                case 11002: return Base.Status.NotLoggedIn;
                case 11003: return TidalStatus.AccessTokenInvalid;
                case 11101: return Base.Status.NotLoggedIn;
                // Any unlisted value, such as 0 or a negative number, ends here: it is written to
                // the log with the code and then treated as UnexpectedError.
                default:
                    Base.Log.WriteWarning("[tidal/proxy] unrecognized error code {0}", tidal_error);
                    return Base.Status.UnexpectedError;
            }
        }
    }
}
