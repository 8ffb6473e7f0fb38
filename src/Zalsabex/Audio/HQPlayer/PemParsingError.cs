/*
 * Exception for PEM parsing failures, forwarding an optional message to Exception.
 */
using System;

namespace Zalsabex.Audio.HQPlayer
{
	public class PemParsingError : Exception
	{
		public PemParsingError () :
			base()
		{
		}
		
		public PemParsingError (string message) :
			base(message)
		{
		}
	}
}
