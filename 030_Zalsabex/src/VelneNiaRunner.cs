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
		Process.Start(new ProcessStartInfo(path) { UseShellExecute = false });
	}

	/// <summary>
	/// Call when a planned server start is cancelled or the app exits on a failure.
	/// </summary>
	public static void ForgetPendingLaunch() {
		PlatformToolsAccess.VelneNiaRunner.ForgetPendingLaunch();
	}
}

}
