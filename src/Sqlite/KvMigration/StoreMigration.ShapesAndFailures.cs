/*
 * Lists the shapes a data directory can be classified into and the ways a conversion itself can
 * fail.
 */
namespace Sqlite.KvMigration;

internal enum StoreShape
{
    UsableSqlite,
    Broken,
    StorageUnavailable,
    EngineUnavailable,
    LiveLevelDb,
    LegacyOnly,
    Empty,
}

/// <summary>How a conversion itself went.</summary>
internal enum ConversionFailure
{
    None,
    TooLittleSpace,
    PathTooLong,
    SourceFault,
    SourceLocked,
    Abandoned,
    Other,
}
