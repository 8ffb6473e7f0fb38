/*
 * Kinds of volume control; None is 0, so a default-initialized value reads as None.
 */
namespace Zalsabex.Broker.Transport
{
    public enum RaatVolumeType
    {
        None,
        Number,
        Db,
        Incremental,
        HiddenNumber
    }
}
