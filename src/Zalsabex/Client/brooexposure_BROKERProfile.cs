/*
 * Script-facing getters and methods for a Profile, whose attributes map script names onto plain
 * Profile members. Each derived getter reshapes one profile field for display. Each method either
 * builds a ProfileEdit and hands it to profile.Edit, or calls a remote service first, and always
 * reports back through a callback that receives a status string. The scrobbler and ListenBrainz
 * connects log in or validate before saving a token, so a failed check never changes the profile.
 * Work that leaves the calling thread (image encoding, Facebook requests) captures
 * CallingThread.Current first and posts the follow-up Edit and every callback through it.
 */
using Zendazo;
using Base;
using System;
using System.Threading.Tasks;
using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex.Facebook;
using Zalsabex.JSONExtensions;
using Zalsabex.LastFm;
using System.Threading;
using Eldelin;

namespace Zalsabex.Client
{
    [Extension(typeof(Profile))]
    [ExposeProperty("profile_id", nameof(Profile.ProfileId))]
	[ExposeProperty("name", nameof(Profile.Name))]
    [ExposeProperty("scrobbler_token", nameof(Profile.ScrobblerToken))]
    [ExposeProperty("listenbrainz_token", nameof(Profile.ListenBrainzToken))]
    [ExposeProperty("scrobble_radio_tracks_lastfm", nameof(Profile.ScrobbleRadioTracksLastFm))]
    [ExposeProperty("scrobble_radio_tracks_listenbrainz", nameof(Profile.ScrobbleRadioTracksListenBrainz))]
    [ExposeProperty("last_fm_login_status", nameof(Profile.LastFmLoginStatus))]
    [ExposeProperty("listen_brainz_login_status", nameof(Profile.ListenBrainzLoginStatus))]
    [ExposeProperty("last_fm_username", nameof(Profile.LastFmUsername))]
    [ExposeProperty("listen_brainz_username", nameof(Profile.ListenBrainzUsername))]
    [ExposeProperty("last_fm_image_url", nameof(Profile.LastFmImageUrl))]
    [ExposeProperty("listen_brainz_image_url", nameof(Profile.ListenBrainzImageUrl))]
    [ExposeProperty("drops_creation_offered", nameof(Profile.DropsCreationOffered))]
	public static class brooexposure_BROKERProfile
	{
        /// <summary>
        /// Reads the year from the first four characters of BirthDate: "12345678" gives 1234, while
        /// a value shorter than four characters is parsed whole, so "12" gives 12. A null date, or
        /// text that is not a number, gives 0 instead of an error.
        /// </summary>
        public static int property_get_birth_year(Profile o)
        {
            if (o.BirthDate == null)
                return 0;
            try
            {
                if (o.BirthDate.Length < 4)
                    return Convert.ToInt32(o.BirthDate);
                return Convert.ToInt32(o.BirthDate.Substring(0, 4));
            }
            catch (FormatException)
            {
                return 0;
            }

        }

        /// <summary>
        /// Never returns null: a missing date comes back as a fixed string of eight zeros.
        /// </summary>
        public static string property_get_birth_date(Profile o)
        {
            if (o.BirthDate == null)
                return "00000000";
            return o.BirthDate;
        }

		public static QuameRio.ImageSpec property_get_image(Profile o)
		{
            return RootBase.Instance.ImageHelper.GetImageSpec(o.Image, 128);
		}

        /// <summary>
        /// Returns null when no URL is stored; otherwise it wraps the URL in a UriImageSpec with
        /// size 256, as the ListenBrainz getter below does.
        /// </summary>
        public static QuameRio.ImageSpec property_get_last_fm_image(Profile o)
        {
            if (o.LastFmImageUrl == null)
                return null;
            return new QuameRio.UriImageSpec(o.LastFmImageUrl, 256);
        }

        public static QuameRio.ImageSpec property_get_listen_brainz_image(Profile o)
        {
            if (o.ListenBrainzImageUrl == null)
                return null;
            return new QuameRio.UriImageSpec(o.ListenBrainzImageUrl, 256);
        }

        public static void method_delete(Profile profile, Action<string> cb)
        {
            profile.Delete(new ResultCallback(
                res => cb(res.Status))
            );
        }

