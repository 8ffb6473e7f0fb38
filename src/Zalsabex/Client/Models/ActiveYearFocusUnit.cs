/*
 * A year-range focus unit that inherits YearFocusUnit's min/max behaviour unchanged.
 */
using Zendazo;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class ActiveYearFocusUnit : YearFocusUnit
    {
    }

}
