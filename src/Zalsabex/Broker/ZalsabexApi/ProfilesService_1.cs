/*
 * Streams the account's profile list to API subscribers: a subscribe call returns the full list,
 * then later calls deliver Changed messages with added, changed and removed profiles. While at
 * least one subscriber exists, event handlers on the profile collection and on each profile only
 * record dirty flags and dirty profiles. OnThreadExit turns those records into messages no more
 * than about once every 500 ms. Diffing is by profile id. A profile counts as changed only when
 * its serialized JSON differs from the copy last cached for it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;

using Base;
using Zalsabex;
using Zalsabex.Broker.Api;
using Eldelin;
using static Zalsabex.Broker.Transport.Extensions;


namespace Zalsabex.Broker.ZalsabexApi {
    using Profile = Zalsabex.Broker.Api.Profile;

/// <summary>
/// Compares profiles by ProfileId so that set operations match separate instances with the same id;
/// a null is never equal to anything, including another null.
/// </summary>
class ProfileIdComparer: IEqualityComparer<Profile> {
    public static readonly ProfileIdComparer Instance = new ProfileIdComparer();

    public bool Equals(Profile a, Profile b) {
        if (a == null || b == null) {
            return false;
        }
        return a.ProfileId == b.ProfileId;
    }

    public int GetHashCode(Profile z) {
        if (z == null) {
            return 0;
        }
        return z.ProfileId.GetHashCode();
    }
}

public class ProfilesService_1: ApiService {
    State _state;
    ApiSubscriptionHelper _profiles_subscriptions = new ApiSubscriptionHelper();
    /// <summary>
    /// Snapshot of the profiles whose Changed events are currently hooked, used both as the diff
    /// baseline and to unhook on deactivation.
    /// </summary>
    List<Profile> _subscribed_profiles = new List<Profile>();
    bool _lists_dirty = false;
    bool _timer_pending = false;
    List<Profile> _dirty_profiles = new List<Profile>();
    /// <summary>
    /// Last JSON seen per profile, used to filter out change events that leave the serialized form
    /// unchanged.
    /// </summary>
    Dictionary<Profile, string> _last_profile_data = new Dictionary<Profile, string>();
    /// <summary>
    /// Throttle clock for OnThreadExit; it is stopped when a pass finds nothing, so the next pass
    /// can run at once.
    /// </summary>
    Stopwatch _sub_sw = new Stopwatch();

    public ProfilesService_1(State state) {
        _state = state;

        // Event hooks exist only while subscribers exist; activation also takes the snapshot that
        // later diffs start from.
        _profiles_subscriptions.Activated += () => {
            Log.WriteInfo("[roonapi/profiles_1] activating profiles subscriptions, num profiles = {0}",
                          _state.Accounts.Account.Profiles.Count);
            _state.Accounts.Account.Profiles.Changed += ev_profiles_changed;
            foreach (var i in _state.Accounts.Account.Profiles) {
                i.Changed += ev_profile_changed;
            }
            _subscribed_profiles.Replace(_state.Accounts.Account.Profiles);
        };
        _profiles_subscriptions.Deactivated += () => {
            Log.WriteInfo("[roonapi/profiles_1] deactivating profiles subscriptions");
            _state.Accounts.Account.Profiles.Changed -= ev_profiles_changed;
            // Unhooks from the snapshot rather than the live list, so profiles removed since the
            // last update are still detached.
            foreach (var i in _subscribed_profiles) {
                i.Changed -= ev_profile_changed;
            }
            _subscribed_profiles.Clear();
        };
    }

    public IList<string> ServiceIds => new[] { "com.roonlabs.profiles:1" };

    public void OnRequestReceived(ApiRequestContext rcx, string svcname, string reqname, JDictionary request) {
        switch (reqname) {
        case "subscribe_profiles":
            req_subscribe_profiles(rcx, request);
            break;
        case "unsubscribe_profiles":
            req_unsubscribe_profiles(rcx, request);
            break;
        default:
            rcx.Complete("InvalidRequest");
            break;
        }
    }

    public static JDictionary ProfileToJson(Profile profile) {
        var profile_info = new JDictionary {
            {"profile_id", Sooid.Encode(profile.ProfileId)},
            {"name", profile.Name},
            {"image_key", profile.Image.ToApiImageKey()},
        };
        return profile_info;
    }

    void ev_profiles_changed(IDataSource a) {
        _lists_dirty = true;
    }

    void ev_profile_changed(Profile profile) {
        _dirty_profiles.Add(profile);
    }

    JList GetProfilesList() {
        var list = new JList();
        foreach (var p in _state.Accounts.Account.Profiles) {
            list.Add(ProfileToJson(p));
        }
        return list;
    }

    void req_subscribe_profiles(ApiRequestContext rcx, JDictionary request) {
        ApiUtils.RequireJsonObject(request);
        _profiles_subscriptions.Subscribe(rcx, request);
        // The full current list is sent with the subscribe reply, and later messages carry only
        // differences from it.
        rcx.Continue("Subscribed", new JDictionary {
                {"profiles", GetProfilesList()}
        }, true);
    }

    void req_unsubscribe_profiles(ApiRequestContext rcx, JDictionary request) {
        ApiUtils.RequireJsonObject(request);
        _profiles_subscriptions.Unsubscribe(rcx, request);
    }

    bool _UpdateSubscriptions() {
        bool found_any = false;
        // The diff takes the current list against the snapshot. With snapshot {A,B}, current {B,C}
        // and dirty {B,C}, A is removed, C is added and B is reported as changed only if its JSON
        // differs from the cache; Except also collapses duplicate dirty entries.
        if (_lists_dirty || _dirty_profiles.Count > 0) {
            var removed = _subscribed_profiles
                          .Except(_state.Accounts.Account.Profiles, ProfileIdComparer.Instance)
                          .ToList();
            var added = _state.Accounts.Account.Profiles
                          .Except(_subscribed_profiles, ProfileIdComparer.Instance)
                          .ToList();
            var changed = _dirty_profiles
                          .Except(added, ProfileIdComparer.Instance)
                          .Except(removed, ProfileIdComparer.Instance)
                          .Where(x => _ActuallyChanged(x))
                          .ToList();

            if (added.Count + removed.Count + changed.Count > 0) {
                JDictionary msg = new JDictionary();
                if (added.Count > 0) {
                    msg["profiles_added"] = new JList(added.Select(x => ProfileToJson(x)));
                }
                if (changed.Count > 0) {
                    msg["profiles_changed"] = new JList(changed.Select(x => ProfileToJson(x)));
                }
                if (removed.Count > 0) {
                    msg["profiles_removed"] = new JList(removed.Select(x => Sooid.Encode(x.ProfileId)));
                }
                found_any = true;
                foreach (var rcx in _profiles_subscriptions.Subscribers) {
                    rcx.Continue("Changed", msg, (added.Count + changed.Count + removed.Count) > 0);
                }
            }
            // Event hooks are moved to match the new list before the snapshot is replaced.
            foreach (var remove in removed) {
                remove.Changed -= ev_profile_changed;
            }
            foreach (var add in added) {
                add.Changed += ev_profile_changed;
            }
            _subscribed_profiles.Replace(_state.Accounts.Account.Profiles);
            _dirty_profiles.Clear();
            _lists_dirty = false;
        }
        return found_any;
    }

    bool _ActuallyChanged(Profile profile) {
        var json = JSON.JsonEncode(ProfileToJson(profile), indent: true);
        // The first check for a profile only seeds the cache and returns false; later checks
        // return true only when the JSON text differs.
        if (_last_profile_data.TryGetValue(profile, out var last_json) && last_json != json) {
            _last_profile_data[profile] = json;
            return true;
        }
        _last_profile_data[profile] = json;
        return false;
    }

    internal void OnThreadExit() {
        // While a cooldown timer is pending, dirty state just accumulates for a later pass.
        if (_timer_pending) {
            return; // await timer
        }
        if (!_sub_sw.IsRunning || _sub_sw.ElapsedMilliseconds >= 500) {
            _sub_sw.Restart();
            if (_UpdateSubscriptions()) {
                // This is the time left in the 500 ms window: if the update took 20 ms, a 480 ms
                // timer blocks further passes; if it took 500 ms or more, none is set.
                var elapsed = 500 - _sub_sw.ElapsedMilliseconds;
                if (elapsed > 0) {
                    _timer_pending = true;
                    CallingThread.Current.AddOneShotTimer(elapsed, () => _timer_pending = false);
                    return;
                }
            } else {
                _sub_sw.Stop();
            }
        }
    }
}

}
