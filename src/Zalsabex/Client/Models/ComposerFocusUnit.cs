/*
 * A performer focus unit that only hands its PerformerLite to the base.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class ComposerFocusUnit : PerformerLiteFocusUnit
    {
        public ComposerFocusUnit(PerformerLite t)
            : base(t)
        {
        }
    }

}
