/*
 * Extends CatalogNumber with a text form that joins its system name and number with a period and
 * space, such as "ABC. 123".
 */
using Zendazo;
using QuameRio;
using Zalsabex.Broker.Api;

namespace Eldelin.Client.Models
{
    [Extension(typeof(CatalogNumber))]
    [ExposeProperty("system", "SystemName")]
    [ExposeProperty("number", "Number")]
    public static class brooexposure_BROKERCatalogNumber
    {
        public static string property_get_to_string(this CatalogNumber number)
        {
            return number.SystemName + ". " + number.Number;
        }
    }
}