		/// <summary>
		/// Compares each argument with the profile and sends one ProfileEdit that holds only what
		/// changed; if nothing changed, no request is made and cb gets Success at once. A birthdate
		/// of "" clears a stored date, null leaves it alone, and any other value is set when it
		/// differs. For example, the same name, birthdate "" on a profile that has a date, and
		/// setimage false send an edit that carries only RemoveBirthDate.
		/// </summary>
		public static void method_edit(Profile profile, string name, string birthdate, bool setimage, QuameRio.ImageSpec image, Action<string> cb)
		{
			var needupdate = false;

			var edit = new ProfileEdit();

			if (profile.Name != name)
			{
				edit.Name = name;
				needupdate = true;
			}

			// Clearing applies only when a date is stored; "" on a profile without a date changes
			// nothing.
			if (profile.BirthDate != null && birthdate == "")
			{
				edit.RemoveBirthDate = true;
				needupdate = true;
			}
            
			// An image change counts as an update on its own, even though the image field of the
			// edit is filled later, below.
			if (setimage)
				needupdate = true;

			// Skipped for both null and "", so this branch never conflicts with the removal above.
			if (birthdate != null && birthdate != "")
			{
				if (profile.BirthDate != birthdate)
				{
					edit.BirthDate = birthdate;
					needupdate = true;
				}
			}

			if (needupdate)
			{
				if (setimage)
				{
					// A null image with setimage means the stored image is removed; nothing needs
					// encoding, so the edit goes out right away.
					if (image == null)
					{
						edit.RemoveImage = true;
						profile.Edit(edit, new ResultCallback(res => cb(res.Status)));
					}
					else
					{
                        // Captured before the work leaves this thread: the encoding runs on the
                        // thread pool, but the Edit call and every callback are posted back
                        // through this CallingThread.
                        var cx = CallingThread.Current;
						System.Threading.ThreadPool.QueueUserWorkItem(_ =>
						{
							try
							{
                                var ms = new System.IO.MemoryStream();
                                // A bitmap is re-encoded as JPEG; any other spec has its stream
                                // copied as it is.
                                if (image is QuameRio.BitmapImageSpec)
                                {
                                    ((QuameRio.BitmapImageSpec)image).Bitmap.Save(ms, Meltelio.ImageFormat.Jpeg).Dispose();
                                }
                                else
                                {
                                    using (var inputim = image.GetImageStream(null))
                                    {
                                        inputim.CopyTo(ms);
                                    }
                                }

                                // The bytes are attached only after the whole image has been read,
                                // so the edit never carries partial data.
                                edit.Image = ms.ToArray();

                                cx.Post(() => profile.Edit(edit, new ResultCallback(res => cb(res.Status))), null, null);
							}
							catch
							{
                                // Any failure while reading or encoding the image reaches cb as
                                // NetworkError, and the profile is not edited.
                                cx.Post(
                                () => cb(Status.NetworkError)
                                , null, null);
                            }
						});

					}

				}
				else
				{
					profile.Edit(edit, new ResultCallback(res => cb(res.Status)));
				}
				return;
			}

			cb(Status.Success);
		}

        /// <summary>
        /// Logs in with the given credentials and stores the service's session key as the scrobbler
        /// token only when the result is "Success"; cb then gets the status of that profile edit.
        /// Any other login result is passed to cb unchanged, and the profile is left as it is.
        /// </summary>
        public static void method_scrobbler_login(Profile profile, string user, string pass, Action<string> cb)
        {
            var svc = new WebServices();

            svc.Login(user, pass, rc =>
            {
                if (rc == "Success")
                {
                    var edit = new ProfileEdit();
                    edit.ScrobblerToken = svc.SessionKey;
                    profile.Edit(edit, new ResultCallback(rese => cb(rese.Status)));
                    return;
                }
                cb(rc);
            });
        }

        /// <summary>
        /// Clears the token with an empty string, which method_get_scrobbler_info answers with
        /// Unauthorized.
        /// </summary>
        public static void method_scrobbler_logout(Profile profile, Action<string> cb)
        {
            var edit = new ProfileEdit();
            edit.ScrobblerToken = "";
            profile.Edit(edit, new ResultCallback(res => cb(res.Status)));
        }

        public static void method_facebook_logout(Profile profile, Action<string> cb)
        {
            var edit = new ProfileEdit();
            edit.FacebookAuth = "";
            profile.Edit(edit, new ResultCallback(res => cb(res.Status)));

        }

