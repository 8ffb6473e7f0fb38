/*
 * Holds a signed-in account's token, identity, profiles, statuses, entitlement bytes and a map
 * from photo URLs to numbers, and converts it to and from a JDictionary under the same keys. Both
 * directions pass photo URLs through PhotoUrlToKey, so cache keys carry no "?random=" suffix.
 * Token expiration is written twice, as text and as a binary DateTime value, and FromJSON reads
 * the binary form whenever its key is present.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Base;
using Zalsabex.FiveAccountServer;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Broker
{
    public sealed class AccountsData
    {
	public AccountsData()
	{
	    PhotoCache = new Dictionary<string, long>();
	}

	public string Token { get; set; }
	public string LogoutToken { get; set; }
	public string UserId { get; set; }
	public DateTime TokenExpiration { get; set; }
	public User User { get; set; }
	public IList<Zalsabex.FiveAccountServer.Profile> Profiles { get; set; }
	public Api.AccountStatus AccountStatus { get; set; }
	public Api.MachineStatus MachineStatus { get; set; }
	public string LicenseId { get; set; }
	public Dictionary<string, long> PhotoCache { get; set; }
	public byte[] AppEntitlement { get; set; }
	public byte[] AppEntitlementClientKey { get; set; }

	/// <summary>
	/// Cuts everything from the first "?random=" onward, so "a/p.jpg?random=7" becomes "a/p.jpg"; a
	/// URL without the tag, or null, comes back unchanged.
	/// </summary>
	public static string PhotoUrlToKey(string url)
	{
	    if (url == null)
		return url;

	    // strip off trailing random tag
	    int index = url.IndexOf("?random=", StringComparison.Ordinal);
	    if (index != -1)
	    {
		url = url.Substring(0, index);
	    }

	    return url;
	}

	public static AccountsData FromJSON(object jobj)
	{
	    var photoCache = new Dictionary<string, long>();

	    // The "photocache" key is optional; when it is absent or not a dictionary the cache stays
	    // empty.
	    var jdict = jobj.GetOptObject("photocache",x=>x) as JDictionary;
	    if (jdict != null)
	    {
		foreach (var kvp in jdict)
		{
		    var key = PhotoUrlToKey(kvp.Key as string);
		    if (key == null) continue;
		    if (((string)kvp.Key).Contains("&r=")) continue; // db key no longer needed

		    // Two URLs that differ only in their random tag map to one key, and the later entry
		    // overwrites the earlier one.
		    photoCache[key] = Utils.ParseLong(kvp.Value as string);
		}
	    }

	    // AccountStatus is required, while a missing "machinestatus" defaults to Indeterminate;
	    // Enum.Parse throws on a name neither enum defines. Entitlement and client id stay null
	    // unless their keys exist.
	    return new AccountsData
	    {
		Token = jobj.GetString("token"),
		LogoutToken = jobj.GetOptString("logouttoken"),
		UserId = jobj.GetString("userid"),
		User = jobj.GetObject("user", User.FromJSON),
		Profiles = jobj.GetList("profiles", Zalsabex.FiveAccountServer.Profile.FromJSON),
		AccountStatus = System.Enum.Parse<Api.AccountStatus>(jobj.GetString("accountstatus")),
		MachineStatus = System.Enum.Parse<Api.MachineStatus>(jobj.GetOptString("machinestatus") ?? Api.MachineStatus.Indeterminate.ToString()),
		LicenseId = jobj.GetOptString("licenseid"),
		PhotoCache = photoCache,
		AppEntitlement = (jobj.GetOptString("entitlement") == null ? null : Convert.FromBase64String(jobj.GetString("entitlement"))),
		AppEntitlementClientKey = (jobj.GetOptString("clientid") == null ? null : Eldelin.Utils.ConvertFromBase16(jobj.GetString("clientid"))),
                TokenExpiration = ((JDictionary)jobj).ContainsKey("tokenexpiration_binary") ?
                    DateTime.FromBinary(Utils.ParseLong(jobj.GetString("tokenexpiration_binary"))) :
                    jobj.GetDateTimeForAccounts("tokenexpiration")
	    };
	}

	public JDictionary ToJSON()
	{
	    // An account with no token cannot be serialized and throws instead.
	    if (Token == null) throw new InvalidOperationException();

	    // The binary expiration keeps the exact DateTime value and is formatted with the invariant
	    // culture; the culture-dependent text form is read back only when the binary key is
	    // missing.
	    var dict = new JDictionary
	    {
		{ "token", Token },
		{ "logouttoken", LogoutToken },
		{ "userid", UserId },
		{ "user", User.ToJSON() },
		{ "tokenexpiration", TokenExpiration.ToString() },
		{ "tokenexpiration_binary", TokenExpiration.ToBinary().ToString(CultureInfo.InvariantCulture) },
		{ "profiles", new JList(Profiles.Select(x=>x.ToJSON())) },
		{ "accountstatus", AccountStatus.ToString() },
		{ "machinestatus", MachineStatus.ToString() },
		{"licenseid", LicenseId}
	    };

	    if (AppEntitlement != null)
		dict["entitlement"] = Convert.ToBase64String(AppEntitlement);

	    if (AppEntitlementClientKey != null)
		dict["clientid"] = Convert.ToHexStringLower(AppEntitlementClientKey);


	    var jphotos = new JDictionary();
	    // Keys containing "?r=" are not saved.
	    foreach (var photo in PhotoCache)
		if (!photo.Key.Contains("?r="))
		    jphotos[PhotoUrlToKey(photo.Key)] = photo.Value.ToString();
	    dict["photocache"] = jphotos;

            return dict;
	}
    }
}
