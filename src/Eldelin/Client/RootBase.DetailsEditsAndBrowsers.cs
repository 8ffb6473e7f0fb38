/*
 * Gives the client root a set of UI-facing helpers. It turns an album's performed-by text into
 * link markup, saves display preferences and raises change events, and handles deep-link URLs such
 * as account refresh, single sign-on login, share links and back-to-app activation. It also
 * creates detail, edit and browser objects bound to this root. Most state changes end in
 * NotifyChanged, which forwards to the load context so bound views refresh. Deep links that arrive
 * before the broker exists re-run the same parser on a one-shot timer, and blocking work such as
 * opening URLs or building the perf-graph page is queued to a worker thread.
 */
using Base;
using System;
using System.Collections.Generic;
using System.Globalization;
using Zalsabex.Broker.Api;
using QuameRio;
using QuameRio.Timers;
using Eldelin;
using Eldelin.Client.Models;
using Eldelin.Client.Models.FileBrowser;
using Eldelin.Web;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

namespace Eldelin.Client {
public abstract partial class RootBase
{
	// performed by link structure
	// to get text with links and logic to get performerlites not in text
	public object[] constmethod_build_performed_by_links(AlbumLite a, string style)
	{
		// Returns a two-element array: the formatted performed-by text, and the album's main
		// performers that were not linked inside that text, so the caller can show them
		// separately. A null album gives an empty string and an empty list.
		if (a is null)
			return  [ "",          new List<PerformerLite>(),       ];

		// With localized names on, the performed-by links text may already carry double-bracket
		// segments containing a pipe. When at least one is present, that text is formatted
		// directly and no leftover performers are reported.
		if (this._broker.Library.IsLocalizedNamesEnabled)
		{
			string perfby3 = brooexposure_BROKERAlbumLite.property_get_performed_by_links (a);
			Regex regex = new Regex (@"\[\[[^(\]\])]*\|[^(\]\])]*]]");
			int matches = regex.Matches (perfby3).Count;
			if (matches > 0)
			{
				return  [ ServiceLinkHelper.FormatLinksAndEscapeText (perfby3, style),		new List<PerformerLite>(),	];
			}
		}


		// first breakup text into blocks
		////////////////////////////////////////

		List<RootBase.PerformedByToken> tok_arr1 = new List<RootBase.PerformedByToken>();
		// Delimiters are searched in the lowercased copy so case is ignored, while token values
		// are sliced from the original to keep capitalization.
		string orig1 = brooexposure_BROKERAlbumLite.property_get_performed_by (a); // orig with caps
		string ss1 = orig1.ToLower();  // performed by lower
		int lastIndex1 = 0;
		while (true)
		{
			// At each position the earliest delimiter wins. On a tie at the same index, the one
			// listed first is kept because the comparison is strict. The sentinel index only
			// matters until the first hit, since a null found always takes the first match.
			string[] stuffArray = new string[] {"/", " and ", "&", " y ", " with ", ";"};

			int index1 = 1000000;
			string found = null;
			foreach (string stuff1 in stuffArray)
			{
				int found1 = ss1.IndexOf(stuff1, lastIndex1, StringComparison.Ordinal);
				if (found1 < 0)
					continue;

				if (found is null || found1 < index1)
				{
					index1 = found1;
					found = stuff1;
				}
			}

			if (found is null)
			{
				// No delimiter remains, so the rest becomes the last name token. The token list
				// therefore alternates name, delimiter, name and always ends with a name.
				tok_arr1.Add(new RootBase.PerformedByToken { Value = orig1[lastIndex1..].Trim(), });
				break;
			}

			tok_arr1.Add(new RootBase.PerformedByToken { Value = orig1[lastIndex1..index1].Trim(), });
			// Delimiters are normalized to one space on each side, so "/" becomes " / " and " and
			// " stays " and ". Example: "A/B and C" yields "A", " / ", "B", " and ", "C".
			tok_arr1.Add(new RootBase.PerformedByToken { Value = " " + orig1.Substring(index1, found.Length).Trim() + " ", IsDelimiter = true, });
			lastIndex1 = index1 + found.Length;
		}

		// then go through blocks and try to match performers
		////////////////////////////////////////////////////////

