namespace Zalsabex.Audio.HQPlayer
{
    /// <summary>
    /// The Status reply's numeric state attribute, cast as it is read.
    /// </summary>
    public enum HQPlayerTransportState
    {
        Stopped = 0,
        Paused = 1,
        Playing = 2,
    }
}
