using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace Sqlite.Kv;

// Classifies a database exception into the storage failures the operators
// decide on, so the match is made here, in one place.
public static class StorageErrors
{
  private const int SQLITE_IOERR_DATA = 8202;

  private const int SQLITE_IOERR_CORRUPTFS = 8458;

  /// <summary>Classifies a database exception into a storage failure.</summary>
  public static SqliteFailure Classify(Exception e)
  {
    if (e is not SqliteException sqlite)
      return SqliteFailure.Other;

    switch (sqlite.SqliteExtendedErrorCode)
    {
      // These extended codes share primary codes handled below, so they are matched first and kept
      // out of the disk and availability kinds.
      case raw.SQLITE_READONLY_DBMOVED or SQLITE_IOERR_DATA or SQLITE_IOERR_CORRUPTFS:
        return SqliteFailure.Other;
    }

    // The low byte of an extended code is its primary code; masking lets every extended variant
    // fall into its primary case.
    switch (sqlite.SqliteErrorCode & 0xFF)
    {
      case raw.SQLITE_PERM or raw.SQLITE_READONLY or raw.SQLITE_CANTOPEN:
        return SqliteFailure.StorageUnavailable;

      case raw.SQLITE_IOERR or raw.SQLITE_FULL:
        return SqliteFailure.CheckTheDisk;

      default:
        return SqliteFailure.Other;
    }
  }
}
