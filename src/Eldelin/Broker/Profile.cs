/*
 * Keeps one account profile's server fields, its locally stored radio-scrobbling choices, and the
 * login state of its LastFm and ListenBrainz tokens. Load copies a server profile record into the
 * fields, resets a service's login state whenever its token changes, and resolves the photo
 * through ReloadImage. Mutators and validators hand their work to Post, call WriteBarrier before
 * writing fields, raise Changed, and answer through the clientcx context they receive. Token
 * validation sets the status to Checking, asks the service's web API, and posts the reply back to
 * settle on Valid or Invalid.
 */
using System;
using System.Collections.Generic;

using Base;
using Analytics = Zalsabex.Analytics;
using Eldelin.FiveAccountServer;
using Eldelin.Concurrency;
using Eldelin.LastFm;
using Eldelin.ListenBrainz;
using Eldelin.Platform;

namespace Eldelin.Broker
{
    /// <summary>
    /// A single profile within an <see cref="Account"/>. Owns its image (derived from
    /// <c>ImageUrl</c> and the local photo cache) and its connected services (LastFm,
    /// ListenBrainz).
    /// </summary>
    public sealed class Profile :
        SharedObject<Profile, MiscThread>,
        Api.Profile
    {
        public override string ToString ()
        {
            return string.Format ("Profile[Id={0}, Name={1}]", _profileid, _name);
        }

        /// <summary>
        /// Edit and Delete are forwarded to this object, and ReloadImage resolves file keys through
        /// its _state.Images table.
        /// </summary>
        private readonly Accounts _accounts;

        // The parent account this profile belongs to. Set once at construction.
        private readonly Account _account;
        internal Account Account
        {
            get { return _account; }
        }

        /// <summary>
        /// Fixed at construction from the server profile's Id, and used in the keys of the
        /// per-profile settings and in log and analytics output.
        /// </summary>
        private readonly Sooid _profileid;
        private          string _name;
        private          string _imageurl;
        private          Api.Image _image;
        private          string _birthdate;
        /// <summary>
        /// Holds the LastFm session key: ValidateLastFmToken passes it as SessionKey.
        /// </summary>
        private          string _scrobbler_token;
        private          string _listenbrainz_token;
        private          string _facebookauth;
        private          string _twitterauth;
        /// <summary>
        /// The two radio-scrobbling flags come from EldelinSettings keyed by the profile GUID, not
        /// from the server record.
        /// </summary>
        private          bool _scrobble_radio_tracks_lastfm;
        private          bool _scrobble_radio_tracks_listenbrainz;

        /// <summary>
        /// Both statuses start NotAvailable. Load moves a status to Checking when a non-empty token
        /// changes, and validation settles it on Valid or Invalid.
        /// </summary>
        private Api.LoginStatus _lastfm_login_status = Api.LoginStatus.NotAvailable;
        private Api.LoginStatus _listenbrainz_login_status = Api.LoginStatus.NotAvailable;

        // Fetched by ValidateLastFmToken / ValidateListenBrainzToken.
        private string _lastfm_username;
        private string _listenbrainz_username;
        private string _lastfm_image_url;
        private string _listenbrainz_image_url;
        /// <summary>
        /// The fields are still null when Load runs, so any non-null token counts as changed. A
        /// non-empty token starts as Checking, and an empty string gives NotAvailable.
        /// </summary>
        public Profile (
            Accounts accounts,
            Account account,
            FiveAccountServer.Profile profile,
            Dictionary<string, long> photocache)
        {
            _accounts = accounts;
            _account = account;

            // Guid.Parse throws if profile.Id is null or is not a GUID, so no Profile is built in
            // that case.
            _profileid = new Sooid (0x3F, Guid.Parse (profile.Id));

            Load (profile, photocache);
        }

        #region Public Properties

        public Sooid ProfileId {
            get { return _profileid; }
        }

        public string Name {
            get { return _name; }
        }

        public Api.Image Image {
            get { return _image; }
        }

        public string BirthDate {
            get { return _birthdate; }
        }

        public string ScrobblerToken {
            get { return _scrobbler_token; }
        }

        public string ListenBrainzToken {
            get { return _listenbrainz_token; }
        }

        public string FacebookAuth {
            get { return _facebookauth; }
        }

        public string TwitterAuth {
            get { return _twitterauth; }
        }

        public bool ScrobbleRadioTracksLastFm {
            get { return _scrobble_radio_tracks_lastfm; }
        }

        public bool ScrobbleRadioTracksListenBrainz {
            get { return _scrobble_radio_tracks_listenbrainz; }
        }

        public Api.LoginStatus LastFmLoginStatus {
            get { return _lastfm_login_status; }
        }

        public Api.LoginStatus ListenBrainzLoginStatus {
            get { return _listenbrainz_login_status; }
        }

        public string LastFmUsername {
            get { return _lastfm_username; }
        }

        public string ListenBrainzUsername {
            get { return _listenbrainz_username; }
        }

        public string LastFmImageUrl {
            get { return _lastfm_image_url; }
        }

        public string ListenBrainzImageUrl {
            get { return _listenbrainz_image_url; }
        }
        public readonly static Sooid DummyProfileId = new Sooid (0x3F, Guid.Empty);

        #endregion

        #region Internal Properties

        internal string ImageUrl {
            get { return _imageurl; }
        }

        #endregion

        #region Reloading

        /// <summary>
        /// Reloads this profile's image from the new photo cache.
        /// </summary>
        public void ReloadImage (Dictionary<string, long> photocache)
        {
            // A miss at either lookup clears the image: url to file key through photocache, then
            // file key to Image. This method calls neither WriteBarrier nor OnChanged; Load does
            // both around it.
            if (_imageurl != null) {
                long file_key;
                // look up the filekey using the url key
                if (photocache.TryGetValue (AccountsData.PhotoUrlToKey (_imageurl), out file_key)) {
                    // the filekey should always be in the files lookup table
                    Image image;
                    if (_accounts._state.Images.TryGetImage (file_key, out image)) {
                        _image = image;
                    }
                    else {
                        _image = null;
                    }
                }
                else {
                    _image = null;
                }
            }
            else {
                _image = null;
            }
        }
        /// <summary>
        /// Also used after construction to refresh an existing profile from a newer server record.
        /// It raises exactly one Changed event per call.
        /// </summary>
        internal void Load (FiveAccountServer.Profile profile,
                            Dictionary<string, long> photocache)
        {
            // Comes before any field is written, as in the other mutators of this class.
            WriteBarrier (false);

            // The old tokens are captured before the assignments below so that a real change can
            // be detected. Reloading the same token keeps its status, username and image url.
            var old_scrobbler_token = _scrobbler_token;
            var old_listenbrainz_token = _listenbrainz_token;

            _name = profile.Name;
            _imageurl = profile.PhotoUrl;
            _birthdate = profile.BirthDate;
            _scrobbler_token = profile.ScrobblerToken;
            _listenbrainz_token = profile.ListenBrainzToken;
            _facebookauth = profile.FacebookAuth;
            _twitterauth = profile.TwitterAuth;

            var profileid = _profileid;
            {
                // If the setting is missing, the flag is false. SetScrobbleRadioTracksLastFm
                // writes the same key, so the choice survives the next Load.
                var setting = EldelinSettings.Get ("scrobble_radio_tracks_lastfm_" + profileid.GuidData);
                _scrobble_radio_tracks_lastfm = setting.Exists && setting.Bool;
            }
            {
                var setting = EldelinSettings.Get ("scrobble_radio_tracks_listenbrainz_" + profileid.GuidData);
                _scrobble_radio_tracks_listenbrainz = setting.Exists && setting.Bool;
            }

            // Diagnostic logging behind a bit that defaults to false. It logs only the token's
            // length and whether it changed, never the token itself.
            if (Bits.Get ("zalsabex.broker.RRD1797_lastfm_logging").GetBool (false)) {
                Log.WriteInfo ("[lastfm-diag] Load profile {0}: cloud sk len={1} changed={2}",
                               _profileid,
                               _scrobbler_token?.Length ?? 0,
                               old_scrobbler_token != _scrobbler_token);
            }

            // Example: if the token goes from "abc" to null, the status becomes NotAvailable; if
            // it goes from null to "xyz", the status becomes Checking. Either way the stale
            // username and image url are dropped until validation runs.
            if (old_scrobbler_token != _scrobbler_token) {
                _lastfm_login_status = (string.IsNullOrEmpty (_scrobbler_token))
                    ? Api.LoginStatus.NotAvailable
                    : Api.LoginStatus.Checking;
                _lastfm_username = null;
                _lastfm_image_url = null;
            }
            if (old_listenbrainz_token != _listenbrainz_token) {
                _listenbrainz_login_status = (string.IsNullOrEmpty (_listenbrainz_token))
                    ? Api.LoginStatus.NotAvailable
                    : Api.LoginStatus.Checking;
                _listenbrainz_username = null;
                _listenbrainz_image_url = null;
            }

            // Must run after _imageurl is reassigned above, because it reads that field.
            ReloadImage (photocache);

            OnChanged ();
        }
        #endregion

        #region Copying

        /// <summary>
        /// A shallow clone: the strings, the Image, and the _accounts and _account references are
        /// shared with the copy.
        /// </summary>
        protected override Profile Copy ()
        {
            return (Profile)MemberwiseClone ();
        }
        #endregion

        #region Notification

        internal void OnChanged ()
        {
            FireEvent<Action<Api.Profile>> (ChangedEvent, h => h ((Api.Profile)this));
        }
        /// <summary>
        /// Static, so one event key serves every Profile. Handlers are attached and removed per
        /// instance through AddHandler and RemoveHandler.
        /// </summary>
        private static Event<Action<Api.Profile>> ChangedEvent = new Event<Action<Api.Profile>>();

        public event Action<Api.Profile> Changed {
            add { AddHandler (ChangedEvent, value); }
            remove { RemoveHandler (ChangedEvent, value); }
        }
        #endregion

        #region Api.Profile mutators

        public void Edit (Api.ProfileEdit edit, ResultCallback cb_result)
        {
            // The profile fields are not changed here. The outcome and the callback come from the
            // Accounts method, which receives the caller's context.
            Post (clientcx => _accounts.__ZalsabexFFA_EditProfileLocal (_profileid, edit, cb_result, clientcx));
        }

        public void Delete (ResultCallback cb_result)
        {
            // Passes both the owning account and this instance so that Accounts can detach the
            // profile.
            Post (clientcx => _accounts.__ZalsabexFFA_DeleteProfileLocal (_account, this, _profileid, cb_result, clientcx));
        }

        public void SetScrobbleRadioTracksLastFm (bool value, ResultCallback cb_result)
        {
            Post (clientcx => {
                // The old value is kept only to gate analytics. The setting write and Changed
                // happen even when the value is unchanged.
                var oldValue = _scrobble_radio_tracks_lastfm;
                WriteBarrier (false);
                _scrobble_radio_tracks_lastfm = value;
                EldelinSettings.Get ("scrobble_radio_tracks_lastfm_" + _profileid.GuidData).Bool = value;
                OnChanged ();

                if (oldValue != value) {
                    Analytics.EventManager.Instance.Report (
                        new Analytics.Event {
                            Type = "core.account.profile.changed_radio_scrobbling_lastfm",
                            Properties = {
                                { "profile_id" , _profileid.GuidData.ToString() },
                                { "enabled", value }
                            }
                        }
                    );
                }

                // Always reports Success, posted on the caller's context after the setting is
                // saved.
                clientcx.Post (() => cb_result (Status.Success));
            });
        }

        public void SetScrobbleRadioTracksListenBrainz (bool value, ResultCallback cb_result)
        {
            Post (clientcx => {
                var oldValue = _scrobble_radio_tracks_listenbrainz;
                WriteBarrier (false);
                _scrobble_radio_tracks_listenbrainz = value;
                EldelinSettings.Get ("scrobble_radio_tracks_listenbrainz_" + _profileid.GuidData).Bool = value;
                OnChanged ();

                if (oldValue != value) {
                    Analytics.EventManager.Instance.Report (
                        new Analytics.Event {
                            Type = "core.account.profile.changed_radio_scrobbling_listenbrainz",
                            Properties = {
                                { "profile_id" , _profileid.GuidData.ToString() },
                                { "enabled", value }
                            }
                        }
                    );
                }

                clientcx.Post (() => cb_result (Status.Success));
            });
        }

        public void ValidateLastFmToken ()
        {
            Post (clientcx => {
                // With no token, no request is sent. The status becomes NotAvailable and the
                // username is cleared.
                if (string.IsNullOrEmpty (_scrobbler_token)) {
                    WriteBarrier (false);
                    _lastfm_login_status = Api.LoginStatus.NotAvailable;
                    _lastfm_username = null;
                    OnChanged ();
                    return;
                }

                WriteBarrier (false);
                _lastfm_login_status = Api.LoginStatus.Checking;
                // Changed fires before the request so that listeners can show the pending Checking
                // state.
                OnChanged ();

                var webservices = new LastFm.WebServices { SessionKey = _scrobbler_token };
                webservices.GetUserInformation (new ResultCallback<LastFm.UserInfo> (userInfoResult => {
                    // The web reply is handled back on clientcx, so the field writes repeat the
                    // WriteBarrier step.
                    clientcx.Post (() => {
                        WriteBarrier (false);
                        // Valid needs a successful result, a non-null value and a non-empty
                        // username. For example, a successful reply with an empty username is
                        // stored as Invalid.
                        if (userInfoResult.IsSuccess && userInfoResult.Value != null && !string.IsNullOrEmpty (userInfoResult.Value.Username))  {
                            _lastfm_login_status = Api.LoginStatus.Valid;
                            _lastfm_username = userInfoResult.Value.Username;
                            _lastfm_image_url = userInfoResult.Value.ImageUrl;
                        }
                        else {
                            _lastfm_login_status = Api.LoginStatus.Invalid;
                            _lastfm_username = null;
                            _lastfm_image_url = null;
                            // Logs the result status and the profile id, not the token.
                            Log.WriteWarning ($"[lastfm] Failed to validate token for profile {_profileid}: {userInfoResult.Status}");
                        }
                        OnChanged ();
                    });
                }));
            });
        }

        public void RetryLastFmConnection (ResultCallback cb_result)
        {
            Post (clientcx => {
                // ValidateLastFmToken posts its own work, so cb_result reports Success whatever
                // the check finds. The outcome arrives later through Changed and
                // LastFmLoginStatus.
                ValidateLastFmToken ();
                clientcx.Post (() => cb_result (Status.Success));
            });
        }

        public void ValidateListenBrainzToken ()
        {
            Post (clientcx => {
                if (string.IsNullOrEmpty (_listenbrainz_token)) {
                    WriteBarrier (false);
                    _listenbrainz_login_status = Api.LoginStatus.NotAvailable;
                    _listenbrainz_username = null;
                    OnChanged ();
                    return;
                }

                WriteBarrier (false);
                _listenbrainz_login_status = Api.LoginStatus.Checking;
                OnChanged ();

                // The token is not given to the constructor; ValidateToken receives it per call
                // below.
                var webservices = new ListenBrainz.WebServices (null);
                webservices.ValidateToken (_listenbrainz_token,
                    new ResultCallback<ListenBrainz.UserInfo> (userInfoResult => {
                        clientcx.Post (() => {
                            WriteBarrier (false);
                            // Same rule as for LastFm, but only the username is stored from the
                            // reply.
                            if (userInfoResult.IsSuccess && userInfoResult.Value != null && !string.IsNullOrEmpty (userInfoResult.Value.Username)) {
                                _listenbrainz_login_status = Api.LoginStatus.Valid;
                                _listenbrainz_username = userInfoResult.Value.Username;
                            }
                            else {
                                _listenbrainz_login_status = Api.LoginStatus.Invalid;
                                _listenbrainz_username = null;
                                Log.WriteWarning ($"[listenbrainz] Failed to validate token for profile {_profileid}: {userInfoResult.Status}");
                            }
                            OnChanged ();
                        });
                    })
                );
            });
        }

        public void RetryListenBrainzConnection (ResultCallback cb_result)
        {
            Post (clientcx => {
                // As with LastFm, the callback reports Success before validation finishes; watch
                // ListenBrainzLoginStatus for the result.
                ValidateListenBrainzToken ();
                clientcx.Post (() => cb_result (Status.Success));
            });
        }
        #endregion
    }
}
