/*
 * Carries a tag query made of a UI language, a text filter, an ordering and profile filters; the
 * constructor creates the ordering and an empty profile list.
 */
using Zalsabex.Broker.Remoting;
using System.Collections.Generic;

namespace Zalsabex.Broker.Api
{
    [ByVal]
    public sealed class TagQueryOrdering
    {
        public TagOrdering Ordering { get; set; }
        public OrderingDirection Direction { get; set; }
    }


    [ByVal]
    public sealed class TagQueryCriteria
    {
        public TagQueryCriteria()
        {
            Ordering = new TagQueryOrdering();
            // RequireProfiles starts empty, while IncludeTagsWithNoProfile stays null until it is
            // set.
            RequireProfiles = new List<Sooid>();
        }

        public string UiLanguage { get; set; }

        public TagQueryOrdering Ordering { get; set; }

        public string TextFilter { get; set; }

        public IList<Sooid> RequireProfiles { get; set; }
        public bool? IncludeTagsWithNoProfile { get; set; }
    }
}
