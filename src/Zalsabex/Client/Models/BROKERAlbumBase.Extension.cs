/*
 * Adds derived properties and edit operations to broker albums, and the attributes map snake_case
 * names onto the album's own AlbumId, Broker and Source. Each edit method builds a LibraryEdit
 * holding one AlbumEdit keyed by the album's AlbumId and sends it through
 * RootBase.Instance.Broker.Library. Results come back through the cb callback rather than a return
 * value, usually as the broker's status string. Adding an image takes two broker calls in
 * sequence: the image is uploaded first, and only then is it attached to the album.
 */
namespace Zalsabex.Client.Models
{
    using Base;
    using Broker.Api;
    using Zendazo;
    using Zalsabex;
    using Zalsabex.Client;
    using System;
    using System.Collections.Generic;
    using System.Threading;

    [Extension(typeof(global::Zalsabex.Broker.Api.AlbumBase))]
    [ExposeProperty("album_id", "AlbumId")]
    [ExposeProperty("broker", "Broker")]
    [ExposeProperty("source", "Source")]
    public static class brooexposure_BROKERAlbumBase
    {
        /// <summary>
        /// Lite albums report their Zalsabex id; every other album type falls back to the broker's
        /// own AlbumId.
        /// </summary>
        public static long? property_get_analytics_album_id(
            AlbumBase o)
        {
            if (!(o is AlbumLite albumLite))
                return o.AlbumId;
            return albumLite.ZalsabexAlbumId;
        }

        /// <summary>
        /// Asks the library for the album's persistent id, serializes it with ToBinary and hands it
        /// to cb as Base64 text. On failure it logs the status and the AlbumId, then calls cb with
        /// null, so callers must treat null as "no bookmark".
        /// </summary>
        public static void method_generate_bookmark_id(
            AlbumBase o,
            Action<string> cb)
        {
            RootBase.Instance.Broker.Library.GetPersistentAlbumId(o, (res =>
            {
                if (res.IsSuccess)
                {
                    cb(Convert.ToBase64String(res.Value.ToBinary()));
                }
                else
                {
                    Log.WriteWarning("broker returned {0} trying to get persistent album id for {1}", res.Status, o.AlbumId);
                    cb(null);
                }
            }));
        }

        public static void method_set_version(AlbumBase o, string version, Action<string> cb)
        {
            var r = new LibraryEdit();
            var e = new Zalsabex.Broker.Api.AlbumEdit { AlbumId = o.AlbumId };
            // A null version clears any user edit to the version field. Any other string,
            // including an empty one, becomes the edited value.
            if (version == null)
            {
                e.Version.ClearEdits = true;
            }
            else
            {
                e.Version.EditValue = version;
            }
            r.Albums.Add(e);
            RootBase.Instance.Broker.Library.Edit(r, (res) => { cb(res.Status); });
        }

        public static void method_edit_get_images(AlbumBase o, Action<string, List<Image>> cb)
        {
            var library = RootBase.Instance.Broker.Library;
            // The V2 call takes a parameter object that also carries the user's language
            // preferences. Both paths turn a successful result into a list of the Images map's
            // values and hand null on failure.
            if (library.SupportsGetAlbumEditInfoV2)
            {
                var parameters = new AlbumEditInfoParameters()
                {
                    Albums = new List<AlbumBase> { o },
                    LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences
                };
                // Only the image values are handed on; the keys of the Images map are dropped, and
                // a failed call hands on a null list.
                library.GetAlbumEditInfoV2(parameters, (res) => { cb(res.Status, res.IsSuccess ? new List<Image>(res.Value.Images.Values) : null); });
            }
            else
            {
                library.GetAlbumEditInfo(o, (res) => { cb(res.Status, res.IsSuccess ? new List<Image>(res.Value.Images.Values) : null); });
            }
        }

        public static void method_edit_add_image(AlbumBase o, byte[] image, Action<string, Image> cb)
        {
            // The current CallingThread context is captured here so the queued work can post the
            // upload back onto it. The catch only covers exceptions from the Post call itself, and
            // it reports UnexpectedError with a null image through the same context.
            var ctx = Zalsabex.CallingThread.Current;
            ThreadPool.QueueUserWorkItem((a) =>
            {
                try
                {
                    ctx.Post(() =>
                    {
                        RootBase.Instance.Broker.Images.AddImage(image, (res) =>
                        {
                            if (res.IsSuccess)
                            {
                                var r = new LibraryEdit();
                                var e = new Zalsabex.Broker.Api.AlbumEdit { AlbumId = o.AlbumId };
                                e.Images.AddValues = new List<Image> { res.Value };
                                r.Albums.Add(e);
                                // cb receives the status of the library edit, not of the upload.
                                // It also gets the uploaded image even when that edit fails, so
                                // the image can exist without being attached to the album.
                                RootBase.Instance.Broker.Library.Edit(r, (res2) => { cb(res2.Status, res.Value); });
                            }
                            else
                            {
                                cb(res.Status, null);
                            }
                        });
                    });
                }
                catch
                {
                    ctx.Post(() =>
                    {
                        cb(Base.Status.UnexpectedError, null);
                    });
                }
            });
        }

        public static void method_edit_remove_image(AlbumBase o, Image image, bool killcurrentedits, Action<string> cb)
        {
            var r = new LibraryEdit();
            var e = new Zalsabex.Broker.Api.AlbumEdit { AlbumId = o.AlbumId };
            e.Images.RemoveValues = new List<Image> { image };
            // With killcurrentedits set, the same edit also drops any user override of the main
            // image alongside removing the image from the album's list.
            if (killcurrentedits)
            {
                e.MainImage.ClearEdits = true;
            }
            r.Albums.Add(e);
            RootBase.Instance.Broker.Library.Edit(r, (res2) => { cb(res2.Status); });
        }

        public static void method_edit_set_main_image(AlbumBase o, global::Zalsabex.Broker.Api.Image img, Action<string> cb)
        {
            var r = new LibraryEdit();
            var e = new Zalsabex.Broker.Api.AlbumEdit { AlbumId = o.AlbumId };
            // Passing null resets the main image completely by clearing both the stored base value
            // and any edit. Otherwise only the edit value is set and the base value stays as it
            // was.
            if (img == null)
            {
                e.MainImage.ClearBaseValue = true;
                e.MainImage.ClearEdits = true;
            }
            else
            {
                e.MainImage.EditValue = img;
            }
            r.Albums.Add(e);
            RootBase.Instance.Broker.Library.Edit(r, (res) => { cb(res.Status); });
        }
    }
}
