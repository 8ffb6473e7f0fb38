/*
 * Carries a place query made of a text filter, an ordering created by the constructor, and
 * Require/Exclude flag pairs for birth places and death places.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    [ByVal]
    public sealed class PlaceQueryOrdering
    {
        public PlaceOrdering Ordering { get; set; }
        public OrderingDirection Direction { get; set; }
    }

    [ByVal]
    public sealed class PlaceQueryCriteria
    {
        public PlaceQueryCriteria()
        {
            Ordering = new PlaceQueryOrdering();
        }

        
        public PlaceQueryOrdering Ordering { get; set; }

        public string TextFilter { get; set; }

        /// <summary>
        /// Each flag is independent of the others, and all four are false on a new instance.
        /// </summary>
        public bool RequireIsBirthPlace { get; set; }
        public bool ExcludeIsBirthPlace { get; set; }


        public bool RequireIsDeathPlace { get; set; }
        public bool ExcludeIsDeathPlace { get; set; }

    }
}
