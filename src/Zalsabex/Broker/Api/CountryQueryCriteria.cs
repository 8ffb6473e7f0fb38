/*
 * Carries a country query, made of a text filter and an ordering of sort field and direction; the
 * constructor creates the ordering, so Ordering starts non-null.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    [ByVal]
    public sealed class CountryQueryOrdering
    {
        public CountryOrdering Ordering { get; set; }
        public OrderingDirection Direction { get; set; }
    }


    [ByVal]
    public sealed class CountryQueryCriteria
    {
        public CountryQueryCriteria()
        {
            Ordering = new CountryQueryOrdering();
        }

        
        public CountryQueryOrdering Ordering { get; set; }

        public string TextFilter { get; set; }
    }
}
