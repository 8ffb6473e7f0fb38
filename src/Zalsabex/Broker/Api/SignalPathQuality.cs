/*
 * Lists quality levels for paths and their stages; Inactive and None are separate members.
 */
namespace Zalsabex.Broker.Api
{
  public enum SignalPathQuality
  {
    Inactive,
    LowQuality,
    HighQuality,
    Lossless,
    Enhanced,
    None,
  }
}
