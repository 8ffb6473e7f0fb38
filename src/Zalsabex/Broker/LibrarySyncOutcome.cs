namespace Zalsabex.Broker {

    /// <summary>
    /// How a library sync ended, as the <c>LIBRARY_SYNC</c> analytics payload reports it.
    /// </summary>
    public enum LibrarySyncOutcome {
        Success,
        Aborted,
        Failed,
    }
}
