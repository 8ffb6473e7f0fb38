using Base;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// A transport failure from the HTTP layer, reported through its synthetic
	/// statuses: 998 = timeout, 999 = everything else. Thrown instead of returning
	/// one of those codes, so a synthetic status can never reach the retry logic
	/// looking like a real HTTP one.
	/// </summary>
	internal sealed class Phase0CensusTransportException : Exception
	{
		public const int TimeoutStatus = 998;
		public const int TransportStatus = 999;

		/// <summary>
		/// Whether a raw status is one of the two synthetic transport codes.
		/// </summary>
		public static bool IsTransportStatus(int status)
		{
			return status == TimeoutStatus || status == TransportStatus;
		}

		public int SyntheticStatus { get; }

		public bool IsTimeout
		{
			get { return SyntheticStatus == TimeoutStatus; }
		}

		public Phase0CensusTransportException(int status, string detail)
			: base((status == TimeoutStatus ? "timeout" : "transport") + " failure (easyhttp status " + status + ")" + (string.IsNullOrEmpty(detail) ? "" : ": " + detail))
		{
			SyntheticStatus = status;
		}
	}

	internal sealed class EasyHttpPhase0CensusHttp : IPhase0CensusHttp
	{
		public int PostJson(string url, IDictionary<string, string> headers, JDictionary body)
		{
			var p = new EasyHttp.Params
			{
				Url = url,
				Headers = new Dictionary<string, string>(headers),
				Content = EasyHttp.ContentFromJSON(body),
				Trace = false,
			};

			using (IHttpResult res = EasyHttp.QueryAsync(HttpMethod.Post, p, default(CancellationToken)).GetAwaiter().GetResult())
			{
				// Only 998 and 999 become exceptions; every other status, even a failing one, is
				// returned for the caller to judge.
				if (Phase0CensusTransportException.IsTransportStatus(res.StatusCode))
					throw new Phase0CensusTransportException(res.StatusCode, _Detail(res));
				// The status is read before the using block disposes the result.
				return res.StatusCode;
			}
		}

		// Failure detail only, bounded: the first line of the response body, cut
		// to at most 200 characters.
		private static string _Detail(IHttpResult res)
		{
			try
			{
				string body = res.GetStringAsync().GetAwaiter().GetResult() ?? "";
				int nl = body.IndexOfAny(new[] { '\r', '\n' });
				if (nl >= 0)
					body = body.Substring(0, nl);
				// Example: a 500-character first line is sent as its first 200 characters.
				return body.Length > 200 ? body.Substring(0, 200) : body;
			}
			catch (Exception)
			{
				return "";
			}
		}
	}

	/// <summary>
	/// POSTs one census report to the census endpoint.
	///
	/// Every refused or failed submission is logged, so a report that never
	/// arrives leaves a visible trace.
	///
	/// Retry is one resend after a short delay, and only when the previous POST
	/// did not complete: any transport exception, or an HTTP 5xx.
	/// </summary>
	internal sealed class HttpPhase0CensusSubmission : IPhase0CensusSubmission
	{
		private const int RetryDelayMs = 2000;

		private readonly IPhase0CensusHttp _http;
		private readonly Func<string> _reporturl;
		private readonly Action<int> _delay;
		private readonly IPhase0CensusLogger _log;

		public HttpPhase0CensusSubmission()
			: this(new EasyHttpPhase0CensusHttp(), Phase0CensusEndpoint.ReportUrl, Thread.Sleep, new BasePhase0CensusLogger()) { }

		public HttpPhase0CensusSubmission(IPhase0CensusLogger log)
			: this(new EasyHttpPhase0CensusHttp(), Phase0CensusEndpoint.ReportUrl, Thread.Sleep, log) { }

		/// <summary>
		/// Injection point for tests: a canned seam and an instant delay, with no
		/// network behind them.
		/// </summary>
		public HttpPhase0CensusSubmission(IPhase0CensusHttp http, Func<string> reporturl, Action<int> delay)
		: this(http, reporturl, delay, new BasePhase0CensusLogger()) { }

		public HttpPhase0CensusSubmission(IPhase0CensusHttp http, Func<string> reporturl, Action<int> delay, IPhase0CensusLogger log)
		{
			_http = http;
			_reporturl = reporturl;
			_delay = delay;
			_log = log;
		}

		public bool Submit(Phase0CensusReport report)
		{
			// Refuse rather than send a half-written identity.
			if (! report.Identity.IsComplete)
			{
				_log.Warning("[phase0census] submission skipped: incomplete identity at epoch " + report.CensusEpoch);
				return false;
			}

			string url = _reporturl();

			// The per-install token on every report.
			var headers = new Dictionary<string, string>
			{
				{ Phase0CensusEndpoint.TokenHeader, report.Identity.Token },
			};

			JDictionary body = Phase0CensusPayload.Of(report);

			int status;
			try
			{
				// The same headers and body are reused for the retry, so the server may receive
				// one report twice if the first attempt landed.
				status = _http.PostJson(url, headers, body);
			}
			catch (Exception e)
			{
				_log.Warning("[phase0census] submission failure: " + _Class(e) + " throw, retrying once: " + e.Message);
				// The delay is injected so tests can pass an instant one; in production this
				// blocks the thread for 2 seconds.
				_delay(RetryDelayMs);
				try
				{
					status = _http.PostJson(url, headers, body);
				}
				catch (Exception e2)
				{
					_log.Warning("[phase0census] submission failure: " + _Class(e2) + " throw after one retry: " + e2.Message);
					return false;
				}
				// A 5xx after a retry that followed an exception is not sent again; at most two
				// POSTs ever go out.
				return _Accepted(status, report.CensusEpoch);
			}

			// 5xx: resend once.
			if (status >= 500 && status < 600)
			{
				_log.Warning("[phase0census] submission failure: 5xx status=" + status + ", retrying once");
				_delay(RetryDelayMs);
				try
				{
					status = _http.PostJson(url, headers, body);
				}
				catch (Exception e)
				{
					_log.Warning("[phase0census] submission failure: " + _Class(e) + " throw after 5xx retry: " + e.Message);
					return false;
				}
			}

			return _Accepted(status, report.CensusEpoch);
		}

		/// <summary>
		/// "timeout" for a timed-out transport failure, "transport" for anything else.
		/// </summary>
		private static string _Class(Exception e)
		{
			var te = e as Phase0CensusTransportException;
			return te != null && te.IsTimeout ? "timeout" : "transport";
		}

		/// <summary>
		/// Whether the server accepted the report, logging why not.
		/// </summary>
		private bool _Accepted(int status, int epoch)
		{
			if (status >= 200 && status < 300)
				return true;
			// A 3xx or 1xx also counts as not accepted and goes to the unexpected-status branch.
			if (status == 401)
				_log.Warning("[phase0census] submission failure: 401 unauthorized, token invalid, rotated or revoked");
			else if (status >= 400 && status < 500)
				_log.Warning("[phase0census] submission failure: 4xx status=" + status + ", not retried");
			else if (status >= 500 && status < 600)
				_log.Warning("[phase0census] submission failure: 5xx status=" + status + " after one retry");
			else
				_log.Warning("[phase0census] submission failure: unexpected status=" + status);
			return false;
		}
	}
}
