/*
 * A performer focus unit that only hands its PerformerLite to PerformerLiteFocusUnit.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class ProductionFocusUnit : PerformerLiteFocusUnit
    {
        public ProductionFocusUnit(PerformerLite t)
            : base(t)
        {
        }
    }

}
