/*
 * Starts the engine's HTTP automation API on a free loopback port and checks two answers from it:
 * the /state endpoint returns the one visible window with its panel as a child, and a request
 * carrying another bearer token gets 401. Send runs each request on a pool thread while the test
 * thread drains the engine's API work queue in place of the client's main loop. The finally block
 * calls ApiShutdown, so the server is stopped even when an assertion fails.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using QuameRio;
using Zalsabex.Tests.Client.QuameRioBinding;
using Zendazo.Api;
using Xunit;

namespace Zalsabex.Tests.Client
{
    public class QuameRioApiTests
    {
        static int FreePort()
        {
            // Binding port 0 makes the OS pick an unused port; the listener is stopped at once so
            // the API server can bind that port itself.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Sends the request from another thread while this one plays the main loop,
        /// draining the API's work queue as the client's loop does each frame.</summary>
        static HttpResponseMessage Send(Engine engine, HttpRequestMessage request)
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
            var pending = Task.Run(() => http.SendAsync(request));
            var until = DateTime.UtcNow.AddSeconds(20);
            // Polls every 5 ms for at most 20 s, the same as the HttpClient timeout; if the
            // deadline passes first, pending.Result waits for the request task to end and throws
            // if it failed.
            while (!pending.IsCompleted && DateTime.UtcNow < until) {
                engine.ApiDrainWorkQueue();
                System.Threading.Thread.Sleep(5);
            }
            return pending.Result;
        }

        /// <summary>
        /// The client's automation API, started as the program starts it, answers on loopback: the
        /// state endpoint serialises the engine's visible windows with their widgets, and a
        /// request without the token is refused.
        /// </summary>
        [Fact]
        public void ApiServer_AnswersTheWidgetTree_OnLoopback_AndRefusesAWrongToken()
        {
            // TestWindow's proxy answers the window calls without a native window, with a scale
            // factor of 1.
            var engine = new Engine(null, DispatchProxy.Create<Window, TestWindow>());
            var lc = new LoadContext(engine, null, null);
            var window = new WindowWidget(engine, lc) { Hidden = true };
            var panel = new StackPanel(engine, lc);
            window.AddChild(panel, default(Padding), null, default(NullSize));
            // The window becomes visible only after its panel is added, and the state endpoint
            // lists visible windows.
            window.Visible = true;

            var port = FreePort();
            // On failure the assertion message carries the engine's last API error.
            Assert.True(engine.InitApi(port, "secret-token", false, true, false), engine.GetLastApiError());
            try {
                var ask = new HttpRequestMessage(HttpMethod.Get, $"http://127.0.0.1:{port}/state");
                ask.Headers.Authorization = new AuthenticationHeaderValue("Bearer", "secret-token");
                var answer = Send(engine, ask);
                Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
                var tree = JObject.Parse(answer.Content.ReadAsStringAsync().Result);
                var windows = (JArray)tree["windows"];
                // Exactly one window is expected, and its first child must be the panel added
                // above.
                Assert.Single(windows);
                Assert.Equal(nameof(WindowWidget), (string)windows[0]["typeName"]);
                Assert.Equal(nameof(StackPanel), (string)windows[0]["children"][0]["typeName"]);

                var wrong = new HttpRequestMessage(HttpMethod.Get, $"http://127.0.0.1:{port}/state");
                wrong.Headers.Authorization = new AuthenticationHeaderValue("Bearer", "other");
                Assert.Equal(HttpStatusCode.Unauthorized, Send(engine, wrong).StatusCode);
            } finally {
                engine.ApiShutdown();
            }
        }
    }
}
