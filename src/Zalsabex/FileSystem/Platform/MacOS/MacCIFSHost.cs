/*
 * Mounts, finds and unmounts SMB network shares on macOS by running mount_smbfs, /sbin/mount and
 * /sbin/umount. _Mount turns the network path into a URL-like form with percent-encoded
 * credentials. It builds a quoted argument line plus a copy with the password masked for logging,
 * runs the command, and maps a failing exit code through ResultFromMountSmbfs. _IsAlreadyMounted
 * parses the mount listing for an existing mount of the same share under a given prefix and
 * returns its directory. _Umount either waits for umount or only launches it.
 */
using System;
using System.IO;
using Base;
using Zalsabex.Logging;
using Zalsabex.FileSystem.Platform.Shared;

namespace Zalsabex.FileSystem.Platform.MacOS
{
	public sealed class MacCIFSHost : UnixCIFSHostBase
	{
		// notes:
		// mount_smbfs
		//    Exit statuses:
		//           0       No error.
		//           translate_mount_rc in smbfs_subr.c in in smbfs
		//
		//           64      st_rc ENOENT
		//
		//                            share not found: "No such file or directory"
		//                            no username specified: "No such file or directory"
		//
		//           66      st_rc EAGAIN
		//                            unreachable: "Resource temporarily unavailable"
		//
		//           68      st_rc EACCES
		//                            wrong password
		//                            account does not have permission: "Permission denied"
		//                       "No route to host" - superfluous that server is up?
		//
		//           77      st_rc EAUTH
		//                            incorrect username/password: "Authentication error"
		//
		//        $? -ge 64 and $? -le 78 : EX_USAGE to EX_CONFIG
		//
		//        Other rcs directly visible: ENOMEM (12), ENOSPC (44)

		public static Result ResultFromMountSmbfs(int rc, string output)
		{
			// Exit status 0 is success whatever the output says.
			if (rc == 0)
				return Status.Success;

			// These are mount_smbfs exit statuses as listed in the notes above, not raw errno
			// values.
			const int EAUTH = 77; // MacOS
			const int EACCES = 68; // MacOS
			const int ENOENT = 64; // MacOs
			 
			if (rc == EAUTH)               
				return new Result(Status.Unauthorized, "The user name or password is incorrect.");

			// Exit 64 covers both a missing share and a refused account, so the output's ending
			// decides: text ending "Permission denied" gives Unauthorized, anything else gives
			// NotFound.
			if (rc == ENOENT)
			{
				if (output.EndsWith("Permission denied"))
					return new Result(Status.Unauthorized, "The server refused this account: check the user name and password, and that the account has access to this share.");
				else
					return new Result(Status.NotFound, "Share not found on server or username/password is required");
			}

			// For exit 68 the output suffix picks the status, and an unrecognised suffix falls
			// through to the generic error below.
			if (rc == EACCES)
			{
				if (output.EndsWith("Authentication error"))
					return new Result(Status.Unauthorized, "The user name or password is incorrect.");
				else if (output.EndsWith("No route to host"))
					return new Result(Status.NotAvailable, "Host is unreachable");
				else if (output.EndsWith("Permission denied"))
					return new Result(Status.Unauthorized, "The server refused this account: check the user name and password, and that the account has access to this share.");
			}

			// Any other code, including 68 with unmatched output, gives UnexpectedError with the
			// code appended, e.g. "Error connecting to network share: 12".
			return new Result(Status.UnexpectedError, "Error connecting to network share: " + rc);
		}

		protected override string MountDirectoryDefault
		{
			get
			{
				// Resolves to the user's Library/ZalsabexMounts folder with the app name modifier
				// appended, so builds with different modifiers use separate mount roots.
				return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library"), "ZalsabexMounts" + AppEnvironment.AppNameModifier);
			}
		}

