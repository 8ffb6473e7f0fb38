using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Sort key and direction for genre listings; both are plain enum values.
    /// </summary>
    [ByVal]
    public sealed class GenreQueryOrdering
    {
        public GenreOrdering Ordering { get; set; }
        public OrderingDirection Direction { get; set; }
    }


    [ByVal]
    public sealed class GenreQueryCriteria
    {
        /// <summary>
        /// Ordering is created here so it is never null unless a caller replaces it.
        /// </summary>
        public GenreQueryCriteria()
        {
            Ordering = new GenreQueryOrdering();
        }

        public string UiLanguage { get; set; }

        public GenreQueryOrdering Ordering { get; set; }

        /// <summary>
        /// Nullable: null means no filter, while false asks for the opposite of true.
        /// </summary>
        public bool? RequireInUse { get; set; }

        public bool? RequireDirectlyInUse { get; set; }

        /// <summary>
        /// Null means genres are not limited to one parent.
        /// </summary>
        public string LimitToParent { get; set; }

        /// <summary>
        /// Eg. to get a drill-down browsing experience: starts with level 0, limits presence to level 0 and sets this to 0.
        /// User clicks genres in level 0/selects "Classical": genre objects has level 1, limit presence to level 1, maximum level to 1.
        /// User clicks genres in level 1/selects "Baroque": genres objects has level 2, limit presence to level 2, maximum level to 2.
        /// etc...
        /// </summary>
        public int? MaximumLevel { get; set; }
    }
}
