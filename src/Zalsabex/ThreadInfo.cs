/*
 * Builds a text label of the calling thread's managed id and name for diagnostics.
 */
using System;
using System.Threading;

namespace Zalsabex;

public static class ThreadInfo
{
    public static string Description
    {
        get
        {
            // An unnamed thread has a null Name, which interpolation renders as nothing.
            return $"Thread[Id={Environment.CurrentManagedThreadId}, Name={Thread.CurrentThread.Name}]";
        }
    }
}
