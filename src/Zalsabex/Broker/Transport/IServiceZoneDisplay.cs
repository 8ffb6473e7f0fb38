namespace Zalsabex.Broker.Transport
{
    /// <summary>
    /// A zone display that an extension offers through the extension API, as opposed to one that
    /// a device backend provides.
    /// </summary>
    internal interface IServiceZoneDisplay : IZoneDisplay
    {
    }
}
