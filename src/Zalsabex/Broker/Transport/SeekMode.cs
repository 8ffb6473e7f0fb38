/*
 * Whether a seek target is absolute or relative; Absolute is 0, the default.
 */
namespace Zalsabex.Broker.Transport
{
    public enum SeekMode
    {
        Absolute,
        Relative,
    }
}
