using System.Collections.Generic;

using Zalsabex.Concurrency;
using Zalsabex.Broker.Api;

using Base;

namespace Zalsabex.Broker.Music
{
    public partial class LibraryApi
    {
        /// <summary>
        /// Sends the list of what deleting the given media would remove to the caller's context.
        /// The library state is marked not ready before the preview is computed.
        /// </summary>
        public void LibraryCleaning_GetDeletePreview(ResultCallback<IList<DeletePreview>> cb_result, IEnumerable<long> mediaids)
        {
            var clientcx = api_callback_context;
            _gate.Do(() => _library.State.UnReady(), state =>
            {
                _library.GetDeletePreview(mediaids)
                    .ContinueWithResult(result =>
                    {
                        clientcx.Post(() => cb_result (result));
                    });
            });
        }
    }
}
