/*
 * Holds one user's account data and profile list, built from account-server records, and exposes
 * them through read accessors and change and profile-deletion events. Load copies the user fields
 * and reconciles the profile list by id. Methods that change state call WriteBarrier first and
 * raise Changed when done, while most getters go through Read. Edit and CreateProfile post their
 * work and hand it to the owning Accounts object. Copy gives each clone its own profile list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Eldelin.Concurrency;
using Eldelin.Storage;
using ContentDirectory = Eldelin.Upnp.ContentDirectory;

namespace Eldelin.Broker {
    public sealed class Account : SharedObject<Account, MiscThread>, Api.Account {
        /// <summary>
        /// The event objects are static, so one instance serves every Account; AddHandler,
        /// RemoveHandler and FireEvent are given the event along with this account.
        /// </summary>
        static Event<Action<Api.Account, Api.Profile>> ProfileDeletedEvent = new Event<Action<Api.Account, Api.Profile>>();
        static Event<Action<Api.Account>> ChangedEvent = new Event<Action<Api.Account>>(); 

        internal readonly Accounts _accounts;

        string _firstname;
        string _lastname;
        string _country;
        Api.LicenseExpiringSoon _expiringsoon;
        string _email;
        string _token;
        long _privileges;
        bool _joinmailinglist;
        Api.Nag _nag;
        List<Api.Profile> _profiles = new List<Api.Profile>();

        public Account(Accounts accounts, string token, FiveAccountServer.User user, IList<FiveAccountServer.Profile> profiles, Dictionary<string, long> photocache) {
            _accounts = accounts;
            Load(token, user, profiles, photocache);
        }

        public void LocalDeleteProfile(Profile profile) {
            // Same guard as in Load: it is called before any field is touched.
            WriteBarrier(false);

            _profiles.Remove(profile);

            // ProfileDeleted is raised before the general Changed, so listeners see the specific
            // removal first.
            OnProfileDeleted(profile);
            OnChanged();
        }

        internal void Load(string token, FiveAccountServer.User user, IList<FiveAccountServer.Profile> profiles, Dictionary<string, long> photocache) {
            WriteBarrier(false);

            _token     = token;
            _firstname = user.FirstName;
            _lastname  = user.LastName;
            _email     = user.Email;
            _joinmailinglist = user.JoinMailingList;
            _country = user.Country;
            _privileges = user.Privileges;
            _expiringsoon = user.ExpiringSoon == null ? null : new Api.LicenseExpiringSoon {
                Type = user.ExpiringSoon.Type,
                LicenseId = user.ExpiringSoon.LicenseId,
                Expiration = user.ExpiringSoon.Expiration,
            };
            _nag = user.Nag == null ? null : new Api.Nag {
                Severity = user.Nag.Severity,
                AlertText = user.Nag.AlertText,
                PopupTitle = user.Nag.PopupTitle,
                PopupBody = user.Nag.PopupBody,
                ButtonText = user.Nag.ButtonText,
                Url = user.Nag.Url,
            };

            // A missing or empty country from the server falls back to "US".
            if (string.IsNullOrEmpty(_country)) {
                _country = "US";
            }

            // The reconciled list is built on a copy and assigned in one step at the end,
            // replacing the list object rather than editing it in place.
            var newlist = _profiles.ToList();
            // ToDictionary throws if two existing profiles share a ProfileId. The cast assumes
            // every stored entry is a Profile.
            var oldbyid = _profiles.ToDictionary(x => x.ProfileId, x => (Profile)x);

            foreach (var profile in profiles) {
                // Guid.Parse throws on a malformed id, which ends Load after the user fields above
                // were already set.
                var profileid   = new Sooid((byte)ContentDirectory.TagId.Profiles, Guid.Parse(profile.Id));
                Profile old;

                if (oldbyid.TryGetValue(profileid, out old)) {
                    old.Load(profile, photocache);
                    // Removing the matched entry marks it as seen. Whatever remains afterwards is
                    // absent from the incoming set. For example, with existing [A,B] and incoming
                    // [B,C], B is reloaded, C is appended and A is removed, giving [B,C].
                    oldbyid.Remove(profileid); 
                } else {
                    newlist.Add(new Profile(_accounts, this, profile, photocache));
                }
            }   

            foreach (var i in oldbyid.Values) { 
                newlist.Remove(i);
            }

             _profiles = newlist;

            OnChanged();
        }

        protected override Account Copy() { 
            // MemberwiseClone shares references, so the strings, _expiringsoon, _nag and the
            // Profile objects are shared. Only the list is duplicated, so adding or removing a
            // profile in one copy does not affect the other.
            var ret = (Account)MemberwiseClone();
            ret._profiles = new List<Api.Profile>(_profiles);
            return ret;
        }

        public string UserId {
            // Read directly from the owning Accounts object, not through Read.
            get { return _accounts.UserId; }
        }
        public string FirstName {
            get { return Read(self => self._firstname); }
        }
        public string LastName {
            get { return Read(self => self._lastname); }
        }
        public string Country2ISO {
            get { return Read(self => self._country); }
        }
        public string Email {
            get { return Read(self => self._email); }
        }
        public bool JoinMailingList {
            get { return Read(self => self._joinmailinglist); }
        }
        Api.DataList<Api.Profile> Api.Account.Profiles {
            // A new DataList is built from the current list on each access.
            get { return Read(self => self._profiles.ToDataList()); }
        }
        public Api.LicenseExpiringSoon ExpiringSoon {
            get { return Read(self => self._expiringsoon); }
        }
        public Api.Nag Nag {
            get { return Read(self => self._nag); }
        }
        public string Token {
            get { return Read(self => self._token); }
        }
        public bool IsBurnIn {
            // Tests a single bit chosen by the enum value. If BurnIn were 2, the mask would be 4,
            // so privileges 6 would give true and 3 would give false.
            get { return Read(self => 0 != (self._privileges & (1 << (int)Eldelin.FiveAccountServer.Privileges.BurnIn))); }
        }
        internal List<Api.Profile> Profiles {
            // Returns the live list directly, without Read.
            get { return _profiles; }
        }

        public void Edit(Api.AccountEdit edit, ResultCallback cb_result) {
            // The work runs inside Post, with the client context passed to the Accounts call along
            // with the callback.
            Post(clientcx => _accounts.__ZalsabexFFA_EditAccountLocal(edit, cb_result, clientcx));
        }

        public void CreateProfile(Api.ProfileCreate createoptions, ResultCallback<Api.Profile> cb_result) {
            Post(clientcx => _accounts.__ZalsabexFFA_CreateProfileLocal(this, createoptions, cb_result, clientcx));
        }

        internal void OnProfileDeleted(Api.Profile p) { FireEvent(ProfileDeletedEvent, h => h(this, p)); }
        public event Action<Api.Account, Api.Profile> ProfileDeleted {
            add { AddHandler(ProfileDeletedEvent, value); }
            remove { RemoveHandler(ProfileDeletedEvent, value); }
        }

        internal void OnChanged() { FireEvent(ChangedEvent, h => h(this)); }
        public event Action<Api.Account> Changed {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }
    }
}
