/*
 * Enumerates physical and digital release formats, with Other as the catch-all.
 */
namespace Zalsabex.Broker.Api
{
  public enum ReleaseMediaFormat
  {
    CD,
    DigitalDownload,
    DVD,
    SACD,
    BluRay,
    Cassette,
    Vinyl,
    Other
  }
}
