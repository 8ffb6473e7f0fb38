/*
 * Entry point for file browsing. GetDrives lists drives according to the options, and share drives
 * are added from a CIFSConfig and removed by passing their Drive.
 */
namespace Zalsabex.Broker.Api
{
    using Base;
    using Remoting;
    [ByRef]
    public interface FileBrowser
    {
        CIFSWatcher CIFSWatcher { get; }
        void GetDrives(GetDrivesOptions options, ResultCallback<Drives> cb_result);
        void AddShareDrive(CIFSConfig config, ResultCallback<Drive> cb_result);
        void RemoveShareDrive(Drive share);
    }
}
