/*
 * Lists volumes and subscribes callbacks for mount, unmount and rescan notifications.
 */
namespace Zalsabex.FileSystem;

public interface IVolumeSource
{
	IList<string> ScanVolumes();

	void Subscribe(Action<string> mounted, Action<string> unmounted, Action rescan);
}
