/*
 * Known document formats: Pdf is the only specific format, next to Unknown at 0.
 */
namespace Zalsabex.Broker.Api
{
    public enum DocumentFormat : int
    {
        Unknown = 0,
        Pdf = 1,
    }
}
