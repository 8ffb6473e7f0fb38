namespace QuameRio;

/// <summary>
/// Arrange-request coalescing for one panel: tracks whether a request is pending and whether a
/// transition has been asked for it.
/// </summary>
public struct LayoutRequest
{
    bool _requested, _forTransition;

    /// <summary>True when a request is pending.</summary>
    public bool Own => _requested;

    /// <returns>False for a marked request while no transition is pending; otherwise true, and
    /// any pending transition is consumed.</returns>
    public bool Request(bool marked)
    {
        // A request is always recorded as pending, even when it returns false.
        _requested = true;
        // A marked request leaves any pending transition unconsumed for a later unmarked request.
        if (marked && !_forTransition) return false;
        _forTransition = false;
        return true;
    }

    /// <returns>True when an unmarked request records a pending transition; a marked one records
    /// nothing.</returns>
    public bool ForTransition(bool marked)
    {
        // Only unmarked requests can arm a transition; a marked one leaves the flag unchanged.
        if (marked) return false;
        _forTransition = true;
        return true;
    }

    public void Clear() { _requested = false; _forTransition = false; }
}
