/*
 * Exposes the shared UnixPushCommandsBase behavior unchanged as the macOS type.
 */
using PlatformTools.Platform.Desktop;
using Base;


namespace PlatformTools.Platform.MacOS;

public sealed class UnixPushCommands : UnixPushCommandsBase;
