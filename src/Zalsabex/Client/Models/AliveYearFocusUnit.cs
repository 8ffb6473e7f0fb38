/*
 * A year-range focus unit adding nothing to YearFocusUnit; zero bounds mean open.
 */
using Zendazo;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class AliveYearFocusUnit : YearFocusUnit
    {
    }
}