		HashSet<PerformerLite> used = new HashSet<PerformerLite>();
		StringBuilder s = new StringBuilder();
		for (int a_i = 0; a_i < tok_arr1.Count; ++a_i)
		{
			RootBase.PerformedByToken t = tok_arr1[a_i];

			bool found = false;
			if (!t.IsDelimiter)
			{
				// Longer performer names are tried first, so a name spanning delimiters, such as a
				// duo written with "&", wins over a shorter name that matches only one of its
				// parts.
				foreach (PerformerLite b in (from x in a.MainPerformers orderby x.Name.Length descending select x))
				{
					string tlocal = Instance.Localization.GetLocalizedPerformerName(b);
					// Each performer is tried against five tokens (name, delimiter, name,
					// delimiter, name), then three, then one, by comparing merge keys of the
					// localized name and the joined token text. With tokens "A", " & ", "B", a
					// performer named "A & B" matches the three-token form, and the loop then
					// skips both extra tokens.
					if (a_i + 4 <= tok_arr1.Count-1 && KeyNameHelper.DefaultMergeKey(tlocal, null) == KeyNameHelper.DefaultMergeKey(t.Value + tok_arr1[a_i+1].Value + tok_arr1[a_i+2].Value + tok_arr1[a_i+3].Value + tok_arr1[a_i+4].Value, null))
					{
						used.Add(b);
						// A various-artists performer is recorded as used, so it is left out of
						// the leftover list. But found stays false, so its text is written without
						// a link.
						if(b.IsVariousArtists)
							break;
						found = true;
						// Link markup wraps the escaped matched text as [r:id][s:style]...[/][/].
						// Advancing a_i by 4 consumes the tokens folded into this link.
						s.Append("[r:" + b.PerformerId + "][s:" + style + "]" + TextUtils.Escape(t.Value + tok_arr1[a_i+1].Value + tok_arr1[a_i+2].Value + tok_arr1[a_i+3].Value + tok_arr1[a_i+4].Value) + "[/][/]");
						a_i += 4;
						break;
					}
					else if (a_i + 2 <= tok_arr1.Count-1 && KeyNameHelper.DefaultMergeKey(tlocal, null) == KeyNameHelper.DefaultMergeKey(t.Value + tok_arr1[a_i+1].Value + tok_arr1[a_i+2].Value, null))
					{
						used.Add(b);
						if(b.IsVariousArtists)
							break;
						found = true;
						s.Append("[r:" + b.PerformerId + "][s:" + style + "]" + TextUtils.Escape(t.Value + tok_arr1[a_i+1].Value + tok_arr1[a_i+2].Value) + "[/][/]");
						a_i += 2;
						break;
					}
					else if ((KeyNameHelper.DefaultMergeKey(tlocal, null) == KeyNameHelper.DefaultMergeKey(t.Value, null)))
					{
						used.Add(b);
						if(b.IsVariousArtists)
							break;
						found = true;
						s.Append("[r:" + b.PerformerId + "][s:" + style + "]" + TextUtils.Escape(t.Value) + "[/][/]");
						break;
					}
				}
			}

			// Unmatched names and every delimiter are copied through escaped, so the output reads
			// the same as the input apart from the links.
			if (!found)
			{
				s.Append(TextUtils.Escape(t.Value));
			}
		}


		// Performers matched anywhere in the text are removed here, and the rest keep the album's
		// order.
		return  [ s.ToString(),     a.MainPerformers.Where(p => !used.Contains(p)).ToList(),       ];
	}


	/// <summary>
	/// Sends a one-entry mapping edit from a file genre to a library genre. The callback gets the
	/// result status as a string once the broker replies. The remove variant below mirrors it with
	/// RemoveMappings.
	/// </summary>
	public void method_add_genre_mapping(string filegenre, string genre, Action<string> cb)
	{
		Broker.Library.EditGenreMappings(new GenreMappingEdit {
				AddMappings = new List<GenreMapping> { new GenreMapping { LocalGenre = filegenre, Genre = genre, }, },
				}, new ResultCallback(
					res => cb((string) res.Status)));
	}
	public void method_remove_genre_mapping(string filegenre, string genre, Action<string> cb)
	{
		Broker.Library.EditGenreMappings(new GenreMappingEdit {
				RemoveMappings = new List<GenreMapping> { new GenreMapping { LocalGenre = filegenre, Genre = genre, }, },
				}, new ResultCallback(
					res => cb((string) res.Status)));
	}


