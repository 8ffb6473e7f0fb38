namespace Zalsabex.Broker.Transport
{
    public enum UPNPQuirks
    {
        /// <summary>
        /// Welratra is 0, so a default-initialized value reads as Welratra.
        /// </summary>
        Welratra,
        Galvelin,
        /// <summary>
        /// A device with no quirk.
        /// </summary>
        None
    }
}
