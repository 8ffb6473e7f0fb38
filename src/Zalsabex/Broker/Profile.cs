/*
 * Holds one account profile's state: name, photo, birth date, third-party auth values, two
 * per-profile radio-scrobbling flags, and the last.fm and ListenBrainz login status, username and
 * image URL derived from the stored tokens. Load copies a server profile record into the fields,
 * reads both scrobbling flags from per-profile settings, resets login details when a token
 * changed, and resolves the photo from a cache; the constructor runs it once. Public operations
 * queue their work with Post, report analytics events, call the server proxy held by Accounts, and
 * deliver results through the posted client context. Load, the setters and the validators call
 * WriteBarrier(false) before writing and OnChanged afterwards, which raises Changed for
 * subscribers.
 */
using System;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Analytics;
using LoginStatus = Zalsabex.Broker.Api.LoginStatus;
using Event = Zalsabex.Analytics.Event;

namespace Zalsabex.Broker {

    public sealed class Profile : SharedObject<Profile, MiscThread>, Api.Profile {

        /// <summary>
        /// Owning collection; gives access to the server proxy (_proxy), the image store
        /// (_state.Images) and RefreshProfiles.
        /// </summary>
        private readonly Accounts _accounts;
        /// <summary>
        /// Account this profile belongs to; Delete uses it to remove the profile locally after the
        /// server confirms.
        /// </summary>
        private readonly Account _account;
        /// <summary>
        /// Built once in the constructor from the server record's Id; its GuidData is the key for
        /// settings, analytics events and server calls.
        /// </summary>
        private readonly Sooid _profileid;
        /// <summary>
        /// Starts as NoAccountConfigured so that a first Load with no token leaves it unchanged
        /// (null equals null, so the token-changed branch is skipped).
        /// </summary>
        private LoginStatus _lastfm_login_status = LoginStatus.NoAccountConfigured;
        private LoginStatus _listenbrainz_login_status = LoginStatus.NoAccountConfigured;

        private string _name;
        private string _imageurl;
        private Image _image;
        private string _birthdate;
        private string _scrobbler_token;
        private string _listenbrainz_token;
        private string _facebookauth;
        private string _twitterauth;
        private bool _scrobble_radio_tracks_lastfm;
        private bool _scrobble_radio_tracks_listenbrainz;
        private string _lastfm_username;
        private string _listenbrainz_username;
        private string _lastfm_image_url;
        private string _listenbrainz_image_url;
        /// <summary>
        /// Set only through NotifyDropsCreationOffered; not part of the server record, so Load
        /// never touches it.
        /// </summary>
        private bool _dropscreationoffered;

        /// <summary>
        /// Object ID for the dummy/meta profile.
        /// </summary>
        public static readonly Sooid DummyProfileId = new Sooid(63, Guid.Empty);

        /// <summary>
        /// Guid.Parse throws if profile.Id is null or not a valid GUID, so construction fails
        /// before any field is loaded.
        /// </summary>
        public Profile(Accounts accounts, Account account, FiveAccountServer.Profile profile,
                Dictionary<string, long> photocache) {
            _accounts = accounts;
            _account = account;
            _profileid = new Sooid(63, Guid.Parse(profile.Id));

            // Call Load to initialize fields
            Load(profile, photocache);
        }

        /// <summary>
        /// Internal access to the owning account, for code outside this class that needs the
        /// relationship.
        /// </summary>
        internal Account Account {
            get {
                return _account;
            }
        }

        /// <summary>
        /// Resolves _image in two lookups: photo URL to cache key via AccountsData.PhotoUrlToKey,
        /// then cache id to Image via the image store. A missing URL, an absent cache entry or an
        /// id the store cannot find each leave _image null. It calls neither WriteBarrier nor
        /// OnChanged itself; inside Load both happen around it.
        /// </summary>
        public void ReloadImage(
                Dictionary<string, long> photocache) {
            if (_imageurl != null) {
                if (photocache.TryGetValue(
                            AccountsData.PhotoUrlToKey(_imageurl), out long imageid)) {
                    if (_accounts._state.Images.TryGetImage(imageid, out Image image)) {
                        _image = image;
                        // Returns early only on a full hit; each other branch falls through after
                        // clearing the image, so a stale photo is never kept.
                        return;
                    } else {
                        _image = null;
                    }
                } else {
                    _image = null;
                }
            } else {
                _image = null;
            }
        }

