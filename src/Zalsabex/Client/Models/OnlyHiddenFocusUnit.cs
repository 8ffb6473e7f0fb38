/*
 * An integer focus unit with toggling disabled; zero value means empty.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class OnlyHiddenFocusUnit : IntFocusUnit
    {
        public OnlyHiddenFocusUnit()
        {
            CanToggle = false;
        }
    }

}
