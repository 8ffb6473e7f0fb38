/*
 * Converts the broker's music objects into JDictionary objects with snake_case keys for API
 * responses. It also has small helpers for request checks, subscription keys and image keys.
 * Nested objects are built by calling the matching ToZalsabexApi overload, so a track pulls in its
 * album, composition and credits, and each of those pulls in its performers. Library ids are
 * encoded with TinySooid.Get(...).Encode() or the id's own Encode(). Images become encrypted keys
 * through ToApiImageKey and EncodeImageKey, and DecodeImageKey reverses that. The one mutable
 * shared state is the subscription counter.
 */
using System;
using System.Linq;
using Zalsabex.JSONExtensions;
using Zalsabex.Broker.Api;
using Base;
using Zalsabex.Broker.Music;

namespace Zalsabex.Broker.ZalsabexApi
{
    using Mix = Zalsabex.Broker.Api.Mix;
    using Playlist = Zalsabex.Broker.Api.Playlist;
	public static class ApiUtils
	{
		/// <summary>
		/// Process-wide counter behind GenerateSubscriptionKey. It starts at 0, so the first key
		/// issued is "1", and keys are unique only while this process runs.
		/// </summary>
		private static int _subidgen = 0;
		public const int MetadataStringLengthLimit = 256;
		/// <summary>
		/// Returns null, or the string unchanged, when it fits within the limit. Otherwise it keeps
		/// the first length_limit - 3 characters and appends "...", so the result is exactly
		/// length_limit long. For example, "abcdefghij" with limit 8 becomes "abcde...". The limit
		/// must be at least 3 for the range to be valid.
		/// </summary>
		public static string EllipsizeIfNeeded(this string s, int length_limit)
		{
			if (s == null || s.Length <= length_limit) return s;

			return s[..(length_limit - 3)] + "...";
		}

		public static string GenerateSubscriptionKey()
		{
            // Interlocked.Increment makes the increment atomic, so concurrent callers never
            // receive the same key.
            return System.Threading.Interlocked.Increment(ref _subidgen).ToString();
		}

		// NOTE: This function throws! In general, do error checking yourself
		public static void RequireJsonObject(JDictionary request)
		{
			// A null request means the body was not parsed as a JSON object. The method returns
			// silently when the request is present.
			if (request == null) throw new JSONException("This request must have a JSON object as its content and a Content-Type of 'application/json'");
		}

		public static string ToApiImageKey(this Api.Image image)
		{
			// A null image gives a null key, so callers can chain it after ?. without extra
			// checks.
			if (image == null) return null;
			// ImageId takes precedence over Url when both are set. The "id:" or "url:" prefix goes
			// inside the encrypted text so the decoded key shows which form it holds.
			if (image.ImageId != null) return EncodeImageKey("id:" + image.ImageId.ToString());
			else if (image.Url != null)  return EncodeImageKey("url:" + image.Url);
			else return null;
		}

	    /// <summary>
	    /// Returns true with a decoded id only when "profile_id" is present, non-empty and decodes
	    /// as a Sooid. Otherwise it completes the request with "ProfileNotFound" and returns false,
	    /// so the caller must return without completing the request again.
	    /// </summary>
	    public static bool TryDecodeProfileIdOrError(ApiRequestContext rcx, JDictionary request, out System.Sooid profile_id)
	    {
	        string profile_id_b64 = request.GetOptString("profile_id");
	        bool tryDecode = System.Sooid.TryDecode(profile_id_b64, out profile_id);
	        if (String.IsNullOrEmpty(profile_id_b64) || !tryDecode)
	        {
	            rcx.Complete("ProfileNotFound");
	            return false;
	        }

	        return true;
	    }

		/// <summary>
		/// Image keys are encrypted because they either contain sooids or urls. Both of those are content identifiers that do not include a cache/version taken at a specific point in time.
		/// </summary>
		public static string EncodeImageKey(string key)
		{
            return EncryptedAccountHelper.EncryptString16(key);
		}

