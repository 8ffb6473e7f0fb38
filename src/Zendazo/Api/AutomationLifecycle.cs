namespace Zendazo.Api
{
    /// <summary>
    /// The automation switch's answers to the core's lifecycle notes.
    /// </summary>
    public static class AutomationLifecycle
    {
        /// <summary>
        /// Where a note leaves the switch: on after init, off after shutdown, and
        /// <see langword="null"/> (no decision) on suspend and restart; any other note turns it off.
        /// </summary>
        public static bool? EnabledAfter(ApiLifecycle e) => e switch
        {
            ApiLifecycle.Init => true,
            ApiLifecycle.Shutdown => false,
            ApiLifecycle.Suspend => null,
            ApiLifecycle.Restart => null,
            _ => false,
        };
    }
}
