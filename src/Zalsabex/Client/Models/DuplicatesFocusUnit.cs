/*
 * An integer focus unit with toggling disabled; zero value means unset.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class DuplicatesFocusUnit : IntFocusUnit
    {
        public DuplicatesFocusUnit()
        {
            CanToggle = false;
        }
    }

}