        /// <summary>
        /// With no token, cb gets Unauthorized and null without any request. Otherwise the stored
        /// token becomes the session key, and cb gets a ScrobblerInfo only on success, and null
        /// with any failure status.
        /// </summary>
        public static void method_get_scrobbler_info(Profile profile, Action<string, ScrobblerInfo> cb)
        {
            if (string.IsNullOrEmpty(profile.ScrobblerToken))
            {
                cb(Status.Unauthorized, (ScrobblerInfo)null);
                return;
            }

            var svc = new WebServices();
            svc.SessionKey = profile.ScrobblerToken;

            svc.GetUserInformation(new ResultCallback<UserInfo>(
                    res => {
                        if (res.IsSuccess)
                        {
                            cb(res.Status, new ScrobblerInfo(res.Value));
                            return;
                        }
                        cb(res.Status, (ScrobblerInfo)null);
                    })
            );

        }

        /// <summary>
        /// Checks the token with the service before saving it, so a token that fails validation is
        /// never stored. On failure cb gets the validation status; on success it gets the profile
        /// edit's status. Only the token's length is logged, never its text.
        /// </summary>
        public static void method_listenbrainz_connect(Profile profile, string token, Action<string> cb)
        {
            Base.Log.WriteDebug("method_listenbrainz_connect called with token length: {0}", token?.Length ?? 0);
            // Validate the token works before saving
            var svc = new Zalsabex.ListenBrainz.WebServices();
            Base.Log.WriteDebug("method_listenbrainz_connect: about to call ValidateToken");
            svc.ValidateToken(token, new ResultCallback<Zalsabex.ListenBrainz.UserInfo>(
                res => {
                    Base.Log.WriteDebug("method_listenbrainz_connect: ValidateToken callback, IsSuccess={0}, Status={1}", res.IsSuccess, res.Status);
                    if (res.IsSuccess)
                    {
                        Base.Log.WriteDebug("method_listenbrainz_connect: token validated, editing profile");
                        var edit = new ProfileEdit();
                        edit.ListenBrainzToken = token;
                        profile.Edit(edit, new ResultCallback(rese => {
                            Base.Log.WriteDebug("method_listenbrainz_connect: profile edited, status={0}", rese.Status);
                            cb(rese.Status);
                        }));
                        return;
                    }
                    Base.Log.WriteDebug("method_listenbrainz_connect: token validation failed, calling back with status");
                    cb(res.Status);
                })
            );
            Base.Log.WriteDebug("method_listenbrainz_connect: ValidateToken call initiated");
        }

        /// <summary>
        /// Writes an empty token, which method_get_listenbrainz_info then answers with
        /// Unauthorized.
        /// </summary>
        public static void method_listenbrainz_disconnect(Profile profile, Action<string> cb)
        {
            var edit = new ProfileEdit();
            edit.ListenBrainzToken = "";
            profile.Edit(edit, new ResultCallback(res => cb(res.Status)));
        }

        /// <summary>
        /// Follows the scrobbler info pattern. A missing or empty token gives Unauthorized and null
        /// without a request. Otherwise the token builds the service, and cb gets a
        /// ListenBrainzInfo only on success.
        /// </summary>
        public static void method_get_listenbrainz_info(Profile profile, Action<string, ListenBrainzInfo> cb)
        {
            Base.Log.WriteDebug("method_get_listenbrainz_info called, token is empty: {0}", string.IsNullOrEmpty(profile.ListenBrainzToken));
            if (string.IsNullOrEmpty(profile.ListenBrainzToken))
            {
                Base.Log.WriteDebug("method_get_listenbrainz_info: token is empty, returning Unauthorized");
                cb(Status.Unauthorized, (ListenBrainzInfo)null);
                return;
            }

            Base.Log.WriteDebug("method_get_listenbrainz_info: calling GetUserInformation with token length {0}", profile.ListenBrainzToken?.Length ?? 0);
            var svc = new Zalsabex.ListenBrainz.WebServices(profile.ListenBrainzToken);

            svc.GetUserInformation(new ResultCallback<Zalsabex.ListenBrainz.UserInfo>(
                    res => {
                        Base.Log.WriteDebug("method_get_listenbrainz_info: GetUserInformation callback, IsSuccess={0}, Status={1}", res.IsSuccess, res.Status);
                        if (res.IsSuccess)
                        {
                            cb(res.Status, new ListenBrainzInfo(res.Value));
                            return;
                        }
                        cb(res.Status, (ListenBrainzInfo)null);
                    })
            );
        }

