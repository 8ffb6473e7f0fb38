namespace Zendazo.Api
{
    /// <summary>How a paced drag ended.</summary>
    public enum PacedDragOutcome
    {
        Completed,
        NotEngaged,
        PressLost,
        TargetLost,
    }
}
