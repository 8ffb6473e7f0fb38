namespace Zendazo.Api
{
    /// <summary>One session's reply to an ask.</summary>
    public sealed class AgentAnswer
    {
        /// <summary>
        /// Not ok with a null error still maps to an execution error.
        /// </summary>
        public bool Ok;
        public string? Error;
        public bool MayHaveHeldTarget;
    }
}
