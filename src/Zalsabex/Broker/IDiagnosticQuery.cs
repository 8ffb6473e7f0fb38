namespace Zalsabex.Broker
{
    /// <summary>
    /// What the query trace prints for a living query: a short key that groups queries with the same
    /// criteria, and a readable description of them. Either may be null.
    /// </summary>
    public interface IDiagnosticQuery
    {
	string DiagKey { get; }
	string DiagDescription { get; }
    }
}
