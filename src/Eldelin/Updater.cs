/*
 * Checks a web endpoint for a newer build, downloads the offered package and runs its installer,
 * reporting each outcome through events. ScanOnce or ScanInBackground run WebUpdate.CheckForUpdate
 * off the calling thread, and an offered update goes to UpdateAvailable. It is then handed to
 * DownloadUpdate, and after DownloadCompleted it can be passed to InstallUpdate. Every event is
 * posted to the thread context captured when the public method was called. Pairs added through
 * SetVar are kept in one static string and appended to every check, and the update lock is held
 * from download through install.
 */
using System;
using System.IO;
using System.Net;
using Base;
using Zalsabex;

namespace Eldelin
{
public class Updater
{
	/// <summary>
	/// The nested Singleton class has an explicit static constructor, so the instance, and with it
	/// the old-version sweep in the constructor, is created on first access to Instance.
	/// </summary>
	public static Updater Instance { get { return Singleton.i; } }
	public static bool ConfigIsHeadless { get; set; }

	private class Singleton
	{
		static Singleton() { }
		internal static readonly Updater i = new Updater();
		public Singleton() { }
	}
	/// <summary>
	/// Each call appends "&amp;key=value" with both parts URL-encoded. Nothing replaces or removes
	/// an earlier pair, so calling SetVar("a","1") twice sends a=1 twice on every later check.
	/// </summary>
	public static void SetVar(string key, string val)
	{
		__urlvars = __urlvars + "&" + Zalsabex.UrlEncoding.Encode(key) + "=" + Zalsabex.UrlEncoding.Encode(val);
	}

	private Updater()
	{
		// Runs on a worker thread. Both version values ClearOldVersions keeps are the running
		// machine value, so only the running version's numbered folder survives.
		if (Zalsabex.AppEnvironmentAccess.UpdateInstaller.SweepsOldVersions)
		{
			ThreadUtil.QueueUserWorkItem(_ =>
			{
				ClearOldVersions(Path.GetDirectoryName(Zalsabex.AppEnvironment.ApplicationStartupExePath), Debug.Version.MachineValue);
			});
		}
	}

	private static string __urlvars = "";

	#region WebUpdate

	private class WebUpdate : Update
	{
		public UpdatePriority Priority { get; private set; }
		public UpdateType Type { get; private set; }
		public Version Version { get; private set; }
		public string Product { get; private set; }
		public string DownloadUrl { get; private set; }
		public string PathOnDisk { get; private set; }
		public bool IsDownloaded { get { return PathOnDisk != null; } }
		public bool IsInstalled { get; set; }

		/// <summary>
		/// Returns true with an update only when the server offers one that applies. A 204 reply
		/// gives false and a null update. So does a Full or Browserware offer that
		/// UpdateOffer.IsUpdate does not rate as newer than the installed version and branch. Other
		/// update types skip that comparison. Request and parse errors are thrown to the caller.
		/// </summary>
		public static bool CheckForUpdate(string serial, string userid, string coredeviceid, string deviceid, string product, string branding, string desired_branch, Version version, out WebUpdate update)
		{
			var updateurl = string.Format
				( "{0}?v=2&serial={1}&userid={2}&platform={3}&product={4}&branding={5}&curbranch={6}&version={7}&branch={8}&coredeviceid={9}&deviceid={10}&osversion={11}&os64bit={12}"
				, _updater_url
				, Zalsabex.UrlEncoding.Encode(serial)
				, Zalsabex.UrlEncoding.Encode(userid ?? "")
				, Zalsabex.UrlEncoding.Encode(Zalsabex.AppEnvironmentAccess.UpdateInstaller.QueryPlatform(Zalsabex.AppEnvironment.Platform))
				, Zalsabex.UrlEncoding.Encode(product)
				, Zalsabex.UrlEncoding.Encode(branding)
				, Zalsabex.UrlEncoding.Encode(version.Branch)
				, Zalsabex.UrlEncoding.Encode(version.MachineValue.ToString())
				, Zalsabex.UrlEncoding.Encode(desired_branch)
				, Zalsabex.UrlEncoding.Encode(coredeviceid ?? "")
				, Zalsabex.UrlEncoding.Encode(deviceid)
				, Zalsabex.UrlEncoding.Encode(Zalsabex.AppEnvironment.OSVersion)
				, Zalsabex.UrlEncoding.Encode(Environment.Is64BitOperatingSystem ? "true" : "false")
				);
			// SetVar pairs follow the fixed query, in the order they were added.
			updateurl += __urlvars;

			if(version.MachineValue <= 0) {
				Log.WriteWarning("[base/updater] Checking for updates with no installed version (machine value " + version.MachineValue + ")");
			}
			Log.WriteDebug("[base/updater] Checking for updates: " + updateurl);

			var w = new WebUpdate();
			if(false == w.Load(updateurl)) {
				update = null;
				return false;
			}

			if((w.Type == UpdateType.Full || w.Type == UpdateType.Browserware) && false == Zalsabex.UpdateOffer.IsUpdate(w.Version.MachineValue, w.Version.Branch, version.MachineValue, version.Branch)) {
				Log.WriteInfo("[base/updater] Offered " + w.Version.DisplayValue + " (" + w.Version.MachineValue + ", " + w.Version.Branch + "), which is the installed build " + version.DisplayValue + " (" + version.MachineValue + ", " + version.Branch + "); up to date");
				update = null;
				return false;
			} else {
				update = w;
				update.Product = product;
				return true;
			}
		}
		private WebUpdate() { }

