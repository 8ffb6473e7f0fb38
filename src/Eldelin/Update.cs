using System;

namespace Eldelin
{
	/// <summary>
	/// How urgently an offered update should be taken; the update server names it on its
	/// "priority=" line.
	/// </summary>
	public enum UpdatePriority
	{
		Low,
		High,
		Required,
	}

	/// <summary>
	/// An update the Updater found: the offered version and, once downloaded, where it lies.
	/// </summary>
	public interface Update
	{
		UpdatePriority Priority { get; }
		Version Version { get; }
		string PathOnDisk { get; }
		bool IsDownloaded { get; }
	}

	public delegate void UpdateAvailableDelegate(Update update);
	public delegate void UpdateNotNeededDelegate();
	public delegate void ScanFailedDelegate(Exception error);
	public delegate bool GetApplicationInfoDelegate(out string serial, out string userid, out string coredeviceid, out string deviceid, out string product, out string branding, out string desired_branch, out Version version);
	public delegate void DownloadCompletedDelegate(Update update);
	public delegate void DownloadProgressChangedDelegate(Update update, int progressPercentage);
	public delegate void DownloadFailedDelegate(Update update, Exception error);
	public delegate void InstallCompletedDelegate(Update update);
	public delegate void InstallFailedDelegate(Update update, Exception error);
}
