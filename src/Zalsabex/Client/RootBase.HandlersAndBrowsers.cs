/*
 * Gives the client root its shell-side services: it builds a self-contained performance-graph HTML
 * page from the local log files, opens URLs through the operating system shell, and routes SSO
 * URLs through an optional interceptor. It also stores UI callback handlers, reports version and
 * environment values, and hands out browser and focus objects bound to this root. Tag operations
 * forward to the broker library for the current profile and report back through callbacks. The
 * per-item tag queries count how many of the given items carry each tag and mark each one "All" or
 * "Some".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

using Base;
using Zendazo;
using ClosedXML.Excel;
using Zalsabex.BitsManagement;
using Zalsabex.BitsManagement.Contracts;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;
using Zalsabex.Client.Models.FileBrowser;
using Zalsabex.Client;
using Zalsabex.FileSystem;
using FileBrowser = Zalsabex.Client.Models.FileBrowser.FileBrowser;
using PlaylistImprover = Zalsabex.Client.Models.PlaylistImprover;
#pragma warning disable 1574

namespace Zalsabex.Client {
    public abstract partial class RootBase {

        /// <summary>
        /// Does all of its work on a queued work item so the caller returns at once. It zips the
        /// log files in memory, injects them as base64 into a copy of an HTML template, writes that
        /// to a temp file and opens it in the browser. Each early exit only logs a warning, and any
        /// exception is logged rather than thrown.
        /// </summary>
        public void method_open_perf_graphs() {
        ThreadUtil.QueueUserWorkItem((a) => {
            try {
                // A null SourceRoot becomes "", so the template path is then relative and resolved
                // against the current working directory.
                string templatePath = Path.Combine(AppEnvironment.SourceRoot ?? "", "scripts", "zalsabex-stat-graph", "index.html");
                if (!File.Exists(templatePath)) { Log.WriteWarning("[perfgraphs] tool template not found: " + templatePath); return; }
                // The logs folder is a sibling of the local application data directory: its
                // parent, then "VelneNia" plus the app name modifier, then "Logs".
                string logsDir = Path.Combine(Path.Combine(Path.GetDirectoryName(AppEnvironment.GetLocalApplicationDataDirectory()), "VelneNia" + AppEnvironment.AppNameModifier), "Logs");
                // A missing logs folder gives an empty array, so it ends in the same "no log
                // files" warning as an empty folder.
                string[] logFiles = Directory.Exists(logsDir) ? Directory.GetFiles(logsDir, "VelneNia_log*.txt") : Array.Empty<string>();
                if (logFiles.Length == 0) { Log.WriteWarning("[perfgraphs] no VelneNia_log*.txt under " + logsDir); return; }
                using (var zipMs = new MemoryStream()) {
                    // leaveOpen keeps zipMs alive after the archive is disposed; disposing the
                    // archive writes the zip's central directory, so zipMs holds a complete zip
                    // only after this block ends.
                    using (var zip = new ZipArchive(zipMs, ZipArchiveMode.Create, true)) {
                        foreach (var lf in logFiles) {
                            // Entries are named by file name alone, and Fastest compression keeps
                            // the work short for large logs.
                            using (var dst = zip.CreateEntry(Path.GetFileName(lf), CompressionLevel.Fastest).Open()) {
                                // FileShare.ReadWrite lets the copy read a log file the running
                                // process still has open for writing.
                                using (var src = new FileStream(lf, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) src.CopyTo(dst);
                            }
                        }
                    }
                    // Rewinds the finished zip so the base64 copy below reads it from the first
                    // byte.
                    zipMs.Position = 0;
                    string html = File.ReadAllText(templatePath);
                    // Uses the last closing body tag, so the script lands just before the end of
                    // the document even if the text appears earlier, for example inside a script.
                    int idx = html.LastIndexOf("</body>", StringComparison.Ordinal);
                    if (idx < 0) { Log.WriteWarning("[perfgraphs] template has no </body>: " + templatePath); return; }
                    // sweep stale artifacts from earlier opens (keep the few sec
                    // before this open so a refresh of the just-opened tab still finds its file)
                    try { DateTime now = DateTime.UtcNow, stale = now.AddSeconds(-5); foreach (var f in Directory.GetFiles(Path.GetTempPath(), "zalsabex-statgraph-*.html")) if (File.GetLastWriteTimeUtc(f) < stale) File.Delete(f); } catch { }
                    // A 32-hex-digit GUID gives each open its own file, and the name matches the
                    // sweep pattern above, so later opens clean it up.
                    string outPath = Path.Combine(Path.GetTempPath(), "zalsabex-statgraph-" + Guid.NewGuid().ToString("N") + ".html");
                    using (var fs = new FileStream(outPath, FileMode.Create, FileAccess.Write))
                    using (var sw = new StreamWriter(fs, new UTF8Encoding(false), 65536, leaveOpen: true)) {
                        sw.Write(html.Substring(0, idx));
                        sw.Write("<script>window.__statgraph={name:\"Logs-broker_local.zip\",alias:\"this instance\",zipB64:\"");
                        sw.Flush();   // the stream writes below bypass the StreamWriter
                        // ToBase64Transform writes the zip to the file as base64 text; disposing
                        // the CryptoStream flushes the final padded block before the writer
                        // resumes, and base64 characters need no escaping inside the JavaScript
                        // string. The output is about 4/3 the zip size.
                        using (var b64 = new CryptoStream(fs, new ToBase64Transform(), CryptoStreamMode.Write, leaveOpen: true)) zipMs.CopyTo(b64);
                        // Closes the string, the object literal and the script, then restores the
                        // closing body tag that was cut at idx.
                        sw.Write("\"};</script>\n</body>");
                        // Appends whatever followed the original closing body tag, such as the
                        // closing html tag.
                        sw.Write(html.Substring(idx + "</body>".Length));
                    }
                    // Read after the writer and stream are disposed, so the length includes all
                    // flushed content.
                    long sz = new FileInfo(outPath).Length;
                    // Reports size in megabytes with an invariant culture, so the decimal point is
                    // always "." whatever the locale; for example 3,670,016 bytes logs as "3.5MB".
                    Log.WriteInfo("[perfgraphs] wrote " + outPath + " (" + (sz / (1024.0 * 1024.0)).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + "MB from " + logFiles.Length + " log files) — opening in browser");
                    method_open_web_url(new Uri(outPath).AbsoluteUri);
                }
            } catch (Exception ex) { Log.WriteException("[perfgraphs] failed to build/open perf graphs", ex); }
        });
    }

/// <summary>
/// Logs only a redacted form of the URL, then starts it on a queued work item with UseShellExecute,
/// so the OS picks the handler for the scheme. Disposing the Process object does not end the
/// launched program. Failures are logged and not thrown to the caller.
/// </summary>
public void method_open_web_url(string s) {
            Eldelin.Debug.WriteInfo("[client] opening web url " + AppUrlLogRedaction.ForLog(s));
            ThreadUtil.QueueUserWorkItem((a) => { 
                try {
                    using (Process p = new Process()) {
                        p.StartInfo.FileName = s;
                        p.StartInfo.UseShellExecute = true;
                        p.Start();
                    }
                } catch(Exception ex) {
                    Log.WriteException("error attempting to open URL " + AppUrlLogRedaction.ForLog(s), ex);
                }                
            });
        }

        /// <summary>
        /// Static, so one interceptor is shared by every root instance; when set, SSO URLs go to it
        /// instead of the browser.
        /// </summary>
        public static Action<string> SSOUrlInterceptor { get; set; }

        public static Action ApiHooksInstaller { get; set; }

        /// <summary>
        /// Returns whatever _ParseBackToAppUrl reports for the given URL.
        /// </summary>
        public bool HandleDeepLink(string url) {
            return _ParseBackToAppUrl(url);
        }

        /// <summary>
        /// The interceptor is read on each call, so setting or clearing it takes effect for the
        /// next SSO URL; when it is null, the URL opens in the browser.
        /// </summary>
        public void method_open_sso_url(string url) {
            if (SSOUrlInterceptor != null) { SSOUrlInterceptor.Invoke(url); return; }
            this.method_open_web_url(url);
        }

        public void method_share_text(string s) {
        }

        /// <summary>
        /// Thin wrapper exposing Sooid.Parse to callers of this root; parse errors are whatever
        /// Sooid.Parse produces.
        /// </summary>
        public Sooid constmethod_sooid_parse(string s) {
            return Sooid.Parse(s);
        }

        public string property_display_version {
            get {
                return Eldelin.Debug.Version.DisplayValue;
            }
        }

        public string property_version_branch {
            get {
                return Eldelin.Debug.Version.Branch;
            }
        }

        public string property_branding {
            get {
                return this.Branding;
            }
        }

        /// <summary>
        /// Set only inside this class; property_branding exposes the same value.
        /// </summary>
        public string Branding { get; private set; } // property_branding

        public string property_os_version {
            get {
                return AppEnvironment.OSVersion;
            }
        }

        public bool constmethod_is_path_rooted(string path) {
            return System.IO.Path.IsPathRooted(path);
        }

        /// <summary>
        /// Each register method keeps one callback and replaces any earlier one; a null argument is
        /// stored as is.
        /// </summary>
        public void method_register_about_box_handler(System.Action cb) {
            this._gotoabouthandler = cb;
        }

        public void method_register_preferences_handler(System.Action cb) {
            this._gotopreferenceshandler = cb;
        }

        public void method_register_help_handler(System.Action cb) {
            this._gotohelphandler = cb;
        }

        public void method_register_wma_warning_handler(System.Action cb) {
            this._wmawarninghandler = cb;
        }

        /// <summary>
        /// Unlike the other handlers, this one is held by a gate object that decides whether a
        /// later invoke actually runs it.
        /// </summary>
        public void method_register_post_notifications_permission_handler(System.Action cb) {
            _postNotificationsWarningGate.Register(cb);
        }

        /// <summary>
        /// When the gate's Invoke returns false, nothing is shown and only an info line is logged.
        /// </summary>
        public void InvokePostNotificationsPermissionHandler() {
            if (!_postNotificationsWarningGate.Invoke()) {
                Log.WriteInfo("[client/root] post_notifications warning suppressed (already shown on this install, or no handler registered yet)");
            }
        }
        /// <summary>
        /// Reads AppEnvironment.IsDevEnvironment on every access; property_is_dev_environment
        /// returns the same value.
        /// </summary>
        public bool IsDevEnvironment {

            get {
                return AppEnvironment.IsDevEnvironment;
            }
        }

        public bool property_is_dev_environment {

            get {
                return IsDevEnvironment;
            }
        }

        /// <summary>
        /// Read from the "mockup" command-line option on each access.
        /// </summary>
        public string property_mockup_name {
            get {
                return CommandLine.Get("mockup");
            }
        }

        /// <summary>
        /// Read from the "mockup-theme" command-line option on each access.
        /// </summary>
        public string property_mockup_theme_name {
            get {
                return CommandLine.Get("mockup-theme");
            }
        }

        public bool property_bits_editor_allowed {
            get {
                return BitsEditorGate.IsAllowed;
            }
        }

        /// <summary>
        /// Counts the override declarations reported by Bits.DeclaredOverrideCount.
        /// </summary>
        public int property_bits_override_count {
            get {
                return Zalsabex.BitsManagement.Bits.DeclaredOverrideCount();
            }
        }

        /// <summary>
        /// Constant true here, so callers never see a missing notification permission.
        /// </summary>
        public bool property_has_post_notifications_permission {
            get {
                return true;
            }
        }

        public string property_serial_number {
            get {
                return Eldelin.Debug.SerialNumber;
            }
        }

        /// <summary>
        /// Constant "windows" for this build of the client.
        /// </summary>
        public string property_os {
            get {
                return "windows";
            }
        }

        /// <summary>
        /// Each browser factory returns a new instance bound to this root on every call; nothing is
        /// cached or shared between calls.
        /// </summary>
        public FileBrowser method_new_file_browser() {
            return new FileBrowser(this);
        }

        public PlaylistBrowser method_new_playlist_browser() {
            return new PlaylistBrowser(this);
        }

        public PlaylistImprover method_new_playlist_improver(Playlist pl, string type) {
            return new PlaylistImprover(this, pl, type);
        }

        public ComposerBrowser method_new_composer_browser() {
            return new ComposerBrowser(this);
        }

        public WorkBrowser method_new_work_browser() {
            return new WorkBrowser(this);
        }

        public PerformerBrowser method_new_performer_browser() {
            return new PerformerBrowser(this);
        }

        public AlbumBrowser method_new_album_browser() {
            return new AlbumBrowser(this);
        }

        public TrackBrowser method_new_track_browser() {
            return new TrackBrowser(this);
        }

        public HistoryBrowser method_new_history_browser() {
            return new HistoryBrowser(this);
        }

        public GenreBrowser method_new_genre_browser() {
            return new GenreBrowser(this);
        }

        public TagBrowser method_new_tag_browser() {
            return new TagBrowser(this);
        }

        public ChannelBrowser method_new_channel_browser() {
            return new ChannelBrowser(this);
        }

        public CountryBrowser method_new_country_browser() {
            return new CountryBrowser(this);
        }

        public PlaceBrowser method_new_place_browser() {
            return new PlaceBrowser(this);
        }

        public LabelBrowser method_new_label_browser() {
            return new LabelBrowser(this);
        }

        public CreditRoleBrowser method_new_credit_role_browser() {
            return new CreditRoleBrowser(this);
        }

        public VirtualTrackBrowser method_new_virtual_track_browser() {
            return new VirtualTrackBrowser(this);
        }

        public VirtualWorkBrowser method_new_virtual_work_browser() {
            return new VirtualWorkBrowser(this);
        }

        public VirtualAlbumBrowser method_new_virtual_album_browser() {
            return new VirtualAlbumBrowser(this);
        }

        public VirtualPerformerBrowser method_new_virtual_performer_browser() {
            return new VirtualPerformerBrowser(this);
        }

        public VirtualComposerBrowser method_new_virtual_composer_browser() {
            return new VirtualComposerBrowser(this);
        }

        public VirtualPeopleBrowser method_new_virtual_people_browser() {
            return new VirtualPeopleBrowser(this);
        }

        public VirtualHistoryBrowser method_new_virtual_history_browser() {
            return new VirtualHistoryBrowser(this);
        }

        public VirtualFolderItemBrowser method_new_virtual_folder_item_browser() {
            return new VirtualFolderItemBrowser(this);
        }

        /// <summary>
        /// Takes a full Performer and builds the same ArtistReleases query as the PerformerLite
        /// overload below, with no year and no song title.
        /// </summary>
        public VirtualZenvenexAlbumBrowserGeneric method_new_virtual_zenvenex_album_browser(Performer performer) {
            return new VirtualZenvenexAlbumBrowserGeneric(this, ZenvenexAlbumQueryType.ArtistReleases, performer, null, null);
        }

        public VirtualZenvenexAlbumBrowserGeneric method_new_virtual_zenvenex_album_browser_recent() {
            return new VirtualZenvenexAlbumBrowserGeneric(this, ZenvenexAlbumQueryType.RecentReleases);
        }

        public VirtualZenvenexAlbumBrowserGeneric method_new_virtual_zenvenex_album_browser_popular() {
            return new VirtualZenvenexAlbumBrowserGeneric(this, ZenvenexAlbumQueryType.PopularReleases);
        }

        public VirtualZenvenexAlbumBrowserGeneric method_new_virtual_zenvenex_album_browser_recommended() {
            return new VirtualZenvenexAlbumBrowserGeneric(this, ZenvenexAlbumQueryType.RecommendedReleases);
        }

        public VirtualZenvenexAlbumBrowserGeneric method_new_virtual_zenvenex_album_browser_favorite() {
            return new VirtualZenvenexAlbumBrowserGeneric(this, ZenvenexAlbumQueryType.FavoriteReleases);
        }

        public VirtualZenvenexAlbumBrowserGeneric method_new_virtual_zenvenex_album_browser_artist(PerformerLite performer) {
            return new VirtualZenvenexAlbumBrowserGeneric(this, ZenvenexAlbumQueryType.ArtistReleases, performer, null, null);
        }

        /// <summary>
        /// The year is passed as a string here, while the artist-by-year browser below takes an
        /// int.
        /// </summary>
        public VirtualZenvenexAlbumBrowserGeneric method_new_virtual_zenvenex_album_browser_artist_by_year(PerformerLite performer, string year) {
            return new VirtualZenvenexAlbumBrowserGeneric(this, ZenvenexAlbumQueryType.ArtistShowsByYear, performer, year, null);
        }

        /// <summary>
        /// A song query carries only the title; performer and year stay null.
        /// </summary>
        public VirtualZenvenexAlbumBrowserGeneric method_new_virtual_zenvenex_album_browser_song(string songTitle) {
            return new VirtualZenvenexAlbumBrowserGeneric(this, ZenvenexAlbumQueryType.SongReleases, null, null, songTitle);
        }

        /// <summary>
        /// The album goes in as the sixth constructor argument, after null performer, year and song
        /// title.
        /// </summary>
        public VirtualZenvenexAlbumBrowserGeneric method_new_virtual_zenvenex_album_browser_similar(AlbumLite album) {
            return new VirtualZenvenexAlbumBrowserGeneric(this, ZenvenexAlbumQueryType.SimilarReleases, null, null, null, album);
        }

        public VirtualZenvenexArtistBrowserGeneric method_new_virtual_zenvenex_artist_browser_all() {
            return new VirtualZenvenexArtistBrowserGeneric(this, ZenvenexArtistQueryType.AllArtists);
        }

        public VirtualZenvenexArtistBrowserGeneric method_new_virtual_zenvenex_artist_browser_featured() {
            return new VirtualZenvenexArtistBrowserGeneric(this, ZenvenexArtistQueryType.FeaturedArtists);
        }

        public VirtualZenvenexArtistBrowserGeneric method_new_virtual_zenvenex_artist_browser_favorite() {
            return new VirtualZenvenexArtistBrowserGeneric(this, ZenvenexArtistQueryType.FavoriteArtists);
        }

        public VirtualZenvenexArtistBrowserGeneric method_new_virtual_zenvenex_artist_browser_recommended() {
            return new VirtualZenvenexArtistBrowserGeneric(this, ZenvenexArtistQueryType.RecommendedArtists);
        }

        public VirtualZenvenexArtistBrowserGeneric method_new_virtual_zenvenex_artist_browser_by_year(int year) {
            return new VirtualZenvenexArtistBrowserGeneric(this, ZenvenexArtistQueryType.ArtistsByYear, year);
        }

        /// <summary>
        /// Same as a performer focus except that it orders by last name.
        /// </summary>
        public PerformerFocus method_new_composer_focus() {
            PerformerFocus f = new PerformerFocus();
            f.property_order_by_last_name = true;
            return f;
        }

        public PerformerFocus method_new_performer_focus() {
            return new PerformerFocus();
        }

        public WorkFocus method_new_work_focus() {
            return new WorkFocus();
        }

        public AlbumFocus method_new_album_focus() {
            return new AlbumFocus();
        }

        public FolderItemFocus method_new_folder_item_focus() {
            return new FolderItemFocus();
        }

        public TrackFocus method_new_track_focus() {
            return new TrackFocus();
        }

        public HistoryFocus method_new_history_focus() {
            return new HistoryFocus();
        }

        public GenreFocus method_new_genre_focus() {
            return new GenreFocus();
        }

        public TagFocus method_new_tag_focus() {
            return new TagFocus();
        }

        public ChannelFocus method_new_channel_focus() {
            return new ChannelFocus();
        }

        public CountryFocus method_new_country_focus() {
            return new CountryFocus();
        }

        public PlaceFocus method_new_place_focus() {
            return new PlaceFocus();
        }

        public LabelFocus method_new_label_focus() {
            return new LabelFocus();
        }

        public CreditRoleFocus method_new_credit_role_focus() {
            return new CreditRoleFocus();
        }

        /// <summary>
        /// Creates the tag in the current profile and refuses duplicate names. The callback always
        /// gets the result status as a string, and the created tag only when the call succeeds;
        /// otherwise it gets null.
        /// </summary>
        public void method_create_tag(string name, Action<string, CreateTagResult> cb) {

            Broker.Library.CreateTag(new CreateTagParameters() { Profile = Instance.Broker.Accounts.Account.GetCurrentProfile(), Name = name, AllowDuplicateName = false },
                new ResultCallback<CreateTagResult>(res => {
                    if (res.IsSuccess) {
                        cb(res.Status.ToString(), res.Value);
                    } else {
                        cb(res.Status.ToString(), null);
                    }
                })
            );
        }

        /// <summary>
        /// Same callback pattern as tag creation: status string always, and the tag list only on
        /// success, otherwise null.
        /// </summary>
        public void method_get_all_tags(Action<string, DataList<TagLite>> cb) {
            Broker.Library.GetAllTagLites(
                Instance.Broker.Accounts.Account.GetCurrentProfile(),
                new ResultCallback<DataList<TagLite>>((Result<DataList<TagLite>> res) => {
                    if (res.IsSuccess) {
                        cb(res.Status.ToString(), res.Value);
                    } else {
                        cb(res.Status.ToString(), null);
                    }
                }));
        }

        /// <summary>
        /// Counts, for each tag, how many of the given tracks carry it, then reports "All" when
        /// that count equals the number of tracks and "Some" otherwise. For 3 tracks where tag A is
        /// on all 3 and tag B on 1, A is "All" and B is "Some". Tags on none of the tracks are left
        /// out, an empty list gives an empty result, and the callback runs before this method
        /// returns.
        /// </summary>
        public void method_get_tags_for_tracks(IList<TrackLite> objects, Action<List<TagRet>> cb) {
            // Tags are matched by TagLite equality as the dictionary uses it.
            var map = new Dictionary<TagLite, int>();
            foreach (var track in objects) {
                foreach (var tag in track.Tags) {
                    int count;
                    if (!map.TryGetValue(tag, out count))
                        count = 0;
                    map[tag] = ++count;
                }
            }
            cb(map.Select(kvp => new TagRet() { Tag = kvp.Key, Selected = kvp.Value == objects.Count ? "All" : "Some" }).ToList());
        }

        public void method_get_tags_for_albums(IList<AlbumLite> objects, Action<List<TagRet>> cb) {
            var map = new Dictionary<TagLite, int>();
            foreach (var album in objects) {
                foreach (var tag in album.Tags) {
                    int count;
                    if (!map.TryGetValue(tag, out count))
                        count = 0;
                    map[tag] = ++count;
                }
            }
            cb(map.Select(kvp => new TagRet() { Tag = kvp.Key, Selected = kvp.Value == objects.Count ? "All" : "Some" }).ToList());
        }

        /// <summary>
        /// Uses the performer-side tag set; the composer query below reads ComposerTags from the
        /// same PerformerLite type.
        /// </summary>
        public void method_get_tags_for_performers(IList<PerformerLite> objects, Action<List<TagRet>> cb) {
            var map = new Dictionary<TagLite, int>();
            foreach (var performer in objects) {
                foreach (var tag in performer.PerformerTags) {
                    int count;
                    if (!map.TryGetValue(tag, out count))
                        count = 0;
                    map[tag] = ++count;
                }
            }
            cb(map.Select(kvp => new TagRet() { Tag = kvp.Key, Selected = kvp.Value == objects.Count ? "All" : "Some" }).ToList());
        }

        /// <summary>
        /// Same counting as for tracks, but over ComposerTags, so one PerformerLite can be "All"
        /// here and missing in the performer query.
        /// </summary>
        public void method_get_tags_for_composers(IList<PerformerLite> objects, Action<List<TagRet>> cb) {
            var map = new Dictionary<TagLite, int>();
            foreach (var composer in objects) {
                foreach (var tag in composer.ComposerTags) {
                    int count;
                    if (!map.TryGetValue(tag, out count))
                        count = 0;
                    map[tag] = ++count;
                }
            }
            cb(map.Select(kvp => new TagRet() { Tag = kvp.Key, Selected = kvp.Value == objects.Count ? "All" : "Some" }).ToList());
        }

        public void method_get_tags_for_works(IList<WorkLite> objects, Action<List<TagRet>> cb) {
            var map = new Dictionary<TagLite, int>();
            foreach (var work in objects) {
                foreach (var tag in work.Tags) {
                    int count;
                    if (!map.TryGetValue(tag, out count))
                        count = 0;
                    map[tag] = ++count;
                }
            }
            cb(map.Select(kvp => new TagRet() { Tag = kvp.Key, Selected = kvp.Value == objects.Count ? "All" : "Some" }).ToList());
        }

        public void method_get_tags_for_genres(IList<GenreLite> objects, Action<List<TagRet>> cb) {
            var map = new Dictionary<TagLite, int>();
            foreach (var genre in objects) {
                foreach (var tag in genre.Tags) {
                    int count;
                    if (!map.TryGetValue(tag, out count))
                        count = 0;
                    map[tag] = ++count;
                }
            }
            cb(map.Select(kvp => new TagRet() { Tag = kvp.Key, Selected = kvp.Value == objects.Count ? "All" : "Some" }).ToList());
        }

        public void method_get_tags_for_playlists(IList<Playlist> objects, Action<List<TagRet>> cb) {
            var map = new Dictionary<TagLite, int>();
            foreach (var playlist in objects) {
                foreach (var tag in playlist.Tags) {
                    int count;
                    if (!map.TryGetValue(tag, out count))
                        count = 0;
                    map[tag] = ++count;
                }
            }
            cb(map.Select(kvp => new TagRet() { Tag = kvp.Key, Selected = kvp.Value == objects.Count ? "All" : "Some" }).ToList());
        }

        /// <summary>
        /// Applies the same counting to the tags attached to tags, so tag selections work the same
        /// way for tags as for tracks.
        /// </summary>
        public void method_get_tags_for_tags(IList<TagLite> objects, Action<List<TagRet>> cb) {
            var map = new Dictionary<TagLite, int>();
            foreach (var tag in objects) {
                foreach (var tland in tag.Tags) {
                    int count;
                    if (!map.TryGetValue(tland, out count))
                        count = 0;
                    map[tland] = ++count;
                }
            }
            cb(map.Select(kvp => new TagRet() { Tag = kvp.Key, Selected = kvp.Value == objects.Count ? "All" : "Some" }).ToList());
        }
    }
}
