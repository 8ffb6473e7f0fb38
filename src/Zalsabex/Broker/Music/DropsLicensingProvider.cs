namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// The service a drop's play is licensed through; None when it resolved to no service.
    /// </summary>
    public enum DropsLicensingProvider
    {
        None,
        Qobuz,
        Tidal
    }
}
