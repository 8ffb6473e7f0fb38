namespace Zalsabex.BitsManagement;

/// <summary>
/// Where remote callbacks are delivered.
/// </summary>
public interface IBitDispatcher
{
    /// <summary>
    /// An opaque "where this work should run" token, taken on the caller's own
    /// thread. <c>null</c> means there is no ambient context to honour.
    /// </summary>
    object? Capture();

    /// <summary>
    /// Runs <paramref name="callback"/> later, under the context
    /// <paramref name="captured"/> took.
    /// </summary>
    void Post(object? captured, System.Action callback);

    /// <summary>
    /// Runs <paramref name="callback"/> once every <paramref name="intervalMs"/>
    /// milliseconds.
    /// </summary>
    void SchedulePeriodic(int intervalMs, System.Action callback);
}
