using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Zalsabex.Audio
{
	/// <summary>
	/// Tests whether an internet channel's URLs lead to a stream: the URLs are walked with
	/// InternetChannelUrlProcessor (playlists and redirects resolved, at most maxfetches looked at)
	/// and each stream URL is requested with the ICY metadata header. The first that answers 2xx
	/// with an audio or ICY stream gives the result, its name and website taken from the icy-name
	/// and icy-url headers. cb_result runs on the calling thread.
	/// </summary>
	public static class InternetChannelTester
	{
		public sealed class TestResult
		{
			public bool IsSuccess { get; init; }
			public string Url { get; init; }
			public string Name { get; init; }
			public string Website { get; init; }
		}

		public static void TestChannel(UserAgent useragent, IEnumerable<string> urls, Action<TestResult> cb_result, int maxfetches)
		{
			var cx = CallingThread.Current;
			var proc = new InternetChannelUrlProcessor(useragent, urls, maxfetches);

			void Next()
			{
				proc.GetNextStreamUrl(async url =>
				{
					if (url == null)
					{
						cb_result(new TestResult { IsSuccess = false });
						return;
					}
					var result = await Task.Run(() => TestUrl(useragent, url));
					cx.Post(() =>
					{
						if (result.IsSuccess)
							cb_result(result);
						else
							Next();
					});
				}, 0);
			}

			Next();
		}

		static async Task<TestResult> TestUrl(UserAgent useragent, string url)
		{
			try
			{
				using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
				using var request = new HttpRequestMessage(HttpMethod.Get, url);
				request.Headers.TryAddWithoutValidation("User-Agent", useragent.External);
				request.Headers.TryAddWithoutValidation("Icy-MetaData", "1");
				// Only the headers are read; the stream body is never consumed.
				using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
				if (!response.IsSuccessStatusCode)
					return new TestResult { IsSuccess = false, Url = url };

				string name = Header(response, "icy-name");
				string website = Header(response, "icy-url");
				string contenttype = response.Content.Headers.ContentType?.MediaType ?? "";
				bool isstream = name != null || Header(response, "icy-metaint") != null
					|| contenttype.StartsWith("audio/", StringComparison.OrdinalIgnoreCase)
					|| contenttype.Equals("application/ogg", StringComparison.OrdinalIgnoreCase);
				return new TestResult { IsSuccess = isstream, Url = url, Name = name, Website = website };
			}
			catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is InvalidOperationException || e is UriFormatException)
			{
				Base.Log.WriteDebug("[radio] testing " + url + " failed: " + e.Message);
				return new TestResult { IsSuccess = false, Url = url };
			}
		}

		static string Header(HttpResponseMessage response, string name)
		{
			if (response.Headers.TryGetValues(name, out var values) || response.Content.Headers.TryGetValues(name, out values))
				return values.FirstOrDefault();
			return null;
		}
	}
}
