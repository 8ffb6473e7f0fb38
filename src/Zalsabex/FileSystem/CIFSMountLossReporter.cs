/*
 * Contracts for mounting and detaching CIFS network paths with credentials, and for a sink that
 * lists tracked mounts and receives a report when one is lost.
 */
using Base;

namespace Zalsabex.FileSystem;

public interface ICIFSHost
{
	string AnonymousUsername { get; }

	string MountDirectory { get; }

	Result Mount(string networkpath, string username, string password, string domain, out string mountdir);

	string Detach(string networkpath, string mountdir);

	void SubscribeMountLoss(ICIFSMountLossSink sink);
}

public interface ICIFSMountLossSink
{
	IReadOnlyList<CIFSMountRef> Mounts { get; }

	void ReportLost(CIFSMountRef mount);
}
