namespace Zalsabex.Broker.Transport
{
    /// <summary>
    /// Controls supported by the Squeezebox device.
    /// These are the controls sent to it and executed on it by Zalsabex.
    /// </summary>
    public enum SqueezeboxControl
    {
        /// <summary>
        /// Values are implicit and sequential. Toggles such as Shuffle and Repeat sit apart from
        /// explicit-state members such as ShuffleOn or RepeatAll, so each must be mapped on its
        /// own.
        /// </summary>
        VolumeUp,
        VolumeDown,
        PlayPause,
        Power,
        Previous,
        Pause,
        Next,
        Play,
        Shuffle,
        Repeat,
        Sleep,
        Mute,
        Stop,
        ShuffleOn,
        ShuffleOff,
        RepeatOff,
        RepeatOne,
        RepeatAll
    }
}
