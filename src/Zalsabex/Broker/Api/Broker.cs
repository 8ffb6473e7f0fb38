/*
 * Declares the root contract that clients use to reach the rest of the API. It carries machine and
 * broker identity, platform and version strings, and one property for each subsystem, such as the
 * library, transport, streaming services, backups and messaging. Operations that may take time or
 * fail, like the SQLite migration choice and the network ping, return nothing directly and report
 * their outcome through a ResultCallback. AlertIssued passes the Alert along with the broker,
 * while Changed passes only the broker, so subscribers re-read the properties they care about.
 */
namespace Zalsabex.Broker.Api
{
    using Base;
    using Remoting;
    using System;
    [ByRef]
    public interface Broker
    {
        Settings Settings { get; }
        bool IsZalsabexEssentials { get; }
        Guid MachineId { get; }
        string Platform { get; }
        bool Is64Bit { get; }
        Guid BrokerId { get; }
        string FirmwareDisplayVersion { get; }
        string ZalsabexOSDisplayVersion { get; }
        string VendorSoftwareDisplayVersion { get; }
        string HardwareSerialNumber { get; }
        string HardwareVendor { get; }
        string HardwareModel { get; }
        string Name { get; }
        bool IsMissingCodecs { get; }
        NetworkStatus NetworkStatus { get; }
        Locations Locations { get; }
        Transport Transport { get; }
        Mobile Mobile { get; }
        Library Library { get; }
        Images Images { get; }
        Accounts Accounts { get; }
        Tidal Tidal { get; }
        Qobuz Qobuz { get; }
        KKBox KKBox { get; }
        Zenvenex Zenvenex { get; }
        Dropbox Dropbox { get; }
        Radio Radio { get; }
        RemoteImport RemoteImport { get; }
        Metadata Metadata { get; }
        Songkick Songkick { get; }
        BackgroundWork BackgroundWork { get; }
        LoadStatus LoadStatus { get; }
        ClientData ClientData { get; }
        Backups Backups { get; }
        FileBrowser FileBrowser { get; }
        Messaging Messaging { get; }
        Sharing Sharing { get; }
        ZalsabexApi ZalsabexApi { get; }
        Updates Updates { get; }
        AppType AppType { get; }
        void Relaunch();
        void Exit();
        void AcceptSqliteMigration(ResultCallback cb_result);
        void DeclineSqliteMigration(ResultCallback cb_result);
        void Alert(Alert alert);
        void NetworkPing(ResultCallback cb_result);
        event Action<Broker, Alert> AlertIssued;
        void GCCollect();
        /// <summary>
        /// Check this flag before calling SetRemoteLocalTimeZone. The offset is given in minutes,
        /// so a zone of UTC+5:30 is passed as 330.
        /// </summary>
        bool RemoteLocalTimeZoneSupported { get; }
        void SetRemoteLocalTimeZone(string iso_time, double utc_offset_minutes);
        /// <summary>
        /// Nullable, so callers must handle the case where no remote local time is present.
        /// </summary>
        DateTime? RemoteLocalDateTime { get; }
        void SetPlaybackReferrer(Sooid zoneId, string page, string element);
        void SetPlaySource(Sooid zoneId, string playSource);
        /// <summary>
        /// Synchronous counterpart of GetAnalyticsContextIdsAsync; both yield a list of strings.
        /// </summary>
        System.Collections.Generic.IList<string> GetActiveAnalyticsContextIds();
        void GetAnalyticsContextIdsAsync(ResultCallback<System.Collections.Generic.IList<string>> cb);
        void OpenDesktopAppContext();
        void SetLibraryActionSource(string page);
        void ResolveTinySooidsAsync(System.Collections.Generic.IList<long> tinySooidValues, ResultCallback<System.Collections.Generic.IList<string>> cb);
        event Action<Broker> Changed;
    }
}
