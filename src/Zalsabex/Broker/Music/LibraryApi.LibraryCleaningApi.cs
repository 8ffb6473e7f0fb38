using System.Collections.Generic;

using Zalsabex.Concurrency;
using Zalsabex.Broker.Api;

using Base;

namespace Zalsabex.Broker.Music
{
    public partial class LibraryApi
    {
        /// <summary>
        /// Sends the list of what deleting the given media would remove to the caller's context,
        /// as PreviewDelete does.
        /// </summary>
        public void LibraryCleaning_GetDeletePreview(ResultCallback<IList<DeletePreview>> cb_result, IEnumerable<long> mediaids)
        {
            DeletePreview(cb_result, mediaids);
        }
    }
}
