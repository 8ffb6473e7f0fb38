using System;

namespace Zalsabex.Audio.UPnP
{
	/// <summary>
	/// A discovery message or device description that can't be used: missing headers, an
	/// unreachable device, or a description that doesn't parse.
	/// </summary>
	public class InvalidDeviceInfoException : Exception
	{
		public InvalidDeviceInfoException(string message) : base(message)
		{
		}

		public InvalidDeviceInfoException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