	public string property_locale { get { return _locale; } }
	public bool   property_has_own_fullscreen { get { return false; } }

	// composer verbosity needs some help so users can select it (and the UI can do some things based on it)
	public ComposerVerbosity ComposerVerbosity { get {
		// Unknown or unset values fall back to Moderate, the same as the "moderate" setting.
		switch (_composer_verbosity)
		{
		case "minimal"   : return ComposerVerbosity.Minimal;
		case "moderate"  : return ComposerVerbosity.Moderate;
		case "more"      : return ComposerVerbosity.More;
		case "all"       : return ComposerVerbosity.All;
		default          : return ComposerVerbosity.Moderate;
		}
	} }

	public string property_composer_verbosity { get { return _composer_verbosity; } set {
		// The raw string is stored as given and saved before the events fire, so listeners see the
		// new value. It raises ShowHiddenChanged, so that event's listeners also run on a
		// verbosity change.
		Settings.Set("composer_verbosity", value);
		_composer_verbosity = value;
		if (ShowHiddenChanged is not null)
			ShowHiddenChanged();

		NotifyChanged(this);
	} }

	public bool ShowHidden { get { return _show_hidden; } }
	public bool property_show_hidden { get { return _show_hidden; } set {
		// Only the on state is saved, as "1". Turning it off deletes the key, so hidden items
		// default to off.
		if (value)  Settings.Set("showhidden", "1");
		else        Settings.Remove("showhidden");

		_show_hidden = value;
		if (ShowHiddenChanged is not null)
			ShowHiddenChanged();

		NotifyChanged(this);
	} }
	public event Action ShowHiddenChanged;

	public bool ShowAlbumCoversForFolders { get { return _show_album_covers_for_folders; } }
	public bool property_show_album_covers_for_folders { get { return _show_album_covers_for_folders; } set {
		// The stored sense is inverted: the key exists only as "0" when covers are turned off, so
		// a missing key means covers are shown.
		if (value)  Settings.Remove("showalbumcoversforfolders");
		else        Settings.Set("showalbumcoversforfolders", "0");

		_show_album_covers_for_folders = value;
		if (ShowAlbumCoversForFoldersChanged is not null)
			ShowAlbumCoversForFoldersChanged();

		NotifyChanged(this);
	} }
	public event Action ShowAlbumCoversForFoldersChanged;


	// "A/B" testing
	public int constmethod_get_testing_group(int group_count)
	{
		// The last serial-number character is read as a hex digit, giving 0 to 15. With
		// group_count 3, a serial ending in "b" gives 11 % 3 = 2.
		string s = Debug.SerialNumber[^1].ToString();
		try {
			return Convert.ToInt32(s, 16) % group_count;
		}
		catch (Exception e)
		{
			// Reached when that character is not a hex digit, or when group_count is zero and the
			// modulo throws. The client then falls into group zero.
			Log.WriteWarning("Could not get group number {0}", e);
			// we'll just return zero here, as it will work for most clients,
			// which will just be part of testing group zero.
			return 0;
		}
	}




	public virtual void ForceClose()
	{
		Window.ForceClose();
	}


	// native back to application stuff
	// - victrola back button
	// - services "back to app" from desktop support
	////////////////////////////////////

	protected void _ClearBackToApp()
	{
		// Clearing stops any idle-timeout timer, so it cannot fire method_activate_back_to_app
		// after the target is gone.
		_back_to_app_name = null;
		_back_to_app_url = null;
		if (_back_to_app_timer > 0)
			_engine.Timers.Remove (_back_to_app_timer);
		NotifyChanged (this);
	}

	public bool property_victrola_opened { get { return _victrola_opened; } }
	public void method_set_victrola_opened (bool opened)
	{
		_victrola_opened = opened;
		NotifyChanged(this);
	}

	public string property_sharelink_status { get { return _sharelink_status; } }
	public string property_sharelink_type { get { return _sharelink_type; } }
	public object property_sharelink_link { get { return _sharelink_link; } }
	public object property_sharelink_highlight { get { return _sharelink_highlight; } }
	/// <summary>
	/// highlight is optional: track shares pass the track here, while link holds its album.
	/// </summary>
	public void method_set_share_link (string status, string type, object link, object highlight = null)
	{
		_sharelink_status = status;
		_sharelink_type = type;
		_sharelink_link = link;
		_sharelink_highlight = highlight;
		NotifyChanged(this);
	}

