/*
 * Serves the file-browser API over three drive lists (attached, dropbox, shares) and a small HTTP
 * file API under "/remotefs/". API calls are posted to the module's thread with Post, and results
 * go back to the caller through clientcx.Post. GetDrives subscribes one Drives object to each
 * requested list. The EntryFrom methods choose a list by the "type" string in the JSON's "drive"
 * object. HandleWebRequest looks up a volume by drive id across the three lists, gets a filesystem
 * provider and root directory from its drive, runs one filesystem operation and maps the result to
 * an HTTP status.
 */
using System;
using System.IO;
using Zalsabex.JSONExtensions;
using Eldelin.Concurrency;
using Zalsabex.Http;
using Base;
using Zalsabex.FileSystem;
using System.Threading;
using System.Collections.Concurrent;
namespace Eldelin.Broker.FileBrowser
{
    /// <summary>
    /// The module's state is reached through Post and Read on its own thread; Copy is a shallow
    /// MemberwiseClone, so copies share the same State and drive-list objects.
    /// </summary>
    public class Module : SharedRequestProcessor<Module, MiscThread>, Api.FileBrowser
    {
        internal readonly State                 _state;

        /// <summary>
        /// Set once in the constructor; it serves GetDrives and entry parsing, and it is searched
        /// first when a web request looks up a volume.
        /// </summary>
        private DriveListAttached _dl_attached;
        public DriveListAttached AttachedDrives
        {
            get { return _dl_attached; }
        }

        /// <summary>
        /// Null unless the enabling bit was true at construction.
        /// </summary>
        private CIFSWatcher _cifs_watcher;

        /// <summary>
        /// Read hands back the field as it is, so callers get null when the watcher was not
        /// created.
        /// </summary>
        Api.CIFSWatcher Api.FileBrowser.CIFSWatcher
        {
            get { return Read((self) => self._cifs_watcher); }
        }


        private DriveListDropbox _dl_dropbox;

        private DriveListShares _dl_shares;

        public Module(State state)
        {
            _state      = state;

            _dl_attached = new DriveListAttached(_state);
            _dl_dropbox  = new DriveListDropbox(_state);
            _dl_shares   = new DriveListShares(_state);

            // The bit is read only here, so changing it later has no effect on an existing module.
            if(Bits.Get("zalsabex.broker.filerbrowser.cifs_watcher_enable").GetBool())
                _cifs_watcher = new CIFSWatcher();
        }

        // FileBrowser

        public void GetDrives(Api.GetDrivesOptions options, ResultCallback<Api.Drives> cb_result)
        {
            // The subscriptions run on the module thread and cb_result is posted only after them,
            // so every requested list is attached to d before the caller sees it; with all three
            // options false, d comes back with nothing subscribed.
            Post(clientcx =>
                     {
                         var d = new Drives();

                         if (options.EnableAttached)
                             _dl_attached.Subscribe(d);

                         if (options.EnableDropbox)
                             _dl_dropbox.Subscribe(d);

                         if (options.EnableShares)
                             _dl_shares.Subscribe(d);

                         clientcx.Post(() => cb_result(d));
                     });
        }

        public void AddShareDrive(Api.CIFSConfig config, ResultCallback<Api.Drive> cb_result)
        {
            // The awaited result from the shares list is passed to cb_result unchanged, success or
            // failure, through the caller's context.
            Post(async (clientcx)=>{
                var res = await _dl_shares.AddShareDrive(config);
                clientcx.Post(()=>cb_result(res));
            });
        }

        public void RemoveShareDrive(Api.Drive drive)
        {
            // No result is reported; the cast requires the module's own Drive type, and another
            // Api.Drive implementation fails inside the posted work rather than in this call.
            Post(()=>_dl_shares.RemoveShareDrive((Drive)drive));
        }

        public Entry EntryFromJSON(JDictionary j)
        {
            var j_drive = j.GetObject("drive").ToJDictionary();

            // The type is matched exactly and case-sensitively: "Share" goes to the shares list,
            // while "share" reaches the default case.
            switch(j_drive.GetString("type"))
            {
            case "Attached":
                return _dl_attached.EntryFromJSON(j);

            case "Dropbox":
                return _dl_dropbox.EntryFromJSON(j);

            case "Share":
                return _dl_shares.EntryFromJSON(j);

            default:
                // The message carries both the type and the whole entry JSON on one line.
                throw new Exception(string.Format("unsupported filesystem entry({0}): {1}", j_drive.GetString("type"), j.ToOneLine()));
            }
        }

        public Entry EntryFromAttachedPath(string path)
        {
            return _dl_attached.EntryFromPath(path);
        }

        public Entry EntryFromCIFS(string path, string username, string password, string workgroup)
        {
            return _dl_shares.EntryFromCIFS(path, username, password, workgroup);
        }

