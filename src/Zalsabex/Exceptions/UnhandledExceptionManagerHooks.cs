/*
 * Forwards exception handlers to the platform's UI-thread hook for unhandled exceptions.
 */
using System;


namespace Zalsabex.Exceptions
{
  public class UnhandledExceptionManagerHooks
    : IUnhandledExceptionManagerHooks
  {
    public void AddHandlerHook(Action<Exception> handler)
    {
      PlatformToolsAccess.UnhandledExceptionPlatform.AddUiThreadHook(handler);
    }
  }
}
