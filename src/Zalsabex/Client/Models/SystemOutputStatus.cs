using Zalsabex.LocalAudio;

namespace Zalsabex.Client.Models;

/// <summary>
/// What the system's audio output lets through. Audible is the default, reported while no reading
/// was taken.
/// </summary>
public enum SystemOutputStatus
{
    Audible = 0,
    /// <summary>The output volume is at zero.</summary>
    Silent,
    /// <summary>The operating system has the output muted.</summary>
    MutedByOs,
}

public static class SystemOutputRule
{
    /// <summary>
    /// A muted output counts as muted whatever its volume; an unmuted one at zero volume is silent.
    /// </summary>
    public static SystemOutputStatus StatusOf(SystemOutputReading reading)
        => reading.Muted ? SystemOutputStatus.MutedByOs
         : reading.Volume <= 0f ? SystemOutputStatus.Silent
         : SystemOutputStatus.Audible;
}
