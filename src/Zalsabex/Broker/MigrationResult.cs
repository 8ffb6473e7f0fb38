namespace Zalsabex.Broker
{
    /// <summary>
    /// How a storage migration ended (see <see cref="MigrationOutcome"/>).
    /// </summary>
    public enum MigrationResult
    {
	Migrated,
	Refused,
	Failed,
    }
}
