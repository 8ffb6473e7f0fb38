/*
 * Two tests run EventManager against a temporary directory and a send delegate the test controls.
 * They then check the JDictionary each event is sent as: each property goes out under a key of the
 * form "key:KIND", and an int comes back as a long. The first test reports through a manager whose
 * sends always fail and disposes it. A second manager on the same directory then flushes, so the
 * event must come back from disk. Each test puts its manager in the static EventManager.Instance
 * and restores the previous one afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex.Analytics;
using Xunit;

namespace Zalsabex.Tests.Analytics
{
    /// <summary>
    /// Both tests replace the static EventManager.Instance, so xUnit keeps the tests in this
    /// collection from running at the same time as one another.
    /// </summary>
    [Collection("AnalyticsInstance")]
    public class EventManagerTests
    {
        /// <summary>
        /// An event reported and not yet sent is kept on disk; the next run reads it back, with a
        /// property of each kind, and sends it on its flush.
        /// </summary>
        [Fact]
        public async Task ReportedEvent_SurvivesARestart_AndIsSentWithItsProperties()
        {
            // Each run gets a fresh directory, so no event left behind by an earlier run or
            // another test is read back.
            var dir = Path.Combine(Path.GetTempPath(), "analytics-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var previous = EventManager.Instance;
            // A program names itself before its clock and settings are read.
            if (AppEnvironment.AppName == null)
                AppEnvironment.SetApplicationName("ZalsabexTests", "Zalsabex Tests");
            try
            {
                // Every send fails with NetworkError, so this manager never delivers the reported
                // event, and the event has to stay in the directory.
                var first = new EventManager(dir, (evs, branch) => Task.FromResult<Result<JDictionary>>(Status.NetworkError));
                EventManager.Instance = first;
                first.AddUserId("broker:" + Guid.NewGuid());
                var when = new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc);
                var ev = new Event { Type = "test.reported", Timestamp = DateTime.UtcNow };
                // The int 3 is expected back as 3L under "count:INTEGER", and each other key gains
                // the suffix of its kind in the same way.
                ev.Properties["count"] = 3;
                ev.Properties["ratio"] = 0.5;
                ev.Properties["flag"] = true;
                ev.Properties["name"] = "zone";
                ev.Properties["at"] = new PropertyValue(when);
                ev.Properties["tags"] = new PropertyValue(new[] { "a", "b" });
                ev.Properties["sizes"] = new PropertyValue(new long[] { 1, 2 });
                first.Report(ev);
                // The first manager is disposed before the second one opens the same directory;
                // the test relies on the event being stored by then.
                first.Dispose();

                var sent = new List<JDictionary>();
                // This sender records every event it is given and answers with an empty
                // JDictionary, which the test treats as a successful send.
                var second = new EventManager(dir, (evs, branch) =>
                {
                    sent.AddRange(evs);
                    return Task.FromResult<Result<JDictionary>>(new JDictionary());
                });
                EventManager.Instance = second;
                await second.FlushAsync();
                second.Dispose();

                // The predicate picks out the test's own event, so other events in the batch do
                // not fail the assertion, but exactly one must match.
                var one = Assert.Single(sent, e => (string)e["type"] == "test.reported");
                var p = (JDictionary)one["properties"];
                Assert.Equal(3L, p["count:INTEGER"]);
                Assert.Equal(0.5, p["ratio:FLOAT"]);
                Assert.Equal(true, p["flag:BOOLEAN"]);
                Assert.Equal("zone", p["name:STRING"]);
                // A timestamp travels as its round-trip ("o") string, so it is compared with that
                // format of the value it was set to.
                Assert.Equal(when.ToString("o"), p["at:TIMESTAMP"]);
                Assert.Equal(new object[] { "a", "b" }, ((JList)p["tags:STRING_REPEATED"]).ToArray());
                Assert.Equal(new object[] { 1L, 2L }, ((JList)p["sizes:INTEGER_REPEATED"]).ToArray());
            }
            finally
            {
                EventManager.Instance = previous;
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        /// <summary>
        /// A property given no value (a list that is null) is left out when the event is sent,
        /// and the event goes with its other properties; the account id comes without its
        /// "zalsabex:" namespace.
        /// </summary>
        [Fact]
        public async Task EventWithANullList_IsSentWithoutIt()
        {
            var dir = Path.Combine(Path.GetTempPath(), "analytics-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var previous = EventManager.Instance;
            if (AppEnvironment.AppName == null)
                AppEnvironment.SetApplicationName("ZalsabexTests", "Zalsabex Tests");
            try
            {
                var sent = new List<JDictionary>();
                var manager = new EventManager(dir, (evs, branch) =>
                {
                    sent.AddRange(evs);
                    return Task.FromResult<Result<JDictionary>>(new JDictionary());
                });
                EventManager.Instance = manager;
                // With its "zalsabex:" prefix, "zalsabex:1234" gives the account id "1234".
                manager.AddUserId("zalsabex:1234");
                Assert.Equal("1234", manager.ZalsabexAccountId);
                var ev = new Event { Type = "test.nulllist", Timestamp = DateTime.UtcNow };
                ev.Properties["name"] = "zone";
                // The cast selects the string-list constructor, so the property holds a null list
                // rather than a null string.
                ev.Properties["tags"] = new PropertyValue((IEnumerable<string>)null);
                manager.Report(ev);
                await manager.FlushAsync();
                manager.Dispose();

                var one = Assert.Single(sent, e => (string)e["type"] == "test.nulllist");
                var p = (JDictionary)one["properties"];
                Assert.Equal("zone", p["name:STRING"]);
                // The null list produces no "tags:STRING_REPEATED" key at all, rather than an
                // empty list.
                Assert.False(p.ContainsKey("tags:STRING_REPEATED"));
            }
            finally
            {
                EventManager.Instance = previous;
                try { Directory.Delete(dir, true); } catch { }
            }
        }
    }
}
