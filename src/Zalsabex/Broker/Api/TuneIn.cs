/*
 * Declares the TuneIn service contract: account creation, login state and control, locale-aware
 * browsing and search that return TuneInBrowse pages, channel description by id, and the country
 * list. Every data request answers through a callback, and Changed passes the TuneIn instance.
 */
using System.Collections.Generic;


namespace Zalsabex.Broker.Api
{
// Note: keep order to match Content/app core
public enum TuneInOutlineType
{
    /// <summary>
    /// Unknown comes first, so it is the value 0 and the default of an unset TuneInOutlineType.
    /// </summary>
    Unknown,
    Link,
    Text,
    Audio,
    Object,
    Search,
    Level,
};

[Remoting.ByRef]
public interface TuneIn
{
    void CreateAccount(string username, string password, string email, string postalcode, string city, TuneInCountry country, Base.ResultCallback cb_result = null);

    void Browse(string locale, string url, Base.ResultCallback<TuneInBrowse> cb_result);
    void Search(string locale, string terms, Base.ResultCallback<TuneInBrowse> cb_result);

    string HomeUrl { get; }
    string TrendingStationsUrl { get; }

    void Describe(string locale, System.Sooid channelid, Base.ResultCallback<Channel> cb_result);
    void GetCountries(Base.ResultCallback<IList<TuneInCountry>> cb_result);

    string Username { get; }
    LoginStatus LoginStatus { get; }
    void ClearLogin();
    /// <summary>
    /// Login state is then read through LoginStatus and Username rather than from the callback
    /// alone.
    /// </summary>
    void Login(string username, string password, Base.ResultCallback cb_result);
    void RetryLogin(Base.ResultCallback cb_result);
    void SetDisabled(bool disable, Base.ResultCallback cb_result);

    event System.Action<TuneIn> Changed;
}
}