		private bool Load(string updateurl)
		{
			// Blocks on the request for up to an hour. Status 200 carries an offer, 204 means
			// nothing is offered, and anything else throws.
			using (var r = Base.EasyHttp.GetAsync(new Base.EasyHttp.Params { Url = updateurl, UserAgent = ClientUserAgent.Instance.Internal, TimeOut = TimeSpan.FromHours(1.0) }).Result)
			{
				switch (r.StatusCode)
				{
					case 200:
						using (var sr = new StringReader(r.GetStringAsync().Result))
						{
							var machineversion = -1;
							string displayversion = null, branch = null;
							while (true)
							{
								var line = sr.ReadLine();
								if (line == null) { break; }
								// The reply is read as trimmed key=value lines matched by ordinal
								// prefix. Unknown lines are ignored, and a repeated key keeps its
								// last value.
								line = line.Trim();
								Log.WriteDebug("[base/updater] Update response: " + line);
								if (line.StartsWith("updateurl=", StringComparison.Ordinal))
								{
									this.DownloadUrl = line.Substring("updateurl=".Length);
								}
								else if (line.StartsWith("machineversion=", StringComparison.Ordinal))
								{
									machineversion = Convert.ToInt32(line.Substring("machineversion=".Length));
								}
								else if (line.StartsWith("displayversion=", StringComparison.Ordinal))
								{
									displayversion = line.Substring("displayversion=".Length);
								}
								else if (line.StartsWith("branch=", StringComparison.Ordinal))
								{
									branch = line.Substring("branch=".Length);
								}
								else if (line.StartsWith("priority=", StringComparison.Ordinal))
								{
									this.Priority = Base.Utils.Parse<UpdatePriority>(line.Substring("priority=".Length));
								}
								else if (line.StartsWith("type=", StringComparison.Ordinal))
								{
									this.Type = Base.Utils.Parse<UpdateType>(line.Substring("type=".Length));
								}
								else if (line.StartsWith("changelog=", StringComparison.Ordinal))
								{
									// A changelog= line takes every remaining line of the reply,
									// so keys after it are never parsed.
									var sb = new System.Text.StringBuilder(line.Substring("changelog=".Length) + "\n");
									while (true)
									{
										line = sr.ReadLine();
										if (line == null) { break; }
										Log.WriteDebug("[base/updater] Update response: " + line);
										sb.AppendLine(line);
									}
								}
							}
							// machineversion and displayversion are required; branch, priority,
							// type and updateurl may be absent and keep their defaults.
							if (machineversion == -1 || displayversion == null)
							{
								throw new Exception("couldn't get update info");
							}
							this.Version = new Version(machineversion, displayversion, branch);
						}
						return true;
					case 204:
						return false;
					default:
						throw new Exception("couldn't get update info");
				}
			}
		}