	/// <summary>
	/// Dispatches a launched URL by its prefix once the scheme is removed, and returns true when
	/// the URL was recognized. Prefixes are tested in order, so a URL starting with "open" is never
	/// read as any later form. Retries pass the already-stripped url back in.
	/// </summary>
	protected bool _ParseBackToAppUrl (string url)
	{
		Log.WriteInfo  ("Url Launched: " + url);

		// strip the protocol part, if any
		int protocoleIndex = url.IndexOf ("://", StringComparison.Ordinal);
		if (protocoleIndex > -1)
		{
			url = url.Substring (protocoleIndex+3);
		}

		if (url.StartsWith ("refreshaccount", StringComparison.Ordinal))
		{

			//handle refreshing account data
			if (Broker is not null)
			{
				// The refresh result is only logged. Returning true marks the URL handled even
				// though the refresh is still running.
				Broker!.Accounts.RefreshAccountData (new ResultCallback (result =>
						{
							Log.WriteInfo ($"URL: refreshaccount: result: {result}");
						}));
			}
			else
			{
				Log.WriteInfo ("URL: refreshaccount: Broker isn't yet available. Trying again later.");
				// Refresh retries every 30 seconds until the broker appears, while login and open
				// retry after one second.
				CallingThread.Current.AddOneShotTimer (30000, () => _ParseBackToAppUrl (url));
			}

			return true;
		}
		else if (url.StartsWith ("login", StringComparison.Ordinal))
		{
			// Everything after the first '?' is parsed as the query, and its "code" value goes to
			// the SSO confirmation.
			var query = HttpUtility.ParseQueryString (url.Substring (url.IndexOf ('?') + 1), Encoding.UTF8);
			if (Broker is not null)
				Broker.Accounts.LoginSSOConfirm(query ["code"]);
			else
			{
				Log.WriteInfo ("URL: login: Broker isn't yet available. Trying again later.");
				CallingThread.Current.AddOneShotTimer (1000, () => _ParseBackToAppUrl (url));
			}
			return true;
		}
		else if (url.StartsWith ("victrola", StringComparison.Ordinal))
		{
			method_set_victrola_opened(true);
			return true;
		}
		else if (url.StartsWith ("open", StringComparison.Ordinal))
		{
			ShareLinkReadyStopwatch = Stopwatch.StartNew();
			// The part before '?' is the share type and the part after it is the share id. The
			// type's ending (album, track or artist) later picks which link is built.
			var t = url.Substring(0, url.IndexOf('?'));
			var id = url.Substring(url.IndexOf('?') + 1);
			if (Broker is not null)
				Broker.Sharing.TranslateShareLink(Instance.Broker.Accounts.Account!.GetCurrentProfile().ProfileId, t, id, new ResultCallback<TranslateShareLinkResponse>(res => {
						Log.WriteDebug("got response to translateshareid, res: {0}, share type: {1}", res, t);
						var props = new Dictionary<string, object>();
						// The resolve priority is recorded for analytics only when the translation
						// succeeded.
						if (res.IsSuccess)
						{
							Log.WriteDebug ($"AlbumId: {res.Value.AlbumId}, TrackId: {res.Value.TrackId}, ArtistId: {res.Value.ArtistId}");
							if (res.Value.ResolvePriority is not null)
								props["resolve_priority"] = res.Value.ResolvePriority.Value;
						}
						else
						{
							Log.WriteWarning ($"translatesharelink failed, status: {res}");
						}
						if (t.EndsWith ("album", StringComparison.Ordinal) && res.Value.AlbumId is not null)
						{
							Log.WriteDebug("translateshareid, is album");
							props["object_type"] = "album";
							props["object_id"] = res.Value.AlbumId.Value;
							method_set_share_link (res.Value.ResolveStatus, "album", new AlbumLink (Broker, res.Value.AlbumId.Value));
						}
						else if (t.EndsWith ("track", StringComparison.Ordinal) && res.Value.AlbumId is not null && res.Value.TrackId is not null)
						{
							Log.WriteDebug ("translateshareid, is track");
							props["object_type"] = "track";
							props["object_id"] = res.Value.TrackId.Value;
							method_set_share_link (res.Value.ResolveStatus, "track", new AlbumLink (Broker, res.Value.AlbumId.Value), new TrackLink (Broker, res.Value.TrackId.Value));
						}
						else if (t.EndsWith ("artist", StringComparison.Ordinal) && res.Value.ArtistId is not null)
						{
							Log.WriteDebug ("translateshareid, is artist");
							props["object_type"] = "artist";
							props["object_id"] = res.Value.ArtistId.Value;
							method_set_share_link (res.Value.ResolveStatus, "artist", new PerformerLink (Broker, res.Value.ArtistId.Value));
						}
						// Analytics props are set in every outcome, including failure or an
						// unmatched type. In those cases they lack the object type and id.
						Analytics.SetShareLinkAnalyticsProps (props);
					}));
			else {
				Log.WriteInfo ("URL: open: Broker isn't yet available. Trying again later.");
				CallingThread.Current.AddOneShotTimer (1000, () => _ParseBackToAppUrl (url));
				return true;
			}
			return true;
		}
		else if (url.StartsWith("activate?", StringComparison.Ordinal))
		{
			url = url.Substring(url.IndexOf('?')+1);
			var query = HttpUtility.ParseQueryString(url, Encoding.UTF8);

			int idletimeout = 0;
			string back = null;
			string name = null;

			// A missing or unparsable idle_timeout_return leaves 0, which means no automatic
			// return. Negative values are clamped to 0 just below.
			string res = query["idle_timeout_return"];
			if (res is not null)
				int.TryParse (res, out idletimeout);

			res = query["name"];
			if (res is not null)
				name = res;

			res = query["backurl"];
			if (res is not null)
				back = res;

			if (idletimeout < 0)
				idletimeout = 0;

			// Both name and backurl are required. Without either, the URL is reported as not
			// handled and the previous back-to-app state is kept.
			if (name is null)
				return false;

			if (back is null)
				return false;

			// the return address has to be an absolute URL, not a local or network file path
			if (!Uri.TryCreate (back, UriKind.Absolute, out Uri backUri) || backUri.IsFile || backUri.IsUnc)
				return false;

			_back_to_app_name = name;
			_back_to_app_url = back;
			// Any earlier timer is removed so only one idle watcher runs at a time.
			if (_back_to_app_timer > 0)
				_engine.Timers.Remove (_back_to_app_timer);

			if (idletimeout > 0)
			{
				// Every 200 ms the engine's idle time is compared with the timeout in
				// milliseconds. Once it is exceeded, activation clears the state, which also
				// removes this timer, so it fires once.
				_back_to_app_timer = _engine.Timers.AddRepeating (200, (long pass) => {
					if (_engine.IdleTimeMilliseconds > idletimeout)
						method_activate_back_to_app();
				});
			}

			NotifyChanged(this);
			return true;
		}
		return false;
	}