		public static string DecodeImageKey(string key)
		{
			// Everything from the first dot onward is dropped before decryption, so a key sent
			// back as "K.suffix" decrypts the same as "K".
			int dot_dex = key.IndexOf('.');
			if (dot_dex != -1) key = key.Substring(0, dot_dex);

			return EncryptedAccountHelper.DecryptString16(key);
		}

		public static string ToZalsabexApi(this PlayAction action)
		{
			// Unlisted enum values map to "Unknown", so a new PlayAction member needs its own case
			// here to get a distinct API name.
			switch (action)
			{
				case PlayAction.None: return "None";
				case PlayAction.PlayedTracks: return "PlayedTracks";
				case PlayAction.PlayedChannel: return "PlayedChannel";
				// The internal SwimStarted action is exposed to clients as "RadioStarted".
				case PlayAction.SwimStarted: return "RadioStarted";
				default: return "Unknown";
			}
		}
		
		public static JDictionary ToZalsabexApi(this PlayFeedback pfb)
		{
			var obj = new JDictionary();
			obj.Add("action", pfb.Action.ToZalsabexApi());
			obj.Add("item_count", pfb.ItemCount);
			obj.Add("did_limit_item_count", pfb.DidLimitItemCount);
			obj.Add("item_count_limit", pfb.ItemCountLimit);
			return obj;
		}

		/// <summary>
		/// Every key is always present. Missing performance, composition, credits or album data is
		/// written as null rather than left out.
		/// </summary>
		public static JDictionary ToZalsabexApi(this TrackLite track)
		{
			var obj = new JDictionary();
			obj.Add("track_id", TinySooid.Get(track.TrackId).Encode());
			obj.Add("title", track.Title);
			obj.Add("content_source", track.ContentSource.ToString());
			obj.Add("source", track.Source.ToString());
			obj.Add("length_seconds", track.LengthSeconds);
			// performance_id is null when the track has no performance or the performance has no
			// id, since TinySooid.Get is reached only when an id exists.
			obj.Add("performance_id", track.Performance?.PerformanceId != null ? TinySooid.Get(track.Performance.PerformanceId).Encode() : null);
			obj.Add("performance_start_date", track.PerformanceStartDate?.ToString());
			obj.Add("performance_end_date", track.PerformanceEndDate?.ToString());
			obj.Add("performance_location", track.PerformanceLocation);
			obj.Add("part_name", track.PartName);
			obj.Add("album", track.Album != null ? track.Album.ToZalsabexApi() : null);
			obj.Add("composition", track.Performance?.Work?.ToZalsabexApi());
			obj.Add("credits", track.Credits?.Select(c => c.ToZalsabexApi()).AsJList());
			obj.Add("track_number", track.TrackNumber);
			obj.Add("media_number", track.MediaNumber);
			obj.Add("is_playable", track.IsPlayable);
			obj.Add("contains_explicit", track.ContainsExplicitContent);
			obj.Add("has_lyrics", track.HasLyrics);
			obj.Add("has_lrc", track.HasLRC);
			obj.Add("is_pick", track.IsPick);
			obj.Add("is_live", track.IsLive);
			return obj;
		}
		
		public static JDictionary ToZalsabexApi(this Credit credit)
		{
			var obj = new JDictionary();
			// Performer is not null-checked here and is serialized with the PerformerLite
			// overload.
			obj.Add("artist", credit.Performer.ToZalsabexApi());
			obj.Add("role", credit.Role.ToString());
			obj.Add("type", credit.Type.ToString());
			return obj;
		}

		public static JDictionary ToZalsabexApi(this WorkLite work)
		{
			var obj = new JDictionary();
			obj.Add("composition_id", TinySooid.Get(work.WorkId).Encode());
			obj.Add("source", work.Source.ToString());
			obj.Add("title", work.Title);
			// Composers and Images are enumerated directly, so both must be non-null collections.
			obj.Add("composers", work.Composers.Select(c => c.ToZalsabexApi()).AsJList());
			// Only the first image is exposed. An empty image list gives a null image_key.
			obj.Add("image_key", work.Images.FirstOrDefault()?.ToApiImageKey());
			obj.Add("performance_count", work.PerformanceCount);
			obj.Add("composition_start_date", work.CompositionStartDate?.ToString());
			obj.Add("composition_end_date", work.CompositionEndDate?.ToString());
			obj.Add("instrumentation", work.Instrumentation?.Summary?.ToDisplayString());
			return obj;
		}
		
