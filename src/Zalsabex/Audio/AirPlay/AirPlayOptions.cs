/*
 * Lists eleven named values, numbered implicitly from zero in order, so reordering changes them.
 */
namespace Zalsabex.Audio.AirPlay
{
    public enum AirPlayOptions
    {
        Announce,
        Setup,
        Record,
        Pause,
        Flush,
        Teardown,
        Options,
        GetParameter,
        SetParameter,
        Post,
        Get
    }
}
