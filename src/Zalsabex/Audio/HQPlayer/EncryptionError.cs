/*
 * Exception for encryption failures; it only forwards an optional message to Exception.
 */
using System;

namespace Zalsabex.Audio.HQPlayer
{
	public class EncryptionError : Exception
	{
		public EncryptionError ():
			base()
		{
		}
		
		public EncryptionError(string message):
			base(message)
		{
		}
	}
}
