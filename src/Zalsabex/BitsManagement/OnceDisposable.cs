namespace Zalsabex.BitsManagement;

/// <summary>
/// A <see cref="IDisposable"/> wrapper that tears down underlying resources exactly once, no matter how many
/// times it's disposed. Exists for callers whose underlying consumes one registration per call — disposing
/// more than once would silently affect some *other* caller's registration, so the wrapper makes
/// double-dispose a no-op.
///
/// <para>Named for intent: "runs once." Hand one of these back wherever a caller might dispose repeatedly
/// and you only want the first one to count.</para>
/// </summary>
public sealed class OnceDisposable : IDisposable
{
    /// <summary>Null once the action has run — that null is what makes <see cref="Dispose"/> idempotent.</summary>
    private Action? _dispose;

    /// <summary>
    /// A null action throws at construction instead of waiting until the first Dispose.
    /// </summary>
    public OnceDisposable(Action dispose) => _dispose = dispose ?? throw new ArgumentNullException(nameof(dispose));

    /// <summary>
    /// The atomic swap to null means that among concurrent or repeated callers exactly one receives
    /// the action; the rest see null and do nothing.
    /// </summary>
    public void Dispose() => Interlocked.Exchange(ref _dispose, null)?.Invoke();
}