		public static JDictionary ToZalsabexApi(this PerformerLite artist)
		{
			var obj = new JDictionary();
			obj.Add("artist_id", TinySooid.Get(artist.PerformerId).Encode());
			obj .Add("source", artist.Source.ToString());
			obj.Add("name", artist.Name);
			obj.Add("last_first_name", artist.LastFirstName);
			obj.Add("is_name_only", artist.IsNameOnly);
			obj.Add("artist_popularity", artist.PerformerPopularity);
			obj.Add("composer_popularity", artist.ComposerPopularity);
			obj.Add("photo_image_key", artist.Photo?.ToApiImageKey());
			obj.Add("avatar_image_key", artist.Avatar?.ToApiImageKey());
			obj.Add("is_classical_composer", artist.IsClassicalComposer);
			obj.Add("is_various_artists", artist.IsVariousArtists);
			return obj;
		}

		/// <summary>
		/// Genres that mark an album as relevant to composers. Each is matched exactly against
		/// album.Genres.
		/// </summary>
		private static readonly string[] _composer_relevant_genres = { "Classical", "Jazz", "Vocal" };

		public static JDictionary ToZalsabexApi(this AlbumLite album)
		{
			var obj = new JDictionary();
			obj.Add("album_id", TinySooid.Get(album.AlbumId).Encode());
			obj.Add("source", album.Source.ToString());
			obj.Add("content_source", album.ContentSource.ToString());
			obj.Add("title", album.Title);
			obj.Add("type", album.Type.ToString());
			obj.Add("version", album.Version);
			// NOTE: album.PerformedBy includes links. We don't want to expose that performedby links are available, so strip them out.
			obj.Add("album_artist", LibraryUtils.StripLinks(album.PerformedBy));
			obj.Add("is_compilation", album.IsCompilation);
			obj.Add("is_live", album.IsLive);
			obj.Add("is_bootleg", album.IsBootleg);
			obj.Add("is_pick", album.IsPick);
			obj.Add("main_artists", album.MainPerformers.Select(a => a.ToZalsabexApi()).AsJList());
			obj.Add("loudness_range", album.LoudnessRange);
			obj.Add("original_release_date", album.OriginalReleaseDate?.ToString());
			obj.Add("release_date", album.ReleaseDate?.ToString());
			obj.Add("contains_explicit", album.ContainsExplicitContent);
			obj.Add("image_key", album.Image?.ToApiImageKey());
			// For example, Genres ["Jazz", "Pop"] gives is_classical false but
			// is_composer_relevant true, because "Jazz" is in _composer_relevant_genres.
			obj.Add("is_classical", album.Genres.Contains("Classical"));
			obj.Add("is_composer_relevant", _composer_relevant_genres.Any(x => album.Genres.Contains(x)));
			obj.Add("album_format", album.AlbumFormat?.ToZalsabexApi());
			return obj;
		}
		
		public static JDictionary ToZalsabexApi(this AlbumFormat format)
		{
			var obj = new JDictionary();
			obj.Add("is_mixed", format.IsMixed);
			obj.Add("format", format.Format.ToString());
			obj.Add("sample_rate", format.SampleRate);
			obj.Add("bits_per_sample", format.BitsPerSample);
			obj.Add("channels", format.Channels);
			// The API key mqa_original_sample_rate is filled from MQASampleRate.
			obj.Add("mqa_original_sample_rate", format.MQASampleRate);
			return obj;
		}

		public static JDictionary ToZalsabexApi(this Mix mix)
		{
			var obj = new JDictionary();
			obj.Add("mix_id", mix.MixId.Encode());
			// All four description fields become null when the mix has no PerformerMixDescription.
			obj.Add("artist_name", mix.PerformerMixDescription?.PerformerName);
			obj.Add("photo_image_key", mix.PerformerMixDescription?.Photo?.ToApiImageKey());
			obj.Add("avatar_image_key", mix.PerformerMixDescription?.Avatar?.ToApiImageKey());
			obj.Add("touchstones", mix.PerformerMixDescription?.Touchstones?.Select(t => t.ToString()).AsJList());
			return obj;
		}

