namespace QuameRio
{
    /// <summary>The axis a touch, drag or wheel gesture moves along.</summary>
    public enum EventDirection
    {
        None,
        Horizontal,
        Vertical,
    }
}
