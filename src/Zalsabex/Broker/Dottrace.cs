namespace Zalsabex.Broker
{
    /// <summary>
    /// What the broker does with the profiler tooling on ZalsabexOS: nothing, install it, or
    /// remove it.
    /// </summary>
    internal enum DottraceAction
    {
        None,
        Provision,
        Teardown,
    }

    /// <summary>
    /// Whether the profiler's control is shown on ZalsabexOS; None off ZalsabexOS.
    /// </summary>
    internal enum DottraceControl
    {
        None,
        Show,
        Hide,
    }

    /// <summary>
    /// One call to the local profiler service.
    /// </summary>
    internal enum DottraceStep
    {
        Prepare,
        Teardown,
    }
}
