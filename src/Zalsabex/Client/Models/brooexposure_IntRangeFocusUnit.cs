/*
 * Publishes IntRangeFocusUnit's Min and Max as min and max, and adds has_min and has_max, each
 * true when that bound is not null.
 */
using Zendazo;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    [Extension(typeof(IntRangeFocusUnit))]
    [ExposeProperty("min", "Min")]
    [ExposeProperty("max", "Max")]
    public static class brooexposure_IntRangeFocusUnit
    {
        public static bool property_get_has_min(IntRangeFocusUnit fu)
        {
            return fu.Min.HasValue;
        }
        public static bool property_get_has_max(IntRangeFocusUnit fu)
        {
            return fu.Max.HasValue;
        }

    }
}