        public Entry EntryFrom13JSON(JDictionary j)
        {
            var j_drive = j.GetObject("drive").ToJDictionary();

            // Only attached drives have their own reader for this format; every other type is
            // parsed as the current format by EntryFromJSON, where unknown types throw.
            return j_drive.GetString("type") == "Attached" ? 
                        _dl_attached.EntryFrom13JSON(j) : 
                        EntryFromJSON(j);
        }

        // End FileBrowser

        protected override Module Copy()
        {
            return (Module)MemberwiseClone();
        }

        /// <summary>
        /// Every case starts its work through do_call and returns at once; the response is written
        /// later from a callback, or directly with 404 when the method name matches no case.
        /// </summary>
        public void HandleWebRequest(HttpTransaction tx)
        {
            // The lookup runs on the module thread and the first list that knows the id wins, in
            // the order attached, dropbox, shares. An unknown id answers 404, and a failed
            // DoFSCall answers 500 with the result text. Otherwise cb gets the provider and root
            // directory; cb is an async lambda taken as an Action, so do_call does not wait for
            // it.
            void do_call(string driveid, Action<Tuple<IFileSystemProvider, IFileSystemDir>> cb)
            {
                Post((clientcx)=>
                     {
                         var v = _dl_attached.VolumeFromId(driveid);
                         if(v == null)
                             v = _dl_dropbox.VolumeFromId(driveid);
                         if(v == null)
                             v = _dl_shares.VolumeFromId(driveid);
                         if(v == null)
                         {
                             tx.Response.Respond(HttpStatusCode.NotFound, "NotFound");
                             return;
                         }

                         v.Drive.DoFSCall(null, res=>
                                                {
                                                    if(res.IsFailure)
                                                    {
                                                        tx.Response.Respond(HttpStatusCode.InternalServerError, res.ToString());
                                                        return;
                                                    }
                                                    cb(res.Value);
                                                });
                     });
            }

            // The prefix is cut off by length only, without checking its text: "/remotefs/mkdir"
            // gives "mkdir".
            var apimethod = tx.Request.Path.Substring("/remotefs/".Length);

            switch (apimethod)
            {
                case "mkdir":
                {
                    var driveid = tx.Request.Data["drive"];
                    var path = tx.Request.Data["path"];

                    do_call(driveid, async (t)=>
                                    {
                                        // The tag names the user of the provider; the using block
                                        // releases it once the operation has finished and the
                                        // response has been written.
                                        using(var fs = t.Item1.Use("broker/filebrowser/webhandler/mkdir"))
                                        {
                                            var res = await fs.MkDir(t.Item2, path, CancellationToken.None);
                                            // Each case maps results the same way: success is 200,
                                            // NotFound is 404 and any other status is 500 with the
                                            // result text as body.
                                            if (res.IsSuccess)
                                                tx.Response.Respond(HttpStatusCode.OK);
                                            else if (res.Status == Status.NotFound)
                                                tx.Response.Respond(HttpStatusCode.NotFound, res.ToString());
                                            else
                                                tx.Response.Respond(HttpStatusCode.InternalServerError, res.ToString());
                                        }
                                    });
                    return;
                }
                case "exists":
                {
                    var driveid = tx.Request.Data["drive"];
                    var path = tx.Request.Data["path"];

                    do_call(driveid,   async (t)=>
                                        {
                                            using(var fs = t.Item1.Use("broker/filebrowser/webhandler/exists"))
                                            {
                                                var res = await fs.Exists(t.Item2, path, CancellationToken.None);
                                                // The body is one-line JSON whose "type" holds the
                                                // lower-cased string form of the result value.
                                                if (res.IsSuccess)
                                                    tx.Response.Respond(HttpStatusCode.OK, new JDictionary { { "type", res.Value.ToString().ToLower() } }.ToOneLine());
                                                else if (res.Status == Status.NotFound)
                                                    tx.Response.Respond(HttpStatusCode.NotFound, res.ToString());
                                                else
                                                    tx.Response.Respond(HttpStatusCode.InternalServerError, res.ToString());
                                            }
                                        });
                    return;
                }
                case "lsdir":
                {
                    var driveid = tx.Request.Data["drive"];
                    var path = tx.Request.Data["path"];

                    do_call(driveid, async (t)=>
                                    {
                                        using(var fs = t.Item1.Use("broker/filebrowser/webhandler/exists"))
                                        {
                                            // The path is first resolved against the drive's root
                                            // directory with GetDir, and the listing result is
                                            // formatted the same way as the exists reply.
                                            var res = await fs.LsDir(fs.GetDir(t.Item2, path), CancellationToken.None);
                                            if (res.IsSuccess)
                                                tx.Response.Respond(HttpStatusCode.OK, new JDictionary { { "type", res.Value.ToString().ToLower() } }.ToOneLine());
                                            else if (res.Status == Status.NotFound)
                                                tx.Response.Respond(HttpStatusCode.NotFound, res.ToString());
                                            else
                                                tx.Response.Respond(HttpStatusCode.InternalServerError, res.ToString());
                                        }
                                    });
                    return;
                }
                case "rmfile":
                {
                    var driveid = tx.Request.Data["drive"];
                    var path = tx.Request.Data["path"];

                    do_call(driveid,   async (t)=>
                                        {
                                            using(var fs = t.Item1.Use("broker/filebrowser/webhandler/rmfile"))
                                            {
                                                var res = await fs.RmFile(t.Item2, path, CancellationToken.None);
                                                if (res.IsSuccess)
                                                    tx.Response.Respond(HttpStatusCode.OK);
                                                else if (res.Status == Status.NotFound)
                                                    tx.Response.Respond(HttpStatusCode.NotFound, res.ToString());
                                                else
                                                    tx.Response.Respond(HttpStatusCode.InternalServerError, res.ToString());
                                            }
                                        });
                    return;
                }
                case "putfile":
                {
                    // Unlike the other cases, the parameters come from the query string because
                    // the request body is streamed as file content; overwrite is true only for the
                    // exact string "1".
                    var driveid   = tx.Request.QueryData["drive"];
                    var path      = tx.Request.QueryData["path"];
                    bool overwrite = tx.Request.QueryData["overwrite"] == "1";

                    using (var stream = new HttpBufferStream())
                    {
                        // Streaming starts before the volume lookup; incoming chunks are pushed
                        // into the stream that PutFile reads from.
                        tx.Request.BeginStreamingRequestBody(stream.Push);

                        do_call(driveid, async (t)=>
                                        {
                                            using(var fs = t.Item1.Use("broker/filebrowser/webhandler/putfile"))
                                            {
                                                var res = await fs.PutFile(stream, t.Item2, path, overwrite, CancellationToken.None);
                                                if (res.IsSuccess)
                                                    tx.Response.Respond(HttpStatusCode.OK);
                                                else if (res.Status == Status.NotFound)
                                                    tx.Response.Respond(HttpStatusCode.NotFound, res.ToString());
                                                else
                                                    tx.Response.Respond(HttpStatusCode.InternalServerError, res.ToString());
                                            }
                                        });
                    }
                    return;
                }
                case "getfile":
                {
                    var driveid = tx.Request.Data["drive"];
                    var path = tx.Request.Data["path"];

                   do_call(driveid, async (t)=>
                                        {
                                            // The whole file is buffered in memory before the
                                            // response is sent.
                                            var data = new MemoryStream();
                                            try
                                            {
                                                using(var fs = t.Item1.Use("broker/filebrowser/webhandler/getfile"))
                                                {
                                                    var res = await fs.GetFile(t.Item2, path, data, CancellationToken.None);
                                                    if (res.IsSuccess)
                                                    {
                                                        // Rewinding is needed because GetFile leaves the
                                                        // position at the end of the written data, and the
                                                        // response reads from the current position.
                                                        data.Position = 0;
                                                        tx.Response.Respond(HttpStatusCode.OK, data);
                                                        // Clearing the reference keeps the finally block
                                                        // from disposing a stream the response now owns; on
                                                        // error statuses or exceptions, finally disposes the
                                                        // buffer.
                                                        data = null;
                                                    }
                                                    else if (res.Status == Status.NotFound)
                                                        tx.Response.Respond(HttpStatusCode.NotFound, res.ToString());
                                                    else
                                                        tx.Response.Respond(HttpStatusCode.InternalServerError, res.ToString());
                                                }
                                            }
                                            finally
                                            {
                                                if (data != null)
                                                    data.Dispose();
                                            }
                                        });
                    return;
                }
                case "getspace":
                {
                    var driveid = tx.Request.Data["drive"];
                    var path = tx.Request.Data["path"];

                    do_call(driveid,   async (t)=>
                                        {
                                            using(var fs = t.Item1.Use("broker/filebrowser/webhandler/getspace"))
                                            {
                                                // The reply gives total_bytes and available_bytes
                                                // for the directory at the path, as one-line JSON.
                                                var res = await fs.GetSpace(fs.GetDir(t.Item2, path), CancellationToken.None);
                                                if (res.IsSuccess)
                                                    tx.Response.Respond(HttpStatusCode.OK, new JDictionary { 
                                                                                            {"total_bytes", res.Value.TotalBytes},
                                                                                            {"available_bytes", res.Value.AvailableBytes}
                                                    }.ToOneLine());
                                                else if (res.Status == Status.NotFound)
                                                    tx.Response.Respond(HttpStatusCode.NotFound, res.ToString());
                                                else
                                                    tx.Response.Respond(HttpStatusCode.InternalServerError, res.ToString());
                                            }
                                        });
                    return;
                }
            }

            // Reached only when no case matched, because every case returns before this line.
            tx.Response.Respond(HttpStatusCode.NotFound, "Unsupported API call: " + apimethod);
        }

        private bool ScanCIFSWatcher()
        {
            _cifs_watcher.Scan();
            return false;
        }
    }
}