        public static void method_set_scrobble_radio_tracks_lastfm(Profile profile, bool value, Action<string> cb)
        {
            profile.SetScrobbleRadioTracksLastFm(value, new ResultCallback(res => cb(res.Status)));
        }

        public static void method_set_scrobble_radio_tracks_listenbrainz(Profile profile, bool value, Action<string> cb)
        {
            profile.SetScrobbleRadioTracksListenBrainz(value, new ResultCallback(res => cb(res.Status)));
        }

        /// <summary>
        /// Both retry methods hand the work to the profile and pass back only the result's status.
        /// </summary>
        public static void method_retry_last_fm_connection(Profile profile, Action<string> cb)
        {
            profile.RetryLastFmConnection(new ResultCallback(res => cb(res.Status)));
        }

        public static void method_retry_listen_brainz_connection(Profile profile, Action<string> cb)
        {
            profile.RetryListenBrainzConnection(new ResultCallback(res => cb(res.Status)));
        }

        /// <summary>
        /// Only a null FacebookAuth returns Unauthorized straight away. Otherwise the user is
        /// looked up first and then, on success, the profile photo; the name and the photo go into
        /// one FacebookInfo. The requests run on a task, and every result is posted back through
        /// the captured CallingThread. A failed user lookup passes its own status, any exception
        /// gives UnexpectedError, and the info is null in both cases.
        /// </summary>
        public static void method_get_facebook_info(Profile profile, Action<string, FacebookInfo> cb)
        {
            if (profile.FacebookAuth == null)
            {
                cb(Status.Unauthorized, (FacebookInfo)null);
                return;
            }

            var svc = new Facebook.Facebook();
            svc.Init(profile.FacebookAuth);
            var cx = CallingThread.Current;

            _ = Task.Run(async () => {
                try
                {
                    var userreq = await svc.LookupUser("me", CancellationToken.None);
                    var res = userreq;
                    if (res.IsSuccess)
                    {
                        var name = res.Value.GetString("name");

                        var iconreq = await svc.LookupUserProfilePhoto("me", CancellationToken.None);
                        var ret = new FacebookInfo(name, iconreq.Value);

                        cx.Post(() => cb(res.Status, ret), null, null);

                        return;
                    }
                    Console.WriteLine(res);
                    cx.Post(() => cb(res.Status, (FacebookInfo)null), null, null);
                } catch(Exception e)
                {
                    Console.WriteLine("error getting facebook info {0}", e);
                    cx.Post(
                            () => cb(Status.UnexpectedError, (FacebookInfo)null)
                            , null, null);
                }
            });

        }


        /// <summary>
        /// Creates and returns a FacebookAuth built from the profile and both callbacks; nothing
        /// else happens here.
        /// </summary>
        public static FacebookAuth method_facebook_authenticate(Profile profile, Action<string, string> urlcb, Action<string> donecb)
        {
            return new FacebookAuth(profile, urlcb, donecb);
        }

        /// <summary>
        /// A null share throws at once, before any task starts. The image is fetched through the
        /// image helper and posted as a photo on a background task. On failure a warning is logged
        /// and cb gets the status with a null link. On success cb gets the status and a photo page
        /// link built from the "id" field of the response. Any exception becomes UnexpectedError
        /// with a null link.
        /// </summary>
        public static void method_share_to_facebook(Profile profile, ImageShare share, Action<string, string> cb)
        {
            ArgumentNullException.ThrowIfNull(share, nameof(share));

            var svc = new Facebook.Facebook();
            svc.Init(profile.FacebookAuth);
            
            var spec = RootBase.Instance.ImageHelper.GetImageSpec(share.Image, -2);
            var cx = CallingThread.Current;

            _ = Task.Run(async () => {
              try
              {
                var photoreq = await svc.PostPhoto(spec.GetImageStream(null), null, CancellationToken.None);
                var res = photoreq;
                if (res.IsFailure) {
                    Base.Log.WriteWarning("[client/share/facebook] post photo failed: {0}", res);
                    cx.Post(() => cb(res.Status, (string)null), null, null);
                    return;
                }

                Console.WriteLine(res.Value);

                cx.Post(() => cb(res.Status, 
                    string.Format("https://www.facebook.com/photo.php?fbid={0}", res.Value.GetString("id"))
                    ), null, null);
                return;
              } catch (Exception e)
              {
                Base.Log.WriteWarning("[client/share/facebook] post photo failed: {0}", e);
                cx.Post(() => cb(Status.UnexpectedError, (string)null), null, null);
              }
            });
        }
    }
}
