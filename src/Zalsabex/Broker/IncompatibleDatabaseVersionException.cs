/*
 * Carries why a database was refused, either built by a newer build or unopenable. The constructor
 * accepts only those two values and throws for any other.
 */
namespace Zalsabex.Broker;

public enum DatabaseRefusal
{
    NewerBuild = 1,
    CannotOpen = 2
}

public class IncompatibleDatabaseVersionException : Exception
{
    public DatabaseRefusal Refusal { get; }

    public IncompatibleDatabaseVersionException(DatabaseRefusal refusal, string message) : base(message)
    {
        Refusal = refusal switch
        {
            DatabaseRefusal.NewerBuild or DatabaseRefusal.CannotOpen => refusal,
            _ => throw new ArgumentOutOfRangeException(nameof(refusal))
        };
    }
}
