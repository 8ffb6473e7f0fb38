/*
 * Each test launches the built server as a separate process in dev mode and sets the web UI base
 * URL on its command line. It then sends HTTP requests to the server's port and checks status
 * codes, content types and bodies. The first test needs the second round of requests to succeed
 * after the deployment has stopped. The second test starts with a deployment URL on which nothing
 * listens.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using Zalsabex.Tests.Platform;
using Zalsabex.Tests.Proxies;

namespace Zalsabex.Tests.Web
{
    /// <summary>
    /// The built server's HTTP port hands /webui/ and /assets/ to the web module's hosted UI, which
    /// serves them from the deployment at zalsabex.client.webui_base_url (here a loopback server of
    /// the test's, accepted from the command line in a dev environment), and /devicedb/ to the
    /// transport's device db.
    /// </summary>
    [Collection("SOOD port")]
    public class WebUiRouteTests
    {
        /// <summary>
        /// The "-bit:" argument sets the named configuration key for this process only.
        /// </summary>
        static ServerProcess Start(string deployment) =>
            new ServerProcess("-dev", "-bit:zalsabex.client.webui_base_url=" + deployment);

        [Fact]
        public async Task WebUi_ServesTheDeploymentsPageAndScript_ThenTheirRememberedCopies()
        {
            const string page = "<!doctype html><html><head><title>deployment</title></head><body>the deployment's page</body></html>";
            const string script = "console.log('the deployment');";
            // The deployment maps each path to a content type and a body. Its "/" entry is what
            // the server returns for /webui/.
            using var deployment = new LoopbackService(new Dictionary<string, (string, byte[])>
            {
                ["/"] = ("text/html; charset=utf-8", Encoding.UTF8.GetBytes(page)),
                ["/assets/app.js"] = ("application/javascript", Encoding.UTF8.GetBytes(script)),
            });
            using var server = Start(deployment.BaseUrl);
            using var client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{server.HttpPort}") };

            // The deployment is disposed at the end of the first pass. Content types must still
            // match exactly on the second pass, so the kept copies also keep the deployment's
            // headers.
            for (int pass = 0; pass < 2; pass++)
            {
                // The second pass, with the deployment gone, is answered from the copies kept.
                var reply = await client.GetAsync("/webui/");
                Assert.Equal(HttpStatusCode.OK, reply.StatusCode);
                Assert.Equal("text/html; charset=utf-8", reply.Content.Headers.ContentType.ToString());
                Assert.Contains("the deployment's page", await reply.Content.ReadAsStringAsync());
                reply = await client.GetAsync("/assets/app.js");
                Assert.Equal(HttpStatusCode.OK, reply.StatusCode);
                Assert.Equal("application/javascript", reply.Content.Headers.ContentType.ToString());
                Assert.Equal(script, await reply.Content.ReadAsStringAsync());
                deployment.Dispose();
            }
            // The POST is sent only after both passes and must be answered with 405.
            Assert.Equal(HttpStatusCode.MethodNotAllowed, (await client.PostAsync("/webui/", new StringContent("x"))).StatusCode);
        }

        [Fact]
        public async Task WebUi_UnreachableDeployment_AnswersTheFailurePageOr502_AndDeviceIconsAre404WithoutADeviceDb()
        {
            string gone;
            // The service is started and disposed at once, so its URL points to a loopback port
            // that no longer answers.
            using (var deployment = new LoopbackService(404, null, Array.Empty<byte>()))
                gone = deployment.BaseUrl;
            using var server = Start(gone);
            using var client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{server.HttpPort}") };

            var reply = await client.GetAsync("/webui/index.html");
            Assert.Equal(HttpStatusCode.BadGateway, reply.StatusCode);
            // A page request gets the 502 together with the failure document as its body.
            Assert.Equal(Eldelin.WebUiBoot.FailedDocument, await reply.Content.ReadAsStringAsync());
            reply = await client.GetAsync("/assets/app.js");
            Assert.Equal(HttpStatusCode.BadGateway, reply.StatusCode);
            // An asset request gets the same 502, but with an empty body.
            Assert.Empty(await reply.Content.ReadAsByteArrayAsync());

            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/devicedb/x.png")).StatusCode);
            // The log pattern is a regular expression, which is why the brackets and the dot are
            // escaped.
            server.WaitForLog(@"\[devicedb\] icon request for x\.png but no device db is loaded", 10);
        }
    }
}
