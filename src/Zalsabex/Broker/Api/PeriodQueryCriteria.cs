/*
 * Carries a period query as a text filter plus an ordering; the constructor creates the ordering,
 * so it is not null on a new instance.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    [ByVal]
    public sealed class PeriodQueryOrdering
    {
        public PeriodOrdering Ordering { get; set; }
        public OrderingDirection Direction { get; set; }
    }


    [ByVal]
    public sealed class PeriodQueryCriteria
    {
        public PeriodQueryCriteria()
        {
            Ordering = new PeriodQueryOrdering();
        }

        
        public PeriodQueryOrdering Ordering { get; set; }

        public string TextFilter { get; set; }
    }
}
