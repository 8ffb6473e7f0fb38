namespace Zalsabex;

// Marks the faults of abandoned tasks as observed, so that an exception of a
// task nobody awaits any more does not surface as an unobserved task exception.
using System.Threading.Tasks;

public static class TaskFaults
{
    public static void Observe(params Task[] tasks)
    {
        foreach(Task t in tasks)
            if(t != null && t.IsFaulted) { _ = t.Exception; }
    }
}
