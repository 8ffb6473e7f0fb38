/*
 * Wraps a ListenBrainz UserInfo and exposes its username and display name as read-only properties,
 * reading the wrapped object on each access.
 */
using Zalsabex;
using Zalsabex.ListenBrainz;

namespace Zalsabex.Client
{
    public class ListenBrainzInfo
    {
        private UserInfo _info;

        public ListenBrainzInfo(UserInfo info)
        {
            _info = info;
        }

        public string property_username
        {
            get
            {
                return _info.Username;
            }
        }

        public string property_name
        {
            get
            {
                return _info.Name;
            }
        }
    }
}
