/*
 * Carries a label query as a text filter plus an ordering; the constructor creates the ordering,
 * so it is not null on a new instance.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    [ByVal]
    public sealed class LabelQueryOrdering
    {
        public LabelOrdering Ordering { get; set; }
        public OrderingDirection Direction { get; set; }
    }


    [ByVal]
    public sealed class LabelQueryCriteria
    {
        public LabelQueryCriteria()
        {
            Ordering = new LabelQueryOrdering();
        }

        
        public LabelQueryOrdering Ordering { get; set; }

        public string TextFilter { get; set; }
    }
}
