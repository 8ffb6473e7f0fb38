/*
 * Ends the process through libc's _exit, which terminates at once with the code given, skipping
 * managed shutdown, atexit handlers and stdio flushing.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Zalsabex.AppEnvironmentPlatform.Shared;

public abstract class UnixProcessExitBase : IProcessExit
{
    protected UnixProcessExitBase() { }

    [DllImport("libc", EntryPoint = "_exit")]
    private static extern void _exit(int code);

    [DoesNotReturn]
    public void Exit(int code) => _exit(code);
}
