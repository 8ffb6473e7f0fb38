/*
 * Declares the file browser settings: one live switch, NassharemakerDebug, which defaults to off,
 * and a Tombstone entry that keeps the retired cifs_watcher_debug name on record together with the
 * reason it was removed.
 */
namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.filebrowser")]
[Tombstone("cifs_watcher_debug", Reason = "Added debug logging and a 30-second rescan to the SMB/CIFS watcher. Retired when the watcher was removed.")]
public interface IFileBrowserBits : ITypedBitGroup
{
	[Bit("[INFERRED] Raise logging to debug detail for the QNAP and Synology share symlink builder. This builder watches the NAS share configuration and rebuilds the symlinks under the Zalsabex mount directory that Zalsabex browses those shares through. The debug lines show each existing and new link and each link it adds or removes. It does something only on a Linux QNAP or Synology build.")]
	bool NassharemakerDebug { get => false; }
}
