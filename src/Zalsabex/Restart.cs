/*
 * Static entry points that pass restart requests to the platform Restart service; the overload
 * without a flag passes forceKillOnTimeout as false.
 */
namespace Zalsabex
{
    public class Restart
{
	public Restart() {
	}
	public static void RestartAppAfterShutdown(params string[] args) {
		Zalsabex.Restart.RestartAppAfterShutdown(false, args);
	}
	public static void RestartAppAfterShutdown(bool forceKillOnTimeout, params string[] args) {
		PlatformToolsAccess.Restart.RestartAppAfterShutdown(forceKillOnTimeout, args);
	}
	public static void StartSpecificAppAfterShutdown(params string[] args) {
		// Checked before forwarding, so an empty call throws ArgumentException.
		if (args.Length < 1) throw new System.ArgumentException("Must provide at least one argument - the full path to the app to launch");
		PlatformToolsAccess.Restart.StartSpecificAppAfterShutdown(args);
	}
}
    
}
