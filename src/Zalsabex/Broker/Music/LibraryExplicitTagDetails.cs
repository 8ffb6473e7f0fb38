/*
 * Presents an explicit tag to broker clients for one viewing profile, adding an item count and an
 * item query to the shared tag details base. GetItems builds its query inside Post and answers on
 * the caller's context.
 */
using Zalsabex.Concurrency;
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music
{
    using Profile = Zalsabex.Broker.Api.Profile;
    public class LibraryExplicitTagDetails : LibraryTagDetails<LibraryExplicitTagDetails>, Broker.Api.ExplicitTag
    {
        private readonly LibraryExplicitTag _tag;

#region Protected

        public LibraryExplicitTagDetails(Library library, Profile profile, LibraryExplicitTag tag)
            : base(library, profile, tag)
        {
            _tag = tag;
        }
#endregion

#region ExplicitTag

        public int ItemCount
        {
            get { return _tag.ItemCount; }
        }

        public void GetItems(TagItemQueryCriteria criteria, ResultCallback<Query<TagItem>> cb_result)
        {
            Post((clientcx) =>
            {
                TagItemsFocusQuery query_test = new TagItemsFocusQuery(_library, _tag, _profile.ProfileId, criteria);

                var query = new Query<RealizedLibraryTagItem, TagItem, MediaThread>(query_test, clientcx.OwnerToken, null, null, null);

                // The query is handed to the library's query manager before the callback is
                // posted, so the client receives it only after registration.
                _library.QueryManager.Manage(query);

                clientcx.Post(() =>
                {
                    cb_result(query);
                });
            });
        }
#endregion
    }
}
