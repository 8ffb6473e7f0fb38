// Stand-in for the Facebook sign-in and Graph service (a host this rebuild does not reach): it
// holds the credentials it is given and answers every request NotAvailable, so the profile page's
// Facebook link runs and reports that the service can't be reached.
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Base;

namespace Zalsabex.Facebook
{
    public class Facebook
    {
        /// <summary>
        /// The device-login code to show the user and the page where it is entered.
        /// </summary>
        public class OAuth
        {
            public string Url { get; set; }
            public string CodeToEnter { get; set; }
        }

        /// <summary>The credentials the profile keeps once sign-in succeeded.</summary>
        public string Credentials { get; private set; }

        public void Init(string credentials)
        {
            Credentials = credentials;
        }

        public Task<Result<OAuth>> GetCode(CancellationToken cancel)
        {
            return Task.FromResult(new Result<OAuth>(Status.NotAvailable));
        }

        public Task<Result> PollForAuth(OAuth oauth, CancellationToken cancel)
        {
            return Task.FromResult(new Result(Status.NotAvailable));
        }

        /// <summary>The user's record as a JSON dictionary.</summary>
        public Task<Result<object>> LookupUser(string userid, CancellationToken cancel)
        {
            return Task.FromResult(new Result<object>(Status.NotAvailable));
        }

        /// <summary>The URL of the user's profile photo.</summary>
        public Task<Result<string>> LookupUserProfilePhoto(string userid, CancellationToken cancel)
        {
            return Task.FromResult(new Result<string>(Status.NotAvailable));
        }

        /// <summary>Posts a photo with an optional message; the answer holds the new post's "id".</summary>
        public Task<Result<JDictionary>> PostPhoto(Stream photo, string message, CancellationToken cancel)
        {
            return Task.FromResult(new Result<JDictionary>(Status.NotAvailable));
        }
    }
}
