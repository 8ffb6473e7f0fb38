/*
 * Device kinds. Unknown is 7 and later values follow it, while the default value 0 is Touchpad.
 */
namespace Zalsabex.Broker.Api
{
    public enum DeviceType : int
    {
        Touchpad = 0,
        PC = 1,
        ValbedorAppliance = 2,
        AndroidPhone = 3,
        AndroidTablet = 4,
        iOSPhone = 5,
        iOSTablet = 6,
        Unknown = 7,
        JalvonoAmp1 = 8,
        TeldeVel = 9,
    }
}
