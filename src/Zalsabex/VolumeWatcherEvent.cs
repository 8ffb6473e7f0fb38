/*
 * The two events a volume watcher can signal: a mount or an unmount.
 */
namespace Zalsabex;

public enum VolumeWatcherEvent
{
	DidMount,
	DidUnmount
}