	public string property_back_to_app_name { get { return _back_to_app_name; } }
	public string property_back_to_app_url { get { return _back_to_app_url; } }
	public void method_clear_back_to_app() { _ClearBackToApp(); }

	public void method_activate_back_to_app()
	{
		// The url is captured first because _ClearBackToApp nulls the field.
		string url = _back_to_app_url;
		_ClearBackToApp();
		if (url is null)
			return;

		method_open_web_url(url);
	}






	/// <summary>
	/// The detail factories differ only in the flag passed to the constructor: false here, true in
	/// the _basic variants below. Each call returns a new instance bound to this root.
	/// </summary>
	public AlbumDetail method_create_album_detail()
	{
		return new AlbumDetail(this, false);
	}

	public PerformerDetail method_create_performer_detail()
	{
		return new PerformerDetail(this, false);
	}

	public WorkDetail method_create_work_detail()
	{
		return new WorkDetail(this, false);
	}

	public AlbumDetail method_create_album_detail_basic()
	{
		return new AlbumDetail(this, true);
	}

	public PerformerDetail method_create_performer_detail_basic()
	{
		return new PerformerDetail(this, true);
	}

	public WorkDetail method_create_work_detail_basic()
	{
		return new WorkDetail(this, true);
	}

	/// <summary>
	/// Each edit factory returns a fresh editor bound to this root; nothing is cached or shared
	/// between calls.
	/// </summary>
	public TrackEdit method_create_track_edit()
	{
		return new TrackEdit(this);
	}

	public WorkEdit method_create_work_edit()
	{
		return new WorkEdit(this);
	}

	public AlbumEdit method_create_album_edit()
	{
		return new AlbumEdit(this);
	}

