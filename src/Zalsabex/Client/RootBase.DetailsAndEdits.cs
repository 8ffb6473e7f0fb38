/*
 * Part of the client root object: its method_, property_ and constmethod_ members act on broker
 * calls, Settings and engine flags. Broker calls are asynchronous, and their results reach the
 * caller's callback mostly as a status string. Settings-backed setters write Settings first, then
 * update any cached field, engine flag or event, and end with NotifyChanged, which forwards to
 * LoadContext.BrooContext. _ParseBackToAppUrl routes launch URLs by prefix. Some branches defer
 * themselves with one-shot timers until Broker exists, and the activate branch drives the
 * back-to-app state through a repeating idle timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Diagnostics;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Base;
using Zendazo;
using QuameRio;
using Meltelio;
using Zalsabex.Client.Models;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
namespace Zalsabex.Client {
    public abstract partial class RootBase {
        public void method_group_duplicates(IList<AlbumBase> albums, Action<string, AlbumLite> cb) {
            // Fewer than two albums gives the status "TooFewAlbums" and a null album, without
            // calling the broker.
            if (albums.Count <= 1) {
                cb.Invoke("TooFewAlbums", null);
                return;
            }
            Instance.Broker.Library.GetAlternateAlbumVersions(albums, res => {
                if (res.IsSuccess) {
                    var exist_albums = res.Value.Select(x => x.Album).ToList();
                    // The primary is the first album the broker returns, which need not be the
                    // first album passed in.
                    var primary = exist_albums[0];

                    var remove_alternates = new LibraryEdit();
                    var primary_edit = new Zalsabex.Broker.Api.AlbumEdit {AlbumId = primary.AlbumId};
                    // The primary's own DuplicateOf link is cleared, both its base value and any
                    // edits, so it stands on its own.
                    primary_edit.DuplicateOf.ClearBaseValue = true;
                    primary_edit.DuplicateOf.ClearEdits = true;
                    remove_alternates.Albums.Add(primary_edit);

                    // The primary is removed from the list so that it is not marked as a duplicate
                    // of itself.
                    exist_albums.RemoveAt(0);

                    foreach (var album in exist_albums) {
                        var album_edit = new Zalsabex.Broker.Api.AlbumEdit {AlbumId = album.AlbumId};
                        album_edit.DuplicateOf.EditValue = primary;
                        remove_alternates.Albums.Add(album_edit);
                    }

                    // All changes go in one LibraryEdit; the callback gets that edit's status
                    // together with the primary.
                    Instance.Broker.Library.Edit(remove_alternates, r2 => cb.Invoke(r2.Status, primary));
                } else {
                    cb.Invoke(res.Status, null);
                }
            });
        }


public void method_show_file_in_explorer(string path) {
            // A null path is ignored.
            if (path == null) {
                return;
            }
            var psi = new ProcessStartInfo();
            psi.FileName = "explorer";
            psi.UseShellExecute = true;
            psi.WindowStyle = ProcessWindowStyle.Normal;
            // The /select switch opens the containing folder with the item highlighted; the path
            // is quoted so that spaces survive.
            psi.Arguments = string.Format("/e,/select,\"{0}\"", path);
            Process.Start(psi);
        }

        /// <summary>
        /// With shell execute on, a document path opens in the application associated with it.
        /// </summary>
        internal static void OpenFileWithApp(string path) {
            var process = new Process {
                StartInfo = {
                    UseShellExecute = true,
                    FileName = path
                }
            };
            process.Start();
        }

        public bool property_wake_screen {
            // On is stored as "1" and off by removing the key; the getter treats any value other
            // than the empty string as on.
            get { return Settings.Get("wake_screen") != ""; }
            set {
                if (value) {
                    Settings.Set("wake_screen", "1");
                } else {
                    Settings.Remove("wake_screen");
                }
                NotifyChanged(this);
            }
        }

        //transfer hide cursor setting to engine and trigger app redraw when settings changed
        public bool property_hide_cursor {
            // Only "1" counts as on.
            get { return (Settings.Get("hide_mouse_pointer") == "1"); }
            set {
                var current_value = (Settings.Get("hide_mouse_pointer") == "1");
                // An unchanged value returns early, so neither the cursor nor the bound views are
                // touched.
                if (current_value == value) {
                    return;
                }
                if (value) {
                    Settings.Set("hide_mouse_pointer", "1");
                } else {
                    Settings.Remove("hide_mouse_pointer");
                }
                Window.ShowCursor = !value;
                NotifyChanged(this);
            }
        }

        //transfer hover tooltip setting to engine and trigger app redraw when settings changed
public bool property_show_hover_tooltips {
            get {
                // On by default: only "0" turns tooltips off, and turning them on removes the key.
                return (Settings.Get("show_hover_tooltips") != "0");
            }
            set {
                var current_value = (Settings.Get("show_hover_tooltips") != "0");
                if (current_value == value)
                    return;
                if (value) {
                    Settings.Remove("show_hover_tooltips");
                } else {
                    Settings.Set("show_hover_tooltips", "0");
                }
                _engine.TooltipsEnabledGlobally = value;
                // Turning tooltips off also hides a tooltip that is showing right now.
                if (!value)
                    global::QuameRio.Widget.HideToolTip();
                NotifyChanged(this);
            }
        }

        public void method_clear_zalsabex_cache_dir() {
            // Only records the request in Settings; this call deletes nothing itself.
            Settings.Set("clear_cache_dir", "1");
        }

        public void method_restart_app() {
            // The restart is requested before ForceClose.
            Restart.RestartAppAfterShutdown();
            ForceClose();
        }

        public void method_shutdown() {
            ForceClose();
        }


        IEnumerable<IPAddress> GetSoodUserIPs() {
            IPAddress pip;
            return Settings.Get("core_ips_to_scan").Trim().Split(_comma, StringSplitOptions.RemoveEmptyEntries)
                           .Select(x => (IPAddress.TryParse(x, out pip) ? pip : null)).Where(x => x != null).Select(x => x).Distinct();
        }

        void SaveSoodUserIPs(IEnumerable<IPAddress> ips) {
            // Null removes the key; otherwise the addresses are joined with commas, and an empty
            // list stores an empty string.
            if (ips == null) {
                Settings.Remove("core_ips_to_scan");
            } else {
                Settings.Set("core_ips_to_scan", string.Join(",", ips));
            }
        }

        public void method_add_sood_ip(string hostname, Action<bool> cb) {
            if (hostname == null) {
                cb.Invoke(false);
                return;
            }
            hostname = hostname.Trim();
            // Null, empty and whitespace-only input report false.
            if (hostname == "") {
                cb.Invoke(false);
                return;
            }
            IPAddress ip;
            // A literal address is handled at once, and the callback runs synchronously on the
            // caller's thread.
            if (IPAddress.TryParse(hostname, out ip)) {
                var ips = GetSoodUserIPs().ToList();
                // An address already saved reports true without being added to the connection
                // again.
                if (ips.Contains(ip)) { cb.Invoke(true); return; }
                ips.Add(ip);
                SaveSoodUserIPs(ips);
                Eldelin.SOOD.Connection.Instance.AddUserIP(ip);
                cb.Invoke(true);
                return;
            }
            // The calling thread is captured before Task.Run so that the callback and the Settings
            // work run back on it.
            var resume = Zalsabex.CallingThread.Current;
            Task.Run(async () => {
                List<IPAddress> results;
                try {
                    // Only IPv4 results are kept; a lookup that throws reports false.
                    results = (await System.Net.Dns.GetHostAddressesAsync(hostname))
                                          .Where(x => x.AddressFamily == AddressFamily.InterNetwork).ToList();
                } catch (Exception) {
                    resume.Invoke(() => cb.Invoke(false));
                    return;
                }
                switch (results.Count) {
                    // No IPv4 address reports false.
                    case 0: resume.Invoke(() => cb.Invoke(false)); return;
                    case 1: resume.Invoke(() => {
                        // Settings are read again on the calling thread, so addresses added since
                        // the lookup started are taken into account.
                        var saved_ips = GetSoodUserIPs().ToList();
                        if (saved_ips.Contains(results[0])) { cb.Invoke(true); return; }
                        saved_ips.Add(results[0]);
                        SaveSoodUserIPs(saved_ips);
                        Eldelin.SOOD.Connection.Instance.AddUserIP(results[0]);
                        cb.Invoke(true);
                    }); return;
                    default: resume.Invoke(() => cb.Invoke(false)); return;  //so the user can select the right ip to (later) add.
                }
            });
        }

        public FilterKey method_make_filter_key(string filter) {
            // Null, empty or whitespace-only text gives a null key, which constmethod_filter_match
            // treats as matching everything.
            filter = filter == null ? null : filter.Trim();
            if (string.IsNullOrEmpty(filter)) {
                return null;
            }
            return new FilterKey { Key = Zalsabex.TextFilterHelper.GenerateKeyTextFilter(filter, true) };
        }

        public bool constmethod_filter_match(FilterKey key, string any_string) {
            // A missing key matches any string, even null.
            if (key == null || key.Key == null) {
                return true;
            }
            // Once a key is set, a null string never matches.
            if (any_string == null) {
                return false;
            }
            return Zalsabex.TextFilterHelper.MatchKeyTextFilter(key.Key, any_string);
        }

        public void method_get_genres_tree(GenreFocus focus, FilterKey filter, Action<IList<GenreLite>> cb) {
            var account_id = Broker.Accounts.Account.GetCurrentProfile().ProfileId;
            var uiLanguage = Instance.Languages.CurrentLanguage.Tag;
            var localDict = LocalizationDict.Instance;
            CultureInfo langCult;
            // A language tag that .NET does not know is logged, and the current culture is used
            // for sorting instead.
            try {
                langCult = CultureInfo.GetCultureInfo(uiLanguage);
            }
            catch (Exception ex) {
                Log.WriteException("Couldn't get CultureInfo for \""+uiLanguage+"\"", ex);
                langCult = CultureInfo.CurrentCulture;
            }

            Broker.Library.GenreQuery(account_id, new GenreQueryCriteria {
                UiLanguage = uiLanguage,
                Ordering = new GenreQueryOrdering { Ordering = GenreOrdering.Name, Direction = OrderingDirection.Descending },
                LimitToParent = focus.LimitToParent,
                MaximumLevel = focus.MaximumLevel,
                RequireInUse = focus.RequireInUse,
                RequireDirectlyInUse = focus.RequireDirectlyInUse
            }, res => {
                var query = res.Value;
                var decorate = new QueryDecorator<GenreLite>(query).AddNullProvider().AddHasError().ToTree(t => {
                    var ls = t as List<GenreLite>;
                    // Siblings are sorted case-insensitively by localized genre name, using the
                    // comparison rules of the UI language.
                    if (ls != null) { ls.Sort((x, y) => string.Compare(localDict.LookupLocalizedGenre(uiLanguage, x?.Name), localDict.LookupLocalizedGenre(uiLanguage, y?.Name), langCult, CompareOptions.IgnoreCase)); }
                    return ls ?? (IList<GenreLite>)new List<GenreLite>();
                }, t => {
                    /* NOTE: the HasValue bit is for QueryDecorator::ToTree() filtering out nulls from the tree.
                     * Don't use HasValue to determine whether to filter nulls, those should be added to the tree properly.
                     */
                    return t == null || t.Name == null || !constmethod_filter_match(filter, localDict.LookupLocalizedGenre(uiLanguage, t.Name));
                }, t => {
                    return localDict.LookupLocalizedGenre(uiLanguage, t.Name);
                }, t => !t.HasValue); // HasValue = false and ? Name==null / ! filter.Match for t==null are just lucky coincidences here, because we add genre name and t is null means "no genre", just like name=null. This does not hold for other applications of ToTree.
                // When the tree is empty, the empty result itself is returned; otherwise the
                // callback gets the children of the first root node.
                cb.Invoke(decorate.Count == 0 ? decorate : decorate[0].Children);
            });
        }

        public object[] constmethod_build_performed_by_links(AlbumLite a, string style) {
            // A null album gives an empty string and an empty list of remaining performers.
            if (a == null) {
                // The result is always two elements: the markup string, then the main performers
                // that did not get a link.
                return new object[] { "", new List<PerformerLite>() };
            }
            if (_broker.Library.IsLocalizedNamesEnabled) {
                var performed_by_links = brooexposure_BROKERAlbumLite.property_get_performed_by_links(a);
                // Test for any [[..|..]] links
                var ser = new Regex(@"\[\[[^(\]\])]*\|[^(\]\])]*]]");
                var r2 = ser.Matches(performed_by_links);
                // If the localized text has at least one such link, it is formatted as it stands
                // and every performer counts as linked.
                if (r2.Count > 0) {
                    return new object[] { ServiceLinkHelper.FormatLinksAndEscapeText(performed_by_links, style), new List<PerformerLite>() };
                }
            }
            var wanted_tokens = new List<PerformedByToken>();
            var pb = brooexposure_BROKERAlbumLite.property_get_performed_by(a);
            // Delimiters are searched in lowercase with ordinal comparison, so " AND " also
            // splits, while the substrings are taken from the original text. Tokens alternate
            // between value and delimiter. For example, "Ann & Bob with Cy" becomes "Ann", " & ",
            // "Bob", " with ", "Cy".
            var lower = pb.ToLower();
            var offset = 0;
            for (;;) {
                // nx holds the earliest delimiter position found so far, and sx null means no
                // delimiter is left.
                int nx = 1000000;
                string sx = null;
                foreach (var s in new[] { "/", " and ", "&", " y ", " with ", ";" }) {
                    var n = lower.IndexOf(s, offset, StringComparison.Ordinal);
                    if (n >= 0) {
                        if (sx == null || n < nx) {
                            nx = n;
                            sx = s;
                        }
                    }
                }
                // With no delimiter left, the rest of the text becomes the last value token.
                if (sx == null) {
                    wanted_tokens.Add(new PerformedByToken { Value = pb.Substring(offset).Trim() });
                    break;
                }
                wanted_tokens.Add(new PerformedByToken { Value = pb.Substring(offset, nx - offset).Trim() });
                // Delimiter tokens are trimmed and padded with one space on each side, so "/"
                // appears as " / ".
                wanted_tokens.Add(new PerformedByToken { Value = " " + pb.Substring(nx, sx.Length).Trim() + " ", IsDelimiter = true });
                offset = nx + sx.Length;
            }
            var used = new HashSet<PerformerLite>();
            var r = new StringBuilder();
            for (var n = 0; n < wanted_tokens.Count; n++) {
                var token = wanted_tokens[n];
                var matched = false;
                if (!token.IsDelimiter) {
                    // Performers are tried longest name first, and each one is matched against a
                    // span of five tokens, then three, then one. This lets a name such as "Simon &
                    // Garfunkel" match "Simon", " & ", "Garfunkel" as a single link before its
                    // parts are tried.
                    foreach (var m in a.MainPerformers.OrderByDescending(x => x.Name.Length)) {
                        var lm = Instance.Localization.GetLocalizedPerformerName(m);
                        // The bound check ensures that all four following tokens exist before the
                        // five-token span is built.
                        if (n + 4 <= wanted_tokens.Count - 1 && KeyNameHelper.DefaultMergeKey(lm) == KeyNameHelper.DefaultMergeKey(token.Value + wanted_tokens[n + 1].Value + wanted_tokens[n + 2].Value + wanted_tokens[n + 3].Value + wanted_tokens[n + 4].Value)) {
                            used.Add(m);
                            // A various-artists performer is marked as used but not linked, so its
                            // text is written out plain.
                            if (m.IsVariousArtists) {
                                break;
                            }
                            matched = true;
                            // The link markup wraps the escaped span text with the performer id
                            // and the style.
                            r.Append("[r:" + m.PerformerId + "][s:" + style + "]" + TextUtils.Escape(token.Value + wanted_tokens[n + 1].Value + wanted_tokens[n + 2].Value + wanted_tokens[n + 3].Value + wanted_tokens[n + 4].Value) + "[/][/]");
                            // Skips the tokens consumed by this span; the loop increment then
                            // moves past the last of them.
                            n += 4;
                            break;
                        }
                        if (n + 2 <= wanted_tokens.Count - 1 && KeyNameHelper.DefaultMergeKey(lm) == KeyNameHelper.DefaultMergeKey(token.Value + wanted_tokens[n + 1].Value + wanted_tokens[n + 2].Value)) {
                            used.Add(m);
                            if (m.IsVariousArtists) {
                                break;
                            }
                            matched = true;
                            r.Append("[r:" + m.PerformerId + "][s:" + style + "]" + TextUtils.Escape(token.Value + wanted_tokens[n + 1].Value + wanted_tokens[n + 2].Value) + "[/][/]");
                            n += 2;
                            break;
                        }
                        if (KeyNameHelper.DefaultMergeKey(lm) == KeyNameHelper.DefaultMergeKey(token.Value)) {
                            used.Add(m);
                            if (m.IsVariousArtists) {
                                break;
                            }
                            matched = true;
                            r.Append("[r:" + m.PerformerId + "][s:" + style + "]" + TextUtils.Escape(token.Value) + "[/][/]");
                            break;
                        }
                    }
                }
                if (!matched) {
                    // Delimiters and unmatched values are written out escaped, without a link.
                    r.Append(TextUtils.Escape(token.Value));
                }
            }
            return new object[] { r.ToString(), a.MainPerformers.Where(p => !used.Contains(p)).ToList() };
        }

        public void method_add_genre_mapping(string filegenre, string genre, Action<string> cb) {
            // Adds a single mapping from the file's genre text to a library genre; the callback
            // gets the broker status.
            _broker.Library.EditGenreMappings(new GenreMappingEdit {
                AddMappings = new List<GenreMapping> {
                    new GenreMapping {LocalGenre = filegenre, Genre = genre}
                }
            }, res => cb.Invoke(res.Status));
        }

        public void method_remove_genre_mapping(string filegenre, string genre, Action<string> cb) {
            // Removes the same kind of single mapping; the callback gets the broker status.
            _broker.Library.EditGenreMappings(new GenreMappingEdit {
                RemoveMappings = new List<GenreMapping> {
                    new GenreMapping {LocalGenre = filegenre, Genre = genre}
                }
            }, res => cb.Invoke(res.Status));
        }

        public string property_locale { get { return _locale; } }
        public bool property_has_own_fullscreen {
            get { return false; }
        }

        /// <summary>
        /// composer naming preferences, "all" shows all composers, even if a track only has one composer, "more" shows all composers if a track has more than one composer. "moderate" (default) shows all composers if the track has more than 3; "minimal" shows all composers unless the track has more than one
        /// </summary>
        public ComposerVerbosity ComposerVerbosity {
            get {
                switch (_composer_verbosity) {
                    case "minimal": return ComposerVerbosity.Minimal;
                    case "moderate": return ComposerVerbosity.Moderate;
                    case "more": return ComposerVerbosity.More;
                    case "all": return ComposerVerbosity.All;
                    // An unknown or null setting falls back to Moderate.
                    default: return ComposerVerbosity.Moderate;
                }
            }
        }

        public string property_composer_verbosity {
            get { return _composer_verbosity; }
            set {
                // The value is stored without checks; the ComposerVerbosity getter maps unknown
                // values to Moderate.
                Settings.Set("composer_verbosity", value);
                _composer_verbosity = value;
                // Raises ShowHiddenChanged as well, so its listeners also refresh on a change of
                // composer verbosity.
                if (ShowHiddenChanged != null) {
                    ShowHiddenChanged();
                }
                NotifyChanged(this);
            }
        }

        public bool ShowHidden { get { return _show_hidden; } }

        public bool property_show_hidden {
            get { return _show_hidden; }
            set {
                // On is stored as "1" and off by removing the key, the reverse of the cover
                // setting below.
                if (value) {
                    Settings.Set("showhidden", "1");
                }
                else {
                    Settings.Remove("showhidden");
                }
                _show_hidden = value;
                if (ShowHiddenChanged != null) {
                    ShowHiddenChanged();
                }
                NotifyChanged(this);
            }
        }

        public event Action ShowHiddenChanged;

        public bool ShowAlbumCoversForFolders { get { return _show_album_covers_for_folders; } }

        public bool property_show_album_covers_for_folders {
            get { return _show_album_covers_for_folders; }
            set {
                // On by default: turning it on removes the key, and only "0" stores off.
                if (value)
                    Settings.Remove("showalbumcoversforfolders");
                else
                    Settings.Set("showalbumcoversforfolders", "0");
                _show_album_covers_for_folders = value;
                if (ShowAlbumCoversForFoldersChanged != null) {
                    ShowAlbumCoversForFoldersChanged();
                }
                NotifyChanged(this);
            }
        }

        public event Action ShowAlbumCoversForFoldersChanged;

        public int constmethod_get_testing_group(int group_count) {
            // first try the serial number
            var sn = Eldelin.Debug.SerialNumber;
            // The last character of the serial number is read as a hex digit from 0 to 15, then
            // taken modulo group_count. For example, a serial ending in "b" gives 11, which is
            // group 3 of 4.
            var ch = sn[sn.Length - 1];
            try {
                int num = Convert.ToInt32(ch.ToString(), 16);
                return num % group_count;
            }
            catch (Exception ex) {
                // A character that is not hex, or a group_count of zero, ends here, and the method
                // gives group 0.
                Log.WriteWarning("Could not get group number {0}", ex);
            }
            return 0;
        }
        /// <summary>
        /// Dismiss all Windows and Viewcontexts of the Application, call EXTREMELY reluctantly
        /// </summary>
        public virtual void ForceClose() {
            Window.ForceClose();
        }

        protected void _ClearBackToApp() {
            _back_to_app_name = null;
            _back_to_app_url = null;
            // A positive id means an idle timer is registered from an activate link.
            if (_back_to_app_timer > 0) {
                _engine.Timers.Remove(_back_to_app_timer);
            }
            NotifyChanged(this);
        }

        public bool property_victrola_opened {
            get { return _victrola_opened; }
        }
        public void method_set_victrola_opened(bool opened) {
            _victrola_opened = opened;
            NotifyChanged(this);
        }

        public string property_sharelink_status {
            get { return _sharelink_status; }
        }
        public string property_sharelink_type {
            get { return _sharelink_type; }
        }
        public object property_sharelink_link {
            get { return _sharelink_link; }
        }
        public object property_sharelink_highlight {
            get { return _sharelink_highlight; }
        }
        /// <summary>
        /// Sets all four share-link values together, then notifies once.
        /// </summary>
        public void method_set_share_link(string status, string type, object link, object highlight) {
            _sharelink_status = status;
            _sharelink_type = type;
            _sharelink_link = link;
            _sharelink_highlight = highlight;
            NotifyChanged(this);
        }

