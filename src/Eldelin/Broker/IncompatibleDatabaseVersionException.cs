/*
 * Exception type that carries no message or data beyond itself.
 */
using System;

namespace Eldelin.Broker
{
	public class IncompatibleDatabaseVersionException : Exception
	{
		public IncompatibleDatabaseVersionException()
		{
		}
	}
}