	public PerformerEdit method_create_performer_edit()
	{
		return new PerformerEdit(this);
	}

	public GenreEdit method_create_genre_edit()
	{
		return new GenreEdit(this);
	}

	public MultiTrackEdit method_create_multi_track_edit()
	{
		return new MultiTrackEdit(this);
	}

	public MultiWorkEdit method_create_multi_work_edit()
	{
		return new MultiWorkEdit(this);
	}

	public MultiAlbumEdit method_create_multi_album_edit()
	{
		return new MultiAlbumEdit(this);
	}

	public ManyTrackEdit method_create_many_track_edit()
	{
		return new ManyTrackEdit(this);
	}

	public ManyWorkEdit method_create_many_work_edit()
	{
		return new ManyWorkEdit(this);
	}

	public ManyAlbumEdit method_create_many_album_edit()
	{
		return new ManyAlbumEdit(this);
	}

	public RevertAlbumEdit method_create_revert_album_edit()
	{
		return new RevertAlbumEdit(this);
	}

	public RevertWorkEdit method_create_revert_work_edit()
	{
		return new RevertWorkEdit(this);
	}

	public RevertTrackEdit method_create_revert_track_edit()
	{
		return new RevertTrackEdit(this);
	}

	public RevertPerformerEdit method_create_revert_performer_edit()
	{
		return new RevertPerformerEdit(this);
	}

	// font scale users preference
	public string property_user_font_scale_preference
	{
		// With no stored engine preference, the value reads as "default".
		get { return _engine.FontScaleUserPreference ?? "default"; }
		set
		{
			// The engine value is set before saving, so the next read reflects it at once.
			_engine.FontScaleUserPreference = value;
			Settings.Set("font_scale_user_preference", value);
			NotifyChanged(this);
		}
	}

	public void NotifyChanged(object o)
	{
		// Every property setter in this class sends its change notification through here to the
		// load context.
		LoadContext.BrooContext.NotifyChanged(o);
	}