protected bool _ParseBackToAppUrl(string url) {
            Log.WriteInfo("Url Launched: " + AppUrlLogRedaction.ForLog(url));

            //strip zalsabex-remote:// off the front
            if (url.IndexOf("://", StringComparison.Ordinal) > -1) {
                // Everything up to and including the first "://" is dropped, so the prefix checks
                // below work with or without a scheme. Prefixes are compared ordinally and in
                // order, and the first match wins.
                url = url.Substring(url.IndexOf("://", StringComparison.Ordinal) + 3);
            }

            // log out and in again when required to refresh the profile caps
            if (url.StartsWith("refreshaccount", StringComparison.Ordinal)) {
                if (Broker != null) {
                    Broker.Accounts.RefreshAccountData((res) =>{
                        Log.WriteInfo($"URL: refreshaccount: result: {res}");
                    });
                } else {
                    Log.WriteInfo("URL: refreshaccount: Broker isn't yet available. Trying again later.");
                    // The stripped URL still starts with "refreshaccount", so the retry takes this
                    // branch again after 30 seconds, and again for as long as Broker is null.
                    CallingThread.Current.AddOneShotTimer(30*1000, () => {_ParseBackToAppUrl(url);});
                }
                return true;
            }

            // fetching the login token
            if (url.StartsWith("login", StringComparison.Ordinal)) {
                // Keeps only the query string; without a '?', IndexOf gives -1, so the whole
                // remainder is kept.
                url = url.Substring(url.IndexOf('?') + 1);
                var qs = System.Web.HttpUtility.ParseQueryString(url);
                if (Broker != null) {
                    Broker.Accounts.LoginSSOConfirm(qs["code"]);
                } else {
                    Log.WriteInfo("URL: login: Broker isn't yet available. Trying again later.");
                    // The retry puts "login?" back in front so that the query string reaches this
                    // branch again.
                    CallingThread.Current.AddOneShotTimer(1000, () => _ParseBackToAppUrl("login?" + url));
                }
                return true;
            }

            if (url.StartsWith("quill", StringComparison.Ordinal)) {
                // when the feature bit is off, ignore deep links that would
                // start the local API.
                if (!Zalsabex.BitsManagement.Bits.Get("zalsabex.client.quillapi").GetBool()) {
                    Log.WriteWarning("[client/quill-api] refusing deep link — feature bit zalsabex.client.quillapi is off");
                    // Returns true, so the link counts as handled even though it is ignored.
                    return true;
                }

                // zalsabex-quill://quill                       -> enable on the default port (or stored port)
                // zalsabex-quill://quill?port=51431            -> enable on a custom port
                // zalsabex-quill://quill?enable=0              -> disable (e.g. an automation cleaning up at exit)
                var ql_q = url.IndexOf("?", StringComparison.Ordinal);
                // A link without '?' is parsed as an empty query string.
                var ql_qs = System.Web.HttpUtility.ParseQueryString(ql_q < 0 ? "" : url.Substring(ql_q + 1));
                var ql_enable = ql_qs["enable"];
                // Turning the API off takes precedence: "0" or "false" (in any case) disables it,
                // and the port and token are ignored.
                if (ql_enable == "0" || string.Equals(ql_enable, "false", StringComparison.OrdinalIgnoreCase)) {
                    Log.WriteInfo("[client/quill-api] deep link: disabling");
                    property_quill_api_enabled = false;
                    return true;
                }

                // a caller-supplied token is no longer honoured — the engine
                // generates and persists it. Log any value that arrives so an
                // automation that still passes one is visibly obsolete.
                if (!string.IsNullOrEmpty(ql_qs["token"])) {
                    Log.WriteWarning("[client/quill-api] deep link: ignoring a caller-supplied token; the engine generates it");
                }

                var ql_port_str = ql_qs["port"];
                int ql_port;
                // A port is used only if it parses and lies between 1 and 65535; otherwise the
                // previous port setting stays.
                if (!string.IsNullOrEmpty(ql_port_str)
                    && int.TryParse(ql_port_str, out ql_port)
                    && ql_port > 0 && ql_port < 65536) {
                    // The port is set before the API is enabled.
                    property_quill_api_port = ql_port;
                }

                Log.WriteInfo("[client/quill-api] deep link: enabling on :{0}", ResolveQuillApiPort());
                property_quill_api_enabled = true;
                return true;
            }

            if (url.StartsWith("victrola", StringComparison.Ordinal)) {
                method_set_victrola_opened(true);
                return true;
            }

            // share link
            if (url.StartsWith("open", StringComparison.Ordinal)) {
                string share_type;
                string share_id;

                // A link that cannot be split into a type and an id is reported as not handled.
                if (!OpenLink.TrySplit(url, out share_type, out share_id)) {
                    Log.WriteInfo("URL: open: no query string in '{0}', ignoring", url);
                    return false;
                }

                // Restarted on every pass, including a retry while Broker is null.
                ShareLinkReadyStopwatch = Stopwatch.StartNew();
                if (Broker != null) { Broker.Sharing.TranslateShareLink(Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, share_type, share_id,
		                    res => {
		                        Log.WriteDebug("got response to translateshareid, res: {0}, share type: {1}", res, share_type);
		                        var props = new Dictionary<string, object>();
		                        if (res.IsSuccess) {
		                            Log.WriteDebug($"AlbumId: {res.Value.AlbumId}, TrackId: {res.Value.TrackId}, ArtistId: {res.Value.ArtistId}");
		                            if (res.Value.ResolvePriority.HasValue) {
		                                props["resolve_priority"] = res.Value.ResolvePriority.Value;
		                            }
		                        } else {
		                            Log.WriteWarning($"translatesharelink failed, status: {res}");
		                            // On failure no share link is set and no analytics properties
		                            // are sent.
		                            return;
		                        }
		                        // The kind is chosen by the suffix of share_type. An album needs
		                        // AlbumId, a track needs both AlbumId and TrackId, and an artist
		                        // needs ArtistId; if none fits, only the analytics properties are
		                        // sent.
		                        if (share_type.EndsWith("album", StringComparison.Ordinal) && res.Value.AlbumId != null) {
		                            Log.WriteDebug("translateshareid, is album");
		                            props["object_type"] = "album";
		                            props["object_id"] = res.Value.AlbumId.Value;
		                            method_set_share_link(res.Value.ResolveStatus, "album",
		                                                  new AlbumLink(Broker, res.Value.AlbumId.Value), null);
		                        } else if (share_type.EndsWith("track", StringComparison.Ordinal) && res.Value.AlbumId != null && res.Value.TrackId != null) {
		                            Log.WriteDebug("translateshareid, is track");
		                            props["object_type"] = "track";
		                            props["object_id"] = res.Value.TrackId.Value;
		                            method_set_share_link(res.Value.ResolveStatus, "track",
		                                                  new AlbumLink(Broker, res.Value.AlbumId.Value),
		                                                  new TrackLink(Broker, res.Value.TrackId.Value));
		                        } else if (share_type.EndsWith("artist", StringComparison.Ordinal) && res.Value.ArtistId != null) {
		                            Log.WriteDebug("translateshareid, is artist");
		                            props["object_type"] = "artist";
		                            props["object_id"] = res.Value.ArtistId.Value;
		                            method_set_share_link(res.Value.ResolveStatus, "artist",
		                                                  new PerformerLink(Broker, res.Value.ArtistId.Value), null);
		                        }
		                        Analytics.SetShareLinkAnalyticsProps(props);
		                    }); } else {
                    Log.WriteInfo("URL: open: Broker isn't yet available. Trying again later.");
                    CallingThread.Current.AddOneShotTimer(1000, () => _ParseBackToAppUrl(url));
                    return true;
                }

                return true;
            }

            if (url.StartsWith("activate?", StringComparison.Ordinal)) {
                url = url.Substring(url.IndexOf('?') + 1);
                var qs = System.Web.HttpUtility.ParseQueryString(url);

                int idletimeout = 0;
                string backurl = null;
                string name = null;

                var s = qs["idle_timeout_return"];
                // A timeout that is not a number stays 0, and so does a negative one after the
                // check below; either way no idle timer is started.
                if (s != null) { int.TryParse(s, out idletimeout); }

                s = qs["name"];
                if (s != null) { name = s; }

                s = qs["backurl"];
                if (s != null) { backurl = s; }

                if (idletimeout < 0) { idletimeout = 0; }
                // A missing name or backurl rejects the link and leaves the current back-to-app
                // state unchanged.
                if (name == null) { return false; }
                if (backurl == null) { return false; }

                _back_to_app_name = name;
                _back_to_app_url = backurl;
                // Any earlier idle timer is removed before a new one is added, so two timers never
                // run side by side.
                if (_back_to_app_timer > 0) {
                    _engine.Timers.Remove(_back_to_app_timer);
                }
                if (idletimeout > 0) {
                    // Checks every 200 ms whether the engine has been idle longer than the
                    // timeout. With idle_timeout_return=60000, the back URL opens after one minute
                    // without input, and that call also removes this timer.
                    _back_to_app_timer = _engine.Timers.AddRepeating(200, (a) => {
                        if (_engine.IdleTimeMilliseconds > idletimeout) {
                            method_activate_back_to_app();
                        }
                    });
                }
                NotifyChanged(this);

				return true;
            }
            return false;
        }

        public string property_back_to_app_name { get { return _back_to_app_name; } }
        public string property_back_to_app_url { get { return _back_to_app_url; } }

        public void method_clear_back_to_app() {
            _ClearBackToApp();
        }

        public void method_activate_back_to_app() {
            // The URL is read before _ClearBackToApp sets it to null.
            var url = _back_to_app_url;
            _ClearBackToApp();
            if (url == null) {
                return;
            }
            method_open_web_url(url);
        }

        public AlbumDetail method_create_album_detail() {
            // The _basic variants below pass true to the same constructors, and these pass false.
            return new AlbumDetail(this, false);
        }
        public PerformerDetail method_create_performer_detail() {
            return new PerformerDetail(this, false);
        }
        public WorkDetail method_create_work_detail() {
            return new WorkDetail(this, false);
        }
        public AlbumDetail method_create_album_detail_basic() {
            return new AlbumDetail(this, true);
        }
        public PerformerDetail method_create_performer_detail_basic() {
            return new PerformerDetail(this, true);
        }
        public WorkDetail method_create_work_detail_basic() {
            return new WorkDetail(this, true);
        }

        public Models.TrackEdit method_create_track_edit() { return new Models.TrackEdit(this); }
        public Models.WorkEdit method_create_work_edit() { return new Models.WorkEdit(this); }
        public Models.AlbumEdit method_create_album_edit() { return new Models.AlbumEdit(this); }
        public Models.PerformerEdit method_create_performer_edit() { return new Models.PerformerEdit(this); }
        public Models.GenreEdit method_create_genre_edit() { return new Models.GenreEdit(this); }

        public MultiTrackEdit method_create_multi_track_edit() { return new MultiTrackEdit(this); }
        public MultiWorkEdit method_create_multi_work_edit() { return new MultiWorkEdit(this); }
        public MultiAlbumEdit method_create_multi_album_edit() { return new MultiAlbumEdit(this); }

        public ManyTrackEdit method_create_many_track_edit() { return new ManyTrackEdit(this); }
        public ManyWorkEdit method_create_many_work_edit() { return new ManyWorkEdit(this); }
        public ManyAlbumEdit method_create_many_album_edit() { return new ManyAlbumEdit(this); }

        public RevertAlbumEdit method_create_revert_album_edit() { return new RevertAlbumEdit(this); }
        public RevertWorkEdit method_create_revert_work_edit() { return new RevertWorkEdit(this); }
        public RevertTrackEdit method_create_revert_track_edit() { return new RevertTrackEdit(this); }
        public RevertPerformerEdit method_create_revert_performer_edit() { return new RevertPerformerEdit(this); }

        public string property_user_font_scale_preference {
            // A null preference is shown as "default"; the setter stores any value without checks.
            get { return _engine.FontScaleUserPreference ?? "default"; }
            set {
                _engine.FontScaleUserPreference = value;
                Settings.Set("font_scale_user_preference", value);
                NotifyChanged(this);
            }
        }

        public void NotifyChanged(object o) {
            // Every setter in this class calls this so that bound views refresh.
            LoadContext.BrooContext.NotifyChanged(o);
        }
    }
}
