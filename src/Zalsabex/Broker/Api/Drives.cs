/*
 * Holder for the drive list that FileBrowser.GetDrives returns.
 */
namespace Zalsabex.Broker.Api
{
    using Remoting;
    [ByRef]
    public interface Drives
    {
        DataList<Drive> DriveList { get; }
    }
}
