/*
 * Holds a Twitter name and photo URL, and exposes the photo as a URI image spec of size 256.
 */
using QuameRio;

namespace Eldelin.Client {
    public class TwitterInfo {
	private	string	_name;
	private	string	_profilephotourl;
	public TwitterInfo(string name,string profilephotourl) {
	    _name=name;_profilephotourl=profilephotourl;
	}
        public string name {
	    get { return _name; }
	}
	public ImageSpec image {
	    get { return new UriImageSpec(_profilephotourl,256,false); }
	}
    }
}
