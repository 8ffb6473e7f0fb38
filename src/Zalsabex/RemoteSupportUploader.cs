/*
 * Uploads a stream to an HTTP endpoint in steps selected by the "action" query value. Start POSTs
 * "init" with the file name. Finish later POSTs "starting" and then PUTs the stream as "upload".
 * The "pushtrace" command-line option turns on tracing for each request. Responses are disposed
 * unread.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Zalsabex.Moo;
using Base;
using System;
using System.IO;

namespace Zalsabex
{
	public class RemoteSupportUploader
	{
		string _filename;
		string _uploadurl;

		public RemoteSupportUploader (string filename, string uploadurl)
		{
			_filename = filename;
			_uploadurl = uploadurl;
		}

		public async Task Start()
		{
			// Failures here propagate to the caller, unlike in Finish.
			using ( await EasyHttp.QueryAsync(HttpMethod.Post, new EasyHttp.Params {
				Trace = CommandLine.Get ("pushtrace") != null,
				UrlQueryString = new Dictionary<string, string> {
					{"action","init"},
					{"filename",_filename}
				},
				Url = _uploadurl
			})) {
			}
		}

		public async Task Finish(Stream stream)
		{
			try {
				var query = new Dictionary<string,string> {
					{"action","starting"}
				};
				// A stream that cannot seek has no usable Length, so "size" is left out of the
				// query.
				if (stream.CanSeek) {
					query["size"] = stream.Length.ToString ();
				}
				using ( await EasyHttp.QueryAsync(HttpMethod.Post, new EasyHttp.Params {
					Trace = CommandLine.Get ("pushtrace") != null,
					Url = _uploadurl,
					UrlQueryString = query
				})) {
				}
				using (await EasyHttp.QueryAsync(HttpMethod.Put, new EasyHttp.Params {
					Trace = CommandLine.Get ("pushtrace") != null,
					Url = _uploadurl,
					UrlQueryString = new Dictionary<string, string> {
						{"action", "upload"}
					},
					Content = EasyHttp.ContentFromStream(stream, "application/octet-stream")
				}))
				{
				}
			} catch (Exception ex) {
				// Failures in any of the requests end here, so the awaiting caller sees the task
				// complete normally.
				Log.WriteError (ex.ToString ());
			}
		}
	}
}
