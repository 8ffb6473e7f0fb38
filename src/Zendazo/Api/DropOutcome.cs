namespace Zendazo.Api
{
    /// <summary>
    /// The two outcomes of a drop — accepted, or declined. A refusal carries the client's
    /// reason, so a user can be told why a drop went nowhere.
    /// </summary>
    public readonly struct DropOutcome
    {
        /// <summary>The reason a refusal reports when the client gave none.</summary>
        public const string NoReasonGiven = "the client declined without giving a reason";

        /// <summary>
        /// The default struct value has this false and no reason, so default(DropOutcome) reads as
        /// a refusal with NoReasonGiven.
        /// </summary>
        private readonly bool _accepted;

        private readonly string _declineReason;

        private DropOutcome(bool accepted, string declineReason)
        {
            _accepted = accepted;
            // The raw reason is kept as given; an empty or null one is only replaced when
            // DeclineReason is read.
            _declineReason = declineReason;
        }

        /// <summary>True for <see cref="Ok"/>.</summary>
        public bool Accepted => _accepted;

        /// <summary>
        /// The reason to report for a refusal — See <see cref="NoReasonGiven"/> when the
        /// client supplied none. Always null when <see cref="Accepted"/>.
        /// </summary>
        public string DeclineReason => _accepted ? null : (string.IsNullOrEmpty(_declineReason) ? NoReasonGiven : _declineReason);

        /// <summary>The client took every offered payload.</summary>
        public static DropOutcome Ok() => new DropOutcome(true, null);

        /// <summary>The client refused, with its reason.</summary>
        public static DropOutcome Declined(string reason) => new DropOutcome(false, reason);
    }
}
