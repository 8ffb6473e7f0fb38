/*
 * Turns decoded JSON objects into plain C# models for a login, its user and that user's credential
 * and device, and for tracks, albums and artists. It also turns the login models back into
 * JDictionary form. Each model's static Parse reads its keys through the JSON extension getters
 * and hands each nested object to that model's own Parse. A login therefore descends LoginResult,
 * User, Credential, then CredentialParameters and Device, and a track descends Track, Album,
 * Artist. Credential, CredentialParameters, Device, Album and Artist return null for a null input,
 * so a missing sub-object just leaves the property null. EnumExtensions turns enum values into the
 * lowercase strings passed as request values.
 */
using Base;
using Zalsabex.JSONExtensions;
using Zalsabex.Qobuz;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Zalsabex.Qobuz
{
    #region LoginResult

    /// <summary>
    /// Holds the auth token and user from a login response; Parse builds it, and ToJson produces
    /// the dictionary that Parse can read back.
    /// </summary>
    public class LoginResult
    {
        /// <summary>
        /// Read from the top-level "user_auth_token" key, not from inside the user object.
        /// </summary>
        public string UserToken { get; set; }
        /// <summary>
        /// Taken from the nested user object's "id", so after Parse it always equals User.UserId.
        /// </summary>
        public string UserId { get; set; }
        public User User { get; set; }

        /// <summary>
        /// The input must hold a "user" entry, because both UserId and User are read from that
        /// nested dictionary.
        /// </summary>
        public static LoginResult Parse(object o)
        {
            // The raw response is logged only when the qobuzloginresult command-line switch is
            // present. It is JSON-encoded on one line without private fields, then passed through
            // LogRedaction.Scrub before Log.WriteWarning receives it.
            if (CommandLine.Get("qobuzloginresult") != null)
            {
                Log.WriteWarning("QOBUZ LOGIN RESULT " + LogRedaction.Scrub(JSON.JsonEncode(o, indent: false, allow_private_fields: false)));
            }

            // The user dictionary is fetched once and shared by UserId and User.Parse, so both
            // read the same "id" value.
            var userJson = o.EnsureJDictionary("user");
            return new()
            {
                UserId = userJson.GetString("id"),
                UserToken = o.GetString("user_auth_token"),
                User = Zalsabex.Qobuz.User.Parse(userJson)
            };
        }

        /// <summary>
        /// Converts the LoginResult to a JDictionary for persistence.
        /// </summary>
        public JDictionary ToJson()
        {
            // User must be set, since User.ToJson() is called without a null check. Parse does not
            // read the "user_id" written here. When this output is parsed again, UserId comes from
            // the nested "user" dictionary's "id", which User.ToJson writes, so a value such as
            // "123" survives the round trip.
            return new()
            {
                ["user_id"] = UserId,
                ["user_auth_token"] = UserToken,
                ["user"] = User.ToJson()
            };
        }
    }
    #endregion // LoginResult

    /// <summary>
    /// Extension methods for converting enums to API string values
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Converts FeaturedAlbumsType enum to lowercase API string (e.g., "plus-new-releases")
        /// </summary>
        public static string? ToApiString(this FeaturedAlbumsType? val)
        {
            // A null input gives null rather than a string. A value is converted through its enum
            // name. In the kebab conversion, every uppercase letter after index 0 gets a leading
            // dash, and every letter is lowercased. For example, PlusNewReleases becomes "p",
            // "lus", "-n", "ew", "-r", "eleases", which is "plus-new-releases".
            if (!val.HasValue) return null;
            // Convert PascalCase to kebab-case and lowercase
            return string.Concat(val.ToString().Select((c, i) =>
                i > 0 && char.IsUpper(c) ? $"-{c.ToString().ToLowerInvariant()}" : c.ToString().ToLowerInvariant()));
        }

        /// <summary>
        /// Converts FeaturedPlaylistsType enum to lowercase API string (e.g., "editor-picks")
        /// </summary>
        public static string ToApiString(this FeaturedPlaylistsType val)
        {
            // Convert PascalCase to kebab-case and lowercase
            return string.Concat(val.ToString().Select((c, i) =>
                i > 0 && char.IsUpper(c) ? $"-{c.ToString().ToLowerInvariant()}" : c.ToString().ToLowerInvariant()));
        }

        /// <summary>
        /// Converts LibrarySource? enum to lowercase API string (e.g., "favorite", "purchase")
        /// </summary>
        public static string? ToApiString(this LibrarySource? val)
        {
            // Uses the same kebab rule as above. A single-word name such as Favorite has no
            // uppercase letter after index 0, so it becomes just "favorite".
            if (!val.HasValue) return null;
            // Convert PascalCase to kebab-case and lowercase
            return string.Concat(val.ToString().Select((c, i) =>
                i > 0 && char.IsUpper(c) ? $"-{c.ToString().ToLowerInvariant()}" : c.ToString().ToLowerInvariant()));
        }

        /// <summary>
        /// Converts PlaylistFilterType? enum to lowercase API string (e.g., "own", "subscribed")
        /// </summary>
        public static string? ToApiString(this PlaylistFilterType? val)
        {
            // Uses the same kebab rule. If the value is not a named member, ToString yields
            // digits, for example "9". Digits are not uppercase, so no dashes are added and the
            // digits pass through unchanged.
            if (!val.HasValue) return null;
            // Convert PascalCase to kebab-case and lowercase
            return string.Concat(val.ToString().Select((c, i) =>
                i > 0 && char.IsUpper(c) ? $"-{c.ToString().ToLowerInvariant()}" : c.ToString().ToLowerInvariant()));
        }

    /// <summary>
    /// Converts FileIntent enum to lowercase API string (e.g., "general")
    /// </summary>
        public static string ToApiString(this FileIntent val)
        {
            // This converter and the ones below only lowercase the name, without adding dashes. A
            // two-word name such as AbcDef would become "abcdef" here but "abc-def" in the
            // converters above.
            return val.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// Converts CommentableType enum to lowercase API string (e.g., "playlist", "track")
        /// </summary>
        public static string ToApiString(this CommentableType val)
        {
            // Lowercases the enum name, so a member named Track becomes "track".
            return val.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// Converts FlagType enum to lowercase API string (e.g., "playlist", "track", "comment", "album", "review")
        /// </summary>
        public static string ToApiString(this FlagType val)
        {
            // Lowercases the enum name with no dash insertion, like the other plain converters.
            return val.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// Converts FavoriteType enum to lowercase API string (e.g., "track", "album")
        /// </summary>
        public static string ToApiString(this FavoriteType val)
        {
            // Lowercases the enum name, for example Album becomes "album".
            return val.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// Converts LibraryQuality enum to lowercase API string
        /// </summary>
        public static string? ToApiString(this LibraryQuality? val)
        {
            // A null input gives null. There is no kebab step, so multi-word names are only
            // lowercased.
            if (!val.HasValue) return null;
            // Reads the underlying value before ToString. For a non-null value this gives the same
            // name as calling ToString on the nullable.
            return val.Value.ToString().ToLowerInvariant();
        }
    }

    #region User / Credential / Device
    /// <summary>
    /// The account profile inside a login response. It is built by User.Parse and written back by
    /// ToJson under the same key names Parse reads.
    /// </summary>
    public class User
    {
        /// <summary>
        /// Read with GetString, while every other field here uses an Opt getter.
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        /// Its JSON key is the camel-case "publicId", unlike the snake-case keys around it.
        /// </summary>
        public string? PublicId { get; set; }
        public string? Email { get; set; }
        public string? Login { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? CountryCode { get; set; }
        public string? LanguageCode { get; set; }
        public string? Zone { get; set; }
        public string? Store { get; set; }
        public string? Country { get; set; }
        public string? AvatarUrl { get; set; }
        /// <summary>
        /// Credential and Device stay null when their sub-objects are absent, because their Parse
        /// methods return null for null input.
        /// </summary>
        public Credential? Credential { get; set; }
        public Device? Device { get; set; }
        /// <summary>
        /// Read by Parse only; ToJson writes no "comments_count" key. A User rebuilt from ToJson
        /// output therefore has CommentCount null.
        /// </summary>
        public int? CommentCount { get; set; }


        /// <summary>
        /// There is no null check here, so o must be non-null. Callers pass the "user" dictionary
        /// taken from a login response or from persisted JSON.
        /// </summary>
        public static User Parse(object o)
        {
            return new()
            {
                UserId = o.GetString("id"),
                PublicId = o.GetOptString("publicId"),
                Email = o.GetOptString("email"),
                Login = o.GetOptString("login"),
                FirstName = o.GetOptString("firstname"),
                LastName = o.GetOptString("lastname"),
                CountryCode = o.GetOptString("country_code"),
                LanguageCode = o.GetOptString("language_code"),
                Zone = o.GetOptString("zone"),
                Store = o.GetOptString("store"),
                Country = o.GetOptString("country"),
                AvatarUrl = o.GetOptString("avatar"),
                Credential = Zalsabex.Qobuz.Credential.Parse(o.GetOptObject("credential")),
                Device = Zalsabex.Qobuz.Device.Parse(o.GetOptObject("device")),
                CommentCount = o.GetOptInt("comments_count"),
            };
        }

        /// <summary>
        /// Converts the User to a JDictionary for caching or persistence.
        /// </summary>
        public JDictionary ToJson()
        {
            // Null optional properties are written as keys with null values rather than left out.
            // Credential and Device are serialized only when present, through the null-conditional
            // calls.
            return new()
            {
                ["id"] = UserId,
                ["publicId"] = PublicId,
                ["email"] = Email,
                ["login"] = Login,
                ["firstname"] = FirstName,
                ["lastname"] = LastName,
                ["country_code"] = CountryCode,
                ["language_code"] = LanguageCode,
                ["zone"] = Zone,
                ["store"] = Store,
                ["country"] = Country,
                ["avatar"] = AvatarUrl,
                ["credential"] = Credential?.ToJson(),
                ["device"] = Device?.ToJson(),
            };
        }
    }

    /// <summary>
    /// The subscription credential attached to a user, with its feature flags held in Parameters.
    /// </summary>
    public class Credential
    {
        public string? CredentialId { get; set; }
        public string? Label { get; set; }
        public string? Description { get; set; }
        public CredentialParameters? Parameters { get; set; }

        /// <summary>
        /// Returns null for a null input. Every field is optional, so an empty object yields a
        /// Credential whose properties are all null.
        /// </summary>
        public static Credential? Parse(object? o)
        {
            return o == null ? null : new()
            {
                CredentialId = o.GetOptString("id"),
                Label = o.GetOptString("label"),
                Description = o.GetOptString("description"),
                Parameters = CredentialParameters.Parse(o.GetOptObject("parameters")),
            };
        }

        /// <summary>
        /// Writes the four keys Parse reads. Parameters becomes null when it was absent.
        /// </summary>
        public JDictionary ToJson()
        {
            return new()
            {
                ["id"] = CredentialId,
                ["label"] = Label,
                ["description"] = Description,
                ["parameters"] = Parameters?.ToJson(),
            };
        }
    }


    /// <summary>
    /// Feature flags and id lists from a credential's "parameters" object. The flags stay null when
    /// their keys are absent, so null is distinct from false.
    /// </summary>
    public class CredentialParameters
    {
        public string? Label { get; set; }
        public string? ShortLabel { get; set; }
        public bool? LossyStreaming { get; set; }
        public bool? LosslessStreaming { get; set; }
        public bool? MobileStreaming { get; set; }
        public bool? OfflineStreaming { get; set; }
        public bool? HiresStreaming { get; set; }
        public bool? HiresPurchasesStreaming { get; set; }
        public bool? HfpPurchase { get; set; }
        /// <summary>
        /// The three id lists are filled by GetList with each element passed through CoerceToInt.
        /// </summary>
        public IList<int>? IncludedFormatGroupIds { get; set; }
        public IList<int>? IncludedSupplierIds { get; set; }
        public IList<int>? IncludedLabelIds { get; set; }
        /// <summary>
        /// Keys and values are stored as strings. Parse is the only place this is set, and ToJson
        /// writes no "color_scheme" key.
        /// </summary>
        public Dictionary<string, string>? ColorScheme { get; set; }

        /// <summary>
        /// A null input returns null before any key is read.
        /// </summary>
        public static CredentialParameters? Parse(object? o)
        {
            if (o == null)
                return null;

            // Only the scalar flags and labels are set in the initializer; the lists and the
            // colour map are assigned afterwards.
            CredentialParameters result = new CredentialParameters
            {
                Label = o.GetOptString("label"),
                ShortLabel = o.GetOptString("short_label"),
                LossyStreaming = o.GetOptBool("lossy_streaming"),
                LosslessStreaming = o.GetOptBool("lossless_streaming"),
                MobileStreaming = o.GetOptBool("mobile_streaming"),
                OfflineStreaming = o.GetOptBool("offline_streaming"),
                HiresStreaming = o.GetOptBool("hires_streaming"),
                HiresPurchasesStreaming = o.GetOptBool("hires_purchases_streaming"),
                HfpPurchase = o.GetOptBool("hfp_purchase"),
            };
            // Each list element is converted by CoerceToInt, so the target type is int whatever
            // the element's JSON form.
            result.IncludedFormatGroupIds = o.GetList<int>("included_format_group_ids", x => x.CoerceToInt());
            result.IncludedSupplierIds = o.GetList<int>("included_supplier_ids", x => x.CoerceToInt());
            result.IncludedLabelIds = o.GetList<int>("included_label_ids", x => x.CoerceToInt());
            // Each step is null-conditional, so a missing "color_scheme" leaves ColorScheme null.
            // Each key becomes its ToString form, and a null value stays null.
            result.ColorScheme = o.GetOptObject("color_scheme")?.ToJDictionary()?.ToDictionary(k => k.Key.ToString(), v => v.Value?.ToString());
            return result;
        }

        /// <summary>
        /// The three id lists must be non-null here, since Select is called on them directly. Each
        /// int is boxed to object so it fits into the JList.
        /// </summary>
        public JDictionary ToJson()
        {
            return new()
            {
                ["label"] = Label,
                ["short_label"] = ShortLabel,
                ["lossy_streaming"] = LossyStreaming,
                ["lossless_streaming"] = LosslessStreaming,
                ["mobile_streaming"] = MobileStreaming,
                ["offline_streaming"] = OfflineStreaming,
                ["hires_streaming"] = HiresStreaming,
                ["hires_purchases_streaming"] = HiresPurchasesStreaming,
                ["hfp_purchase"] = HfpPurchase,
                ["included_format_group_ids"] = new JList(IncludedFormatGroupIds.Select(x => (object)x)),
                ["included_supplier_ids"] = new JList(IncludedSupplierIds.Select(x => (object)x)),
                ["included_label_ids"] = new JList(IncludedLabelIds.Select(x => (object)x)),
            };
        }
    }

    /// <summary>
    /// Device details from a user's "device" object, written back by ToJson with the same key
    /// names.
    /// </summary>
    public class Device()
    {
        public string? DeviceId { get; set; }
        public string? ManufacturerId { get; set; }
        public string? Model { get; set; }
        public string? OsVersion { get; set; }
        public string? Platform { get; set; }

        // dict = device
        public static Device? Parse(object? o)
        {
            // Returns null for a null input. When an object is present, "id" is read with
            // GetString, while the other fields use the optional getter.
            return o == null ? null : new()
            {
                DeviceId = o.GetString("id"),
                ManufacturerId = o.GetOptString("device_manufacturer_id"),
                Model = o.GetOptString("device_model"),
                OsVersion = o.GetOptString("device_os_version"),
                Platform = o.GetOptString("device_platform")
            };
        }

        /// <summary>
        /// Writes the five keys Parse reads, so Parse(ToJson()) restores the same field values.
        /// </summary>
        public JDictionary ToJson()
        {
            return new()
            {
                ["id"] = DeviceId,
                ["device_manufacturer_id"] = ManufacturerId,
                ["device_model"] = Model,
                ["device_os_version"] = OsVersion,
                ["device_platform"] = Platform,
            };
        }
    }
    #endregion // user

    #region Track / Album / Artist
    /// <summary>
    /// A track as returned for catalogue or user-library views. Only parsing is provided; there is
    /// no ToJson.
    /// </summary>
    public class Track
    {
        public string? TrackId { get; set; }
        public string? Work { get; set; }
        public Artist? Composer { get; set; }
        public string? Performers { get; set; }
        /// <summary>
        /// Set through QobuzUtils.GetDuration, while Album uses GetOptDuration for its duration.
        /// </summary>
        public int? Duration { get; set; }
        public string? Title { get; set; }
        public List<SalesArticle>? SalesArticles { get; set; }
        public Album? Album { get; set; }
        public Artist? Performer { get; set; }
        public string? Copyright { get; set; }
        public int? MediaNumber { get; set; }
        public int? TrackNumber { get; set; }
        public string? Version { get; set; }
        public string? ISRC { get; set; }
        public bool? PurchaseAble { get; set; }
        public bool? StreamAble { get; set; }
        public bool? PreviewAble { get; set; }
        public bool? DownloadAble { get; set; }
        public bool? DisplayAble { get; set; }
        public DateTime? PurchaseAbleAt { get; set; }
        public DateTime? StreamAbleAt { get; set; }
        /// <summary>
        /// Holds the raw "maximum_sampling_rate" value multiplied by 1000, not the raw value
        /// itself.
        /// </summary>
        public int? MaxSampleRate { get; set; }
        public int? MaxBitDepth { get; set; }
        public bool? HiRes { get; set; }

        /* User Related Stuff */
        public DateTime? FavoritedAt { get; set; }
        /// <summary>
        /// This and the fields below are read from optional keys, so they stay null when the
        /// response carries no user-specific data.
        /// </summary>
        public DateTime? PurchasedAt { get; set; }
        public DateTime? PlaylistModifiedAt { get; set; }
        /// <summary>
        /// Read from the "playlist" key as an int, separate from the "playlists" string below.
        /// </summary>
        public int? InAnyPlaylist { get; set; }
        public string? Playlists { get; set; }


        /// <summary>
        /// There is no null check here, so o must be non-null. The album and artist sub-objects go
        /// through Parse methods that return null when the object is absent.
        /// </summary>
        public static Track Parse(object o)
        {
            // TrackId and Title use GetString, while every other field uses an optional getter or
            // a QobuzUtils helper.
            Track result = new()
            {
                TrackId = o.GetString("id"),
                Work = o.GetOptString("work"),
                Composer = Artist.Parse(o.GetOptObject("composer")),
                Performers = o.GetOptString("performers"),
                Duration = QobuzUtils.GetDuration(o, "duration"),
                Title = o.GetString("title"),
                Album = Album.Parse(o.GetOptObject("album")),
                Performer = Artist.Parse(o.GetOptObject("performer")),
                Copyright = o.GetOptString("copyright"),
                MediaNumber = o.GetOptInt("media_number"),
                TrackNumber = o.GetOptInt("track_number"),
                Version = o.GetOptString("version"),
                ISRC = o.GetOptString("isrc"),
                PurchaseAble = o.GetOptBool("purchasable"),
                StreamAble = o.GetOptBool("streamable"),
                PreviewAble = o.GetOptBool("previewable"),
                DownloadAble = o.GetOptBool("downloadable"),
                DisplayAble = o.GetOptBool("displayable"),
                PurchaseAbleAt = QobuzUtils.GetOptUtcDateTimeQobuz(o, "purchasable_at"),
                StreamAbleAt = QobuzUtils.GetOptUtcDateTimeQobuz(o, "streamable_at"),
            };

            // A null double propagates through the multiplication and the cast, giving null. For
            // example, 44.1 times 1000 is 44100, and 96 gives 96000. The cast drops any fractional
            // part.
            result.MaxSampleRate = (int?)(o.GetOptDouble("maximum_sampling_rate") * 1000);
            // The bit depth arrives as a double and is cast to int, so 24.0 becomes 24.
            result.MaxBitDepth = (int?)o.GetOptDouble("maximum_bit_depth");
            result.HiRes = o.GetOptBool("hires");
            result.FavoritedAt = QobuzUtils.GetOptUtcDateTimeQobuz(o, "favorited_at");
            result.PurchasedAt = QobuzUtils.GetOptUtcDateTimeQobuz(o, "purchased_at");
            // "playlist" fills InAnyPlaylist, while "playlists" fills the string Playlists on the
            // next line.
            result.InAnyPlaylist = o.GetOptInt("playlist");
            result.Playlists = o.GetOptString("playlists");
            result.PlaylistModifiedAt = QobuzUtils.GetOptUtcDateTimeQobuz(o, "playlist_modified_at");

            return result;
        }
    }

    /// <summary>
    /// An album as returned in catalogue, search or user-library views. Only parsing is provided.
    /// </summary>
    public class Album
    {
        public string? AlbumId { get; set; }
        public Genre? Genre { get; set; }
        public Artist? Composer { get; set; }
        public string? Title { get; set; }
        public string? Description { get; set; }
        public string? CatchLine { get; set; }
        /// <summary>
        /// Filled by GetList, which turns each element into a string with ToString.
        /// </summary>
        public IList<string>? GenreList { get; set; }
        public Artist? AlbumArtist { get; set; }
        public double? Popularity { get; set; }
        public IList<SalesArticle>? SalesArticles { get; set; }
        public Image? Image { get; set; }
        public int? TrackCount { get; set; }
        public int? MediaCount { get; set; }
        public int? Duration { get; set; }
        public Label? Label { get; set; }
        public string? UPC { get; set; }
        public string? Copyright { get; set; }
        public string? ProductUrl { get; set; }
        public string? Url { get; set; }
        public string? RelativeUrl { get; set; }
        public DateTime? CreatedAt { get; set; }
        public DateTime? ReleasedAt { get; set; }
        public string? MaximumTechnicalSpecifications { get; set; }
        public string? Program { get; set; }
        public string? Slug { get; set; }
        public IList<Goody>? Goodies { get; set; }
        public IList<Award>? Awards { get; set; }
        public string? QobuzAlbumId { get; set; }
        public int? ProductSalesFactorsWeekly { get; set; }
        public int? ProductSalesFactorsMonthly { get; set; }
        public int? ProductSalesFactorsYearly { get; set; }
        public bool? PurchaseAble { get; set; }
        public bool? StreamAble { get; set; }
        public bool? PreviewAble { get; set; }
        public bool? SampleAble { get; set; }
        public bool? DownloadAble { get; set; }
        public bool? DisplayAble { get; set; }
        public DateTime? PurchaseAbleAt { get; set; }
        public DateTime? StreamAbleAt { get; set; }
        /// <summary>
        /// Produced by QobuzUtils.GetSampleRate from the value read as a string, whereas Track
        /// scales a double by 1000.
        /// </summary>
        public int? MaximumSampleRate { get; set; }
        public int? MaximumBitDepth { get; set; }
        public bool? HiRes { get; set; }

        /* User Related Stuff */
        public DateTime? FavoritedAt { get; set; }
        public DateTime? PurchasedAt { get; set; }

        /// <summary>
        /// Returns null for a null input, so Track.Parse can pass GetOptObject("album") straight
        /// through.
        /// </summary>
        public static Album? Parse(object? o)
        {
            // AlbumId and Title use GetString. The list fields for articles, goodies and awards
            // are built by GetList, which passes each element to that type's Parse.
            return o == null ? null : new()
            {
                AlbumId = o.GetString("id"),
                Genre = Zalsabex.Qobuz.Genre.Parse(o.GetOptObject("genre")),
                Composer = Artist.Parse(o.GetOptObject("composer")),
                Title = o.GetString("title"),
                Description = o.GetOptString("description"),
                CatchLine = o.GetOptString("catchline"),
                GenreList = o.GetList<string>("genres_list", x => x.ToString()),
                AlbumArtist = Artist.Parse(o.GetOptObject("artist")),
                Popularity = o.GetOptDouble("popularity"),
                SalesArticles = o.GetList<SalesArticle>("articles", x => SalesArticle.Parse(x)),
                Image = Image.Parse(o.GetOptObject("image")),
                TrackCount = o.GetOptInt("tracks_count"),
                MediaCount = o.GetOptInt("media_count"),
                Duration = QobuzUtils.GetOptDuration(o, "duration"),
                Label = Zalsabex.Qobuz.Label.Parse(o.GetOptObject("label")),
                UPC = o.GetOptString("upc"),
                Copyright = o.GetOptString("copyright"),
                ProductUrl = o.GetOptString("product_url"),
                Url = o.GetOptString("url"),
                RelativeUrl = o.GetOptString("relative_url"),
                CreatedAt = QobuzUtils.GetOptUtcDateTimeQobuz(o, "created_at"),
                ReleasedAt = QobuzUtils.GetOptUtcDateTimeQobuz(o, "released_at"),
                MaximumTechnicalSpecifications = o.GetOptString("maximum_technical_specifications"),
                Slug = o.GetOptString("slug"),
                Goodies = o.GetList<Goody>("goodies", x => Goody.Parse(x)),
                Awards = o.GetList<Award>("awards", x => Award.Parse(x)),
                QobuzAlbumId = QobuzUtils.GetOptId(o, "qobuz_id"),
                ProductSalesFactorsWeekly = o.GetOptInt("product_sales_factors_weekly"),
                ProductSalesFactorsMonthly = o.GetOptInt("product_sales_factors_monthly"),
                ProductSalesFactorsYearly = o.GetOptInt("product_sales_factors_yearly"),
                PurchaseAble = o.GetOptBool("purchasable"),
                StreamAble = o.GetOptBool("streamable"),
                SampleAble = o.GetOptBool("sampleable"),
                DownloadAble = o.GetOptBool("downloadable"),
                DisplayAble = o.GetOptBool("displayable"),
                PurchaseAbleAt = QobuzUtils.GetOptUtcDateTimeQobuz(o, "purchasable_at"),
                StreamAbleAt = QobuzUtils.GetOptUtcDateTimeQobuz(o, "streamable_at"),
                MaximumSampleRate = QobuzUtils.GetSampleRate(o.GetOptString("maximum_sampling_rate")),
                MaximumBitDepth = QobuzUtils.GetBitDepth(o.GetOptString("maximum_bit_depth")),
                HiRes = o.GetOptBool("hires"),
                FavoritedAt = QobuzUtils.GetOptUtcDateTimeQobuz(o, "favorited_at"),
                PurchasedAt = QobuzUtils.GetOptUtcDateTimeQobuz(o, "purchased_at"),
            };
        }
    }
    #endregion // Track / Album / Artist

    /// <summary>
    /// An artist, composer or performer reference. Track and Album both create it from their nested
    /// sub-objects.
    /// </summary>
    public class Artist
    {
        public string? ArtistId { get; set; }
        public string? Picture { get; set; }
        public string? Name { get; set; }
        public string? Slug { get; set; }
        public int? AlbumsCount { get; set; }
        public int? AlbumsAsPrimaryComposerCount { get; set; }
        public int? AlbumsAsPrimaryArtistCount { get; set; }
        public Image? Image { get; set; }
        public Biography? Biography { get; set; }

        /// <summary>
        /// The parameter is typed as non-nullable, but a null input still returns null. This lets
        /// callers pass GetOptObject results directly.
        /// </summary>
        public static Artist? Parse(object o)
        {
            // Every field, including the id, uses an optional getter, so a partial artist object
            // still parses.
            return o == null ? null : new()
            {
                ArtistId = o.GetOptString("id"),
                Picture = o.GetOptString("picture"),
                Name = o.GetOptString("name"),
                Slug = o.GetOptString("slug"),
                AlbumsCount = o.GetOptInt("albums_count"),
                AlbumsAsPrimaryArtistCount = o.GetOptInt("albums_as_primary_artist_count"),
                AlbumsAsPrimaryComposerCount = o.GetOptInt("albums_as_primary_composer_count"),
                Image = Image.Parse(o.GetOptObject("image")),
                Biography = Biography.Parse(o.GetOptObject("biography")),
            };
        }
    }
}
