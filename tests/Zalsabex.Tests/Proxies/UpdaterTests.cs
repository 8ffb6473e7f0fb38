/*
 * Runs single update scans of Updater.Instance against a loopback server and checks both the query
 * it sends and how it reads the key=value reply. Scan subscribes to the three outcome events,
 * points the update URL bit at the server, starts ScanOnce and waits up to 20 seconds for
 * whichever event fires first. Afterwards it removes the override and all three handlers, so a
 * second scan starts clean. The Bits collection keeps other tests that set bit overrides from
 * running at the same time.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Eldelin;
using Zalsabex.BitsManagement;
using Xunit;

namespace Zalsabex.Tests.Proxies
{
    // The update service's reply is a key=value line per field; the updater's root is the bit
    // zalsabex.broker.update_url, pointed here at a loopback server.
    [Collection("Bits")]
    public class UpdaterTests
    {
        const string UrlBit = "zalsabex.broker.update_url";

        static async Task<string> Scan(LoopbackService service, Eldelin.Version installed)
        {
            // RunContinuationsAsynchronously keeps the awaiting test from resuming on the thread
            // that raises the updater's event.
            var outcome = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Each outcome becomes a string, so one TaskCompletionSource covers all three events.
            // TrySetResult ignores any event after the first.
            UpdateAvailableDelegate available = u => outcome.TrySetResult($"{u.Version.MachineValue} {u.Version.Branch} {u.Priority}");
            UpdateNotNeededDelegate notneeded = () => outcome.TrySetResult("up to date");
            ScanFailedDelegate failed = e => outcome.TrySetResult("failed: " + e.Message);
            Updater.Instance.UpdateAvailable += available;
            Updater.Instance.UpdateNotNeeded += notneeded;
            Updater.Instance.ScanFailed += failed;
            Bits.SetOverride(UrlBit, service.BaseUrl + "update/");
            try
            {
                Updater.Instance.ScanOnce("serial", "user", null, "device", "branding", "production", installed);
                var done = await Task.WhenAny(outcome.Task, Task.Delay(TimeSpan.FromSeconds(20)));
                // Fails when the 20-second delay finishes first, meaning no outcome event fired.
                Assert.Same(outcome.Task, done);
                return outcome.Task.Result;
            }
            finally
            {
                Bits.ClearOverride(UrlBit);
                Updater.Instance.UpdateAvailable -= available;
                Updater.Instance.UpdateNotNeeded -= notneeded;
                Updater.Instance.ScanFailed -= failed;
            }
        }

        [Fact]
        public async Task UpdateCheck_SendsTheInstalledBuildAndReadsTheKeyValueReply()
        {
            var reply = Encoding.UTF8.GetBytes("machineversion=2000\ndisplayversion=2.0\nbranch=production\ntype=Full\npriority=High\n");
            using (var service = new LoopbackService(200, "text/plain", reply))
            {
                // The offered machine version 2000 is above the installed 1000, so the scan
                // reports the update with its branch and priority.
                Assert.Equal("2000 production High", await Scan(service, new Eldelin.Version(1000, "1.0", "production")));
                Assert.StartsWith("/update/?v=2&serial=serial&userid=user", service.PathAndQuery);
                // The installed machine version and branch go into the query so the service can
                // compare them with what it offers.
                Assert.Contains("&version=1000&branch=production", service.PathAndQuery);

                // The same build offered again is no update.
                Assert.Equal("up to date", await Scan(service, new Eldelin.Version(2000, "2.0", "production")));
            }
        }
    }
}
