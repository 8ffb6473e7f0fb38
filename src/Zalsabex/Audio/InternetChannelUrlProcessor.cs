using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Base;

namespace Zalsabex.Audio
{
	/// <summary>
	/// Walks an internet channel's URLs and hands out the stream URLs behind them, one per call. A
	/// playlist (PLS, M3U, ASX, XSPF) is fetched and its entries are walked in its place, ahead of
	/// the URLs still waiting; a redirect is followed; anything else is a stream. At most maxfetches
	/// URLs are looked at; after that, or when none is left, the callback gets null.
	/// </summary>
	public class InternetChannelUrlProcessor
	{
		const int MaxPlaylistBytes = 64 * 1024;

		readonly object _lock = new object();
		readonly UserAgent _useragent;
		readonly LinkedList<string> _pending;
		readonly HashSet<string> _seen = new HashSet<string>(StringComparer.Ordinal);
		int _fetchesleft;

		public InternetChannelUrlProcessor(UserAgent useragent, IEnumerable<string> urls, int maxfetches)
		{
			_useragent = useragent;
			_pending = new LinkedList<string>(urls);
			_fetchesleft = maxfetches;
		}

		/// <summary>
		/// The lookups run on a pool thread; cb_url runs on the calling thread, after delayms.
		/// </summary>
		public void GetNextStreamUrl(Action<string> cb_url, int delayms)
		{
			var cx = CallingThread.Current;
			cx.DoThreadPoolWork(_ =>
			{
				if (delayms > 0)
					Thread.Sleep(delayms);
				string url;
				lock (_lock)
					url = _Next();
				cx.Post(() => cb_url(url));
			});
		}

		string _Next()
		{
			while (_pending.Count > 0 && _fetchesleft > 0)
			{
				string url = _pending.First.Value.Trim();
				_pending.RemoveFirst();
				if (url.Length == 0 || !_seen.Add(url))
					continue;
				_fetchesleft--;

				if (InternetEgress.IsBlockedUrlLiteral(url))
				{
					Log.WriteWarning("[radio] url refused by egress policy: " + url);
					continue;
				}

				Uri uri;
				if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
					continue;
				// Only http(s) can hold a playlist; other schemes (mms, rtsp, ...) go to the player
				// as they are.
				if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
					return url;

				string path = uri.AbsolutePath.ToLowerInvariant();
				if (path.EndsWith(".m3u8", StringComparison.Ordinal))
					return url;

				try
				{
					if (_Resolve(uri))
						return url;
				}
				catch (HttpRequestException)
				{
					// A Shoutcast server answers "ICY 200 OK", which is no HTTP status line: it is a
					// stream, and the player's own request reads it.
					return url;
				}
				catch (Exception ex)
				{
					Log.WriteWarning("[radio] failed to look at " + url + ": " + ex.Message);
				}
			}
			return null;
		}

		/// <summary>
		/// True when uri is a stream. Otherwise the URLs it leads to (a redirect's target, a
		/// playlist's entries) are put in front of the pending ones.
		/// </summary>
		bool _Resolve(Uri uri)
		{
			InternetEgress.PinnedOrNull(uri.Host);

			using (var handler = new HttpClientHandler { AllowAutoRedirect = false })
			using (var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(15) })
			using (var req = new HttpRequestMessage(System.Net.Http.HttpMethod.Get, uri))
			{
				if (_useragent?.External != null)
					req.Headers.TryAddWithoutValidation("User-Agent", _useragent.External);
				using (var resp = client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult())
				{
					int code = (int)resp.StatusCode;
					if (code >= 300 && code < 400)
					{
						var add = InternetChannelRedirect.SnapshotAdd(
							() => resp.Headers.Location == null ? null : new Uri(uri, resp.Headers.Location).ToString(),
							u => _pending.AddFirst(u));
						add?.Invoke();
						return false;
					}
					if (!resp.IsSuccessStatusCode)
						throw new WebException("HTTP " + code);

					string type = resp.Content.Headers.ContentType?.MediaType?.ToLowerInvariant() ?? "";
					string path = uri.AbsolutePath.ToLowerInvariant();
					bool listtype = type.Contains("mpegurl") || type.Contains("scpls") || type.Contains("x-ms-asf") ||
						type.Contains("x-ms-asx") || type.Contains("x-ms-wax") || type.Contains("xspf") || type.StartsWith("text/", StringComparison.Ordinal) ||
						path.EndsWith(".pls", StringComparison.Ordinal) || path.EndsWith(".m3u", StringComparison.Ordinal) ||
						path.EndsWith(".asx", StringComparison.Ordinal) || path.EndsWith(".xspf", StringComparison.Ordinal);
					if (!listtype)
						return true;

					string body = _ReadBody(resp.Content.ReadAsStream());
					// HLS playlists are streams in their own right.
					if (body.Contains("#EXT-X-"))
						return true;
					var entries = ParsePlaylist(body).Select(x => _Absolute(uri, x)).Where(x => x != null).ToList();
					for (int i = entries.Count - 1; i >= 0; --i)
						_pending.AddFirst(entries[i]);
					return false;
				}
			}
		}

		static string _ReadBody(Stream s)
		{
			var ms = new MemoryStream();
			var buf = new byte[8192];
			int n;
			while (ms.Length < MaxPlaylistBytes && (n = s.Read(buf, 0, (int)Math.Min(buf.Length, MaxPlaylistBytes - ms.Length))) > 0)
				ms.Write(buf, 0, n);
			return Encoding.UTF8.GetString(ms.ToArray());
		}

		static string _Absolute(Uri baseuri, string entry)
		{
			Uri u;
			return Uri.TryCreate(baseuri, entry.Trim(), out u) ? u.ToString() : null;
		}

		static readonly Regex _asxref = new Regex("<ref\\s+href\\s*=\\s*\"([^\"]+)\"", RegexOptions.IgnoreCase);
		static readonly Regex _xspflocation = new Regex("<location>\\s*([^<]+?)\\s*</location>", RegexOptions.IgnoreCase);

		/// <summary>
		/// The entries of a PLS, ASX, XSPF or M3U playlist, in their order.
		/// </summary>
		internal static IList<string> ParsePlaylist(string body)
		{
			var ret = new List<string>();
			string trimmed = body.TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
			if (trimmed.StartsWith("[playlist]", StringComparison.OrdinalIgnoreCase))
			{
				foreach (var line in trimmed.Split('\n'))
				{
					var l = line.Trim();
					int eq = l.IndexOf('=');
					if (eq > 4 && l.StartsWith("file", StringComparison.OrdinalIgnoreCase))
						ret.Add(l.Substring(eq + 1).Trim());
				}
			}
			else if (trimmed.StartsWith("<asx", StringComparison.OrdinalIgnoreCase))
			{
				foreach (Match m in _asxref.Matches(trimmed))
					ret.Add(WebUtility.HtmlDecode(m.Groups[1].Value));
			}
			else if (trimmed.StartsWith("<?xml", StringComparison.OrdinalIgnoreCase) || trimmed.StartsWith("<playlist", StringComparison.OrdinalIgnoreCase))
			{
				foreach (Match m in _xspflocation.Matches(trimmed))
					ret.Add(WebUtility.HtmlDecode(m.Groups[1].Value));
			}
			else
			{
				foreach (var line in trimmed.Split('\n'))
				{
					var l = line.Trim();
					if (l.Length > 0 && !l.StartsWith("#", StringComparison.Ordinal))
						ret.Add(l);
				}
			}
			return ret;
		}
	}
}
