/*
 * Lets code register an Action<Exception> callback as a handler hook.
 */
using System;

namespace Zalsabex.Exceptions;

public interface IUnhandledExceptionManagerHooks
{
    void AddHandlerHook(Action<Exception> handler);
}
