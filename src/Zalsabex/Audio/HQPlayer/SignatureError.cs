/*
 * Exception for signature failures, forwarding an optional message to Exception.
 */
using System;

namespace Zalsabex.Audio.HQPlayer
{
	public class SignatureError : Exception
	{
		public SignatureError ():
			base()
		{
		}
		
		public SignatureError(string message):
			base(message)
		{
		}
	}
}
