/*
 * Extends the broker's AlbumBase with callback-style operations: turning an album into a Base64
 * bookmark string, reading its images, and editing its version and images. Each edit builds a
 * LibraryEdit holding one AlbumEdit keyed by the album's id and passes it to the broker library's
 * Edit, then reports the result's Status string through the callback. All results arrive
 * asynchronously, and no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using Base;

namespace Eldelin.Client.Models
{
    [Zendazo.Extension(typeof(AlbumBase))]
    [Zendazo.ExposeProperty("album_id", "AlbumId")]
    [Zendazo.ExposeProperty("broker", "Broker")]
    [Zendazo.ExposeProperty("source", "Source")]
    public static class brooexposure_BROKERAlbumBase
    {
        public static void method_generate_bookmark_id(AlbumBase o, Action<string> cb)
        {
            // Asks the library for a persistent id. On success its binary form is Base64-encoded
            // so it can travel as a plain string. On failure a warning is logged and the callback
            // receives null, so callers must handle a null id.
            RootBase.Instance.Broker.Library.GetPersistentAlbumId(o, new ResultCallback<PersistentAlbumId>
            (
                res =>
                {
                    if (res.IsSuccess)
                    {
                        cb(Convert.ToBase64String(res.Value.ToBinary()));
                    }
                    else
                    {
                        Log.WriteWarning("broker returned {0} trying to get persistent album id for {1}", res.Status, o.AlbumId.ToString());
                        cb(null);
                    }
                }
            ));

        }

        public static void method_set_version(AlbumBase o, string version, Action<string> cb)
        {
            var e = new LibraryEdit();
            var ae = new AlbumEdit() { AlbumId = o.AlbumId };
            // A null version sets ClearEdits, which drops the user's version edit, rather than
            // storing null as a value.
            if (version == null)
            {
                ae.Version.ClearEdits = true;
            }
            else
            {
                ae.Version.EditValue = version;
            }
            e.Albums.Add(ae);
            RootBase.Instance.Broker.Library.Edit(e, new ResultCallback
            (
                res => cb(res.Status)
            ));
        }

        public static void method_edit_get_images(AlbumBase o, Action<string, List<Image>> cb)
        {
            var library = RootBase.Instance.Broker.Library;
            // Newer libraries get the V2 request, which also carries the current language
            // preferences; older ones take the album alone. Both branches copy Images.Values into
            // a fresh list.
            if (library.SupportsGetAlbumEditInfoV2)
            {
                var aeip = new AlbumEditInfoParameters()
                {
                    Albums = new List<AlbumBase> { o },
                    LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences,
                };
                // A failed call in either branch hands on a null list.
                library.GetAlbumEditInfoV2(aeip, new ResultCallback<AlbumEditInfo>
                (
                    res => cb(res.Status, res.IsSuccess ? new List<Image>(res.Value.Images.Values) : null)
                ));
            }
            else
            {
                library.GetAlbumEditInfo(o, new ResultCallback<AlbumEditInfo>
                (
                    res => cb(res.Status, res.IsSuccess ? new List<Image>(res.Value.Images.Values) : null)
                ));
            }
        }

        public static void method_edit_add_image(AlbumBase o, byte[] image, Action<string, Image> cb)
        {
            // The caller's thread is captured before queuing, so the broker calls and every
            // callback run back on it and not on the pool thread.
            var thread = CallingThread.Current;
            System.Threading.ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    thread.Post(new Action(() =>
                    {
                        // Two steps run in order: the bytes are first uploaded as an Image, and
                        // only after a successful upload is that image added to the album's image
                        // list.
                        RootBase.Instance.Broker.Images.AddImage(image, new ResultCallback<Image>
                        (
                            res =>
                            {
                                if (res.IsSuccess)
                                {
                                    var e = new LibraryEdit();
                                    var ae = new AlbumEdit() { AlbumId = o.AlbumId };
                                    ae.Images.AddValues = new List<Image>() { res.Value };
                                    e.Albums.Add(ae);
                                    // The callback gets the edit's status together with the
                                    // uploaded image, so a failed edit still hands back an image
                                    // that was uploaded but may not be attached.
                                    RootBase.Instance.Broker.Library.Edit(e, new ResultCallback
                                    (
                                        res2 => cb(res2.Status, res.Value)
                                    ));
                                }
                                else
                                {
                                    cb(res.Status, null);
                                }
                            }
                        ));
                    }));
                }
                catch
                {
                    // If the outer Post throws, an UnexpectedError status with a null image is
                    // posted instead.
                    thread.Post(new Action(() => cb(Status.UnexpectedError, null)));
                }
            });
        }

        public static void method_edit_remove_image(AlbumBase o, Image image, bool killcurrentedits, Action<string> cb)
        {
            var e = new LibraryEdit();
            var ae = new AlbumEdit() { AlbumId = o.AlbumId };
            ae.Images.RemoveValues = new List<Image>() { image };
            // With killcurrentedits set, the same request also clears any main-image edits, so the
            // removal and the main-image reset travel together.
            if (killcurrentedits)
            {
                ae.MainImage.ClearEdits = true;
            }
            e.Albums.Add(ae);
            RootBase.Instance.Broker.Library.Edit(e, new ResultCallback
            (
                res2 => cb(res2.Status)
            ));
        }

        public static void method_edit_set_main_image(AlbumBase o, Image img, Action<string> cb)
        {
            var e = new LibraryEdit();
            var ae = new AlbumEdit() { AlbumId = o.AlbumId};
            // A null image clears both the base value and the edits of the main image; otherwise
            // the image becomes the edited value and the base value stays.
            if (img == null)
            {
                ae.MainImage.ClearBaseValue = true;
                ae.MainImage.ClearEdits = true;
            }
            else
            {
                ae.MainImage.EditValue = img;
            }
            e.Albums.Add(ae);
            RootBase.Instance.Broker.Library.Edit(e, new ResultCallback
            (
                res => cb(res.Status)
            ));
        }
    }
}
