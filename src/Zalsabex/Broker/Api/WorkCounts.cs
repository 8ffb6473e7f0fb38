using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// A structure that allows associating the number of library recordings of a work, 
    /// as well as the total known number of recordings of that work for use in sorting.
    /// </summary>
    [ByVal]
    public sealed class WorkCounts
    {
        /// <summary>
        /// Work info.
        /// </summary>
        public WorkLite Work { get; set; }

        /// <summary>
        /// Number of recordings in the user's library.
        /// </summary>
        public int LibraryCount { get; set; }

        /// <summary>
        /// Number of known recordings in Zalsabex's database.
        /// </summary>
        public int TotalCount { get; set; }

        /// <summary>
        /// Number of complete recordings in the user's library.
        /// </summary>
        public int LibraryCompleteCount { get; set; }

        /// <summary>
        /// Nmber of complete recordings in Zalsabex's database.
        /// </summary>
        public int TotalCompleteCount { get; set; }
    }
}
