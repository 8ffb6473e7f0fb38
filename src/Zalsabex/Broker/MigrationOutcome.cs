using System;

namespace Zalsabex.Broker
{
    /// <summary>
    /// Summarises a migration; RequiredBytes and AvailableBytes carry meaning only when the
    /// migration is refused.
    /// </summary>
    public class MigrationOutcome
    {
	/// <summary>What happened.</summary>
	public MigrationResult Result;

	/// <summary>Human-readable explanation of the outcome.</summary>
	public string Message;

	/// <summary>For <see cref="MigrationResult.Refused"/>: bytes required on the destination.</summary>
	public long RequiredBytes;

	/// <summary>For <see cref="MigrationResult.Refused"/>: bytes available on the destination.</summary>
	public long AvailableBytes;

	/// <summary>Number of database entries the migration processed.</summary>
	public long Entries;

	/// <summary>Duration of the migration.</summary>
	public TimeSpan Elapsed;

	/// <summary>True if the data was actually migrated.</summary>
	public bool Migrated => Result == MigrationResult.Migrated;

	/// <summary>True if the migration was refused.</summary>
	public bool Refused => Result == MigrationResult.Refused;
    }
}
