using Zendazo;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

namespace Zalsabex.Client
{
    [Extension(typeof(ListenLaterItem))]
    public static class brooexposure_BROKERListenLaterItem
    {
        /// <summary>When the item was put on the list, as a local date.</summary>
        public static NullDate property_get_time(ListenLaterItem item)
        {
            return item.Timestamp.ToLocalTime().ToNullDate();
        }
    }
}
