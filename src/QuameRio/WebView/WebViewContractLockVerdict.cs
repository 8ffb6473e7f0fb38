namespace QuameRio.WebView
{
    /// <summary>The outcome of checking a web view's contract against its recorded lock.</summary>
    public enum WebViewContractLockVerdict
    {
        NotVersioned,
        BadVersion,
        Recorded,
        Malformed,
        Regressed,
        Bumped,
        Unchanged,
        MissingBump,
    }
}
