/*
 * Maps a session JSON object onto a Session. sessionId, userId and countryCode are read with
 * GetString and fill the three non-nullable string properties. The remaining keys use GetOpt
 * variants, and the nested client object is handed to Client.Parse. Unlike Album, Artist and Mix,
 * no OriginalJson copy of the source object is kept.
 */
namespace Eldelin.Tidal {
    using Zalsabex.JSONExtensions;

    public class Session {
        public string SessionId                     { get; set; }
        public string UserId                        { get; set; }
        public string CountryCode                   { get; set; }
        public string? ProfileId                    { get; set; }
        public string? ChannelGroupId               { get; set; }
        public string? ChannelId                    { get; set; }
        public string? PartnerId                    { get; set; }
        public Client? Client                       { get; set; }
        public string? SubscriptionType             { get; set; }
        /// <summary>
        /// Kept as the raw string from highestSoundQuality. It is not passed through
        /// TidalUtils.ParseSoundQuality, so an unrecognised value does not throw here.
        /// </summary>
        public string? HighestSoundQuality          { get; set; }
        public string? Service                       { get; set; }

        public static Session Parse(object o) {
            return new Session {
                SessionId               = o.GetString("sessionId"),
                UserId                  = o.GetString("userId"),
                ProfileId               = o.GetOptString("profileId"),
                CountryCode             = o.GetString("countryCode"),
                ChannelGroupId          = o.GetOptString("channelGroupId"),
                ChannelId               = o.GetOptString("channelId"),
                PartnerId               = o.GetOptString("partnerId"),
                Client                  = o.GetOptObject("client", Eldelin.Tidal.Client.Parse),
                SubscriptionType        = o.GetOptString("subscriptionType"),
                HighestSoundQuality     = o.GetOptString("highestSoundQuality"),
                Service                  = o.GetOptString("service"),
            };
        }
    }
}
