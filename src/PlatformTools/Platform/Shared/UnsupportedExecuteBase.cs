/*
 * Answers every execute request by completing it as NotSupported with a reason, rather than by
 * throwing.
 */
using Base;
using Zalsabex;
using Zalsabex.Moo;

namespace PlatformTools.Platform.Shared;

public abstract class UnsupportedExecuteBase : ISupportProcessRunner
{
    public virtual void Execute(MooRequestContext cx, MooMessage msg)
    {
        cx.Complete("NotSupported", new JDictionary() {{"reason", "execute not supported on this platform"}});
    }
}
