/*
 * Wraps a LastFm UserInfo and exposes its username, name and image as read-only properties. The
 * image is built fresh as a 256-sized spec on each read.
 */
using Zalsabex;
using QuameRio;
using Zalsabex.LastFm;

namespace Zalsabex.Client
{
    public class ScrobblerInfo
    {
        private UserInfo _info;

        public ScrobblerInfo(UserInfo info)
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

        public ImageSpec property_image
        {
            get
            {
                // With no image URL the property is null rather than a spec, so callers must
                // handle the missing image.
                if (_info.ImageUrl == null)
                    return null;
                return new UriImageSpec(_info.ImageUrl, 256);

            }
        }

    }
}
