namespace QuameRio.WebView;

/// <summary>
/// Holds the current state root of a WebView integration.
/// </summary>
public sealed class StateTxn<TState> where TState : class
{
    /// <summary>
    /// Public and mutable: a new root is assigned here, it is not edited in place.
    /// </summary>
    public TState Root;
    public StateTxn(TState root) => Root = root;
}
