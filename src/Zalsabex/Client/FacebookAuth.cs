/*
 * Links a Facebook login to a profile in the background. It requests a code, hands its URL and
 * code to urlcb, then polls until the user authorises. On success it stores the service's
 * credentials on the profile through Edit. Every callback is posted to the thread that built the
 * object, and the local _done flag keeps donecb from being reported more than once.
 */
using System;
using Zalsabex;
using Zalsabex.Facebook;
using Zalsabex.Broker.Api;
using Base;
using System.Threading.Tasks;
using System.Threading;


namespace Zalsabex.Client
{
    public class FacebookAuth
    {
        private Profile _profile;
        private Facebook.Facebook _svc;
        private Facebook.Facebook.OAuth _oauth;

        public FacebookAuth(Profile profile, Action<string, string> urlcb, Action<string> donecb)
        {
            _profile = profile;
            _svc = new Facebook.Facebook();

            bool _done = false;

            // Captured before Task.Run so callbacks return to the constructing thread and not to a
            // pool thread.
            var cx = CallingThread.Current;

            _ = Task.Run(async () => {
                try
                {
                    var oauthres = await _svc.GetCode(CancellationToken.None);
                    var res = oauthres;
                    if (_done)
                        return;
                    if (res.IsFailure)
                    {
                        _done = true;
                        cx.Post(() => donecb(res.Status), null, null);
                        return;
                    }

                    _oauth = res.Value;

                    cx.Post(() => urlcb(_oauth.Url, _oauth.CodeToEnter), null, null);
                    var pollres = await _svc.PollForAuth(_oauth, CancellationToken.None);
                    var res2 = pollres;
                    if (_done)
                        return;
                    // Set before posting, so the catch block cannot post a second completion.
                    _done = true;

                    cx.Post(() =>
                    {
                        if (res2.IsFailure)
                        {
                            donecb(res2.Status);
                            return;
                        }

                        var edit = new ProfileEdit();
                        // These credentials are the ones _svc holds after a successful poll.
                        edit.FacebookAuth = _svc.Credentials;

                        _profile.Edit(edit, new ResultCallback(rese => donecb(rese.Status)));
                    }, null, null);
                } catch
                {
                    // Any exception is reported as Status.UnexpectedError unless a completion was
                    // already posted.
                    if (_done)
                        return;
                    _done = true;

                    cx.Post(
                        () => donecb(Status.UnexpectedError)
                        , null, null);
                }
            });

            return;
        }
    }
}
