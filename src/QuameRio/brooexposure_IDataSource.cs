using Zendazo;

namespace QuameRio
{
    /// <summary>
    /// Exposes count to bindings under that name, mapped to the Count member.
    /// </summary>
    [Extension(typeof(System.IDataSource))]
    [ExposeProperty("count", nameof(System.IDataSource.Count))]
    public static class brooexposure_IDataSource
    {
        /// <summary>
        /// Indexed access for bindings; never throws for any idx, but o must not be null.
        /// </summary>
        public static object subscript_get(System.IDataSource o, int idx)
        {
            // Bindings may read before the data has arrived; an index out of range gives null.
            if (idx < 0 || idx >= o.Count)
            {
                return null;
            }
            return o[idx];
        }
    }
}
