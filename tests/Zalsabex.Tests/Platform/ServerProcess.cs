using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Zalsabex.Tests.Platform
{
    using Process = System.Diagnostics.Process;

    /// <summary>
    /// The built server (build/TeldeVel) started as a process, as its users start it, on a
    /// temporary data root with an app-name modifier of its own; ended by its process id.
    /// </summary>
    internal sealed class ServerProcess : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "teldevel-" + Guid.NewGuid().ToString("N"));
        public int HttpPort;
        public int ApiPort;
        readonly Process _process;
        readonly TaskCompletionSource<int> _http = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
        readonly TaskCompletionSource<int> _api = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
        public readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();

        internal static string ServerExe() => Built("build", "TeldeVel");

        /// <summary>The executable of a program of the solution (its folder's, in the tests' configuration).</summary>
        internal static string Built(string folder, string program)
        {
            var dir = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory));
            string config = dir.Parent.Name;
            while (!File.Exists(Path.Combine(dir.FullName, "Zalsabex.slnx")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, folder, program, "bin", config, "net10.0", program);
        }

        public ServerProcess(params string[] args) : this(null, args)
        {
        }

        public ServerProcess(IDictionary<string, string> env, params string[] args)
        {
            string modifier = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Directory.CreateDirectory(Path.Combine(Root, "data"));
            var psi = new ProcessStartInfo(ServerExe()) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            psi.ArgumentList.Add("-app=" + modifier);
            foreach (var a in args)
                psi.ArgumentList.Add(a);
            psi.Environment["XDG_DATA_HOME"] = Path.Combine(Root, "data");
            psi.Environment["ZALSABEX_DATAROOT"] = Root;
            psi.Environment["NO_COLOR"] = "1";
            foreach (var kv in env ?? new Dictionary<string, string>())
                psi.Environment[kv.Key] = kv.Value;
            _process = Process.Start(psi);
            _process.OutputDataReceived += (_, e) =>
            {
                if (e.Data == null)
                    return;
                Log.Enqueue(e.Data);
                var m = Regex.Match(e.Data, @"http listening on port (\d+)");
                if (m.Success)
                    _http.TrySetResult(int.Parse(m.Groups[1].Value));
                // The extension API's own line, once its init is done.
                m = Regex.Match(e.Data, @"\] listening on port (\d+)$");
                if (m.Success)
                    _api.TrySetResult(int.Parse(m.Groups[1].Value));
            };
            _process.ErrorDataReceived += (_, e) => { if (e.Data != null) Log.Enqueue(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            try
            {
                HttpPort = _http.Task.WaitAsync(TimeSpan.FromSeconds(40)).GetAwaiter().GetResult();
                ApiPort = _api.Task.WaitAsync(TimeSpan.FromSeconds(20)).GetAwaiter().GetResult();
            }
            catch
            {
                // A start that never got this far is ended here: no using owns it yet.
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// The server started behind the licence check: the account's sign-in and licence are the
        /// maker's services and stay in force, so the tests' startup hook (tests/LoginHook) makes
        /// the server's own call once a login has passed, State.NotifyIsLoggedIn, for a user of the
        /// test's. <paramref name="musicwatch"/> is the default music folder's watch path
        /// (ZALSABEX_DEFAULT_MUSIC_FOLDER_WATCH_PATH): the folder is added, enabled, once it exists.
        /// </summary>
        public static ServerProcess BehindLicence(string musicwatch, params string[] args) => BehindLicence(musicwatch, null, args);

        /// <summary>As above, with <paramref name="more"/> added to the environment (the hook's own, as ZALSABEX_TEST_BACKUP).</summary>
        public static ServerProcess BehindLicence(string musicwatch, IDictionary<string, string> more, params string[] args)
        {
            var env = new Dictionary<string, string>
            {
                ["DOTNET_STARTUP_HOOKS"] = Path.Combine(AppContext.BaseDirectory, "LoginHook.dll"),
                ["ZALSABEX_TEST_USERID"] = Guid.NewGuid().ToString(),
                ["ZALSABEX_DEFAULT_MUSIC_FOLDER_WATCH_PATH"] = musicwatch,
            };
            foreach (var kv in more ?? new Dictionary<string, string>())
                env[kv.Key] = kv.Value;
            return new ServerProcess(env, args);
        }

        /// <summary>The first log line that matches, waited for.</summary>
        public Match WaitForLog(string pattern, int seconds = 60)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < until)
            {
                var m = Log.Select(l => Regex.Match(l, pattern)).FirstOrDefault(x => x.Success);
                if (m != null)
                    return m;
                if (_process.HasExited)
                    break;
                Thread.Sleep(200);
            }
            throw new TimeoutException("the server logged no line like " + pattern);
        }

        public void Dispose()
        {
            try { Process.GetProcessById(_process.Id).Kill(true); } catch { }
            _process.WaitForExit(10000);
            _process.Dispose();
            try { Directory.Delete(Root, true); } catch { }
        }
    }

    /// <summary>
    /// The search service's stand-in (stubs/SearchService) started as a program on a free loopback
    /// port, ended by its process id. The server points at it with <see cref="Argument"/>.
    /// </summary>
    internal sealed class SearchServiceStandIn : IDisposable
    {
        readonly Process _process;
        public readonly string Argument;

        public SearchServiceStandIn()
        {
            var psi = new ProcessStartInfo(ServerProcess.Built("stubs", "SearchService"), "--urls http://127.0.0.1:0") { RedirectStandardOutput = true, UseShellExecute = false };
            _process = Process.Start(psi);
            var listening = Task.Run(() =>
            {
                string line;
                while ((line = _process.StandardOutput.ReadLine()) != null && !line.StartsWith("listening on "))
                {
                }
                return line;
            });
            if (!listening.Wait(TimeSpan.FromSeconds(60)) || listening.Result == null)
            {
                Dispose();
                throw new InvalidOperationException("the search service's stand-in did not start");
            }
            Argument = "-searchservice=" + listening.Result.Substring("listening on ".Length);
            // The rest of its output is read, so that it never waits on a full pipe.
            _ = _process.StandardOutput.ReadToEndAsync();
        }

        public void Dispose()
        {
            try { Process.GetProcessById(_process.Id).Kill(true); } catch { }
            _process.WaitForExit(10000);
            _process.Dispose();
        }
    }
}
