namespace Zalsabex.LastFm
{
    /// <summary>
    /// The account's profile as user.getInfo returns it.
    /// </summary>
    public class UserInfo
    {
        public string Username;
        public string Name;
        public string ImageUrl;
    }
}
