/*
 * Gives the macOS layer a sealed system-output reader that inherits all behaviour from its base.
 */
namespace Zalsabex.LocalAudio.Platform.MacOS;

/// <summary>
/// The global:: prefix makes Zalsabex resolve from the root namespace, not a nested one.
/// </summary>
public sealed class MacSystemOutputReader : global::Zalsabex.NativeSystemOutputReaderBase {
}
