/*
 * Lists one host's SMB shares on a worker thread and reports the result through a callback, while
 * host discovery only reports an immediate success. ScanHostForShares captures the caller's
 * CallingThread, runs _ListShares with Task.Run, and posts the outcome back to that context.
 * _ListShares resolves an address, connects, logs in, lists the shares and maps each NTStatus to a
 * Status. The client is disconnected on every path after a successful connect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Base;
using SMBLibrary;
using SMBLibrary.Client;

namespace Zalsabex.Broker.FileBrowser
{
    /// <summary>
    /// Looks at SMB servers for the file browser. A host's shares are listed over SMB 2 with the
    /// given account (SMBLibrary); the "Guest" account counts as a guest session. Finding hosts
    /// on the network is the host's network browse service, which this machine lacks: ScanHosts
    /// reports none and succeeds, so hosts are added by address. Callbacks run on the calling
    /// thread.
    /// </summary>
    public static class CIFSScanner
    {
        public sealed class CIFSShare
        {
            public string ShareName { get; set; }
        }

        public sealed class CIFSShareScanResult
        {
            public IList<CIFSShare> Shares { get; set; }
            /// <summary>
            /// Set only when the username passed in is exactly Guest, case-sensitive. It reflects
            /// the request, not anything the server reports.
            /// </summary>
            public bool IsGuest { get; set; }
        }

        /// <summary>
        /// ev_added is never invoked, so no host is reported. The success status goes through the
        /// captured context's Post rather than a direct call.
        /// </summary>
        public static void ScanHosts(Action<string, string, string> ev_added, ResultCallback cb_result)
        {
            var cx = CallingThread.Current;
            cx.Post(() => cb_result(Status.Success));
        }

        public static void ScanHostForShares(string name, string ipaddress, string username, string password, string workgroup, ResultCallback<CIFSShareScanResult> cb_result)
        {
            var cx = CallingThread.Current;
            Task.Run(() => _ListShares(name, ipaddress, username, password, workgroup))
                .ContinueWith(t => cx.Post(() => cb_result(t.IsFaulted ? new Result<CIFSShareScanResult>(Status.UnexpectedError) : t.Result)));
        }

        static Result<CIFSShareScanResult> _ListShares(string name, string ipaddress, string username, string password, string workgroup)
        {
            IPAddress address;
            // A null or unparsable ipaddress falls back to DNS on name and takes the first address
            // returned, which may be IPv6. A lookup exception, including one from a null name, or
            // an empty result leaves address null.
            if (!IPAddress.TryParse(ipaddress ?? "", out address))
            {
                try
                {
                    address = Dns.GetHostAddresses(name).FirstOrDefault();
                }
                catch (Exception)
                {
                    address = null;
                }
            }
            if (address == null)
                return new Result<CIFSShareScanResult>(Status.NetworkError);

            var client = new SMB2Client();
            // A failed connect returns before the try block, so Disconnect runs only after a
            // successful connect.
            if (!client.Connect(address, SMBTransportType.DirectTCPTransport))
                return new Result<CIFSShareScanResult>(Status.NetworkError);
            try
            {
                NTStatus status = client.Login(workgroup ?? "", username ?? "", password ?? "");
                // These three statuses count as bad credentials. Any other failed login maps to
                // UnexpectedError.
                if (status == NTStatus.STATUS_LOGON_FAILURE || status == NTStatus.STATUS_ACCESS_DENIED || status == NTStatus.STATUS_ACCOUNT_RESTRICTION)
                    return new Result<CIFSShareScanResult>(Status.Unauthorized);
                if (status != NTStatus.STATUS_SUCCESS)
                    return new Result<CIFSShareScanResult>(Status.UnexpectedError);

                List<string> shares = client.ListShares(out status);
                // Logoff runs before the status checks, so the session ends whether or not listing
                // worked. Its own return value is ignored.
                client.Logoff();
                if (status == NTStatus.STATUS_ACCESS_DENIED)
                    return new Result<CIFSShareScanResult>(Status.Unauthorized);
                if (status != NTStatus.STATUS_SUCCESS || shares == null)
                    return new Result<CIFSShareScanResult>(Status.UnexpectedError);

                return new Result<CIFSShareScanResult>(new CIFSShareScanResult
                {
                    Shares = shares.Select(x => new CIFSShare { ShareName = x }).ToList(),
                    IsGuest = username == "Guest",
                });
            }
            finally
            {
                client.Disconnect();
            }
        }
    }
}
