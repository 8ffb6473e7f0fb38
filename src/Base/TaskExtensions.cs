using System;
using System.Threading.Tasks;

namespace Base;

public static class TaskExtensions
{
    /// <summary>
    /// Lets a task run on without anyone awaiting it; a fault it ends in is logged rather than
    /// left unobserved.
    /// </summary>
    public static void Forget(this Task task)
    {
        task.ContinueWith(t => Log.WriteException("[task] a task nobody awaited failed", t.Exception), TaskContinuationOptions.OnlyOnFaulted);
    }
}
