/*
 * Extends CatalogNumber with a to_string getter that joins SystemName and Number with ". ", so
 * system X and number 12 give "X. 12".
 */
using QuameRio;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    [Zendazo.ExposeProperty("system", "SystemName")]
    [Zendazo.ExposeProperty("number", "Number")]
    [Zendazo.Extension(typeof(CatalogNumber))]
    public static class brooexposure_BROKERCatalogNumber
    {
        public static string property_get_to_string(this CatalogNumber number)
        {
            return number.SystemName + ". " + number.Number;
        }
    }
}
