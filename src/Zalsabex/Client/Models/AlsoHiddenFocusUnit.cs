/*
 * An integer focus unit with toggling disabled; a zero value counts as empty.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class AlsoHiddenFocusUnit : IntFocusUnit
    {
        public AlsoHiddenFocusUnit()
        {
            CanToggle = false;
        }
    }


}
