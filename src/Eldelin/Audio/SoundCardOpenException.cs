/*
 * Exception for failures to open a sound card, with a default message.
 */
using System;

namespace Eldelin.Audio {
	public class SoundCardOpenException : Exception {
		public SoundCardOpenException() : base("couldn't find compatible output parameters when opening sound card")
		{

		}

		/// <summary>
		/// Passes the caller's message through unchanged.
		/// </summary>
		public SoundCardOpenException(string s) : base(s)
		{
		}
	}
}
