/*
 * Gathers small service methods on the client root. They send batched tag edits one request at a
 * time, restore focus models from bookmark maps by their type string, and run broker lookups that
 * reduce each result to a status string plus a value or null. They also round-trip arrays and maps
 * through JSON, reach the clipboard and machine id, and do image work on the thread pool that
 * reports back on the calling thread. Most asynchronous methods answer only through a callback. In
 * the image methods, a one-shot timer and the real result both run on the captured calling
 * context, and a shared flag lets only the first of them reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Meltelio;

using Zendazo.Runtime;
using QuameRio;

using BrooApi = Zalsabex.Broker.Api;

namespace Eldelin.Client {
    public abstract partial class RootBase {
        /// <summary>
        /// Every tag in a_ gets all of objects added as genres, then every tag in r_ gets them
        /// removed. Requests go strictly one after another: each EditTag completion starts the
        /// next, and the results are ignored. The caller gets no completion signal, so the method
        /// returns as soon as the first request is issued. With two add tags and one remove tag, it
        /// makes three calls in the order add, add, remove.
        /// </summary>
        public void method_save_tags_to_genres(IList<BrooApi.TagLite> a_, IList<BrooApi.TagLite> r_, IList<BrooApi.GenreLite> objects)
        {
            var a = a_.ToQueue();
            var r = r_.ToQueue();

            // Both delegates are declared as null first so each lambda body can refer to its own
            // variable and call itself again from the completion callback.
            Action nextr = null;
            Action nexta = null;

            nextr = delegate {
                if(r.Count == 0) return;

                Instance.Broker.Library.EditTag(r.Dequeue(), new BrooApi.EditTagParameters() {
                    EditExplicitTag = new BrooApi.EditExplicitTagParameters() {
                        RemoveGenres = objects
                    }
                }, (r_) => nextr());
            };

            nexta = delegate {
                // Removals begin only after the add queue is drained, so an add and a remove on
                // the same tag can never be in flight together.
                if(a.Count == 0) {
                    nextr();
                    return;
                }

                Instance.Broker.Library.EditTag(a.Dequeue(), new BrooApi.EditTagParameters() {
                    EditExplicitTag = new BrooApi.EditExplicitTagParameters() {
                        AddGenres = objects
                    }
                }, (r_) => nexta());
            };

            nexta();
        }

        /// <summary>
        /// Same sequential add-then-remove chain as the genre version, but the whole objects list
        /// is sent as AddPlaylists or RemovePlaylists for each tag.
        /// </summary>
        public void method_save_tags_to_playlists(IList<BrooApi.TagLite> a_, IList<BrooApi.TagLite> r_, IList<BrooApi.Playlist> objects)
        {
            var a = a_.ToQueue();
            var r = r_.ToQueue();

            Action nextr = null;
            Action nexta = null;

            nextr = delegate {
                if(r.Count == 0) return;

                Instance.Broker.Library.EditTag(r.Dequeue(), new BrooApi.EditTagParameters() {
                    EditExplicitTag = new BrooApi.EditExplicitTagParameters() {
                        RemovePlaylists = objects
                    }
                }, (r_) => nextr());
            };

            nexta = delegate {
                if(a.Count == 0) {
                    nextr();
                    return;
                }

                Instance.Broker.Library.EditTag(a.Dequeue(), new BrooApi.EditTagParameters() {
                    EditExplicitTag = new BrooApi.EditExplicitTagParameters() {
                        AddPlaylists = objects
                    }
                }, (r_) => nexta());
            };

            nexta();
        }

        /// <summary>
        /// Same chain again, this time attaching or detaching the objects as child tags of each tag
        /// in a_ and r_.
        /// </summary>
        public void method_save_tags_to_tags(IList<BrooApi.TagLite> a_, IList<BrooApi.TagLite> r_, IList<BrooApi.TagBase> objects)
        {
            var a = a_.ToQueue();
            var r = r_.ToQueue();

            Action nextr = null;
            Action nexta = null;

            nextr = delegate {
                if(r.Count == 0) return;

                Instance.Broker.Library.EditTag(r.Dequeue(), new BrooApi.EditTagParameters() {
                    EditExplicitTag = new BrooApi.EditExplicitTagParameters() {
                        RemoveTags = objects
                    }
                }, (r_) => nextr());
            };

            nexta = delegate {
                if(a.Count == 0) {
                    nextr();
                    return;
                }

                Instance.Broker.Library.EditTag(a.Dequeue(), new BrooApi.EditTagParameters() {
                    EditExplicitTag = new BrooApi.EditExplicitTagParameters() {
                        AddTags = objects
                    }
                }, (r_) => nexta());
            };

            nexta();
        }

        /// <summary>
        /// Picks the focus model from the bookmark's "type" string and lets that model rebuild
        /// itself, passing its result straight to cb. An unknown type gives cb(null). Any exception
        /// thrown while reading the type or starting the restore is logged and also ends in
        /// cb(null), so the caller always hears back on these paths.
        /// </summary>
        public void method_new_focus_from_bookmark(ZendazoMap bookmarkdata, Action<object> cb) {
            try {
                var type = bookmarkdata[Value.Make("type")].GetString();
                if(type == "work") {
                    Models.WorkFocus.restore_from_bookmark(
                        bookmarkdata,
                        m => cb(m));
                } else if(type == "performer") {
                    Models.PerformerFocus.restore_from_bookmark(
                        bookmarkdata,
                        m => cb(m));
               } else if(type == "track") {
                    Models.TrackFocus.restore_from_bookmark(
                        bookmarkdata,
                        m => cb(m));
                } else if(type == "album") {
                    Models.AlbumFocus.restore_from_bookmark(
                        bookmarkdata,
                        m => cb(m));
                } else if(type == "history") {
                    Models.HistoryFocus.restore_from_bookmark(
                        bookmarkdata,
                        m => cb(m));
                } else if(type == "genre") {
                    Models.GenreFocus.restore_from_bookmark(
                        bookmarkdata,
                        m => cb(m));
                } else if(type == "channel") {
                    Models.ChannelFocus.restore_from_bookmark(
                        bookmarkdata,
                        m => cb(m));
                } else if(type == "tag") {
                    Models.TagFocus.restore_from_bookmark(
                        bookmarkdata,
                        m => cb(m));
                } else if(type == "tagitem") {
                    Models.TagItemFocus.restore_from_bookmark(
                        bookmarkdata,
                        m => cb(m));
                } else if(type == "playlistitem") {
                    Models.PlaylistItemFocus.restore_from_bookmark(
                        bookmarkdata,
                        m => cb(m));
                } else if(type == "folderitem") {
                    Models.FolderItemFocus.restore_from_bookmark(
                        bookmarkdata,
                        m => cb(m));
                } else {
                    cb(null);
                }
            } catch(Exception e) {
                Base.Log.WriteError("failed to load focus bookmark", e.ToString());
                cb(null);
            }
        }

        /// <summary>
        /// Tag bookmark ids are parsed as a Sooid and looked up under the current profile. On
        /// failure the broker status is passed on with a null tag. A parse exception thrown before
        /// the request is sent is reported as UnexpectedError.
        /// </summary>
        public void method_get_tag_by_bookmark_id(string id, Action<string, BrooApi.Tag> cb) {
            try {
                Broker.Library.GetTag(Instance.Broker.Accounts.Account.GetCurrentProfile(), Sooid.Parse(id), (res) => {
                    if(res.IsSuccess)
                        cb(res.Status, res.Value);
                    else
                        cb(res.Status, null);
                });
            } catch {
                cb(Base.Status.UnexpectedError, null);
            }
        }

        /// <summary>
        /// Unlike the tag lookup, performer bookmark ids are Base64 text holding the binary
        /// persistent id. Bad Base64 makes Convert.FromBase64String throw, which is reported as
        /// UnexpectedError with a null performer.
        /// </summary>
        public void method_get_performer_by_bookmark_id(string id, Action<string, BrooApi.PerformerLite> cb) {
            try {
                Broker.Library.GetPerformerLite(BrooApi.PersistentPerformerId.FromBinary(Convert.FromBase64String(id)), (res) => {
                    if(res.IsSuccess)
                        cb(res.Status, res.Value);
                    else
                        cb(res.Status, null);
                });
            } catch {
                cb(Base.Status.UnexpectedError, null);
            }
        }

        /// <summary>
        /// Album bookmark ids use the same Base64 binary persistent-id form as performers, and
        /// follow the same error handling.
        /// </summary>
        public void method_get_album_by_bookmark_id(string id, Action<string, BrooApi.AlbumLite> cb) {
            try {
                Broker.Library.GetAlbumLite(BrooApi.PersistentAlbumId.FromBinary(Convert.FromBase64String(id)), (res) => {
                    if(res.IsSuccess)
                        cb(res.Status, res.Value);
                    else
                        cb(res.Status, null);
                });
            } catch {
                cb(Base.Status.UnexpectedError, null);
            }
        }

        /// <summary>
        /// Work bookmark ids use the same Base64 binary persistent-id form, and follow the same
        /// error handling.
        /// </summary>
        public void method_get_work_by_bookmark_id(string id, Action<string, BrooApi.Work> cb) {
            try {
                Broker.Library.GetWork(BrooApi.PersistentWorkId.FromBinary(Convert.FromBase64String(id)), (res) => {
                    if(res.IsSuccess)
                        cb(res.Status, res.Value);
                    else
                        cb(res.Status, null);
                });
            } catch {
                cb(Base.Status.UnexpectedError, null);
            }
        }

        /// <summary>
        /// Batch lookup by numeric id. The callback gets the broker status with either the whole
        /// list or null; nothing is filtered here. There is no try block, so exceptions thrown
        /// synchronously reach the caller.
        /// </summary>
        public void method_get_performers(IList<long> ids, Action<string, IList<BrooApi.PerformerLite>> cb) {
            Broker.Library.GetPerformerLites(ids, (res) => {
                if(res.IsSuccess)
                    cb(res.Status, res.Value);
                else
                    cb(res.Status, null);
            });
        }

        public void method_get_performer(long id, Action<string, BrooApi.PerformerLite> cb) {
            Broker.Library.GetPerformerLite(id, (res) => {
                if(res.IsSuccess)
                    cb(res.Status, res.Value);
                else
                    cb(res.Status, null);
            });
        }

        public void method_get_albums(IList<long> ids, Action<string, IList<BrooApi.AlbumLite>> cb) {
            Broker.Library.GetAlbumLites(ids, (res) => {
                if(res.IsSuccess)
                    cb(res.Status, res.Value);
                else
                    cb(res.Status, null);
            });
        }

        public void method_get_album(long id, Action<string, BrooApi.AlbumLite> cb) {
            Broker.Library.GetAlbumLite(id, (res) => {
                if(res.IsSuccess)
                    cb(res.Status, res.Value);
                else
                    cb(res.Status, null);
            });
        }

        /// <summary>
        /// Reports only whether the full album can be fetched, as the status text. A null album
        /// short-circuits to "NotFound" without a broker call.
        /// </summary>
        public void method_check_album_loadable(BrooApi.AlbumBase album, Action<string> cb) {
            if(album == null) {
                cb("NotFound");
                return;
            }

            Broker.Library.GetAlbum(album, (res) => {
                cb(res.Status.ToString());
            });
        }

        /// <summary>
        /// Same check for performers: a null performer yields "NotFound" immediately, otherwise the
        /// status text of a full fetch.
        /// </summary>
        public void method_check_performer_loadable(BrooApi.PerformerBase performer, Action<string> cb) {
            if(performer == null) {
                cb("NotFound");
                return;
            }

            Broker.Library.GetPerformer(performer, (res) => {
                cb(res.Status.ToString());
            });
        }

        public void method_get_track(long id, Action<string, BrooApi.TrackLite> cb) {
            Broker.Library.GetTrackLite(id, (res) => {
                if(res.IsSuccess)
                    cb(res.Status, res.Value);
                else
                    cb(res.Status, null);
            });
        }

        public void method_get_work(long id, Action<string, BrooApi.Work> cb) {
            Broker.Library.GetWork(id, (res) => {
                if(res.IsSuccess)
                    cb(res.Status, res.Value);
                else
                    cb(res.Status, null);
            });
        }

        /// <summary>
        /// Wraps a bare id in a link object bound to the current Broker, so it can be passed
        /// wherever a playlist reference is expected.
        /// </summary>
        public BrooApi.PlaylistBase method_make_playlistbase(Sooid id) {
            return new BrooApi.PlaylistLink(Broker, id);
        }

        public BrooApi.MixBase method_make_mixbase(Sooid id) {
            return new BrooApi.MixLink(Broker, id);
        }

        public BrooApi.TagBase method_make_tagbase(Sooid id) {
            return new BrooApi.TagLink(Broker, id);
        }

        public void method_get_playlist(BrooApi.PlaylistBase pl, Action<string, BrooApi.Playlist> cb) {
            Broker.Library.Playlists.GetPlaylist(pl, (res) => {
                if(res.IsSuccess)
                    cb(res.Status, res.Value);
                else
                    cb(res.Status, null);
            });
        }

        public string method_serialize_guid(Guid s) {
            return s.ToString();
        }

        public string method_serialize_sooid(Sooid s) {
            return s.ToString();
        }

        /// <summary>
        /// A string that is not a valid Sooid is echoed to the console and the exception is
        /// rethrown, so callers still see the failure.
        /// </summary>
        public Sooid method_deserialize_sooid(string s) {
            try {
                return new Sooid(s);
            } catch {
                Console.WriteLine("deserializing <<<{0}>>>", s);
                throw;
            }
        }

        /// <summary>
        /// Each call returns a fresh random GUID string, so two bookmarks never share an id from
        /// here.
        /// </summary>
        public string method_get_bookmark_id() {
            return Guid.NewGuid().ToString();
        }

        public string constmethod_serialize_array(BrooList s) {
            return BrooJSON.Convert(s).ToOneLine();
        }

        /// <summary>
        /// Null or empty input yields null. If the JSON does not decode or its top level is not a
        /// list, the cast throws, the error is logged with the raw text, and null is returned.
        /// </summary>
        public BrooList constmethod_deserialize_array(string s) {
            try {
                if(string.IsNullOrEmpty(s)) return null;

                return BrooJSON.Convert((Base.JList)Base.JSON.JsonDecode(s));
            } catch(Exception e) {
                Base.Log.WriteError("failed to load array '{0}': {1}", s, e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Null maps pass through as null instead of being serialized.
        /// </summary>
        public string constmethod_serialize_map(ZendazoMap s) {
            if(s == null) return null;

            return BrooJSON.Convert(s).ToOneLine();
        }

        /// <summary>
        /// Mirrors the array reader: empty input gives null, and text whose top level is not a JSON
        /// object fails the cast and is logged, then null is returned.
        /// </summary>
        public ZendazoMap constmethod_deserialize_map(string s) {
            try {
                if(string.IsNullOrEmpty(s)) return null;

                return BrooJSON.Convert((Base.JDictionary)Base.JSON.JsonDecode(s));
            } catch(Exception e) {
                Base.Log.WriteError("failed to load map '{0}': {1}", s, e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Without a broker or a profile the callback gets "NotConnected" and no request is made.
        /// Otherwise the value is passed on only when the result succeeded.
        /// </summary>
        public void method_get_discover_data(BrooApi.Profile profile, int birthyear, int maxretcount, Action<string, BrooApi.DiscoverResult> cb) {
            if(Broker == null || profile == null) {
                cb("NotConnected", null);
                return;
            }

            Broker.Library.GetDiscoverData(
                new BrooApi.GetDiscoverDataParameters() {
                    ProfileId = profile.ProfileId,
                    BirthYear = birthyear,
                    MaxCount = maxretcount
                }, res => cb(res.Status, res.IsSuccess ? res.Value : null));
        }

        /// <summary>
        /// Any failure while writing the clipboard is logged and reported as false rather than
        /// thrown. For example, SetText rejects a null or empty string.
        /// </summary>
        public bool method_set_os_clipboard(string s) {
            try {
                System.Windows.Forms.Clipboard.SetText(s);
                return true;
            } catch(Exception e) {
                Debug.WriteError("Setting clipboard failed: {0}", e);
                return false;
            }
        }

        public string method_get_os_clipboard() {
            return System.Windows.Forms.Clipboard.GetText();
        }

        public void Post(Action p) {
            _cx.Post(p);
        }

        public void Send(Action p) {
            _cx.Send(p);
        }

        /// <summary>
        /// The getters are private, so outside code can assign these handlers but only this class
        /// can read and invoke them.
        /// </summary>
        public Action property_wake_handler { private get; set; }
        public Action property_app_init_callback { private get; set; }
        public Action property_app_preinit_callback { private get; set; }

        /// <summary>
        /// The id is fetched and formatted again on every read; it is not cached here.
        /// </summary>
        public string property_machine_id {
            get {
                return MachineId.GetMachineId().ToString();
            }
        }

        public static RootBase Instance {
            get {
                return __instance;
            }
        }

        /// <summary>
        /// Only the exact lowercase ".xml" becomes ".xls"; the comparison is case-sensitive, and
        /// every other extension is returned as given.
        /// </summary>
        public string fix_excel_extension(string e) {
            if(e == ".xml") return ".xls";
            else return e;
        }

        /// <summary>
        /// Answers at most once. The answer is either the loaded image or null when the timeout
        /// wins, and a null image spec is answered at once. A timeout of zero or less means no
        /// timer, so the caller waits for the loader.
        /// </summary>
        public void method_image_check(ImageSpec image, long timeout_ms, Action<ImageSpec, DynamicImage> cb) {
            if(image == null) {
                cb(image, null);
                return;
            }

            // Captured here so that the timer and the loader's completion both run their checks on
            // this context, which keeps the caller_notified test-and-set from racing.
            var cx = CallingThread.Current;
            var caller_notified = false;

            if (timeout_ms > 0) {
                cx.AddOneShotTimer(timeout_ms, () => {
                    if (!caller_notified) {
                        caller_notified = true;
                        cb(image, null);
                    }
                });
            }

            _engine.DynamicImageLoader.LoadImmediate(image, (loadResult) => {
                cx.Post(() => {
                    try {
                        if (!caller_notified) {
                            caller_notified = true;
                            cb(image, loadResult?.Image);
                        }
                    } finally { 
                        if(loadResult?.Image != null) {
                            _engine.DynamicImageLoader.ReleaseImmediate(loadResult?.Image); 
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Decodes, downsizes and blurs on a pool thread, then posts the result back to the calling
        /// context. For example, the action "boxblur:3x2" runs BoxBlur(3) twice, while "boxblur:3"
        /// runs it once.
        /// </summary>
        public void method_image_process(ImageSpec input, string action, Action<ImageSpec> cb) {
            if(input == null) {
                cb(null);
                return;
            }

            var cx = CallingThread.Current;

            ThreadPool.QueueUserWorkItem(a => {
                Bitmap bmp = null;

                try {
                    input.GetImageData((dataPtr, dataLength) => {
                        unsafe {
                            bmp = Bitmap.__FromData((byte*)dataPtr.ToPointer(), dataLength, 512, 512);
                        }
                    });

                    // Only images over 768 on either side are scaled. Smaller ones keep the size
                    // they were decoded at.
                    if (bmp.Width > 768 || bmp.Height > 768)
                        bmp.Scale(512, 512);

                    // A four-channel bitmap is flattened to three channels before blurring.
                    if (bmp.Channels == 4)
                        bmp.ConvertRGBAToRGB();

                    // The prefix "boxblur:" is eight characters long, hence the slice from index
                    // 8. An unknown action is logged but the bitmap is still returned, unblurred.
                    if (action.StartsWith("boxblur:", StringComparison.Ordinal)) {
                        action = action[8..];
                        var bits = action.Split('x');
                        var times = Convert.ToInt32(bits[0]);
                        var n = 1;
                        if(bits.Length > 1) n = Convert.ToInt32(bits[1]);

                        for (; n-- > 0; )
                            bmp.BoxBlur(times);                          
                    } else 
                        Base.Log.WriteCritical("method_image_process called with invalid action: " + action);
                } catch(Exception e) {
                    Base.Log.WriteWarning("image_process({0}, {1}) resulted in {2}",
                                          input, action, e.ToString());
                }

                if(bmp == null) {
                    cx.Post(() => cb(null));
                    return;
                }

                cx.Post(() => {
                    try {
                        cb(new BitmapImageSpec(bmp) {
                            OriginalWidth = input.OriginalWidth,
                            OriginalHeight = input.OriginalHeight,
                            OriginalFeatures = input.OriginalFeatures,
                        });
                    } finally {
                        // The bitmap is disposed as soon as the callback returns, so the callback
                        // has to finish with the result spec during the call.
                        bmp.Dispose();
                    }
                });
            });
        }

        /// <summary>
        /// Scores how light the image's left edge is, from 0 to 100, or -1 on failure, timeout or
        /// null input. It uses the same once-only timer race as method_image_check.
        /// </summary>
        public void method_get_image_left_edge_lightness(ImageSpec input, long timeout_ms, Action<ImageSpec, int> cb) {
            if(input == null) {
                cb(input, -1);
                return;
            }

            var cx = CallingThread.Current;
            var caller_notified = false;

            if (timeout_ms > 0) {
                cx.AddOneShotTimer(timeout_ms, () => {
                    if (!caller_notified) {
                        caller_notified = true;
                        cb(input, -1);
                    }
                });
            }

            ThreadPool.QueueUserWorkItem(a => {
                Bitmap bmp = null;
                int score = -1;

                try {
                    input.GetImageData((dataPtr, dataLength) => {
                        unsafe {
                            bmp = Bitmap.__FromData((byte*)dataPtr.ToPointer(), dataLength, 128, 128);
                        }
                    });

                    // The first pixel of every skip-th row is sampled, up to 50 rows, then the
                    // last row is added. At height 128, skip is 2 rows, so rows 0, 2, …, 98 are
                    // sampled plus row 127, giving 51 points. At height 40 the step is 1, the loop
                    // stops at row 39, and that row is added a second time.
                    var samples = 50;
                    var skip = Math.Max(1, bmp.Height / samples) * bmp.Stride;

                    var points = new List<double[]>();

                    unsafe {
                        byte* start = bmp.Buffer.Data;
                        byte* stop = bmp.Buffer.Data + (bmp.Height * bmp.Stride);

                        var i = 0;

                        for (; i < samples && start < stop; i++) {
                            // Weighted sum of the first three bytes of the pixel, shifted right by
                            // 8. The weights add up to 255, so the result stays between 0 and 254:
                            // all bytes at 255 gives 65025 >> 8 = 254.
                            var Y = (((54 * *start) + (182 * start[1]) + (19 * start[2])) >> 8);
                            points.Add(new double[]{ Y });

                            start += skip;
                        }

                        start = bmp.Buffer.Data + ((bmp.Height - 1) * bmp.Stride);
                        var YY = (((54 * *start) + (182 * start[1]) + (19 * start[2])) >> 8);
                        points.Add(new double[]{ YY });
                    }

                    DBSCAN radar = new DBSCAN(points, 7, 2);
                    var clusters = radar.run();

                    Base.Log.WriteDebug("[broo/lightness] -----------------------------------");
                    Base.Log.WriteDebug("[broo/lightness] found {0} clusters", clusters.Count);

                    Base.Log.WriteDebug(String.Join("\n", clusters.Select((y) => "CLUSTER(" + y.id.ToString() + "): " + String.Join(" ", y.Points.Select(x => string.Join(",", x))))));

                    // The largest cluster by point count is taken as the edge colour, so a few
                    // outlier rows cannot pull the average. If DBSCAN finds no clusters, First
                    // throws and the score stays -1.
                    var first_cluster = clusters.OrderByDescending(x => x.Points.Count).First();

                    score = (int)first_cluster.Points.Select(x => x[0]).Average();
                    // x[0] is always in the range [0, 255], so scale it into
                    // the range [0 <-> 100]
                    //
                    score = score * 100 >> 8;

                    Base.Log.WriteDebug("[broo/lightness] -----------------------------------");

                    Base.Log.WriteDebug("[broo/lightness] dim is {0}x{1}", bmp.Width, bmp.Height);
                    Base.Log.WriteDebug("[broo/lightness] stride is {0} bytes", bmp.Stride);

                    Base.Log.WriteDebug("[broo/lightness] skip is {0} lines", skip / bmp.Stride);
                    Base.Log.WriteDebug("[broo/lightness] sampling {0} points", samples + 1);
                    Base.Log.WriteDebug("[broo/lightness] top cluster: {0} {1}", first_cluster, String.Join(" ", first_cluster.Points.Select(x => string.Join(",", x))));
                    Base.Log.WriteDebug("[broo/lightness] lightness is {0}%", score);
                    Base.Log.WriteDebug("[broo/lightness] -----------------------------------");
                } catch (Exception exc) {
                    Debug.WriteWarning(exc.ToString());
                } finally {
                    bmp?.Dispose();

                    cx.Post(() => {
                        if (!caller_notified) {
                            caller_notified = true;
                            cb(input, score);
                        }
                    });
                }
            });
        }
    }
}
