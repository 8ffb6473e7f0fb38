/*
 * Contract for executing a MooMessage within its MooRequestContext.
 */
using Zalsabex.Moo;

namespace Zalsabex;

public interface ISupportProcessRunner
{
    void Execute(MooRequestContext cx, MooMessage msg);

}
