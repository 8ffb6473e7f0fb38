using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using Base;
using Xunit;
using Zalsabex.JSONExtensions;
using Zalsabex.Moo;
using Zalsabex.Tests.Platform;

namespace Zalsabex.Tests.Transport
{
    /// <summary>
    /// The built server (build/TeldeVel, started by ServerProcess) driven through its extension
    /// API: a websocket on the HTTP port's /api, spoken with the code's own Moo connection.
    /// </summary>
    // Servers that the programs start answer SOOD on its fixed port, so these run one at a time.
    [Collection("SOOD port")]
    public class ExtensionApiServerTests
    {
        // The services' ids are read from the code: the ping service's id less its own name.
        static readonly string Prefix = new Zalsabex.Broker.ZalsabexApi.PingService().ServiceIds[0].Replace("ping:1", "");

        /// <summary>An extension's connection: requests go out under the code's service ids.</summary>
        internal sealed class Extension : IDisposable
        {
            readonly MooConnection _conn;

            public Extension(int httpport)
            {
                var ws = new ClientWebSocket();
                ws.ConnectAsync(new Uri($"ws://127.0.0.1:{httpport}/api"), CancellationToken.None).Wait(10000);
                // No context of the test runner's: replies come on pool threads while a test waits.
                var saved = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(null);
                try
                {
                    _conn = new MooConnection(new MooClientWebSocketTransport(ws));
                    _conn.Start();
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(saved);
                }
            }

            /// <summary>Sends a request; every reply (Continue or Complete) goes to the queue.</summary>
            public BlockingCollection<(string Name, JDictionary Body)> Send(string service, string request, JDictionary body)
            {
                var replies = new BlockingCollection<(string, JDictionary)>();
                var msg = new MooMessage { Name = Prefix + service + "/" + request };
                if (body != null)
                {
                    msg.Headers["Content-Type"] = "application/json";
                    msg.Content.Set(JSON.JsonEncode(body));
                }
                _conn.Request(msg, m =>
                {
                    if (m == null)
                        replies.Add(("Disconnected", null));
                    else
                        replies.Add((m.Name, m.ContentType == "application/json" ? JSON.JsonDecode(m.Content.AsString()) as JDictionary : null));
                });
                return replies;
            }

            public (string Name, JDictionary Body) Call(string service, string request, JDictionary body = null, int timeoutms = 15000)
            {
                Assert.True(Send(service, request, body).TryTake(out var reply, timeoutms), service + "/" + request + " got no answer");
                return reply;
            }

            /// <summary>
            /// Browse's browse call on an item of the hierarchy's current list (the top level for
            /// null), then the items of the list it opens, as load answers them. An action item
            /// acts on the zone given; an input item (a search) takes the text given.
            /// </summary>
            public JDictionary[] Browse(string hierarchy, string itemkey, string zoneid = null, string input = null)
            {
                var body = new JDictionary { { "hierarchy", hierarchy } };
                body[itemkey == null ? "pop_all" : "item_key"] = itemkey ?? (object)true;
                if (zoneid != null)
                    body["zone_or_output_id"] = zoneid;
                if (input != null)
                    body["input"] = input;
                var browse = Call("browse:1", "browse", body);
                Assert.Equal(("Success", "list"), (browse.Name, browse.Body.GetString("action")));
                var load = Call("browse:1", "load", new JDictionary { { "hierarchy", hierarchy }, { "offset", 0 }, { "count", 100 } });
                Assert.Equal("Success", load.Name);
                return load.Body.GetList("items").Cast<JDictionary>().ToArray();
            }

            public BlockingCollection<(string Name, JDictionary Body)> Register(string id, params string[] services)
            {
                return Send("registry:1", "register", new JDictionary
                {
                    {"extension_id", id}, {"display_name", "Test Extension"}, {"display_version", "1.0"},
                    {"publisher", "Tests"}, {"email", "tests@localhost"},
                    {"required_services", new JList(services.Select(s => (object)(Prefix + s)))},
                    {"optional_services", new JList()}, {"provided_services", new JList()}
                });
            }

            public void Dispose() => _conn.Dispose();
        }

        [Fact]
        public void Extension_StaysUnauthorized_UntilEnabled()
        {
            using var server = new ServerProcess();
            using var ext = new Extension(server.HttpPort);
            var info = ext.Call("registry:1", "info");
            Assert.Equal("Success", info.Name);
            var registered = ext.Register("test.unauthorized", "transport:2");
            Assert.Equal("Unauthorized", ext.Call("transport:2", "get_zones").Name);
            Assert.False(registered.TryTake(out _, 500));
        }

        [Fact]
        public void EnabledExtension_IsRegistered_AndTransportAndBrowseAnswerIt()
        {
            // -authextensions: the registry enables a registering extension, as Authorize does.
            using var server = new ServerProcess("-authextensions");
            using var ext = new Extension(server.HttpPort);
            var registered = ext.Register("test.enabled", "transport:2", "browse:1", "image:1");
            Assert.True(registered.TryTake(out var reg, 15000));
            Assert.Equal("Registered", reg.Name);
            Assert.False(string.IsNullOrEmpty(reg.Body.GetString("token")));
            var zones = ext.Call("transport:2", "get_zones");
            Assert.Equal("Success", zones.Name);
            Assert.NotNull(zones.Body.GetList("zones"));
            // A zone that doesn't exist gets the service's error.
            var control = ext.Call("transport:2", "control", new JDictionary { { "zone_or_output_id", "no-such-zone" }, { "control", "play" } });
            Assert.Equal("ZoneNotFound", control.Name);
            // Browse opens a session at the top level, with no account signed in.
            var browse = ext.Call("browse:1", "browse", new JDictionary { { "hierarchy", "browse" } });
            Assert.Equal("Success", browse.Name);
            Assert.Equal("list", browse.Body.GetString("action"));
        }
    }
}
