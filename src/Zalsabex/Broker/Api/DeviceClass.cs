/*
 * Broad device categories. Unknown is 4, not 0, so a default value means Phone.
 */
namespace Zalsabex.Broker.Api
{
    public enum DeviceClass : int
    {
        Phone = 0,
        Tablet = 1,
        PC = 2,
        Appliance = 3,
        Unknown = 4,
    }
}
