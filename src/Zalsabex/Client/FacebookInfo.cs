/*
 * Holds a Facebook user's name and photo URL and exposes them as read-only properties. The photo
 * is returned as a 256-sized image spec built from the URL.
 */
using Zalsabex;
using QuameRio;
using Zalsabex.Facebook;

namespace Zalsabex.Client
{
    public class FacebookInfo
    {
        private string _name;
        private string _profilephotourl;

        public FacebookInfo(string name, string profilephotourl)
        {
            _name = name;
            _profilephotourl = profilephotourl;
        }

        public string property_name
        {
            get
            {
                return _name;
            }
        }

        public ImageSpec property_image
        {
            get
            {
                return new UriImageSpec(_profilephotourl, 256);
            }
        }

    }
}
