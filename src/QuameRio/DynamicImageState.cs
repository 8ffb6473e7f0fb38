namespace QuameRio
{
    /// <summary>
    /// Whether a dynamic image is held by something drawn now, held by nothing (kept in the
    /// loader's most-recently-used list), or released for good.
    /// </summary>
    public enum DynamicImageState
    {
        Unreferenced,
        ImmediateReferenced,
        Final,
    }
}