		public static JDictionary ToZalsabexApi(this ListenLaterItem listen_later)
		{
			var datatype = listen_later.DataType;
			// Internal data type names are renamed to API names: "performer" becomes "artist" and
			// "work" becomes "composition". Any other value passes through unchanged.
			switch (listen_later.DataType)
            {
	            case "performer":
                    datatype = "artist";
		            break;
	            case "work":
		            datatype = "composition";
		            break;
            }
            var obj = new JDictionary();
            obj.Add("data_type", datatype);
            obj.Add("state", listen_later.State.ToString());
            // Only the first non-null payload is added, checked in the order album, track,
            // performer, playlist, genre, work, channel. An item with none of them carries only
            // data_type and state.
            if (listen_later.Album != null) obj.Add("album", listen_later.Album.ToZalsabexApi());
			else if (listen_later.Track != null) obj.Add("track", listen_later.Track.ToZalsabexApi());
			else if (listen_later.Performer != null) obj.Add("artist", listen_later.Performer.ToZalsabexApi());
			else if (listen_later.Playlist != null) obj.Add("playlist", listen_later.Playlist.ToZalsabexApi());
			else if (listen_later.Genre != null) obj.Add("genre", listen_later.Genre.ToZalsabexApi());
			else if (listen_later.Work != null) obj.Add("composition", listen_later.Work.ToZalsabexApi());
			else if (listen_later.Channel != null) obj.Add("channel", listen_later.Channel.ToZalsabexApi());

			return obj;
		}

		public static JDictionary ToZalsabexApi(this Genre genre)
		{
		    var obj = new JDictionary();
			obj.Add("name", genre.Name);
			obj.Add("image_key", genre.Image?.ToApiImageKey());
			return obj;
		}

		/// <summary>
		/// Produces the same shape as the Genre overload, so clients cannot tell the two apart.
		/// </summary>
		public static JDictionary ToZalsabexApi(this BrowserGenre genre)
		{
		    var obj = new JDictionary();
		    obj.Add("name", genre.Name);
		    obj.Add("image_key", genre.Image?.ToApiImageKey());
		    return obj;
		}

		public static string ToZalsabexApi(this PlaylistType playlist_type)
		{
            switch (playlist_type)
            {
                case PlaylistType.Invalid: return "Invalid";
                // The internal Eldelin playlist type is reported to clients as "Zalsabex".
                case PlaylistType.Eldelin: return "Zalsabex";
                case PlaylistType.ITunes: return "ITunes";
                case PlaylistType.File: return "File";
                case PlaylistType.Tidal: return "Tidal";
                case PlaylistType.Qobuz: return "Qobuz";
                case PlaylistType.KKBox: return "KKBox";
                case PlaylistType.ZalsabexEditorial: return "ZalsabexEditorial";
                case PlaylistType.Smart: return "Smart";

                // Unlisted playlist types are reported as "Unknown".
                default: return "Unknown";
            }
		}

		public static JDictionary ToZalsabexApi(this Playlist playlist)
		{
            var obj = new JDictionary();
            obj.Add("playlist_id", playlist.PlaylistId.Encode());
            obj.Add("name", playlist.Name);
			obj.Add("description", playlist.Description);
            obj.Add("type", playlist.Type.ToZalsabexApi());
            obj.Add("curated_by", playlist.CuratedBy);
            // An image with neither an id nor a url becomes a null entry in image_keys, so the
            // list length always matches Images.
            obj.Add("image_keys",  playlist.Images.Select(i => i.ToApiImageKey()).AsJList());
            obj.Add("is_playable", playlist.IsPlayable);
            obj.Add("item_count", playlist.ItemCount);
            obj.Add("length_seconds", playlist.LengthSeconds);
            return obj;
        }

