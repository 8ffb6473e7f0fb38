using System.Diagnostics;
using System.IO;
using Base;

namespace Zalsabex
{
    /// <summary>
    /// Starts a Zalsabex Server beside this app through the platform's runner. The platform starts
    /// the production server; where it leaves the start to the caller (it answers null, as in a
    /// development run), the appliance executable in this app's folder is started directly.
    /// </summary>
    public static class VelneNiaRunner
{
	static Process _started;

	public static void Start() {
		var runner = PlatformToolsAccess.VelneNiaRunner;
		if (!runner.TryGetServerPaths(out string prodpath, out string appliance)) {
			Log.WriteInfo("[velnenia] no server install found beside this app, not starting one");
			return;
		}
		bool? started = runner.TryStartProduction(prodpath, AppEnvironment.IsDevEnvironment);
		if (started != null) {
			if (started == false)
				Log.WriteWarning("[velnenia] starting the server at {0} failed", prodpath);
			return;
		}
		string path = appliance == null ? null : Path.Combine(AppEnvironment.ApplicationStartupPath, appliance);
		if (path == null || !File.Exists(path)) {
			Log.WriteWarning("[velnenia] appliance executable {0} not found, not starting a server", path);
			return;
		}
		_started = Process.Start(new ProcessStartInfo(path) { UseShellExecute = false });
	}

	/// <summary>
	/// The server executable Start starts: the platform's production path, else the appliance
	/// executable in this app's folder; null when the platform reports no server install.
	/// </summary>
	public static string FindServer() {
		if (!PlatformToolsAccess.VelneNiaRunner.TryGetServerPaths(out string prodpath, out string appliance))
			return null;
		return prodpath ?? (appliance == null ? null : Path.Combine(AppEnvironment.ApplicationStartupPath, appliance));
	}

	/// <summary>
	/// Ends the server this app started directly (a development run); a server the platform
	/// started is left running.
	/// </summary>
	public static void Kill() {
		var p = _started;
		_started = null;
		if (p != null && !p.HasExited)
			p.Kill();
	}

	/// <summary>
	/// Call when a planned server start is cancelled or the app exits on a failure.
	/// </summary>
	public static void ForgetPendingLaunch() {
		PlatformToolsAccess.VelneNiaRunner.ForgetPendingLaunch();
	}
}

}
