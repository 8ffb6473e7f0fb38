namespace QuameRio
{
    /// <summary>
    /// A setting that is on, off, or left to whatever the surroundings say.
    /// </summary>
    public enum Tri
    {
        Unset,
        Yes,
        No,
    }
}
