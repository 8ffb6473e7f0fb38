namespace Sqlite.KvMigration;

/// <summary>How a conversion attempt ended.</summary>
internal enum ConversionResult
{
    Failed,
    Refused,
    Migrated
}
