namespace Zalsabex.Broker.Transport;

// Tracks which format the device side has acknowledged after a setup request,
// and which setup request is the current one so that stale replies are ignored.
internal sealed class RaatSetupTracker<TFormat> where TFormat : class
{
    // The format the device side has confirmed, or null if no setup has completed yet.
    public TFormat PreparedFormat { get; private set; }

    /// <summary>
    /// Comparison goes through Equals on the confirmed format, and a null confirmed format never
    /// matches.
    /// </summary>
    public bool IsPreparedFor(TFormat format)
    {
        return PreparedFormat != null && PreparedFormat.Equals(format);
    }

    // Called when a setup request is sent; the returned token identifies the
    // matching reply in OnReply.
    public int SetupSent() { return _generation; }

    /// <summary>
    /// A token is current until TornDown advances the generation. Unprepared leaves tokens valid.
    /// </summary>
    public bool IsCurrent(int setup) { return setup == _generation; }

    // Applies the device's verdict on a setup request. Replies for a superseded
    // setup are ignored. A failure only forgets the prepared format when the
    // endpoint was torn down. Returns true iff the reply was current.
    public bool OnReply(int setup, bool success, bool endpointTeardown, TFormat format)
    {
        if (!IsCurrent(setup))
            return false;
        if (success)
            PreparedFormat = format;
        else if (endpointTeardown)
            PreparedFormat = null;
        return true;
    }

    // Clears just the prepared format, leaving the setup generation untouched.
    public void Unprepared() { PreparedFormat = null; }

    // Like Unprepared(), but also invalidates any outstanding setup replies.
    public void TornDown()
    {
        // The generation is advanced before clearing, so every token handed out earlier is refused
        // by OnReply. Wraparound would need 2^32 teardowns.
        ++_generation;
        PreparedFormat = null;
    }

    int _generation;
}
