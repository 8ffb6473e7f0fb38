namespace QuameRio
{
    /// <summary>The phase of a trackpad scroll gesture: still moving, released, or cancelled.</summary>
    public enum WheelPhase
    {
        InProgress,
        Final,
        Canceled,
    }
}
