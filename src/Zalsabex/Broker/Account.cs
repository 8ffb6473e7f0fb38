/*
 * Keeps one user's account details and profile list in step with the server's user and profile
 * records, and lets callers edit the account or create profiles. Every field is mutated only after
 * WriteBarrier, and the public getters read through Read. Load overwrites the user fields and
 * reconciles profiles by id, reusing, adding or dropping them. Edit and CreateProfile post their
 * work, call the proxy, refresh through Accounts, and then post the callback back onto the
 * caller's context (clientcx).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Concurrency;
namespace Zalsabex.Broker
{
    public sealed class Account : SharedObject<Account, MiscThread>, Api.Account
    {
        internal readonly Accounts _accounts;
        private string _firstname;
        private string _lastname;
        private string _country;
        private Api.LicenseExpiringSoon _expiringsoon;
        private string _email;
        private string _token;
        private long _privileges;
        private bool _joinmailinglist;
        private Api.Nag _nag;
        private List<Api.Profile> _profiles = new List<Api.Profile>();
        /// <summary>
        /// _accounts is set before Load runs, because Load hands it to every new Profile it
        /// creates.
        /// </summary>
        public Account(Accounts accounts, string token, FiveAccountServer.User user, IList<FiveAccountServer.Profile> profiles, Dictionary<string, long> photocache)
        {
            _accounts = accounts;
            Load(token, user, profiles, photocache);
        }
        /// <summary>
        /// Removes the profile locally with no server call, and fires ProfileDeleted before
        /// Changed.
        /// </summary>
        public void LocalDeleteProfile(Profile profile)
        {
            WriteBarrier();
            _profiles.Remove(profile);
            OnProfileDeleted(profile);
            OnChanged();
        }
        /// <summary>
        /// Overwrites every user field from the server record; a null ExpiringSoon or Nag on the
        /// server side clears the local value to null.
        /// </summary>
        internal void Load(string token, FiveAccountServer.User user, IList<FiveAccountServer.Profile> profiles, Dictionary<string, long> photocache)
        {
            this.WriteBarrier();
            _token = token;
            _firstname = user.FirstName;
            _lastname = user.LastName;
            _email = user.Email;
            _joinmailinglist = user.JoinMailingList;
            _country = user.Country;
            _privileges = user.Privileges;
            _expiringsoon = user.ExpiringSoon == null ? null : new Api.LicenseExpiringSoon()
            {
                Type = user.ExpiringSoon.Type,
                LicenseId = user.ExpiringSoon.LicenseId,
                Expiration = user.ExpiringSoon.Expiration
            };
            _nag = user.Nag == null ? null : new Api.Nag()
            {
                Severity = user.Nag.Severity,
                AlertText = user.Nag.AlertText,
                PopupTitle = user.Nag.PopupTitle,
                PopupBody = user.Nag.PopupBody,
                ButtonText = user.Nag.ButtonText,
                Url = user.Nag.Url
            };
            // A null or empty country from the server falls back to "US", so Country2ISO is not
            // empty after a Load.
            if (string.IsNullOrEmpty(_country))
                _country = "US"; 
            // Builds the new list from a copy and swaps it in only at the end. delete_profiles
            // starts with every known profile, and each matched server id is removed from it, so
            // what is left is absent on the server. Example: local [A,B], server [B,C] gives B
            // reloaded, C added to [A,B,C], A removed, result [B,C].
            var new_profiles = _profiles.ToList();
            // The cast assumes that every entry in _profiles is a concrete Profile.
            var delete_profiles = _profiles.ToDictionary(x => x.ProfileId, x => (Profile)x);
            foreach (var rprofile in profiles)
            {
                // Server profile ids are GUID strings, wrapped the same way as in CreateProfile so
                // that the two ids compare equal; a malformed id makes Guid.Parse throw before the
                // profile list is replaced.
                var id = new System.Sooid(63, Guid.Parse(rprofile.Id));
                Profile profile;
                if (delete_profiles.TryGetValue(id, out profile))
                {
                    profile.Load(rprofile, photocache);
                    delete_profiles.Remove(id);
                }
                else
                {
                    new_profiles.Add(new Profile(_accounts, this, rprofile, photocache));
                }
            }
            foreach (var deleteprofile in delete_profiles.Values)
                new_profiles.Remove(deleteprofile);
            _profiles = new_profiles;
            OnChanged();
        }
        /// <summary>
        /// MemberwiseClone shares reference fields, so the profile list is copied to keep the
        /// copy's list changes apart from the original. The Profile objects themselves stay shared.
        /// </summary>
        protected override Account Copy()
        {
            var copy = (Account)MemberwiseClone();
            copy._profiles = new List<Api.Profile>(_profiles);
            return copy;
        }
        /// <summary>
        /// Taken from Accounts rather than through Read.
        /// </summary>
        public string UserId => _accounts.UserId;
        public string FirstName => Read(self => self._firstname);
        public string LastName => Read(self => self._lastname);
        public string Country2ISO => Read(self => self._country);
        public string Email => Read(self => self._email);
        public bool JoinMailingList => Read(self => self._joinmailinglist);
        Api.DataList<Api.Profile> Api.Account.Profiles => Read(self => self._profiles.ToDataList());
        public Api.LicenseExpiringSoon ExpiringSoon => Read(self => self._expiringsoon);
        public Api.Nag Nag => Read(self => self._nag);
        public string Token => Read(self => self._token);
        /// <summary>
        /// Tests one bit of the privileges mask; any other bits are ignored.
        /// </summary>
        public bool IsBurnIn => Read(self => (self._privileges & 512L) != 0);
        /// <summary>
        /// Returns the live list without going through Read.
        /// </summary>
        internal List<Api.Profile> Profiles => _profiles;
        /// <summary>
        /// On success the caller gets the result of RefreshUserInfo rather than the edit's result,
        /// so a failed refresh shows up as a failure. On error the edit's own result is passed
        /// back.
        /// </summary>
        public void Edit(Api.AccountEdit edit, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                _accounts._proxy.UserEdit(edit.FirstName, edit.LastName, edit.Email, edit.JoinMailingList, result =>
                {
                    if (result.IsSuccess)
                    {
                        _accounts.RefreshUserInfo(result2 => clientcx.Post(() => cb_result(result2)));
                        return;
                    }
                    clientcx.Post(() => cb_result(result));
                });
            });
        }
        public void CreateProfile(Api.ProfileCreate createoptions, ResultCallback<Api.Profile> cb_result)
        {
            Post(clientcx =>
            {
                _accounts._proxy.ProfileCreate(createoptions.Name, createoptions.BirthDate, createoptions.Image, createoptions.ScrobblerToken, createoptions.ListenBrainzToken, createoptions.FacebookAuth, createoptions.TwitterAuth, result =>
                {
                    if (result.IsSuccess)
                    {
                        // The returned value is the new profile's GUID string, used later to find
                        // the profile in _profiles.
                        var profileid = new System.Sooid(63, Guid.Parse(result.Value));
                        // Reports one creation event, plus one event for each optional connection
                        // or image supplied.
                        Analytics.EventManager.Instance.Report(new Analytics.Event() { Type = "core.account.profile.created", Properties = { { "profile_id", profileid.GuidData.ToString() }, { "profile_name", createoptions.Name }, { "profile_birth_date", createoptions.BirthDate } }});
                        if (createoptions.FacebookAuth != null) Analytics.EventManager.Instance.Report(new Analytics.Event() { Type = "core.account.profile.connected_facebook", Properties = { { "profile_id", profileid.GuidData.ToString() } }});
                        if (createoptions.TwitterAuth != null) Analytics.EventManager.Instance.Report(new Analytics.Event() { Type = "core.account.profile.connected_twitter", Properties = { { "profile_id", profileid.GuidData.ToString() } }});
                        if (!string.IsNullOrEmpty(createoptions.ScrobblerToken)) Analytics.EventManager.Instance.Report(new Analytics.Event() { Type = "core.account.profile.connected_lastfm", Properties = { { "profile_id", profileid.GuidData.ToString() } }});
                        if (!string.IsNullOrEmpty(createoptions.ListenBrainzToken)) Analytics.EventManager.Instance.Report(new Analytics.Event() { Type = "core.account.profile.connected_listenbrainz", Properties = { { "profile_id", profileid.GuidData.ToString() } }});
                        if (createoptions.Image != null) Analytics.EventManager.Instance.Report(new Analytics.Event() { Type = "core.account.profile.added_image", Properties = { { "profile_id", profileid.GuidData.ToString() } }});

                        // Looks up the new profile in _profiles after the refresh. If it is
                        // missing, the caller gets UnexpectedError even though the server created
                        // it.
                        _accounts.RefreshProfiles(refreshresult =>
                        {
                            if (refreshresult.IsSuccess)
                            {
                                var profile = _profiles.FirstOrDefault(x => x.ProfileId == profileid);
                                if(profile == null)
                                {
                                    clientcx.Post(() => cb_result(Status.UnexpectedError));
                                    return;
                                }

                                // These checks test for null, while the analytics checks above use
                                // IsNullOrEmpty. An empty token is therefore validated but not
                                // reported.
                                if (createoptions.ScrobblerToken != null)
                                    ((Profile)profile).ValidateLastFmToken(false);
                                if (createoptions.ListenBrainzToken != null)
                                    ((Profile)profile).ValidateListenBrainzToken(false);

                                clientcx.Post(() => cb_result(new Result<Api.Profile>(profile)));
                                return;
                            }

                            // A failed refresh is passed through as the result, wrapped in the
                            // typed Result.
                            clientcx.Post(() => cb_result(new Result<Api.Profile>(refreshresult)));
                        });
                        return;
                    }
                    // The cast to Result drops the value and keeps only the status of the failed
                    // create.
                    clientcx.Post(() => cb_result(new Result<Api.Profile>((Result)result)));
                });
            });
        }
        /// <summary>
        /// The event key is static and shared by all instances; FireEvent passes this account to
        /// each handler.
        /// </summary>
        private static readonly Event<Action<Api.Account, Api.Profile>> ProfileDeletedEvent = new Event<Action<Api.Account, Api.Profile>>();
        internal void OnProfileDeleted(Api.Profile p) => FireEvent(ProfileDeletedEvent, h => h(this, p));
        public event Action<Api.Account, Api.Profile> ProfileDeleted
        {
            add => AddHandler(ProfileDeletedEvent, value);
            remove => RemoveHandler(ProfileDeletedEvent, value);
        }
        /// <summary>
        /// Changed is raised after every Load and every LocalDeleteProfile.
        /// </summary>
        private static readonly Event<Action<Api.Account>> ChangedEvent = new Event<Action<Api.Account>>();
        internal void OnChanged() => FireEvent(ChangedEvent, h => h(this));
        public event Action<Api.Account> Changed
        {
            add => AddHandler(ChangedEvent, value);
            remove => RemoveHandler(ChangedEvent, value);
        }
    }
}
