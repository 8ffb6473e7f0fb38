using LevelDb.Platform.Shared;

namespace LevelDb.Platform.Windows;

/// <summary>
/// Adds nothing to its base; free-space checking is inherited unchanged.
/// </summary>
public sealed class WindowsLevelDbStorageCheck : DriveInfoLevelDbStorageCheckBase
{
}

/// <summary>
/// Memory release is inherited from LibcLevelDbFreeBase as is.
/// </summary>
public sealed class WindowsLevelDbFree : LibcLevelDbFreeBase
{
}

public sealed class DefaultLevelDbCompression : DefaultLevelDbCompressionBase
{
}
