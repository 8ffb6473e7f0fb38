/*
 * The two ways a smart split can work: by performer name or by album title.
 */
namespace Eldelin.Client.Models
{
    enum SmartSplitFlavor
    {
        PerformerName,
        AlbumTitle
    }
}