		public void Download(DownloadCompletedDelegate oncompleted, DownloadFailedDelegate onfailed, DownloadProgressChangedDelegate onprogress)
		{
			var cx = CallingThread.Current;
			string path = Zalsabex.AppEnvironmentAccess.UpdateInstaller.DownloadDirectory;
			// A fresh GUID prefix keeps repeated downloads of the same file name from sharing a
			// temporary path.
			string tmppath = Path.Combine(path, Guid.NewGuid() + "__" + Path.GetFileName(DownloadUrl));
			int lastprogress = 0;
			try
			{
				if (Zalsabex.AppEnvironmentAccess.UpdateInstaller.IsUpdateLockHeld)
				{
					if (Zalsabex.AppEnvironmentAccess.UpdateInstaller.AcquireUpdateLock().IsFailure)
					{
						throw new Exception("Could not get updatelock, another instance is attempting to install an update");
					}
				}
				var wc = new WebClient();
				// Setting PathOnDisk is what makes IsDownloaded true and lets RunInstaller
				// proceed. A failed download releases the update lock instead and leaves
				// PathOnDisk null.
				wc.DownloadFileCompleted += (sender, e) =>
				{
					if (e.Error == null)
					{
						this.PathOnDisk = tmppath;
						if (oncompleted != null)
						{
							cx.Post(() => oncompleted(this));
						}
					}
					else
					{
						Zalsabex.AppEnvironmentAccess.UpdateInstaller.ReleaseUpdateLock();
						if (onfailed != null)
						{
							cx.Post(() => onfailed(this, e.Error));
						}
					}
				};
				wc.DownloadProgressChanged += (sender, e) =>
				{
					// Only strictly increasing percentages are posted, so repeated events at the
					// same value reach onprogress once.
					if (onprogress != null && e.ProgressPercentage > lastprogress)
					{
						lastprogress = e.ProgressPercentage;
						cx.Post(() => onprogress(this, e.ProgressPercentage));
					}
				};
				wc.DownloadFileAsync(new Uri(this.DownloadUrl), tmppath);
			}
			catch (Exception e)
			{
				// Errors raised before the transfer starts, such as an invalid URL or a lock
				// failure, call onfailed directly on the calling thread instead of through a post.
				if (onfailed != null)
				{
					onfailed(this, e);
				}
			}
		}
	}

	#endregion
	#region Check

	private System.Threading.Timer _timer;
	public event UpdateAvailableDelegate UpdateAvailable;
	public event UpdateNotNeededDelegate UpdateNotNeeded;
	public event ScanFailedDelegate ScanFailed;

	public void ScanOnce(string serial, string userid, string coredeviceid, string deviceid, string branding, string desired_branch, Version version)
	{
		var cx = CallingThread.Current;

		// CheckForUpdate errors become a posted ScanFailed; any other exception here is only
		// logged. The product sent is always Debug.Product.
		ThreadUtil.QueueUserWorkItem(@this =>
		{
			try
			{
				Updater.WebUpdate up = null;
				try
				{
					Updater.WebUpdate.CheckForUpdate(serial, userid, coredeviceid, deviceid, Debug.Product, branding, desired_branch, version, out up);
				}
				catch (Exception e)
				{
					if (ScanFailed != null)
					{
						cx.Post(() => ScanFailed(e));
					}
					return;
				}
				if (up != null)
				{
					if (UpdateAvailable != null) { cx.Post(() => UpdateAvailable(up)); }
				}
				else
				{
					if (UpdateNotNeeded != null) { cx.Post(() => UpdateNotNeeded()); }
				}
			} catch (Exception e) {
				Log.WriteException("[base/updater]",e);
			}
		});
	}

	public void ScanInBackground(GetApplicationInfoDelegate getinfo_cb, TimeSpan interval)
	{
		var cx = CallingThread.Current;

		// Disposing the previous timer leaves only the latest callback and interval scheduled.
		if (_timer != null) { _timer.Dispose(); }

		// The first check fires after one interval, not immediately, and then repeats every
		// interval; a ten-minute interval gives 600000 ms for both due time and period.
		_timer = new System.Threading.Timer(state => 
		{
			string serial, userid, coredeviceid, deviceid, product, branding, desired_branch;
			Version version;
			// getinfo_cb is called on every tick; returning false skips that tick without raising
			// any event.
			if (false == getinfo_cb(out serial, out userid, out coredeviceid, out deviceid, out product, out branding, out desired_branch, out version))
			{
				return;
			}
			Log.WriteDebug("[base/updater] ScanInBackground timer callback. serial: " + serial + ", userid: " + userid + ", product: " + product + ", branding: " + branding + ", desired_branch: " + desired_branch + ", version: " + version);

			Updater.WebUpdate up = null;
			try
			{
				Updater.WebUpdate.CheckForUpdate(serial, userid, coredeviceid, deviceid, product, branding, desired_branch, version, out up);
			}
			catch (Exception e)
			{
				if (ScanFailed != null)
				{
					cx.Post(() => ScanFailed(e));
				}
				return;
			}
			if (up != null)
			{
				if (UpdateAvailable != null) { cx.Post(() => UpdateAvailable(up)); }
			}
			else
			{
				if (UpdateNotNeeded != null) { cx.Post(() => UpdateNotNeeded()); }
			}
		}, null, (int)interval.TotalMilliseconds, (int)interval.TotalMilliseconds);
	}

