/*
 * Bundles the environment, the source stream and the volume-leveling flag used to start a stream.
 */
namespace Zalsabex.Broker.Transport;

public sealed class StartStreamParameters
{
    public Zalsabex.Audio.AudioEnv Env { get; set; }
    public Zalsabex.Audio.AudioStream Stream { get; set; }
    public bool IsVolumeLevelingEnabled { get; set; }
}
