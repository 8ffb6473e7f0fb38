/*
 * Exception type that carries only a message and adds no members of its own.
 */
using System;

namespace Zalsabex.Exceptions
{
  public class CriticalTraceException
    : Exception
  {
    public CriticalTraceException(string message) : base(message)
    {
    }
  }
}