	/// <summary>
	/// Bundles the server's logs into a zip and opens them with the perf-graphs tool:
	/// the zip is base64-embedded into a temp copy of the tool's HTML template (a script
	/// tag injected before the last </body>), which is then opened via a file:// URL.
	/// </summary>
	public void method_open_perf_graphs()
	{
		// All file and zip work runs on a worker thread. Any exception is logged and the call just
		// returns.
		ThreadUtil.QueueUserWorkItem (_ => {
				try
				{
					// A null SourceRoot becomes an empty string, so the template path then
					// resolves relative to the working directory.
					var tpl = Path.Combine (Utils.SourceRoot ?? "", "scripts", "zalsabex-stat-graph", "index.html");
					if (!File.Exists (tpl))
					{
						Log.WriteWarning ("[perfgraphs] tool template not found: " + tpl);
						return;
					}

					// The log folder is found from the parent of the local application data
					// directory, under the app folder with the app-name modifier.
					var root = Path.GetDirectoryName (Utils.GetLocalApplicationDataDirectory());
					var logDir = Path.Combine (Path.Combine (root, "VelneNia" + Utils.AppNameModifier), "Logs");
					var logs = Directory.Exists (logDir) ? Directory.GetFiles (logDir, "VelneNia_log*.txt") : new string[0];
					if (logs.Length == 0)
					{
						Log.WriteWarning ("[perfgraphs] no VelneNia_log*.txt under " + logDir);
						return;
					}

					using (var mem = new MemoryStream())
					{
						// leaveOpen is true, so disposing the archive writes its central directory
						// into mem without closing it. mem.Position is then reset so the copy
						// reads from the start.
						using (var arch = new ZipArchive (mem, ZipArchiveMode.Create, true))
						{
							foreach (var f in logs)
							{
								var e = arch.CreateEntry (Path.GetFileName (f), CompressionLevel.Fastest);
								// Logs are opened with FileShare.ReadWrite so files still being
								// written by the running logger can be read.
								using (var es = e.Open())
								using (var fs = new FileStream (f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
									fs.CopyTo (es);
							}
						}
						mem.Position = 0;

						var html = File.ReadAllText (tpl);
						// The last </body> is used so the script lands at the end of the document
						// even if earlier text contains that tag.
						var bodyIndex = html.LastIndexOf ("</body>", StringComparison.Ordinal);
						if (bodyIndex < 0)
						{
							Log.WriteWarning ("[perfgraphs] template has no </body>: " + tpl);
							return;
						}

						// a fresh file per invocation, sweeping stale ones (older than a few seconds) first
						var tmpdir = Path.GetTempPath();
						try
						{
							// Earlier pages older than five seconds are deleted, so a fresh file
							// that a browser may still be loading is kept. Failures such as locked
							// files are ignored.
							var stale = DateTime.UtcNow.AddSeconds (-5);
							foreach (var old in Directory.GetFiles (tmpdir, "zalsabex-statgraph-*.html"))
							{
								if (File.GetLastWriteTimeUtc (old) < stale)
									File.Delete (old);
							}
						}
						catch { }
						var out1 = Path.Combine (tmpdir, "zalsabex-statgraph-" + Guid.NewGuid().ToString ("N") + ".html");
						using (var outStream = new FileStream (out1, FileMode.Create, FileAccess.Write))
						{
							// The writer uses UTF-8 without a byte order mark and leaves outStream
							// open. It is flushed before the base64 stream writes to outStream
							// directly, because otherwise buffered HTML would land after the zip
							// data.
							using (var w = new StreamWriter (outStream, new UTF8Encoding (false), 65536, true))
							{
								w.Write (html.Substring (0, bodyIndex));
								w.Write ("<script>window.__statgraph={name:\"Logs-broker_local.zip\",alias:\"this instance\",zipB64:\"");
								w.Flush();
								// the zip is base64-encoded straight into the file
								using (var b64 = new CryptoStream (outStream, new ToBase64Transform(), CryptoStreamMode.Write, true))
									mem.CopyTo (b64);
								// Disposing the CryptoStream above flushes the final padded base64
								// block before the closing quote and tags are written.
								w.Write ("\"};</script>\n</body>");
								w.Write (html.Substring (bodyIndex + "</body>".Length));
							}
						}
						// Size is logged in megabytes with one decimal, using invariant culture.
						Log.WriteInfo ($"[perfgraphs] wrote {out1} ({(new FileInfo (out1).Length / (1024.0 * 1024.0)).ToString ("0.0", CultureInfo.InvariantCulture)}MB from {logs.Length} log files) — opening in browser");
						// The temp path is turned into a file URI and opened like any web URL.
						method_open_web_url (new Uri (out1).AbsoluteUri);
					}
				}
				catch (Exception e)
				{
					Log.WriteException ("[perfgraphs] failed to build/open perf graphs", e);
				}
			});
	}


	public void method_open_web_url(string s)
	{
		Debug.WriteInfo("[client] opening web url " + s);
		// The shell launch runs on a worker thread, and failures are only logged. With
		// UseShellExecute the OS picks the handler for the URL or file. Disposing the Process
		// object releases the handle without closing the launched program.
		ThreadUtil.QueueUserWorkItem(_ => {
				try
				{
					// open URL in new process with the "useShellExecute" flag
					using (Process p = new Process())
					{
						p.StartInfo.FileName = s;
						p.StartInfo.UseShellExecute = true;
						p.Start();
					}
				}
				catch(Exception e)
				{
					Log.WriteException("error attempting to open URL " + s, e);
				}
			});
	}

	/// <summary>
	/// Set by the embedding host to receive SSO URLs instead of opening them in the browser.
	/// </summary>
	public static Action<string> SSOUrlInterceptor { get; set; }

	/// <summary>
	/// Called by a host when a deep-link URL arrives after startup.
	/// Returns true if the URL was recognized (victrola, login, activate, open-link, etc.).
	/// </summary>
	public bool HandleDeepLink(string url)
	{
		return _ParseBackToAppUrl(url);
	}

	public void method_open_sso_url(string url)
	{
		// The interceptor is static, so a host that sets it redirects SSO URLs for every root
		// instance.
		if (SSOUrlInterceptor is not null)
			SSOUrlInterceptor(url);
		else
			method_open_web_url(url);
	}

	public void method_share_text (string s)
	{
	}

	public Sooid constmethod_sooid_parse (string s)
	{
		return Sooid.Parse (s);
	}

	public string property_display_version { get { return Debug.Version.DisplayValue; } }
	public string property_version_branch { get { return Debug.Version.Branch; } }
	public string property_branding { get { return Branding; } }

	public string Branding { get; private set; }

	public string property_os_version { get { return Utils.OSVersion; } }

	public bool constmethod_is_path_rooted (string path)
	{
		return Path.IsPathRooted(path);
	}

	public void method_register_about_box_handler                   (Action cb) { _gotoabouthandler      = cb; }
	public void method_register_preferences_handler                 (Action cb) { _gotopreferenceshandler = cb; }
	public void method_register_help_handler                        (Action cb) { _gotohelphandler        = cb; }
	public void method_register_wma_warning_handler                 (Action cb) { _wmawarninghandler      = cb; }
	public void method_register_post_notifications_permission_handler(Action cb)
	{
		_postNotificationsWarningGate.Register(cb);
	}

	public void InvokePostNotificationsPermissionHandler()
	{
		// Invoke returns false when the gate suppresses the call. Per the log, that happens when
		// it already ran in this process or no handler is registered yet.
		if (!_postNotificationsWarningGate.Invoke())
			Log.WriteInfo("[client/root] post_notifications warning suppressed (already shown this process, or no handler registered yet)");
	}

	public bool IsDevEnvironment { get { return Utils.IsDevEnvironment; } }
	public bool property_is_dev_environment { get { return IsDevEnvironment; } }

	public bool property_has_post_notifications_permission { get { return true; } }

	public string property_serial_number { get { return Debug.SerialNumber; } }
	public string property_os { get { return "windows"; } }


	/// <summary>
	/// Each browser factory returns a new browser bound to this root, and the caller owns the
	/// returned object.
	/// </summary>
	public FileBrowser method_new_file_browser()
	{
		return new FileBrowser(this);
	}

	public PlaylistBrowser method_new_playlist_browser()
	{
		return new PlaylistBrowser(this);
	}

	public PlaylistImprover method_new_playlist_improver(Playlist pl, string type)
	{
		// The improver gets the playlist and type string unchanged.
		return new PlaylistImprover(this, pl, type);
	}

	public ComposerBrowser method_new_composer_browser()
	{
		return new ComposerBrowser(this);
	}

	public WorkBrowser method_new_work_browser()
	{
		return new WorkBrowser(this);
	}

	public PerformerBrowser method_new_performer_browser() {
		return new PerformerBrowser (this);
	}

	public AlbumBrowser method_new_album_browser()
	{
		return new AlbumBrowser(this);
	}

	public TrackBrowser method_new_track_browser()
	{
		return new TrackBrowser(this);
	}

	public HistoryBrowser method_new_history_browser()
	{
		return new HistoryBrowser(this);
	}

	public GenreBrowser method_new_genre_browser()
	{
		return new GenreBrowser(this);
	}

	public TagBrowser method_new_tag_browser()
	{
		return new TagBrowser(this);
	}

	public ChannelBrowser method_new_channel_browser()
	{
		return new ChannelBrowser(this);
	}

	public CountryBrowser method_new_country_browser()
	{
		return new CountryBrowser(this);
	}

	public PlaceBrowser method_new_place_browser()
	{
		return new PlaceBrowser(this);
	}

	public LabelBrowser method_new_label_browser()
	{
		return new LabelBrowser(this);
	}

	public CreditRoleBrowser method_new_credit_role_browser()
	{
		return new CreditRoleBrowser(this);
	}

	public VirtualTrackBrowser method_new_virtual_track_browser()
	{
		return new VirtualTrackBrowser (this);
	}

	public VirtualWorkBrowser method_new_virtual_work_browser()
	{
		return new VirtualWorkBrowser (this);
	}

	public VirtualAlbumBrowser method_new_virtual_album_browser()
	{
		return new VirtualAlbumBrowser (this);
	}

	public VirtualPerformerBrowser method_new_virtual_performer_browser()
	{
		return new VirtualPerformerBrowser (this);
	}

	public VirtualComposerBrowser method_new_virtual_composer_browser()
	{
		return new VirtualComposerBrowser (this);
	}

	public VirtualPeopleBrowser method_new_virtual_people_browser()
	{
		return new VirtualPeopleBrowser (this);
	}

	public VirtualHistoryBrowser method_new_virtual_history_browser()
	{
		return new VirtualHistoryBrowser (this);
	}

	public VirtualFolderItemBrowser method_new_virtual_folder_item_browser()
	{
		return new VirtualFolderItemBrowser (this);
	}
}
}
