/*
 * Adds scripting-facing members to Account and keeps a per-account "current profile". The current
 * profile is held in an attached property and chosen lazily: first from the saved
 * "selected_profile" setting, otherwise the account's first profile. Subscribe hooks the account's
 * Changed event so that every change checks that the selection still exists and picks again if it
 * does not. Setting the profile saves its id and raises CurrentProfileChanged. The edit and create
 * calls turn async account results into status-string callbacks.
 */
using System;
using System.Linq;
using Zendazo;
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client
{
	[Extension(typeof (Account))]
	[ExposeProperty("first_name", nameof(Account.FirstName))]
	[ExposeProperty("last_name", nameof(Account.LastName))]
	[ExposeProperty("email", nameof(Account.Email))]
	[ExposeProperty("profiles", nameof(Account.Profiles))]
	[ExposeProperty("join_mailing_list", nameof(Account.JoinMailingList))]
	[ExposeProperty("token", nameof(Account.Token))]
	[ExposeProperty("expiring_soon", nameof(Account.ExpiringSoon))]
	[ExposeProperty("is_burn_in", nameof(Account.IsBurnIn))]
	[ExposeProperty("nag", nameof(Account.Nag))]
	[ExposeProperty("user_id", nameof(Account.UserId))]
	public static class BrokerAccount
	{
        static BrokerAccount()
        {
            // The lambda always returns null, so an account starts with no selection and
            // GetCurrentProfile fills it on first read.
            CurrentProfileProperty = new AttachedProperty<Account, Profile>(account => {
                return (Profile)null;
            });
        }

        public static double constmethod_stable_random_number(Account acc, string salt)
        {
            // The seed depends only on UserId and salt, so the same pair gives the same first
            // NextDouble value in [0, 1) whenever the hash is deterministic.
            var rnd = new Random(Eldelin.Utils.ComputeStableHash(acc.UserId + salt));

            return rnd.NextDouble();
        }

        public static Profile constmethod_profile_by_id(Account acc, Sooid? profileid)
        {
            // A null id returns null without scanning; otherwise the result is the first profile
            // whose id matches, or null when none does.
            if (profileid == null)
                return (Profile)null;

            return acc.Profiles.FirstOrDefault(x => x.ProfileId == profileid);
        }

        static AttachedProperty<Account, Profile> CurrentProfileProperty;
        public static event Action CurrentProfileChanged;

		public static void OnCurrentProfileChanged()
		{
            if(CurrentProfileChanged != null)
                CurrentProfileChanged.Invoke();
		}

		public static void Subscribe(Account account, BrooContext cx)
		{
            account.Changed += ev_changed;
			// Running the handler once right after attaching checks the current selection at once,
			// not only on the next change.
			ev_changed(account);
		}

		public static void Unsubscribe(Account account, BrooContext cx)
		{
			account.Changed -= ev_changed;
		}

		static void ev_changed(Account account)
		{
            var haveprofile = false;
            // This read also selects and caches a profile if none is set yet.
            var current = GetCurrentProfile(account);

            foreach (var profile in account.Profiles)
            {
                // Profiles are matched by ProfileId, not by reference, so a refreshed Profile
                // object with the same id keeps the selection.
                if (profile.ProfileId == current.ProfileId)
                {
                    haveprofile = true;
                    break;
                }
            }

            if (!haveprofile)
            {
                CurrentProfileProperty.Set(account, null);
                // Right after the value is cleared, this call picks a replacement from the saved
                // setting or the first profile and caches it.
                GetCurrentProfile(account);
                OnCurrentProfileChanged();
            }
            // Listeners are notified on every account change, whether or not the selection moved.
            RootBase.Instance.NotifyChanged(account);
		}

        public static Profile GetCurrentProfile(Account account)
        {
            if (account == null)
                return null;

            var result = CurrentProfileProperty.Get(account);

            // Selection happens only when nothing is cached, so the saved setting is read once per
            // account until ev_changed clears it.
            if (result == null)
            {
                var profile = new Eldelin.EldelinSettings("selected_profile");

                Profile stored = null;

                if (profile.Exists)
                {
                    // A malformed saved id throws in the Sooid constructor and is swallowed, which
                    // leaves stored null and falls back to the first profile.
                    try {
                        var storedId = new Sooid(profile.String);
                        foreach (var item in account.Profiles)
                        {
                            if(item.ProfileId == storedId)
                            {
                                // There is no break, so if several profiles share the id, the last
                                // one wins.
                                stored = item;
                            }
                        }
                    } catch {

                    }

                }

                if (stored == null)
                    stored = account.Profiles[0];

                result = stored;

                CurrentProfileProperty.Set(account, result);

                OnCurrentProfileChanged();


            }

            return result;
            
        }

        public static Profile property_get_current_profile(Account account)
        {
            return GetCurrentProfile(account);
        }

		public static void property_set_current_profile(Account account, Profile profile)
		{
			// Saving the id means a later GetCurrentProfile, with an empty cache, restores this
			// choice.
			CurrentProfileProperty.Set(account, profile);

            new Eldelin.EldelinSettings("selected_profile").String = profile.ProfileId.ToString();

            OnCurrentProfileChanged();
            RootBase.Instance.NotifyChanged(account);
		}

		public static void method_edit(Account account, string email, string firstname, string lastname, bool joinmailinglist, Action<string> cb)
		{
			// Only fields that differ go into the AccountEdit. For example, if only the email
			// changed, the edit carries just Email and leaves the other fields unset.
			var needupdate = false;

			var edit = new AccountEdit();

			if (account.JoinMailingList != joinmailinglist)
			{
				edit.JoinMailingList = joinmailinglist;
				needupdate = true;
			}

			if (account.FirstName != firstname)
			{
				edit.FirstName = firstname;
				needupdate = true;
			}

			if (account.LastName != lastname)
			{
				edit.LastName = lastname;
				needupdate = true;
			}

			if (account.Email != email)
			{
				edit.Email = email;
				needupdate = true;
			}

			if (needupdate)
			{
				account.Edit(edit, new ResultCallback(res => cb.Invoke(res.Status)));
				return;
			}

			// With nothing changed, no request is sent and cb runs synchronously with
			// Status.Success.
			cb.Invoke(Status.Success);
		}

        public static void method_create_profile(Account account, string name, string birthdate, Action<string, Profile> cb)
		{
			// cb gets the new Profile only on success and null with the failure status otherwise.
			account.CreateProfile(new ProfileCreate { Name = name, BirthDate = birthdate }, new ResultCallback<Profile>(res => {
                if (res.IsSuccess)
                    cb(res.Status, res.Value);
                else
                    cb(res.Status, null);
            }));
		}
    }
}
