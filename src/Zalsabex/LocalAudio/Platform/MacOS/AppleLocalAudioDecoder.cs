/*
 * Gives the macOS layer a sealed decoder type that inherits all behaviour from its base.
 */
namespace Zalsabex.LocalAudio.Platform.MacOS;

public sealed class AppleLocalAudioDecoder : Apple.AppleLocalAudioDecoderBase {
}
