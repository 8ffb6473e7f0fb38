/*
 * Integer focus unit with IntFocusUnit behaviour; zero counts as no criterion.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class MultipleFormatsFocusUnit : IntFocusUnit
    {
    }

}
