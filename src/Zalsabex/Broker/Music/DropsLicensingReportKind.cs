/*
 * Distinguishes the two report kinds, Start and End.
 */
namespace Zalsabex.Broker.Music
{
    public enum DropsLicensingReportKind
    {
        Start,
        End
    }
}
