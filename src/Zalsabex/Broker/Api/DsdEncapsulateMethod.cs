/*
 * DSD encapsulation kinds: DoP, DCS or unknown, with DoP as the default 0.
 */
namespace Zalsabex.Broker.Api
{
    public enum DsdEncapsulateMethod : int
    {
        EncapsulateDop = 0,
        EncapsulateDcs = 1,
        EncapsulateUnknown = 2,
    }
}
