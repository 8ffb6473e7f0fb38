/*
 * Two exception types, one for failed authentication and one for a rejected version; each only
 * forwards an optional message to Exception.
 */
using System;

namespace Zalsabex.Audio.HQPlayer
{
	public class AuthenticationError : Exception
	{
        public AuthenticationError():
            base()
        {
        }
		public AuthenticationError(string message):
			base(message)
		{
		}
	}

	public class HQPlayerVersionError : Exception
	{
        public HQPlayerVersionError() :
            base()
        {
        }

		public HQPlayerVersionError(string message) :
			base(message)
		{
		}
	}
}