		public static JDictionary ToZalsabexApi(this RecentItem recentitem)
		{
			var datatype = recentitem.DataType;
			// Uses the same renaming of "performer" and "work" as the listen-later conversion.
			switch (recentitem.DataType)
			{
				case "performer":
					datatype = "artist";
					break;
				case "work":
					datatype = "composition";
					break;
			}
			JDictionary obj = new JDictionary
			{
                                { "data_type", datatype },
				{ "type", recentitem.Type },
				{ "time", recentitem.Time.ToString("o") },
				{ "count", recentitem.Count }
			};
			
			// Unlike the listen-later conversion, every non-null payload is added, so one recent
			// item can carry several objects.
			if (recentitem.Album != null) { obj.Add("album", recentitem.Album.ToZalsabexApi()); }
			if (recentitem.Track != null) { obj.Add("track", recentitem.Track.ToZalsabexApi()); }
			if (recentitem.Performer != null) { obj.Add("artist", recentitem.Performer.ToZalsabexApi()); }
			if (recentitem.Work != null) { obj.Add("composition", recentitem.Work.ToZalsabexApi()); }
			if (recentitem.Playlist != null) { obj.Add("playlist", recentitem.Playlist.ToZalsabexApi()); }
			if (recentitem.Genre != null) { obj.Add("genre", recentitem.Genre.ToZalsabexApi()); }
			if (recentitem.Channel != null) { obj.Add("channel", recentitem.Channel.ToZalsabexApi()); }
			return obj;
		}

		public static JDictionary ToZalsabexApi(this Channel channel)
		{
			var obj = new JDictionary();
			obj.Add("channel_id", channel.ChannelId.Encode());
			obj.Add("name", channel.Name);
			obj.Add("image_key", channel.Image?.ToApiImageKey());
			obj.Add("type", channel.Type);
			// import_date uses the same round-trip format and is null when no import date is set.
			obj.Add("import_date", channel.ImportDate?.ToString("o"));
			obj.Add("description", channel.Description);
			obj.Add("website", channel.Website);
			// Languages is converted without a null check, so it must be a non-null collection.
			obj.Add("languages", channel.Languages.AsJList());
			obj.Add("location", channel.Location);
			obj.Add("frequency", channel.Frequency);
			obj.Add("band", channel.Band);
			obj.Add("has_advertising", channel.HasAdvertising);
			obj.Add("is_explicit", channel.IsExplicit);
			return obj;
		}

		public static JDictionary ToZalsabexApi(this AutocompleteResult x)
		{
			// NOTE: NAS ecosystem monitors rely on the current model for autocomplete results. It will be a breaking API change
			// to change this to have a single autocomplete result object, which is why we are glomming each datatype result together
			// into one result again.
			string data_type = null;
			// The last matching check wins, so data_type follows the priority order genre,
			// playlist, composition, track, album, artist. For example, a result with both an
			// album and a track is labelled "track".
			if (x.Performer != null) data_type = "artist";
			if (x.Album != null) data_type = "album";
			if (x.Track != null) data_type = "track";
			if (x.Work != null) data_type = "composition";
			if (x.Playlist != null) data_type = "playlist";
			if (x.Genre != null) data_type = "genre";

			var obj = new JDictionary();
			obj.Add("score", x.Score);
			obj.Add("popularity", x.Popularity);
			obj.Add("is_local", x.IsLocal);
			// data_type is left out entirely when the result carries no payload.
			if (data_type != null) obj.Add("data_type", data_type);
			// Every non-null payload is serialized, even when data_type names only one of them.
			if (x.Performer != null) obj.Add("artist", x.Performer.ToZalsabexApi());
			if (x.Album != null) obj.Add("album", x.Album.ToZalsabexApi());
			if (x.Track != null) obj.Add("track", x.Track.ToZalsabexApi());
			if (x.Work != null) obj.Add("composition", x.Work.ToZalsabexApi());
			if (x.Playlist != null) obj.Add("playlist", x.Playlist.ToZalsabexApi());
			if (x.Genre != null) obj.Add("genre", x.Genre.ToZalsabexApi());
			return obj;
		}
	}
}