        /// <summary>
        /// Replaces every server-backed field from the record, so a field missing from the record
        /// overwrites the current value rather than keeping it. Runs both at construction and
        /// whenever the caller reloads profiles.
        /// </summary>
        internal void Load(FiveAccountServer.Profile profile,
                Dictionary<string, long> photocache) {
            WriteBarrier(false);

            // Previous tokens are captured before overwriting so the comparisons below can tell
            // whether login state must be reset.
            string oldscrobblertoken = _scrobbler_token;
            string oldlistenbrainztoken = _listenbrainz_token;

            _name = profile.Name;
            _imageurl = profile.PhotoUrl;
            _birthdate = profile.BirthDate;
            _scrobbler_token = profile.ScrobblerToken;
            _listenbrainz_token = profile.ListenBrainzToken;
            _facebookauth = profile.FacebookAuth;
            _twitterauth = profile.TwitterAuth;

            // Setting keys embed the profile GUID, so each profile has its own pair of flags;
            // SetScrobbleRadioTracksLastFm and SetScrobbleRadioTracksListenBrainz write these same
            // keys.
            Eldelin.EldelinSettings scrobbleradiolastfm = Eldelin.EldelinSettings.Get(
                $"scrobble_radio_tracks_lastfm_{_profileid.GuidData}");
            Eldelin.EldelinSettings scrobbleradiolistenbrainz = Eldelin.EldelinSettings.Get(
                $"scrobble_radio_tracks_listenbrainz_{_profileid.GuidData}");
            // A setting that has never been written reads as false instead of taking whatever Bool
            // returns for a missing entry.
            _scrobble_radio_tracks_lastfm =
                    scrobbleradiolastfm.Exists ? scrobbleradiolastfm.Bool : false;
            _scrobble_radio_tracks_listenbrainz =
                    scrobbleradiolistenbrainz.Exists ? scrobbleradiolistenbrainz.Bool : false;

            // Update login statuses if tokens changed
            if (oldscrobblertoken != _scrobbler_token) {
                // Example: old token null, new token "abc" gives AttemptingLogin; old "abc", new
                // "" gives NoAccountConfigured. Nothing here contacts last.fm, so AttemptingLogin
                // persists until ValidateLastFmToken resolves it.
                _lastfm_login_status = string.IsNullOrEmpty(_scrobbler_token)
                    ? LoginStatus.NoAccountConfigured
                    : LoginStatus.AttemptingLogin;
                // Username and image URL belonged to the old token, so both are cleared until a
                // new validation fills them.
                _lastfm_username = null;
                _lastfm_image_url = null;
            }

            // Same reset rule as the last.fm block, applied independently, so changing one token
            // never disturbs the other service's state.
            if (oldlistenbrainztoken != _listenbrainz_token) {
                _listenbrainz_login_status = string.IsNullOrEmpty(_listenbrainz_token)
                    ? LoginStatus.NoAccountConfigured
                    : LoginStatus.AttemptingLogin;
                _listenbrainz_username = null;
                _listenbrainz_image_url = null;
            }

            // The photo is resolved after _imageurl is updated, so a changed URL takes effect in
            // the same Load.
            ReloadImage(photocache);
            // Fired unconditionally, even when no value actually changed.
            OnChanged();
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy: reference fields such as _accounts, _account and
        /// _image point to the same objects in the copy.
        /// </summary>
        protected override Profile Copy() {
            return (Profile)MemberwiseClone();
        }

        /*
         * Public API
         */

        public void Edit(ProfileEdit edit, ResultCallback cb_result) {
            // Analytics events below compare the edit against current fields before the server
            // call, so they are reported even if the edit later fails on the server.
            Post(clientcx => {
                EventManager.Instance.Report(new Event {
                    Type = "core.account.profile.edited",
                    Properties = { { "profile_id", _profileid.GuidData.ToString() } }
                });
                // The connected_* events fire only on a first connection (the profile had no value
                // before); replacing an existing value reports nothing extra.
                if (edit.FacebookAuth != null && _facebookauth == null) {
                    EventManager.Instance.Report(new Event {
                        Type = "core.account.profile.connected_facebook",
                        Properties = { { "profile_id", _profileid.GuidData.ToString() } }
                    });
                }
                if (edit.TwitterAuth != null && _twitterauth == null) {
                    EventManager.Instance.Report(new Event {
                        Type = "core.account.profile.connected_twitter",
                        Properties = { { "profile_id", _profileid.GuidData.ToString() } }
                    });
                }
                // Token checks use IsNullOrEmpty on both sides, so an empty-string token counts as
                // not connected, unlike the plain null checks for Facebook and Twitter above.
                if (!String.IsNullOrEmpty(edit.ScrobblerToken)
                        && String.IsNullOrEmpty(_scrobbler_token)) {
                    EventManager.Instance.Report(new Event {
                        Type = "core.account.profile.connected_lastfm",
                        Properties = { { "profile_id", _profileid.GuidData.ToString() } }
                    });
                }
                if (!String.IsNullOrEmpty(edit.ListenBrainzToken)
                        && String.IsNullOrEmpty(_listenbrainz_token)) {
                    EventManager.Instance.Report(new Event {
                        Type = "core.account.profile.connected_listenbrainz",
                        Properties = { { "profile_id", _profileid.GuidData.ToString() } }
                    });
                }
                // Adding an image counts only when the profile had no photo URL; replacing a photo
                // reports just the generic edited event.
                if(edit.Image != null && _imageurl == null) {
                    EventManager.Instance.Report(new Event {
                        Type = "core.account.profile.added_image",
                        Properties = { { "profile_id", _profileid.GuidData.ToString() } }
                    });
                }
                // A null BirthDate means no change requested, so it never triggers this event; the
                // event carries both old and new values.
                if(edit.BirthDate != null && edit.BirthDate != _birthdate) {
                    EventManager.Instance.Report(new Event {
                        Type = "core.account.profile.edited_birthdate",
                        Properties = {
                            { "profile_id", _profileid.GuidData.ToString() },
                            { "old_birth_date", _birthdate },
                            { "new_birth_date", edit.BirthDate }
                        }
                    });
                }
                // All edit fields are passed as given, including nulls; the local fields are not
                // updated here but only through the profile refresh on success.
                _accounts._proxy.ProfileEdit(_profileid.GuidData.ToString(),
                                             edit.Name,
                                             edit.BirthDate,
                                             edit.RemoveImage,
                                             edit.Image,
                                             edit.ScrobblerToken,
                                             edit.ListenBrainzToken,
                                             edit.FacebookAuth,
                                             edit.TwitterAuth,
                                             result => {
                    if (result.IsSuccess) {
                        // On success the callback receives result2, the refresh result, not the
                        // edit result; an edit that succeeded but whose refresh failed reports the
                        // refresh failure.
                        _accounts.RefreshProfiles(result2 => {
                            // If scrobbler token was updated, validate it
                            if (edit.ScrobblerToken != null) {
                                // Checks edit.ScrobblerToken for null only, so an empty string
                                // still triggers validation, which then sets NoAccountConfigured.
                                // Validation reads _scrobbler_token when its posted work runs, not
                                // edit.ScrobblerToken.
                                ValidateLastFmToken(background: false);
                            }
                            if (edit.ListenBrainzToken != null) {
                                ValidateListenBrainzToken(background: false);
                            }
                            // cb_result is delivered through clientcx.Post instead of being called
                            // directly from the server callback.
                            clientcx.Post(() => cb_result(result2));
                        });
                    } else {
                        clientcx.Post(() => cb_result(result));
                    }
                });
            });
        }

        /// <summary>
        /// The analytics event is reported before the server call, so it is sent even when deletion
        /// fails.
        /// </summary>
        public void Delete(ResultCallback cb_result) {
            Post(clientcx => {
                EventManager.Instance.Report(new Event {
                    Type = "core.account.profile.deleted",
                    Properties = { { "profile_id", _profileid.GuidData.ToString() } }
                });
                _accounts._proxy.ProfileDelete(_profileid.GuidData.ToString(), result => {
                    if (result.IsSuccess) {
                        // Local removal happens only after the server confirms, so a failed
                        // request leaves the profile in the account.
                        _account.LocalDeleteProfile(this);
                        _accounts.RefreshProfiles(result2 => {
                            clientcx.Post(() => cb_result(result2));
                        });
                    } else {
                        clientcx.Post(() => cb_result(result));
                    }
                });
            });
        }

        /// <summary>
        /// Sets whether to scrobble radio tracks to last.fm (true = scrobble, false = don't).
        /// </summary>
        public void SetScrobbleRadioTracksLastFm(bool value, ResultCallback cb_result) {
            // Keeps the field and the persisted setting in step, so a later Load reads back the
            // same value.
            Post(clientcx => {
                bool old = _scrobble_radio_tracks_lastfm;
                WriteBarrier(false);
                _scrobble_radio_tracks_lastfm = value;
                Eldelin.EldelinSettings setting =
                    Eldelin.EldelinSettings.Get($"scrobble_radio_tracks_lastfm_{_profileid.GuidData}");
                setting.Bool = value;
                // OnChanged fires even when value equals the old one; only the analytics event
                // below depends on an actual change.
                OnChanged();
                if (old != value) {
                    EventManager.Instance.Report(new Event {
                        Type = "core.account.profile.changed_radio_scrobbling_lastfm",
                        Properties = {
                            { "profile_id", _profileid.GuidData.ToString() },
                            { "enabled", value }
                        }
                    });
                }
                // Always reports Success; writing the setting here has no failure path.
                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        /// <summary>
        /// Sets whether to scrobble radio tracks to listenbrainz (true = scrobble, false = don't).
        /// </summary>
        public void SetScrobbleRadioTracksListenBrainz(bool value, ResultCallback cb_result) {
            // Mirror of the last.fm setter using the listenbrainz setting key, so the two flags
            // are stored and reported independently.
            Post(clientcx => {
                bool old = _scrobble_radio_tracks_listenbrainz;
                WriteBarrier(false);
                _scrobble_radio_tracks_listenbrainz = value;
                Eldelin.EldelinSettings setting =
                    Eldelin.EldelinSettings.Get($"scrobble_radio_tracks_listenbrainz_{_profileid.GuidData}");
                setting.Bool = value;
                OnChanged();
                if (old != value) {
                    EventManager.Instance.Report(new Event {
                        Type = "core.account.profile.changed_radio_scrobbling_listenbrainz",
                        Properties = {
                            { "profile_id", _profileid.GuidData.ToString() },
                            { "enabled", value }
                        }
                    });
                }
                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        /// <summary>
        /// Validates the last.fm token and updates login status.
        /// Set background=true to avoid UI changes during validation.
        /// </summary>
        public void ValidateLastFmToken(bool background = false) {
            // Three stages: an empty token resolves to NoAccountConfigured at once; otherwise an
            // optional AttemptingLogin update; then an asynchronous user-info request whose answer
            // is applied on clientcx.
            Post(clientcx => {
                // Returns without a network call; only the username is cleared on this path, the
                // image URL is left as it was.
                if (string.IsNullOrEmpty(_scrobbler_token)) {
                    WriteBarrier(false);
                    _lastfm_login_status = LoginStatus.NoAccountConfigured;
                    _lastfm_username = null;
                    OnChanged();
                    return;
                }

                // A background check skips this step, so the previous status (for example
                // LoginSucceeded) stays visible until the response arrives.
                if (!background) {
                    // Show "Connecting..." state for explicit connection attempts
                    WriteBarrier(false);
                    _lastfm_login_status = LoginStatus.AttemptingLogin;
                    OnChanged();
                }

                // The stored token is used directly as the last.fm session key for the request.
                LastFm.WebServices webServices = new LastFm.WebServices {
                    SessionKey = _scrobbler_token
                };

                webServices.GetUserInformation((Result<LastFm.UserInfo> userInfoResult) => {
                    // Always post response back to update state
                    clientcx.Post(() => {
                        // Changes to login state from the response are applied on clientcx, not
                        // inside the web-service callback itself.
                        WriteBarrier(false);
                        LoginStatus oldStatus = _lastfm_login_status;
                        string oldUsername = _lastfm_username;
                        string oldImageUrl = _lastfm_image_url;

                        // Any of a failed result, a null value or an empty username counts as
                        // invalid credentials and becomes LoginFailed.
                        if (userInfoResult.IsSuccess && userInfoResult.Value != null
                                && !string.IsNullOrEmpty(userInfoResult.Value.Username)) {
                            // Valid credentials
                            _lastfm_login_status = LoginStatus.LoginSucceeded;
                            _lastfm_username = userInfoResult.Value.Username;
                            _lastfm_image_url = userInfoResult.Value.ImageUrl;
                        } else {
                            // Invalid credentials
                            _lastfm_login_status = LoginStatus.LoginFailed;
                            _lastfm_username = null;
                            _lastfm_image_url = null;
                            Log.WriteWarning(
                                $"[lastfm] Failed to validate token for profile {_profileid}: {userInfoResult.Status}");
                        }

                        // Fire OnChanged to update UI
                        if (_lastfm_login_status != oldStatus
                                || _lastfm_username != oldUsername
                                || _lastfm_image_url != oldImageUrl) {
                            // Example: a background re-check that returns the same username and
                            // image for a LoginSucceeded profile changes nothing, so neither the
                            // debug log nor OnChanged fires.
                            if (_lastfm_login_status != oldStatus) {
                                Log.WriteDebug($"[lastfm] profile {_profileid} re-validation: {oldStatus} -> {_lastfm_login_status}");
                            }
                            OnChanged();
                        }
                    });
                });
            });
        }

        /// <summary>
        /// Retries the last.fm connection.
        /// </summary>
        public void RetryLastFmConnection(ResultCallback cb_result) {
            // Reports Success as soon as validation is queued; the outcome arrives later as a
            // Changed event with the new LastFmLoginStatus.
            Post(clientcx => {
                ValidateLastFmToken(background: false);
                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        /// <summary>
        /// Validates the listenbrainz token and updates login status.
        /// Set background=true to avoid UI changes during validation.
        /// </summary>
        public void ValidateListenBrainzToken(bool background = false) {
            // Same three-stage flow as ValidateLastFmToken, but this path never reads or writes
            // _listenbrainz_image_url.
            Post(clientcx => {
                if (string.IsNullOrEmpty(_listenbrainz_token)) {
                    WriteBarrier(false);
                    _listenbrainz_login_status = LoginStatus.NoAccountConfigured;
                    _listenbrainz_username = null;
                    OnChanged();
                    return;
                }

                if (!background) {
                    // Show "Connecting..." state for explicit connection attempts
                    WriteBarrier(false);
                    _listenbrainz_login_status = LoginStatus.AttemptingLogin;
                    OnChanged();
                }

                // Constructed with a null argument and used only for this one validation call.
                ListenBrainz.WebServices webServices = new ListenBrainz.WebServices(null);

                // The token is passed explicitly to ValidateToken instead of being set on the
                // service object.
                webServices.ValidateToken(_listenbrainz_token, (Result<ListenBrainz.UserInfo> userInfoResult) => {
                    // Always post response back to update state
                    clientcx.Post(() => {
                        // The response is handled on clientcx, matching the last.fm path.
                        WriteBarrier(false);
                        LoginStatus oldStatus = _listenbrainz_login_status;
                        string oldUsername = _listenbrainz_username;

                        // A failed call, a null value or an empty username all become LoginFailed
                        // with the username cleared.
                        if (userInfoResult.IsSuccess && userInfoResult.Value != null
                                && !string.IsNullOrEmpty(userInfoResult.Value.Username)) {
                            // Valid credentials
                            _listenbrainz_login_status = LoginStatus.LoginSucceeded;
                            _listenbrainz_username = userInfoResult.Value.Username;
                        } else {
                            // Invalid credentials
                            _listenbrainz_login_status = LoginStatus.LoginFailed;
                            _listenbrainz_username = null;
                            Log.WriteWarning(
                                $"[listenbrainz] Failed to validate token for profile {_profileid}: {userInfoResult.Status}");
                        }

                        // Fire OnChanged to update UI
                        if (_listenbrainz_login_status != oldStatus
                                || _listenbrainz_username != oldUsername) {
                            if (_listenbrainz_login_status != oldStatus) {
                                Log.WriteDebug($"[listenbrainz] profile {_profileid} re-validation: {oldStatus} -> {_listenbrainz_login_status}");
                            }
                            OnChanged();
                        }
                    });
                });
            });
        }

        /// <summary>
        /// Retries the listenbrainz connection.
        /// </summary>
        public void RetryListenBrainzConnection(ResultCallback cb_result) {
            // Like the last.fm retry, Success means only that validation was queued; the result
            // comes later through Changed.
            Post(clientcx => {
                ValidateListenBrainzToken(background: false);
                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        /*
         * INTERFACES
         */

        /// <summary>
        /// Gets the object ID of this profile.
        /// </summary>
        public Sooid ProfileId { get { return _profileid; } }

        /// <summary>
        /// Gets the profile name for display.
        /// </summary>
        public string Name { get { return _name; } }

        /// <summary>
        /// Gets the profile photo.
        /// </summary>
        public Api.Image Image { get { return _image; } }

        /// <summary>
        /// Gets the profile birth date.
        /// </summary>
        public string BirthDate { get { return _birthdate; } }

        /// <summary>
        /// Gets the last.fm scrobbler token.
        /// </summary>
        public string ScrobblerToken { get { return _scrobbler_token; } }

        /// <summary>
        /// Gets the listenbrainz token.
        /// </summary>
        public string ListenBrainzToken { get { return _listenbrainz_token; } }

        /// <summary>
        /// Gets the facebook authentication token.
        /// </summary>
        public string FacebookAuth { get { return _facebookauth; } }

        /// <summary>
        /// Gets the twitter authentication token.
        /// </summary>
        public string TwitterAuth { get { return _twitterauth; } }

        /// <summary>
        /// Gets whether to scrobble radio tracks to last.fm.
        /// </summary>
        public bool ScrobbleRadioTracksLastFm { get { return _scrobble_radio_tracks_lastfm; } }

        /// <summary>
        /// Gets whether to scrobble radio tracks to listenbrainz.
        /// </summary>
        public bool ScrobbleRadioTracksListenBrainz { get { return _scrobble_radio_tracks_listenbrainz; } }

        /// <summary>
        /// Gets the last.fm login status.
        /// </summary>
        public LoginStatus LastFmLoginStatus { get { return _lastfm_login_status; } }

        /// <summary>
        /// Gets the listenbrainz login status.
        /// </summary>
        public LoginStatus ListenBrainzLoginStatus { get { return _listenbrainz_login_status; } }

        /// <summary>
        /// Gets the last.fm username if logged in.
        /// </summary>
        public string LastFmUsername { get { return _lastfm_username; } }

        /// <summary>
        /// Gets the listenbrainz username if logged in.
        /// </summary>
        public string ListenBrainzUsername { get { return _listenbrainz_username; } }

        /// <summary>
        /// Gets the last.fm user image URL.
        /// </summary>
        public string LastFmImageUrl { get { return _lastfm_image_url; } }

        /// <summary>
        /// Gets the listenbrainz user image URL.
        /// </summary>
        public string ListenBrainzImageUrl { get { return _listenbrainz_image_url; } }

        /// <summary>
        /// Gets whether drops creation is currently offered for this profile.
        /// </summary>
        public bool DropsCreationOffered {
            // Unlike the other getters, which return fields directly, this one reads through the
            // base class's Read.
            get { return Read(self => self._dropscreationoffered); }
        }

        /// <summary>
        /// Sets the per-profile convenience flag and fires OnChanged so any UI
        /// bound to the Profile re-renders. No-op when the value is unchanged.
        /// </summary>
        internal void NotifyDropsCreationOffered(bool offered) {
            Post(() => {
                if(_dropscreationoffered == offered) {
                    return;
                }
                // The barrier comes after the equality check, so an unchanged value causes no
                // write and no Changed event.
                WriteBarrier(false);
                _dropscreationoffered = offered;
                OnChanged();
            });
        }

        /// <summary>
        /// Raw photo URL from the last Load; Image holds the resolved image, which can be null even
        /// when this URL is set.
        /// </summary>
        internal string ImageUrl { get { return _imageurl; } }

        /*
         * just used internally at this time
         */

        internal void OnChanged() {
            // Hands this profile, typed as Api.Profile, to each handler registered under
            // ChangedEvent.
            FireEvent<Action<Api.Profile>>(ChangedEvent, handler => handler(this));
        }

        /// <summary>
        /// The event has no backing delegate field; add and remove go through the base class's
        /// handler methods keyed by ChangedEvent.
        /// </summary>
        public event Action<Api.Profile> Changed {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        /// <summary>
        /// Static, so one key is shared by every Profile instance; per-instance handlers are kept
        /// through AddHandler and RemoveHandler, not in this field.
        /// </summary>
        private static Event<Action<Api.Profile>> ChangedEvent = new Event<Action<Api.Profile>>();

        public override string ToString() {
            // Includes only the id and display name, so the tokens and auth values never appear in
            // log lines that format a Profile.
            return $"Profile[Id={_profileid}, Name={_name}]";
        }

    }

}
