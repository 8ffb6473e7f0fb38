/*
 * Exposes the shared ModelAppLaunchedBase behavior unchanged as the macOS type.
 */
namespace PlatformTools.Platform.MacOS;

using PlatformTools.Platform.Shared;

public sealed class ModelAppLaunched : ModelAppLaunchedBase;
