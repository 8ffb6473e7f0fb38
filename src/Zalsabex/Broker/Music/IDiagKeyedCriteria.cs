namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Query criteria that can name themselves for the query trace: the bytes are the shared query
    /// key of the request.
    /// </summary>
    public interface IDiagKeyedCriteria
    {
        byte[] BuildDiagKeyBytes();
        string DiagDescription { get; }
    }
}