	#endregion
	#region Download and Install

	public event DownloadCompletedDelegate DownloadCompleted;
	public event DownloadProgressChangedDelegate DownloadProgressChanged;
	public event DownloadFailedDelegate DownloadFailed;

	/// <summary>
	/// The three download events' handlers are captured as delegates at call time, so handlers
	/// added later are not told about this download. Anything other than a WebUpdate is rejected.
	/// </summary>
	public void DownloadUpdate(Update update)
	{
		if (update is WebUpdate)
		{
			(update as WebUpdate).Download(DownloadCompleted, DownloadFailed, DownloadProgressChanged);
		}
		else
		{
			throw new ArgumentException("update");
		}
	}

	public event InstallCompletedDelegate InstallCompleted;
	public event InstallFailedDelegate InstallFailed;

	public void InstallUpdate(Update update)
	{
		var cx = CallingThread.Current;

		// The lock is always released in finally. A thrown exception is logged and reported like a
		// returned one, so exactly one of InstallCompleted or InstallFailed is posted.
		ThreadUtil.QueueUserWorkItem(_ => 
		{
			Exception failure;
			try { failure = RunInstaller(update); }
			catch (Exception e) { Log.WriteException("[base/updater]",e); failure = e; }
			finally { Zalsabex.AppEnvironmentAccess.UpdateInstaller.ReleaseUpdateLock(); }

			if (failure == null)
			{
				cx.Post(() => { if (InstallCompleted != null) { InstallCompleted(update); } });
			}
			else
			{
				cx.Post(() => { if (InstallFailed != null) { InstallFailed(update, failure); } });
			}
		});
	}

	/// <summary>
	/// Returns null on success or an exception describing the failure. It throws when the update is
	/// not downloaded or is not a WebUpdate, and InstallUpdate catches that.
	/// </summary>
	static System.Exception RunInstaller(Update update)
	{
		if (!update.IsDownloaded) { throw new InvalidOperationException("update must be downloaded before it can be installed"); }
		var webupdate = (WebUpdate)update;
		if (!Zalsabex.AppEnvironmentAccess.UpdateInstaller.IsUpdateLockHeld) 
		{ 
			if(Zalsabex.AppEnvironmentAccess.UpdateInstaller.AcquireUpdateLock().IsFailure) {
				return new Exception("Could not get updatelock, another instance is attempting to install an update");
			}
		}

		Log.WriteInfo("[base/updater] Installing update");

		int result;
		Exception resulterr;
		// An error reported through resulterr wins over the exit code; only exit code 0 with no
		// error marks the update installed.
		result = Zalsabex.AppEnvironmentAccess.UpdateInstaller.Install(webupdate.Type, webupdate.PathOnDisk, Debug.Product, out resulterr);
		if (resulterr != null) { return resulterr; }
		if (result != 0) { return new Exception("update installer exited with " + result); }
		webupdate.IsInstalled = true;
		return null;
	}

	#endregion

	/// <summary>
	/// Any error stops the sweep and is logged; items already deleted stay deleted. With subfolders
	/// "1200", "1300" and "logs", running version 1300 and toKeep 1250, only "1200" is removed;
	/// "logs" stays because its name is not a number.
	/// </summary>
	public static void ClearOldVersions(string dir, int toKeep)
	{
		try {
			Base.Log.WriteTrace(("[base/updater] looking for *_old files in: {0}"), dir);
			foreach (var f in Directory.GetFiles(dir)) {
				// The "_old" suffix test is ordinal, so it is case-sensitive.
				if (f.EndsWith("_old", StringComparison.Ordinal)) {
					Base.Log.WriteTrace(("found \"{0}\", deleting."), f);
					File.Delete(f);
				}
			}
			Base.Log.WriteTrace(("[base/updater] looking for old numerical version dirs in: {0}"), dir);
			foreach (var d in Directory.GetDirectories(dir)) {
				int n;
				if(	int.TryParse(Path.GetFileName(d), out n)
					&& n != Debug.Version.MachineValue 
					&& n != toKeep)
				{
					Base.Log.WriteTrace(("[base/updater] found \"{0}\", deleting dir."), d);
					Directory.Delete(d, true);
				}
			}
		}
		catch (Exception e) {
			Base.Log.WriteError(("[base/updater] While cleaning up old versions: " + e.ToString()));
		}
	}

	/// <summary>
	/// Read again on every access, so a changed setting applies to the next check.
	/// </summary>
	private static string _updater_url { get { return Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.update_url").GetString("https://updates.example/update/"); } }
}
}
