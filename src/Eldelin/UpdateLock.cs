/*
 * Derives one per-user lock path, /var/tmp/.rnsemu plus the user id plus
 * AppEnvironment.AppNameModifier. For example, uid 501 gives /var/tmp/.rnsemu501 followed by the
 * modifier. GetUpdateLock polls UnixLockFile on that path, and EnsureUpdateUnlocked passes the
 * same path to FileLocks, so both must build it identically.
 */
namespace Eldelin
{
	using System.IO;
	using System.Threading;
	using Base;
	using Zalsabex;

    public static class UpdateLock
	{
	    public static Result GetUpdateLock(out int? fd)
	    {
		int tries = 5;
		Log.WriteTrace("[base/updater] Checking if another process is already downloading or installing an update");
		fd = -1;

		string tmpdir = "/var/tmp";
		// check if a different process is already downloading or installing an update
		string dldir = ".rnsemu";
		uint uid = Unix.getuid();
		string updateLockFile = Path.Combine(tmpdir, dldir + uid.ToString() + AppEnvironment.AppNameModifier);

		bool fileExists = false;
		// With tries = 5, the pre-decrement gives four attempts, 100 ms apart. fd is null on every
		// return except Success.
		while (--tries > 0)
		{
		    if (!new UnixLockFile().GetLockFile(updateLockFile, out fileExists, out fd))
		    {
			fd = null;
			Log.WriteError("Could not create required lock file");
			return Status.UnexpectedError;
		    }

		    if (fileExists)
		    {
			Log.WriteTrace("[base/updater] there does not appear to be another download or install in process");
			return Status.Success;
		    }

		    Thread.Sleep(100);
		}

		fd = null;
		return Status.Pending;
	    }

	    public static void EnsureUpdateUnlocked()
	    {
		string tmpdir = "/var/tmp";
		string dldir = ".rnsemu";
		uint uid = Unix.getuid();
		string updateLockFile = Path.Combine(tmpdir, dldir + uid.ToString() + AppEnvironment.AppNameModifier);

		FileLocks.EnsureFileUnlocked(updateLockFile);
	    }

	}
}
