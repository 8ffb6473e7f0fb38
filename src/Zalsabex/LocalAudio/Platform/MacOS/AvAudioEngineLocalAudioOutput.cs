/*
 * Gives the macOS layer a sealed output type that inherits all behaviour from its base.
 */
namespace Zalsabex.LocalAudio.Platform.MacOS;

public sealed class AvAudioEngineLocalAudioOutput : Apple.AvAudioEngineLocalAudioOutputBase {
}
