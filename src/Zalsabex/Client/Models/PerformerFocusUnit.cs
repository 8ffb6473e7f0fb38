/*
 * A performer focus unit that passes its PerformerLite to the base.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class PerformerFocusUnit : PerformerLiteFocusUnit
    {
        public PerformerFocusUnit(PerformerLite t)
            : base(t)
        {
        }
    }

}