		protected override Result _Mount(string networkpath, string mountdir, string username, string password, string domain, DerepeatingLogger log)
		{
			// A path such as \\srv\my share becomes //srv/my%20share, since the path is used
			// inside a URL.
			networkpath = networkpath.Replace(" ", "%20").Replace("\\", "/");

			// A separate copy is kept for the debug and warning log lines so the password never
			// reaches the log.
			string logging_networkpath = networkpath;
			if (!string.IsNullOrWhiteSpace(username))
			{
				if (!string.IsNullOrWhiteSpace(password))
				{
					// Substring(2) drops the leading //, giving //user:pass@srv/share, and
					// encoding stops characters such as @ or : in the credentials from breaking
					// that form.
					logging_networkpath = $"//{UrlEncoding.Encode(username)}:{"******"}@{networkpath.Substring(2)}";
					networkpath = $"//{UrlEncoding.Encode(username)}:{UrlEncoding.Encode(password)}@{networkpath.Substring(2)}";
				}
				else
				{
					networkpath = $"//{UrlEncoding.Encode(username)}@{networkpath.Substring(2)}";
				}
			}

			string cmd = "mount_smbfs";
			string switches;
			// The -s switch is passed only on 10.10 or later.
			if (OperatingSystem.IsMacOSVersionAtLeast(10, 10))
			{
				switches = "-N -s -o nobrowse";   // -s: skip unicode negotiation
			}
			else
			{
				switches = "-N -o nobrowse";
			}
			// Each argument is single-quoted, and an embedded quote becomes '\'' (close, escaped
			// quote, reopen), so a name like it's stays one quoted word.
			string args = $"{switches} '{networkpath.Replace("'", "'\\''")}' '{mountdir.Replace("'", "'\\''")}'";
			string logging_args = $"{switches} '{logging_networkpath.Replace("'", "'\\''")}' '{mountdir.Replace("'", "'\\''")}'";

			log.WriteDebug("[zalsabex/cifs] attempting mount: {0} {1}", cmd, logging_args);

			string output;
			int rc = _RunProcess(cmd, args, out output);

			if (rc == 0)
			{
				log.WriteDebug("[zalsabex/cifs] mounting successful: {0} {1}", cmd, logging_args);
				return Status.Success;
			}
			else
			{
				// Trimmed because ResultFromMountSmbfs matches with EndsWith, which a trailing
				// newline would defeat.
				output = output.Trim();
				log.WriteWarning("[zalsabex/cifs] mounting failed: {0} {1} [rc:{2}, output:{3}]", cmd, logging_args, rc, output);
				return ResultFromMountSmbfs(rc, output);
			}
		}

		protected override bool _IsAlreadyMounted(string networkpath, string mountprefix, out string mountdir, DerepeatingLogger log)
		{
			// \\srv\share becomes "srv/share " with a trailing space, so it matches "srv/share on"
			// in the listing but not a longer name such as srv/share2.
			networkpath = networkpath.Substring(2).Replace("\\", "/") + " ";

			string stdout;
			// A failed listing throws CIFSException instead of returning false.
			int rc = ProcessRunner.Run("/sbin/mount", "", out stdout);
			if (rc != 0)
				throw new CIFSException("failed to list mounted volumes");
			using (TextReader sr = new StringReader(stdout))
			{
				string l;
				while ((l = sr.ReadLine()) != null)
				{
					if (l.StartsWith("//", StringComparison.Ordinal))
					{
						l = l.Replace("%20", " ");
						// The //user@ part is dropped, and lines without @ are skipped.
						int i = l.IndexOf('@', StringComparison.Ordinal);
						if (i != -1)
						{
							l = l.Substring(i + 1);
							if (l.ToLower().StartsWith(networkpath, StringComparison.CurrentCultureIgnoreCase))
							{
								// f is the offset just past "srv/share on ", where the mount
								// directory starts, and that directory must begin with mountprefix
								// exactly there.
								int f = networkpath.Length + "on ".Length;
								if (l.IndexOf(mountprefix, f, StringComparison.CurrentCultureIgnoreCase) == f)
								{
									// For "srv/share on /Users/a/Library/ZalsabexMounts/x (smbfs,
									// ...)", mountdir is "/Users/a/Library/ZalsabexMounts/x".
									int g = l.IndexOf(" (smbfs", f, StringComparison.CurrentCultureIgnoreCase);
									mountdir = l.Substring(f, g - f);
									log.WriteDebug("[zalsabex/cifs] alreadymounted? {0} => true @ {1}", networkpath, mountdir);
									return true;
								}
							}
						}
					}
				}

				mountdir = null;
				log.WriteDebug("[zalsabex/cifs] alreadymounted? {0} => false", networkpath);
				return false;
			}
		}

		protected override bool _Umount(string mountdir, bool force, DerepeatingLogger log, bool noblock = false)
		{
			string cmd = "/sbin/umount";
			string args = $"{(force ? "-f" : "" )} '{mountdir.Replace("'", "'\\''")}'";

			log.WriteDebug("[zalsabex/cifs] umount: {0} {1}", cmd, args);

			// With noblock, true only means umount was launched, not that the unmount succeeded.
			if (noblock)
			{
				ProcessRunner.Start(cmd, args);
				return true;
			}


			string stdout_stderr_combined;
			// Failure is logged and returned as false, not thrown.
			int rc = _RunProcess("/sbin/umount", args, out stdout_stderr_combined);
			if (rc != 0)
			{
				log.WriteWarning("[zalsabex/cifs] {0} {1} failed: ({2}): {3}", cmd, args, rc, stdout_stderr_combined.Trim());
				return false;
			}

			return true;
		}

		protected override void _CreateDirectory(string s, DerepeatingLogger log)
		{
			// Also creates missing parent directories and does nothing if the directory already
			// exists.
			Directory.CreateDirectory(s);
		}
	}
}
