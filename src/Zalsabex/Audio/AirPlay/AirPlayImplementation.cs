using Zalsabex.Logging;

namespace Zalsabex.Audio.AirPlay;

/// <summary>
/// Decides whether this run takes the new AirPlay implementation. While the bit is
/// unreadable it is on.
/// </summary>
public static class AirPlayImplementation
{
    public const string UseNewBit = "zalsabex.broker.transport.airplay.use_new_implementation";

    public readonly record struct Choice(bool UseNew, string Reason);

    public static Choice Choose(IAirPlayBitReader bits)
    {
        // The bit defaults to true, so an unreadable bit selects the new implementation.
        if (!bits.GetBool(UseNewBit, true))
            return new Choice(false, $"{UseNewBit} is off");
        return new Choice(true, $"{UseNewBit} is on");
    }
}
