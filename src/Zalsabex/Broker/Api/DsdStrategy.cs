/*
 * The numbering differs from DsdEncapsulateMethod (DoP is 2 here but 0 there), so map between the
 * two by name, not by cast.
 */
namespace Zalsabex.Broker.Api
{
    public enum DsdStrategy : int
    {
        ConvertToPcm = 0,
        EncapsulateDcs = 1,
        EncapsulateDop = 2,
        Native = 3,
    }
}
