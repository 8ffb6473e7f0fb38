/*
 * Seals three shared base classes as concrete types; none adds members, so each behaves exactly as
 * its base.
 */
using LevelDb.Platform.Shared;

namespace LevelDb.Platform.MacOS;

public sealed class DriveInfoLevelDbStorageCheck : DriveInfoLevelDbStorageCheckBase
{
}

public sealed class LibcLevelDbFree : LibcLevelDbFreeBase
{
}

public sealed class DefaultLevelDbCompression : DefaultLevelDbCompressionBase
{
}
