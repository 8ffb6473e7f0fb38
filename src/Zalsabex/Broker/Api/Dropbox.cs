/*
 * Dropbox account link. GetAuthenticationUrl supplies a URL through its callback and Authenticate
 * takes a code string, while LoginStatus and Username expose the current state.
 */
namespace Zalsabex.Broker.Api
{
    using Base;
    using Remoting;
    using System;
    [ByRef]
    public interface Dropbox
    {
        void GetAuthenticationUrl(ResultCallback<string> cb_result);
        void Authenticate(string code, ResultCallback cb_result);
        void ClearAuthentication();
        void RetryAuthentication();
        LoginStatus LoginStatus { get; }
        string Username { get; }
        string Authentication { get; }
        event Action<Dropbox> Changed;
    }
}
