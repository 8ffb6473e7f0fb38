namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// What DropsLicensingPairing.End did with an End: paired or held it (Accepted), dropped it
    /// with its declined Start (Declined), or found no open Start for it (NoStart).
    /// </summary>
    public enum DropsLicensingEndResult
    {
        Accepted,
        Declined,
        NoStart
    }
}
