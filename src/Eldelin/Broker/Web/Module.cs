/*
 * Serves static files from one webroot directory for GET and HEAD requests whose path starts with
 * "/web" or "/display". The constructor fixes the webroot once. HandleWebRequest strips the
 * prefix, joins the remaining segments onto the webroot, redirects a directory or picks its index
 * file, then sends the whole file or one requested byte range. Every reply passes through a
 * Respond overload, which writes a trace line before handing status and body to the transaction's
 * response. TryGetUrl builds links back into this module from the server's HTTP port and the first
 * prefix.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using Base;
using Logc;
using Zalsabex.Http;
using HttpMethod = Zalsabex.Http.HttpMethod;
using HttpStatusCode = Zalsabex.Http.HttpStatusCode;

namespace Eldelin.Broker.Web {
	public class Module : SharedRequestProcessor<Module, MiscThread> {
		readonly State _state;
		string _webroot;
		/// <summary>
		/// Read once when the module is built, so later changes to the bit are not seen here. When
		/// false, any path segment equal to "2" gets a 404.
		/// </summary>
		readonly bool _display2_enabled = Bits.Get("zalsabex.broker.display2.enabled").GetBool();
		Logger Log = new Logger("web", "webdebug", "zalsabex.broker.web_debug");

		readonly string[] IndexFiles = new[] { "index.html" };

		public Module(State state) {
			_state = state;

			if (Utils.SourceRoot != null) {
				//# Debug mode: serve files directly from the source checkout.
				_webroot = PathUtils.Combine(
					Utils.SourceRoot, "Broker", "Core", "webroot");
			} else {
				// Every search path is checked without stopping, so the last one holding a
				// "webroot" directory wins. If none does, _webroot stays null and every request
				// gets a 500.
				foreach (var dir in Utils.ResourceSearchPaths) {
					var candidate = System.IO.Path.Combine(
					dir, "webroot");
					if (System.IO.Directory.Exists(candidate))
						_webroot = candidate;
				}
			}
		}

		public bool TryGetBaseUrl(IPAddress clientip, out string baseurl) {
			return TryGetUrl(clientip, "", out baseurl);
		}

		public bool TryGetUrl(IPAddress clientip, string relpath, out string baseurl) {
			IPAddress ip;
			if (IPAddresses.TryGetLocalInterfaceAddress(clientip, out ip)) {
				baseurl = $"http://{ip}:{HttpPort}{Prefixes[0]}/{relpath.TrimStart('/')}";
				return true;
			} else {
				baseurl = null;
				return false;
			}
		}

		public int HttpPort {
			get { return _state.Server.HttpPort; }
		}

		/// <summary>
		/// Returns a new array on each call. The order matters: HandleWebRequest uses the first
		/// prefix that matches, and TryGetUrl always uses the first entry.
		/// </summary>
		public string[] Prefixes {
			get { return new[] { "/web", "/display" }; }
		}

		///
		/// Handle a new web request
		///
		internal void HandleWebRequest(HttpTransaction tx) {
			var path = _webroot;
			if (path == null) {
				Log.WriteWarning($"Received {tx.Request.Method} request for {tx.Request.Path}, but webroot = null. Returning 500");
				Respond(tx, HttpStatusCode.InternalServerError);
				return;
			}

			var method = tx.Request.Method;

			// Any other method is answered with 404, not 405.
			if (method != HttpMethod.Get && method != HttpMethod.Head) {
				Respond(tx, HttpStatusCode.NotFound);
				return;
			}

			// relPath stays null when no prefix matches, and that is answered with 400. For
			// "/display/foo/bar.js" it becomes "foo/bar.js".
			string relPath = null;
			foreach (var prefix in Prefixes) {
				if (tx.Request.Path.StartsWith(prefix, StringComparison.Ordinal)) {
					relPath = tx.Request.Path.Substring(prefix.Length).TrimStart('/');
					break;
				}
			}
			if (relPath == null) {
				Respond(tx, HttpStatusCode.BadRequest);
				return;
			}

			// Refuses any raw path that holds "..", even inside a file name, before any segment is
			// joined onto the webroot.
			if (tx.Request.Path.Contains("..")) {
				Respond(tx, HttpStatusCode.BadRequest);
				return;
			}

			var filename = _webroot;
			// Empty segments from doubled slashes are dropped. A segment that Path.IsPathRooted
			// accepts would make Path.Combine discard everything before it, so such a segment is
			// refused with 400.
			foreach (var t in relPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)) {
				if (!_display2_enabled && t == "2") {
					Log.WriteWarning("Display 2 is not enabled, but " + t + " was requested");
					Respond(tx, HttpStatusCode.NotFound);
					return;
				}
				if (System.IO.Path.IsPathRooted(t)) {
					Respond(tx, HttpStatusCode.BadRequest);
					return;
				}

				filename = System.IO.Path.Combine(filename, t);
			}

			// A directory requested without a trailing slash is redirected with 301 to the same
			// path plus "/". With the slash, the first index file found replaces filename. If
			// there is none, filename stays the directory, FileInfo reports it missing, and the
			// reply is 404.
			if (new DirectoryInfo(filename).Exists) {
				if (tx.Request.Path.EndsWith("/", StringComparison.Ordinal)) {
					//# check for an index file
					foreach (var f in IndexFiles) {
						var f2 = System.IO.Path.Combine(filename, f);
						if (File.Exists(f2)) {
							filename = f2;
							break;
						}
					}
				} else {
					//# redirect!
					tx.Response.Headers.SetHeader("Location", (tx.Request.Path + "/"));
					Respond(tx, HttpStatusCode.MovedPermanently);
					return;
				}
			}

			var fi = new FileInfo(filename);
			if (fi.Exists) {
				try {
					tx.Response.Headers.ContentType = MimeTypes.GetMimeType(filename);
					// Holds the app name and the version's machine value, or "0" when
					// Debug.Version is null.
					tx.Response.Headers.SetHeader("Server", (Utils.AppNameWithModifier + "/" + (Debug.Version == null ? "0" : Debug.Version.MachineValue.ToString())));
					// Date and Last-Modified use the RFC 1123 layout with the invariant culture,
					// so day and month names stay English whatever the machine locale is.
					tx.Response.Headers.SetHeader("Date", DateTime.UtcNow.ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'", CultureInfo.InvariantCulture));
					tx.Response.Headers.SetHeader("Accept-Ranges", "bytes");
					tx.Response.Headers.SetHeader("Last-Modified", fi.LastWriteTimeUtc.ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'", CultureInfo.InvariantCulture));
					// better for kiosk mode in boot2electron
					tx.Response.Headers.SetHeader("Access-Control-Allow-Origin", "*");
					// Only .html files, matched without regard to case, get a Cache-Control
					// header. It makes clients revalidate before reusing a cached page.
					if (filename.EndsWith(".html", StringComparison.OrdinalIgnoreCase)) {
						tx.Response.Headers.SetHeader("Cache-Control", "no-cache, must-revalidate");
					}

					if (method == HttpMethod.Head) {
						tx.Response.Headers.ContentLength = fi.Length;
						Respond(tx, HttpStatusCode.OK);
						return;
					} else if (method == HttpMethod.Get) {
						//# check if we can return early
						if (tx.Request.Headers.TryGetValue("If-Modified-Since", out var v)) {
							// A header that fails to parse is ignored and the full file is sent. A
							// parsed date is taken as UTC, and the reply is 304 when the file's
							// last write is no later than that date.
							if (DateTime.TryParse(v, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var lastmodified)) {
								if (fi.LastWriteTimeUtc <= lastmodified) {
									Respond(tx, HttpStatusCode.NotModified);
									return;
								}
							}
						}

						// Loads the whole file into bb. bb is released by the second callback
						// given to BeginResponse.
						var bb = ByteBuffer.FromFile(filename);

						HttpStatusCode status;
						long count;
						var offset = (long)0;

						var range = tx.Request.Headers.Range;
						// With a 1000-byte file and a range at offset 900 for 200 bytes, count is
						// clipped to 100 and the reply is 206 with Content-Range 900, 100, 1000.
						// With no count, count is 1000 - 900 = 100. An offset of 1000 or more gets
						// 416.
						if (range != null) {
							if (range.Offset >= bb.Length) {
								Respond(tx, HttpStatusCode.RequestedRangeNotSatisfiable);
								return;
							}

							offset = range.Offset;

							if (range.Count != null)
								count = (long)range.Count;
							else
								count = bb.Length - range.Offset;

							if (range.Offset + count > bb.Length)
								count = bb.Length - range.Offset;

							status = HttpStatusCode.PartialContent;
							tx.Response.Headers.ContentRange = new HttpContentRange(range.Offset, count, bb.Length);
						} else {
							count = bb.Length;
							status = HttpStatusCode.OK;
						}

						tx.Response.Headers.ContentLength = count;

						LogRequest(tx, status, count + " bytes");
						// Hands the body over as one buffer marked as the last, then releases bb
						// in the completion callback.
						tx.Response.BeginResponse(status, buf => {
							buf.Buffer = bb.Data;
							buf.Offset = (int)offset;
							buf.Count = (int)count;
							buf.IsLastBuffer = true;
							buf.Complete();
						}, () => {
							bb.Release();
						});
					} else {
						// Only GET and HEAD reach this point, because other methods were already
						// answered with 404 above.
						throw new InvalidOperationException();
					}
				} catch (FileNotFoundException ex) {
					Log.WriteWarning("error serving " + relPath + ": " + ex.Message);
					Respond(tx, HttpStatusCode.BadRequest);
				} catch (Exception ex) {
					Log.WriteWarning("error serving " + relPath + ": " + ex.Message);
					Respond(tx, HttpStatusCode.InternalServerError);
				}
			} else {
				Respond(tx, HttpStatusCode.NotFound);
			}
		}

		/// <summary>
		/// Writes one trace line with the request path, the numeric status and an optional body
		/// description, e.g. "/web/app.js =&gt; 200 120 bytes in".
		/// </summary>
		void LogRequest(HttpTransaction tx, HttpStatusCode status, string bodydesc = null) {
			Log.WriteTrace($"{tx.Request.Path} => {(int)status} {bodydesc} in");
		}

		/// <summary>
		/// Runs body through String.Format with ps before logging its length in characters. Literal
		/// braces in body must be written as {{ and }}, or the formatting throws a FormatException.
		/// </summary>
		public void Respond(HttpTransaction tx, HttpStatusCode status, string body, params object[] ps) {
			body = String.Format(body, ps);
			LogRequest(tx, status, body.Length + " chars");
			tx.Response.Respond(status, body);
		}

		public void Respond(HttpTransaction tx, HttpStatusCode status, string body) {
			LogRequest(tx, status, body.Length + " chars");
			tx.Response.Respond(status, body);
		}

		public void Respond(HttpTransaction tx, HttpStatusCode status, byte[] body) {
			LogRequest(tx, status, body.Length + " bytes");
			tx.Response.Respond(status, body);
		}

		public void Respond(HttpTransaction tx, HttpStatusCode status, Stream body) {
			LogRequest(tx, status, "streaming");
			tx.Response.Respond(status, body);
		}

		public void Respond(HttpTransaction tx, HttpStatusCode status, Stream body, long tocopy) {
			LogRequest(tx, status, "streaming: " + tocopy + " bytes");
			tx.Response.Respond(status, body, tocopy);
		}

		/// <summary>
		/// Sends a reply with a status only. Its log line has an empty body description.
		/// </summary>
		public void Respond(HttpTransaction tx, HttpStatusCode status) {
			LogRequest(tx, status);
			tx.Response.Respond(status);
		}
	}
}
