/*
 * Plain data holders for ListenBrainz: a user's two name fields, nullable rate-limit counts, and a
 * submission's success flag with its rate-limit details.
 */
using System.Net.Http;
using System.Text.Json;

namespace Zalsabex.ListenBrainz
{
    public class UserInfo
    {
        public string Username;
        public string Name;

    }
    public class RateLimitInfo
    {
        public int? Remaining { get; set; }
        public int? Limit { get; set; }
        public int? ResetInSeconds { get; set; }
    }
    public class SubmitResult
    {
        public bool Success { get; set; }
        public RateLimitInfo RateLimit { get; set; }

    }
}
