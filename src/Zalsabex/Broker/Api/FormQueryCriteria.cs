/*
 * Carries a form query as a text filter plus an ordering; the constructor creates the ordering, so
 * it is not null on a new instance.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    [ByVal]
    public sealed class FormQueryOrdering
    {
        public FormOrdering Ordering { get; set; }
        public OrderingDirection Direction { get; set; }
    }


    [ByVal]
    public sealed class FormQueryCriteria
    {
        public FormQueryCriteria()
        {
            Ordering = new FormQueryOrdering();
        }

        
        public FormQueryOrdering Ordering { get; set; }

        public string TextFilter { get; set; }
    }
}
