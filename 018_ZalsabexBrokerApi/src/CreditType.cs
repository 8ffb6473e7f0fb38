namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Integer values are part of the wire contract; Unknown is 0.
    /// </summary>
    public enum CreditType : int
    {
        Unknown = 0,
        Composer = 1,
        Conductor = 2,
        MainPerformer = 3,
        Performer = 4,
        Ensemble = 5,
        Production = 6,
    }
}
