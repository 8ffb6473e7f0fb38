/*
 * Exposes the shared ProcessExecuteBase behavior unchanged as the macOS type.
 */
using PlatformTools.Platform.Desktop;
using Base;


namespace PlatformTools.Platform.MacOS;

public sealed class ProcessExecute : ProcessExecuteBase;
