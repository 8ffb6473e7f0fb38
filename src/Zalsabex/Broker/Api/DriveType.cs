/*
 * Kinds of drive: attached storage, network shares, Dropbox, home and NAS.
 */
namespace Zalsabex.Broker.Api
{
    public enum DriveType : int
    {
        Attached = 0,
        Share = 1,
        Dropbox = 2,
        Home = 3,
        NAS = 4,
    }
}
