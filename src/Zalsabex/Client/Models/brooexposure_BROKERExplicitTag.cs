/*
 * Exposes ExplicitTag's item count and a factory for a browser over its items.
 */
using Zendazo;
using QuameRio;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using Zalsabex.Client.Models;
using Zalsabex.Client;

namespace Zalsabex.Client.Models
{
	[Zendazo.Extension(typeof(ExplicitTag))]
	[Zendazo.ExposeProperty("item_count","ItemCount")]
	public static class brooexposure_BROKERExplicitTag
	{
		public static ExplicitTagItemBrowser method_get_item_browser(/*this*/ ExplicitTag tag)
        {
            // Each call returns a new browser bound to RootBase.Instance and this tag.
            return new ExplicitTagItemBrowser(RootBase.Instance, tag);
        }
	}
}
