namespace QuameRio.WebView
{
    /// <summary>The outcome of a page's contract handshake.</summary>
    public sealed record HandshakeArgs(string integration, string contract, string hash, bool accepted, string reason);

    /// <summary>A page was shown again (or for the first time).</summary>
    public sealed record ResumeArgs(bool firstShow, string reason);

    /// <summary>A page was suspended.</summary>
    public sealed record SuspendArgs(string reason);

    /// <summary>A page was closed.</summary>
    public sealed record CloseArgs(string reason);
}
