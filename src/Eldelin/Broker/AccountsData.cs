/*
 * Holds a signed-in account's session (tokens, user, profiles, statuses, license, entitlement and
 * a photo cache) and converts it to and from a JSON dictionary. FromJSON and ToJSON are built to
 * round-trip: optional fields written by ToJSON only when set are read back as optional, and the
 * token expiry is stored twice so FromJSON can restore it exactly. Photo cache keys are normalized
 * through PhotoUrlToKey on both paths, so one photo stays under one key whatever random suffix its
 * URL carried.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Base;
using Eldelin.Broker.Api;
using Eldelin.FiveAccountServer;
using Zalsabex.JSONExtensions;

namespace Eldelin.Broker
{
    public sealed class AccountsData
    {
        public string Token { get; set; }
        public string LogoutToken { get; set; }
        public string UserId { get; set; }
        public DateTime TokenExpiration { get; set; }
        public User User { get; set; }
        public IList<Profile> Profiles { get; set; }
        public AccountStatus AccountStatus { get; set; }
        public MachineStatus MachineStatus { get; set; }
        public string LicenseId { get; set; }
        public Dictionary<string, long> PhotoCache { get; set; }
        public byte[] AppEntitlement { get; set; }
        public byte[] AppEntitlementClientKey { get; set; }

        public AccountsData()
        {
            PhotoCache = new Dictionary<string, long>();
        }

        /// <summary>
        /// Cuts everything from the first "?random=" onward, so "a/b.jpg?random=7" becomes
        /// "a/b.jpg"; a URL without that marker comes back unchanged, and null is passed through.
        /// </summary>
        public static string PhotoUrlToKey(string url)
        {
            if (url == null) return url;
            var pos = url.IndexOf("?random=", StringComparison.Ordinal);
            if (pos != -1) url = url.Substring(0, pos);
            return url;
        }

        public static AccountsData FromJSON(object jobj)
        {
            var photocache = new Dictionary<string,long>();
            // The photo cache is optional; a missing or non-dictionary value leaves the cache
            // empty rather than failing.
            var obj_photocache = jobj.GetOptObject("photocache", x => x) as JDictionary;

            if (obj_photocache != null)
            {
                // Entries with non-string keys or keys containing "&r=" are dropped; values are
                // stored as strings and parsed to long, and if two keys reduce to the same
                // normalized key, the later entry overwrites the earlier.
                foreach (KeyValuePair<object, object> kv in obj_photocache)
                {
                    var key = kv.Key as String;
                    if (key != null && !key.Contains("&r="))
                    {
                        key = PhotoUrlToKey(key);
                        photocache[key] = Utils.ParseLong(kv.Value as String);
                    }
                }
            }

            // Enum.Parse throws on a name not in the enum, so an unknown account or machine status
            // fails the whole load; a missing machinestatus defaults to Premium. Entitlement is
            // Base64 and clientid is hex, each null when absent.
            var d =
                new AccountsData
                {
                    Token = jobj.GetString("token"),
                    LogoutToken = jobj.GetOptString("logouttoken"),
                    UserId = jobj.GetString("userid"),
                    User = jobj.GetObject("user", User.FromJSON),
                    Profiles = jobj.GetList("profiles", Profile.FromJSON),
                    AccountStatus = (AccountStatus)Enum.Parse(typeof (AccountStatus), jobj.GetString("accountstatus")),
                    MachineStatus =
                        (MachineStatus)
                        Enum.Parse(typeof (MachineStatus), jobj.GetOptString("machinestatus") ?? (MachineStatus.Premium).ToString()),
                    LicenseId = jobj.GetOptString("licenseid"),
                    PhotoCache = photocache,
                    AppEntitlement = (jobj.GetOptString("entitlement") != null) ? Convert.FromBase64String(jobj.GetString("entitlement")) : null,
                    AppEntitlementClientKey = (jobj.GetOptString("clientid") != null) ? Utils.ConvertFromBase16(jobj.GetString("clientid")) : null
                };
            
            // The binary form is preferred because DateTime.FromBinary restores the exact ticks
            // and Kind; the text field is only a fallback. The cast requires jobj to be a
            // JDictionary.
            if (((JDictionary) jobj).ContainsKey("tokenexpiration_binary"))
            {
                d.TokenExpiration = DateTime.FromBinary(
                    Utils.ParseLong(jobj.GetString("tokenexpiration_binary")));
            }
            else
            {
                d.TokenExpiration = jobj.GetDateTimeForAccounts("tokenexpiration");
            }
            return d;
        }

        public JDictionary ToJSON()
        {
            // Token is mandatory in FromJSON, so serializing without one is refused.
            if (Token == null) throw new InvalidOperationException();

            var d = new JDictionary();
            d["token"] = Token;
            d["logouttoken"] = LogoutToken;
            d["userid"] = UserId;
            d["user"] = User.ToJSON();
            // The text form uses the current culture; the binary form is written with the
            // invariant culture and is the one FromJSON reads back first.
            d["tokenexpiration"] = TokenExpiration.ToString();
            d["tokenexpiration_binary"] = TokenExpiration.ToBinary().ToString(CultureInfo.InvariantCulture);
            d["profiles"] = new JList(Profiles.Select(x => x.ToJSON()));
            d["accountstatus"] = AccountStatus.ToString();
            d["machinestatus"] = MachineStatus.ToString();
            d["licenseid"] = LicenseId;
            // Omitted when null, matching the optional reads of entitlement and clientid in
            // FromJSON.
            if (AppEntitlement != null)
            {
                d["entitlement"] = Convert.ToBase64String(AppEntitlement);
            }

            if (AppEntitlementClientKey != null)
            {
                d["clientid"] = Utils.ConvertToBase16(AppEntitlementClientKey);
            }

            // Keys containing "?r=" are skipped, remaining keys are normalized, and values are
            // written as strings, the form FromJSON parses back.
            var photocache = new JDictionary();
            foreach (var keyval in PhotoCache)
            {
                if (!keyval.Key.Contains("?r="))
                {
                    photocache[PhotoUrlToKey(keyval.Key)] = keyval.Value.ToString();
                }
            }
            d["photocache"] = photocache;
            return d;
        }
    }
}
