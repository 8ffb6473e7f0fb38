/*
 * Wraps a broker performer album group, passing Type and CollaboratorName straight through from
 * the broker group.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models;

public class PerformerAlbumsGroup : DetailsBrowser<PerformerAlbumsGroup, Zalsabex.Broker.Api.PerformerAlbumsGroup, Zalsabex.Broker.Api.AlbumBrowserItem, AlbumBrowserItem>
{
	public string Type => _browser.Type;
	public string CollaboratorName => _browser.CollaboratorName;
}
