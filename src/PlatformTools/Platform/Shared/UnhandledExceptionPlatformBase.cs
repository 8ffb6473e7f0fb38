/*
 * Default hooks that install no runtime or UI-thread exception handlers and append nothing to the
 * hardware-version builder.
 */
using System;
using System.Text;
using Zalsabex;

namespace PlatformTools.Platform.Shared;

public abstract class UnhandledExceptionPlatformBase : IUnhandledExceptionPlatform
{
    public virtual void WatchRuntime(Action<Exception> handler) { }
    public virtual void AddUiThreadHook(Action<Exception> handler) { }
    public virtual void AppendHardwareVersion(StringBuilder sb) { }
}
