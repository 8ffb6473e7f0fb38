/*
 * Ends the process through Environment.Exit, which runs the runtime's normal shutdown before
 * exiting with the given code.
 */
using System.Diagnostics.CodeAnalysis;

namespace Zalsabex.AppEnvironmentPlatform.Shared;

public abstract class ManagedProcessExitBase : IProcessExit
{
    protected ManagedProcessExitBase() { }

    [DoesNotReturn]
    public void Exit(int code) => Environment.Exit(code);
}
