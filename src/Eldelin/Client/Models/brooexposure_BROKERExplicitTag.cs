/*
 * Gives an ExplicitTag a method that builds a new ExplicitTagItemBrowser over that tag on every
 * call, bound to the global RootBase instance.
 */
using Zendazo;
using Zalsabex.Broker.Api;
using Basics;
using Base;
using QuameRio;

namespace Eldelin.Client.Models
{
    [Extension(typeof(ExplicitTag))]
    [Zendazo.ExposeProperty("item_count", "ItemCount")]
    public static class brooexposure_BROKERExplicitTag
    {
        public static ExplicitTagItemBrowser method_get_item_browser(ExplicitTag tag)
        {
            return new ExplicitTagItemBrowser(RootBase.Instance, tag);
        }
    }
}
