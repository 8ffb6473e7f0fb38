using Base;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Where the census report is POSTed. The base URL can be overridden on the
	/// command line with "censusserver".
	/// </summary>
	internal static class Phase0CensusEndpoint
	{
		public const string StudyId = "audio-signature-census-2026";

		public const string DefaultBaseUrl = "https://audiosignaturecensus.example/audio-signature-census/v1";

		public const string ReportPath = "/phase0/report";

		/// <summary>
		/// The header carrying the per-install token.
		/// </summary>
		public const string TokenHeader = "x-zalsabex-auth-token";

		public static string BaseUrl()
		{
			// A null value falls back to the default; an empty one does not, and then yields a
			// bare path.
			return global::Zalsabex.CommandLine.Get("censusserver") ?? DefaultBaseUrl;
		}

		public static string ReportUrl()
		{
			// The path is joined by plain concatenation, so a base URL ending in "/" gives a
			// double slash.
			return BaseUrl() + ReportPath;
		}
	}
}
