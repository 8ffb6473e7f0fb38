/*
 * Translates numeric KKBox error codes into shared Base.Status values, so callers can branch on a
 * small set of statuses instead of raw codes. The using static directive brings Base.Status
 * members such as UnexpectedError into scope. ToStatus is an int extension that returns one of
 * these statuses and logs a warning for code 0 and for unlisted codes.
 */
using static Base.Status;

namespace Zalsabex.KKBox {
	
	public static class KKBoxStatus {
		public static readonly Base.Status BadRequest = new Base.Status("BadRequest");
		public static readonly Base.Status InvalidSubscription = new Base.Status("InvalidSubscription");
		public static readonly Base.Status InvalidAuthentication = new Base.Status("InvalidAuthentication");
		public static readonly Base.Status InvalidAccessToken = new Base.Status("InvalidAccessToken");
		public static readonly Base.Status InvalidClient = new Base.Status("InvalidClient");
		public static readonly Base.Status NotAuthorizedForTerritory = new Base.Status("NotAuthorizedForTerritory");
		public static readonly Base.Status PlayingOnAnotherDevice = new Base.Status("PlayingOnAnotherDevice");
		public static readonly Base.Status InvalidTrack = new Base.Status("InvalidTrack");
		public static readonly Base.Status InvalidDevice = new Base.Status("InvalidDevice");
		public static readonly Base.Status NoResourceForQuality = new Base.Status("NoResourceForQuality");

        /// <summary>
        /// This status does not come from any KKBox error code; it is returned only for code 0 with
        /// one of the known messages below.
        /// </summary>
        public static readonly Base.Status EmptyList = new Base.Status("EmptyList");

        /// <summary>
        /// The message is only consulted for code 0. Several codes can share one status: 40301002,
        /// 40301003 and 40304001 all return InvalidAccessToken.
        /// </summary>
        public static Base.Status ToStatus(this int kkbox_error, string message = null)
		{
			switch (kkbox_error) {
				case 40002001:
				case 40002005:				return BadRequest;
				case 40104001:				return InvalidSubscription;
				case 40301001:				return InvalidAuthentication;
				case 40301002:
				case 40301003:
				case 40304001:				return InvalidAccessToken;
				case 40303001:
				case 40303002:
				case 40303003:				return InvalidClient;
				case 40311001:				return NotAuthorizedForTerritory;
				case 40322001:				return PlayingOnAnotherDevice;
                
				case 40411001:				return InvalidTrack;
                
				case 50022001:
				case 50022002:				return InvalidDevice;
                
				case 50311001:				return NoResourceForQuality;

                case 0:

                    Base.Log.WriteWarning("[kkbox/proxy] 0 error code, message: {0}", message);

                    // The match is exact and case-sensitive, so any other text, including a null
                    // message, falls through to UnexpectedError.
                    switch (message)
                    {
                        case "User does not have any album collection":
                        case "No favorite for this user":
                        case "User does not have any playlist collection":
                            return EmptyList;  // 2025-06-04, it turned out that KKBox can return a "0" error code....and then an error message in that case, instead of relying on the HttpStatusCode for this information
                    }

					return UnexpectedError;

				// Unlisted codes are logged with their number before being reported as
				// UnexpectedError.
				default:
					Base.Log.WriteWarning("[kkbox/proxy] unrecognized error code {0}", kkbox_error);
					return UnexpectedError;
			}
		}
	}
}
