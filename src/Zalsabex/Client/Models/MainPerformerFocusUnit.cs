/*
 * A performer focus unit that only forwards its PerformerLite to the base constructor.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class MainPerformerFocusUnit : PerformerLiteFocusUnit
    {
        public MainPerformerFocusUnit(PerformerLite t)
            : base(t)
        {
        }
    }

}
