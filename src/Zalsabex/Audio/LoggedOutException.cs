/*
 * Plain exception subclass with only a parameterless constructor; it carries no message.
 */
namespace Zalsabex.Audio;

using System;

public class LoggedOutException : Exception
{
	public LoggedOutException() : base()
	{
	}
}
