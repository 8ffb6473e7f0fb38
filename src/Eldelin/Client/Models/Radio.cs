/*
 * Static extension classes expose broker radio types to the Zendazo layer. Their attributes pair
 * snake_case names with properties, and their methods add a criteria copy, comma-joined language
 * strings and callback wrappers around Radio calls. Each Radio wrapper splits the broker result
 * into a status string and a value that is null unless the call succeeded. method_create_or_edit
 * first makes sure a channel's image is stored with the broker, uploading bytes it already holds
 * or ones it downloads, and only then saves the channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;

namespace Eldelin.Client.Models
{
    /// <summary>
    /// Each ExposeProperty attribute pairs an exposed snake_case name with a property name of
    /// RadioBrowseCriteria.
    /// </summary>
    [Zendazo.Extension(typeof(RadioBrowseCriteria))]
    [Zendazo.ExposeProperty("ordering", "Ordering")]
    [Zendazo.ExposeProperty("require_is_explicit", "RequireIsExplicit")]
    [Zendazo.ExposeProperty("exclude_is_explicit", "ExcludeIsExplicit")]
    [Zendazo.ExposeProperty("require_has_advertising", "RequireHasAdvertising")]
    [Zendazo.ExposeProperty("exclude_has_advertising", "ExcludeHasAdvertising")]
    [Zendazo.ExposeProperty("require_languages", "RequireLanguages")]
    [Zendazo.ExposeProperty("category", "Category")]
    [Zendazo.ExposeProperty("genre", "Genre")]
    [Zendazo.ExposeProperty("max_distance", "MaxDistance")]
    public static class brooexposure_BROKERRadioBrowseCriteria
    {
        public static RadioBrowseCriteria method_copy(RadioBrowseCriteria r)
        {
            return r.Copy();
        }
    }

    /// <summary>
    /// ChannelData's other fields are exposed by attribute, but languages goes through the getter
    /// and setter below as one comma-separated string.
    /// </summary>
    [Zendazo.Extension(typeof(ChannelData))]
    [Zendazo.ExposeProperty("name", "Name")]
    [Zendazo.ExposeProperty("website", "Website")]
    [Zendazo.ExposeProperty("location", "Location")]
    [Zendazo.ExposeProperty("band", "Band")]
    [Zendazo.ExposeProperty("frequency", "Frequency")]
    [Zendazo.ExposeProperty("description", "Description")]
    [Zendazo.ExposeProperty("image", "Image")]
    [Zendazo.ExposeProperty("media_urls", "MediaUrls")]
    [Zendazo.ExposeProperty("source_ids", "SourceIds")]
    public static class brooexposure_ChannelData
    {
        /// <summary>
        /// Joined with ", " so the setter reads it back as the same list.
        /// </summary>
        public static string property_get_languages(ChannelData cd)
        {
            // For example, ["en", "sv"] becomes "en, sv". An entry that itself holds a comma would
            // come back from the setter as two entries.
            return string.Join(", ", cd.Languages);
        }

        /// <summary>
        /// Splits on commas, trims and drops blanks: "rock, ,jazz ," becomes ["rock", "jazz"]; null
        /// gives an empty list.
        /// </summary>
        public static void property_set_languages(ChannelData cd, string value)
        {
            // RemoveEmptyEntries drops pieces between adjacent commas, and Trim runs before the
            // Where, so a piece of only spaces becomes "" and is dropped too.
            cd.Languages = (value ?? "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Where(x => !String.IsNullOrEmpty(x)).ToList();
        }
    }

    /// <summary>
    /// Channel repeats most ChannelData fields and adds library flags; languages is given only a
    /// getter here, with no matching setter.
    /// </summary>
    [Zendazo.Extension(typeof(Channel))]
    [Zendazo.ExposeProperty("channel_id", "ChannelId")]
    [Zendazo.ExposeProperty("content_location", "ContentLocation")]
    [Zendazo.ExposeProperty("name", "Name")]
    [Zendazo.ExposeProperty("type", "Type")]
    [Zendazo.ExposeProperty("website", "Website")]
    [Zendazo.ExposeProperty("location", "Location")]
    [Zendazo.ExposeProperty("band", "Band")]
    [Zendazo.ExposeProperty("frequency", "Frequency")]
    [Zendazo.ExposeProperty("description", "Description")]
    [Zendazo.ExposeProperty("image", "Image")]
    [Zendazo.ExposeProperty("is_in_library", "IsInLibrary")]
    [Zendazo.ExposeProperty("is_deletable", "IsDeletable")]
    [Zendazo.ExposeProperty("is_editable", "IsEditable")]
    [Zendazo.ExposeProperty("keywords", "Keywords")]
    [Zendazo.ExposeProperty("categories", "Categories")]
    [Zendazo.ExposeProperty("streams", "Streams")]
    [Zendazo.ExposeProperty("has_advertising", "HasAdvertising")]
    [Zendazo.ExposeProperty("is_explicit", "IsExplicit")]
    public static class brooexposure_Channel
    {
        /// <summary>
        /// True only when HasAdvertising is exactly false.
        /// </summary>
        public static bool property_get_is_ad_free(Channel channel)
        {
            return (channel.HasAdvertising == false);
        }

        /// <summary>
        /// Null when there is no import date; otherwise the date is converted to local time first.
        /// </summary>
        public static Zalsabex.NullDate property_get_import_date(AlbumLite album)
        {
            if (album.ImportDate == null)
            {
                return null;
            }
            // ToLocalTime runs before the NullDate is built, so the exposed date follows the local
            // time zone rather than the stored one.
            return Eldelin.Extensions.ToNullDate(album.ImportDate.Value.ToLocalTime());
        }

        public static string property_get_languages(Channel c)
        {
            // Same ", " join as the ChannelData getter.
            return string.Join(", ", c.Languages);
        }
    }

    /// <summary>
    /// Each wrapper hands cb the broker status together with the value only when IsSuccess, so
    /// callers must check the status before trusting a null value.
    /// </summary>
    [Zendazo.Extension(typeof(Radio))]
    [Zendazo.ExposeProperty("country_code", "CountryCode")]
    public static class brooexposure_BROKERRadio
    {
        public static void method_add_channel_by_url(Radio r, string url, Action<string, ChannelData> cb)
        {
            // On failure the callback gets the status and null data.
            r.AddChannelByUrl(url, result => cb(result.Status, result.IsSuccess ? result.Value : null));
        }

        public static void method_get_channel_data(Radio r, Channel ch, Action<string, ChannelData> cb)
        {
            // Only the channel id is sent, so ch must not be null; reading ChannelId on null
            // throws before any request.
            r.GetChannelData(ch.ChannelId, result => cb(result.Status, result.IsSuccess ? result.Value : null));
        }

        /// <summary>
        /// The channel is saved only after its image is stored with the broker, so the saved data
        /// refers to the stored image, and data.Image is replaced in place. Only one path runs: an
        /// unsaved image's bytes are uploaded, an image known only by URL is downloaded and then
        /// uploaded, and otherwise the data is saved as it is.
        /// </summary>
        public static async void method_create_or_edit(Radio r, ChannelData data, Action<string> cb)
        {
            // This check comes first, so a FakeBrokerImage is uploaded from its Data even if it
            // also carries a Url.
            if (data.Image is FakeBrokerImage)
            {
                RootBase.Instance.Broker.Images.AddImage(((FakeBrokerImage)data.Image).Data, imgres =>
                {
                    if (imgres.IsSuccess)
                    {
                        data.Image = imgres.Value;
                        r.CreateOrEdit(data, result=>cb(result.Status));
                    }
                    else
                    {
                        cb(imgres.Status);
                    }
                });
            }
            else if (data.Image?.Url != null && data.Image.ImageId == null)
            {
                // GetAsync is awaited outside any try, so if it throws, the exception leaves this
                // async void method and cb is not called.
                var httprequest = new Base.EasyHttp.Params();
                httprequest.Url = data.Image.Url;
                using (var hres = await Base.EasyHttp.GetAsync(httprequest))
                {
                    // Any non-200 response, like a failed body read, reports NetworkError and
                    // skips the save.
                    if (hres.StatusCode == 200)
                    {
                        Base.ByteBuffer byteBuffer;
                        // The bare catch turns any exception from the body read into NetworkError
                        // and returns before any upload or save.
                        try
                        {
                            byteBuffer = await hres.GetByteBufferAsync();
                        }
                        catch
                        {
                            cb(Base.Status.NetworkError);
                            return;
                        }
                        // ToArray is called while the response is still inside its using block,
                        // before it is disposed.
                        RootBase.Instance.Broker.Images.AddImage(byteBuffer.ToArray(), imgres =>
                        {
                            if (imgres.IsSuccess)
                            {
                                data.Image = imgres.Value;
                                r.CreateOrEdit(data, result => cb(result.Status));
                            }
                            else
                            {
                                cb(imgres.Status);
                            }
                        });
                    }
                    else
                    {
                        cb(Base.Status.NetworkError);
                    }
                }
            }
            else
            {
                // Images that already have an ImageId, and channels with no image at all, land
                // here; a null Image makes the ?. test above false.
                r.CreateOrEdit(data, result=>cb(result.Status));
            }
        }
        
        public static bool constmethod_validate_url(Radio r, string url)
        {
            Uri uri;
            if(Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                if (uri.Scheme == "http" || uri.Scheme == "https")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Accepts a Sooid or a string; anything else, null included, throws ArgumentException.
        /// </summary>
        static Sooid ConvertId(object o)
        {
            if (o is Sooid)
            {
                return (Sooid)o;
            }
            if (o is string)
            {
                return new Sooid((string)o);
            }
            throw new ArgumentException("o");
        }

        /// <summary>
        /// ConvertId runs before the broker call, so an id of the wrong type throws at once and cb
        /// is never called.
        /// </summary>
        public static void method_get_category(Radio radio, object categoryid, Action<string, RadioCategory> cb)
        {
            radio.GetCategory(ConvertId(categoryid), r => cb(r.Status, r.IsSuccess ? r.Value : null));
        }

        /// <summary>
        /// Takes the same Sooid or string id as method_get_category, with the same throw before the
        /// call.
        /// </summary>
        public static void method_get_channel(Radio radio, object channelid, Action<string, Channel> cb)
        {
            radio.GetChannel(ConvertId(channelid), r => cb(r.Status, r.IsSuccess ? r.Value : null));
        }

        /// <summary>
        /// Only the profile's id is read from profile; criteria and count go to the broker
        /// unchanged.
        /// </summary>
        public static void method_browse_channels(Radio radio, Profile profile, RadioBrowseCriteria criteria, int? count, Action<string, DataList<Channel>> cb)
        {
            radio.BrowseChannels(profile.ProfileId, criteria, count, r => cb(r.Status, r.IsSuccess ? r.Value : null));
        }

        /// <summary>
        /// Same shape as method_browse_channels, but without a count, and the result is a list of
        /// language strings.
        /// </summary>
        public static void method_browse_languages(Radio radio, Profile profile, RadioBrowseCriteria criteria, Action<string, DataList<string>> cb)
        {
            radio.BrowseLanguages(profile.ProfileId, criteria, r => cb(r.Status, r.IsSuccess ? r.Value : null));
        }

        public static void method_browse_categories(Radio radio, Profile profile, RadioBrowseCriteria criteria, Action<string, DataList<RadioCategory>> cb)
        {
            radio.BrowseCategories(profile.ProfileId, criteria, r => cb(r.Status, r.IsSuccess ? r.Value : null));
        }

        /// <summary>
        /// Each call returns a new RadioBrowseCriteria, so changes made by one caller do not reach
        /// another's.
        /// </summary>
        public static RadioBrowseCriteria method_new_browse_criteria(Radio radio)
        {
            return new RadioBrowseCriteria();
        }

        public static void method_make_stream_default(Radio radio, Channel channel, ChannelStream stream, Action<string> cb)
        {
            // The channel and the chosen stream are both passed; cb gets only the status, with no
            // value.
            radio.MakeStreamDefault(channel, stream, r => cb(r.Status));
        }

        public static void method_remove_from_library(Radio radio, IList<Channel> channels, Action<string> cb)
        {
            // cb may be null; the result is then discarded.
            radio.RemoveFromLibrary(channels, result => cb?.Invoke(result.Status));
        }

        /// <summary>
        /// As with removal, cb may be null here; the status is then dropped.
        /// </summary>
        public static void method_add_to_library(Radio radio, IList<Channel> channels, Action<string> cb)
        {
            radio.AddToLibrary(channels, result => cb?.Invoke(result.Status));
        }

    }
}
