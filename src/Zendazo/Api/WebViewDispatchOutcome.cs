namespace Zendazo.Api
{
    /// <summary>A dispatch's result and whether it came from a timed-out ask.</summary>
    public sealed class WebViewDispatchOutcome
    {
        /// <summary>
        /// TimedOut is set only when a remembered silence replaced the answer.
        /// </summary>
        public ActionResult? Result;
        public bool TimedOut;
    }
}
