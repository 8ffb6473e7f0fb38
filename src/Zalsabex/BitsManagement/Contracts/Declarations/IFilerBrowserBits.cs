namespace Zalsabex.BitsManagement.Contracts.Declarations;

/// <summary>
/// Its only bit, cifs_watcher_enable, was retired with the watcher; the group declares no keys.
/// </summary>
[BitGroup("zalsabex.broker.filerbrowser")]
public interface IFilerBrowserBits : ITypedBitGroup
{
}
