/*
 * Carries a credit-role query, made of a text filter, a flag for unreferenced roles, and an
 * ordering that holds a performer list alongside its field and direction.
 */
using Zalsabex.Broker.Remoting;
using System.Collections.Generic;

namespace Zalsabex.Broker.Api
{
    [ByVal]
    public sealed class CreditRoleQueryOrdering
    {
        /// <summary>
        /// Performers starts as an empty list, so callers can add to it directly.
        /// </summary>
        public CreditRoleQueryOrdering()
        {
            Performers = new List<PerformerLite>();
        }

        public CreditRoleOrdering Ordering { get; set; }
        public OrderingDirection Direction { get; set; }
        public IList<PerformerLite> Performers { get; set; }
    }


    [ByVal]
    public sealed class CreditRoleQueryCriteria
    {
        public CreditRoleQueryCriteria()
        {
            Ordering = new CreditRoleQueryOrdering();
        }

        public CreditRoleQueryOrdering Ordering { get; set; }

        public string TextFilter { get; set; }

        public bool IncludeUnreferenced { get; set; }
    }
}
