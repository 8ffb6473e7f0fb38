/*
 * Builds typed HTTP requests for an internet radio service on top of BaseProxy. Each public method
 * assembles a relative path and a query string, then hands them to the inherited Get, Post or
 * GetStream, which return a task of Base.Result of a response type from ProxyTypes. Query pairs
 * come from QB, which drops null values, so optional filters left null never reach the URL while
 * non-nullable ones are always sent. The write methods put their data in a JDictionary body and
 * still pass format in the query. The base address can be redirected for every instance through
 * the static OverrideBaseUrl and Environment fields.
 */
using Zalsabex;

namespace Zalsabex.ServiceProxies.InternetRadioService
{
	using Base;

	using System;



	using System.Net.Http;

	using System.Threading.Tasks;

	using MessagePack;

	public class Proxy : BaseProxy
	{
		/// <summary>
		/// Static, so setting it affects every Proxy instance; the constructor's lambda reads the
		/// field each time BaseProxy calls it rather than copying it at construction.
		/// </summary>
		public static string OverrideBaseUrl;
		public static string Environment;
		/// <summary>
		/// Passes the default service address, the values 2 and "internetradio", the two
		/// static-field readers and the optional per-instance baseurl to BaseProxy, which decides
		/// how they are ranked.
		/// </summary>
		public Proxy(string baseurl = null):base( "https://internetradio.example/", 2, "internetradio", () => OverrideBaseUrl, () => Environment, baseurl)
		{
		}
		/// <summary>
		/// Formats one query pair as name=encoded value followed by tail, or an empty string for
		/// null, so call sites can concatenate pairs without checking each optional. The value goes
		/// through ToString first, so a bool true is encoded from "True". With the default tail,
		/// QB("count", 5) yields "count=5&amp;". Only null is skipped: an empty string or a zero
		/// still produces a pair.
		/// </summary>
		public string QB(string name, object value, string tail="&")
		{
			if (value == null) 
				return "";

			return name + "=" + Zalsabex.UrlEncoding.Encode(value.ToString()) + tail;
		}

		/// <summary>
		/// Lists stations filtered by whichever optionals are non-null. categoryId travels under
		/// the query name category, and format defaults to msgpack, so it is always sent. For
		/// example, Stations(count: 10, offset: 20) requests
		/// api/stations/all?count=10&amp;offset=20&amp;format=msgpack&amp;.
		/// </summary>
		public Task<Base.Result<StationsContainer>> Stations(string genre=null, int? count=null, int? offset=null, int? minRating=null, bool? isExplicit=null, bool? hasAdvertising=null, string stationId=null, string country=null, string categoryId=null, string sortby=null, string languages=null, string stationCountry=null, string keywords=null, string streamFormat=null, int? bitrate=null, int? bitsPerSample=null, int? sampleRate=null, float? distance=null, string location=null, float? maxDistance=null, string format="msgpack", System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken))
		{
			return Get<Zalsabex.ServiceProxies.InternetRadioService.StationsContainer>($"api/stations/all?{QB("genre", genre)}{QB("count", count)}{QB("offset", offset)}{QB("minRating", minRating)}{QB("isExplicit", isExplicit)}{QB("hasAdvertising", hasAdvertising)}{QB("stationId", stationId)}{QB("country", country)}{QB("category", categoryId)}{QB("sortby", sortby)}{QB("languages", languages)}{QB("stationCountry", stationCountry)}{QB("keywords", keywords)}{QB("streamFormat", streamFormat)}{QB("bitrate", bitrate)}{QB("bitsPerSample", bitsPerSample)}{QB("sampleRate", sampleRate)}{QB("location", location)}{QB("maxDistance", maxDistance)}{QB("format", format)}", ctok);
		}

		/// <summary>
		/// stationId is concatenated into the path as given; only the format pair passes through
		/// the encoder.
		/// </summary>
		public Task<Base.Result<StationContainer>> StationById(string stationId, string format="msgpack", System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken))
		{
			return Get<Zalsabex.ServiceProxies.InternetRadioService.StationContainer>("api/stations/" + stationId + "?" + QB("format", format), ctok);
		}

		/// <summary>
		/// Unlike most filters, wait and timestamp are non-nullable, so QB always emits them: a
		/// default call sends wait=False and timestamp=-1 alongside the format.
		/// </summary>
		public Task<Base.Result<StationMetadataContainer>> StationMetadata(string stationId, string format="msgpack", bool wait=false, int timestamp=-1, System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken))
		{
			return Get<Zalsabex.ServiceProxies.InternetRadioService.StationMetadataContainer>($"api/stations/{stationId}/metadata?{QB("format", format)}{QB("wait", wait)}{QB("timestamp", timestamp)}", ctok);
		}

		/// <summary>
		/// Uses the same filters as Stations, but the category comes from the categoryId path
		/// segment rather than a category query pair, and maxDistance is placed before keywords in
		/// the query.
		/// </summary>
		public Task<Base.Result<StationsContainer>> StationsByCategory(string categoryId, string genre=null, int? count=null, int? offset=null, int? minRating=null, bool? isExplicit=null, bool? hasAdvertising=null, string stationId=null, string country=null, string sortby=null, string languages=null, string stationCountry=null, string keywords=null, float? maxDistance=null, string streamFormat=null, int? bitrate=null, int? bitsPerSample=null, int? sampleRate=null, float? distance=null, string location=null, string format="msgpack", System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken))
		{
			return Get<Zalsabex.ServiceProxies.InternetRadioService.StationsContainer>($"api/categories/{categoryId}/stations?{QB("genre", genre)}{QB("count", count)}{QB("offset", offset)}{QB("minRating", minRating)}{QB("isExplicit", isExplicit)}{QB("hasAdvertising", hasAdvertising)}{QB("stationId", stationId)}{QB("country", country)}{QB("sortby", sortby)}{QB("languages", languages)}{QB("stationCountry", stationCountry)}{QB("maxDistance", maxDistance)}{QB("keywords", keywords)}{QB("streamFormat", streamFormat)}{QB("bitrate", bitrate)}{QB("bitsPerSample", bitsPerSample)}{QB("sampleRate", sampleRate)}{QB("location", location)}{QB("format", format)}", ctok);
		}

		/// <summary>
		/// Looks up stations by their stream addresses with a POST. Paging and format stay in the
		/// query, while the urls array goes in the body under the key urls, so the list length does
		/// not affect the URL.
		/// </summary>
		public Task<Base.Result<StationsContainer>> StationFromStreamUrls(string[] urls, int? count=null, int? offset=null, string format="msgpack", System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken))
		{
			string url = "api/stations/bystreamurl?" + QB("offset", offset) + QB("count", count) + QB("format", format);
			JDictionary body = new JDictionary()
			{{"urls", urls}};

			return Post<Zalsabex.ServiceProxies.InternetRadioService.StationsContainer>(url, body, ctok);
		}

		/// <summary>
		/// The search text is sent as the query pair named query; a null searchQuery is dropped by
		/// QB like any filter, leaving a request carrying only the other filters.
		/// </summary>
		public Task<Base.Result<StationsContainer>> SearchStations(string searchQuery, string genre=null, int? count=null, int? offset=null, int? minRating=null, bool? isExplicit=null, bool? hasAdvertising=null, string stationId=null, string country=null, string categoryId=null, string sortby=null, string languages=null, string stationCountry=null, string keywords=null, float? maxDistance=null, string streamFormat=null, int? bitrate=null, int? bitsPerSample=null, int? sampleRate=null, float? distance=null, string location=null, string format="msgpack", System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken))
		{
			return Get<Zalsabex.ServiceProxies.InternetRadioService.StationsContainer>($"api/stations/search?{QB("genre", genre)}{QB("query", searchQuery)}{QB("count", count)}{QB("offset", offset)}{QB("minRating", minRating)}{QB("isExplicit", isExplicit)}{QB("hasAdvertising", hasAdvertising)}{QB("stationId", stationId)}{QB("maxDistance", maxDistance)}{QB("country", country)}{QB("category", categoryId)}{QB("sortby", sortby)}{QB("languages", languages)}{QB("stationCountry", stationCountry)}{QB("keywords", keywords)}{QB("streamFormat", streamFormat)}{QB("bitrate", bitrate)}{QB("bitsPerSample", bitsPerSample)}{QB("sampleRate", sampleRate)}{QB("location", location)}{QB("format", format)}", ctok);
		}

		/// <summary>
		/// keyword defaults to an empty string rather than null, and QB skips only null, so a
		/// keyword pair is included even when the caller passes nothing.
		/// </summary>
		public Task<Base.Result<KeywordsContainer>> Keywords(string keyword="", string format="msgpack", System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken))
		{
			return Get<Zalsabex.ServiceProxies.InternetRadioService.KeywordsContainer>("api/keywords/all?" + QB("keyword", keyword) + QB("format", format), ctok);
		}

		/// <summary>
		/// Takes no offset and adds a hard-coded count of 20000, so one request asks for up to
		/// 20000 top-level categories. Languages, Countries and Subcategories use the same fixed
		/// count.
		/// </summary>
		public Task<Base.Result<CategoriesContainer>> TopLevelCategories(int? minRating=null, string genre=null, bool? isExplicit=null, bool? hasAdvertising=null, string stationId=null, string country=null, string categoryId=null, string sortby=null, string languages=null, string stationCountry=null, string keywords=null, string streamFormat=null, float? maxDistance=null, int? bitrate=null, int? bitsPerSample=null, int? sampleRate=null, float? distance=null, string location=null, string format="msgpack", System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken))
		{
			return Get<Zalsabex.ServiceProxies.InternetRadioService.CategoriesContainer>($"api/categories/toplevel?{QB("genre", genre)}{QB("minRating", minRating)}{QB("maxDistance", maxDistance)}{QB("isExplicit", isExplicit)}{QB("hasAdvertising", hasAdvertising)}{QB("stationId", stationId)}{QB("country", country)}{QB("category", categoryId)}{QB("sortby", sortby)}{QB("languages", languages)}{QB("stationCountry", stationCountry)}{QB("keywords", keywords)}{QB("streamFormat", streamFormat)}{QB("bitrate", bitrate)}{QB("bitsPerSample", bitsPerSample)}{QB("sampleRate", sampleRate)}{QB("location", location)}{QB("count", 20000)}{QB("format", format)}", ctok);
		}

		/// <summary>
		/// As with StationById, categoryId goes into the path unencoded and only format is added to
		/// the query.
		/// </summary>
		public Task<Base.Result<CategoryContainer>> CategoryById(string categoryId, string format="msgpack", System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken))
		{
			return Get<Zalsabex.ServiceProxies.InternetRadioService.CategoryContainer>("api/categories/" + categoryId + "?" + QB("format", format), ctok);
		}

		/// <summary>
		/// depth and offset are plain ints defaulting to 0, so both are always sent, and count is
		/// fixed at 20000. parentCategoryId picks the parent in the path, whereas categoryId is a
		/// separate category filter in the query.
		/// </summary>
		public Task<Base.Result<CategoriesContainer>> Subcategories(string parentCategoryId, string genre=null, int depth=0, int offset=0, int? minRating=null, bool? isExplicit=null, bool? hasAdvertising=null, string stationId=null, string country=null, string categoryId=null, string sortby=null, string languages=null, string stationCountry=null, string keywords=null, string streamFormat=null, float? maxDistance=null, int? bitrate=null, int? bitsPerSample=null, int? sampleRate=null, float? distance=null, string location=null, string format="msgpack", System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken))
		{
			return Get<Zalsabex.ServiceProxies.InternetRadioService.CategoriesContainer>($"api/categories/{parentCategoryId}/subcategories?{QB("genre", genre)}{QB("offset", offset)}{QB("count", 20000)}{QB("depth", depth)}{QB("minRating", minRating)}{QB("isExplicit", isExplicit)}{QB("hasAdvertising", hasAdvertising)}{QB("stationId", stationId)}{QB("maxDistance", maxDistance)}{QB("country", country)}{QB("category", categoryId)}{QB("sortby", sortby)}{QB("languages", languages)}{QB("stationCountry", stationCountry)}{QB("keywords", keywords)}{QB("streamFormat", streamFormat)}{QB("bitrate", bitrate)}{QB("bitsPerSample", bitsPerSample)}{QB("sampleRate", sampleRate)}{QB("location", location)}{QB("format", format)}", ctok);
		}

		/// <summary>
		/// language and languages are separate parameters sent under their own names, so both can
		/// appear in one request; count is fixed at 20000.
		/// </summary>
		public Task<Base.Result<LanguagesContainer>> Languages(string language="", string genre=null, int? minRating=null, bool? isExplicit=null, bool? hasAdvertising=null, string stationId=null, string country=null, string categoryId=null, string sortby=null, string languages=null, string stationCountry=null, string keywords=null, string streamFormat=null, float? maxDistance=null, int? bitrate=null, int? bitsPerSample=null, int? sampleRate=null, float? distance=null, string location=null, string format="msgpack", System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken))
		{
			return Get<Zalsabex.ServiceProxies.InternetRadioService.LanguagesContainer>($"api/languages/all?{QB("genre", genre)}{QB("language", language)}{QB("minRating", minRating)}{QB("maxDistance", maxDistance)}{QB("isExplicit", isExplicit)}{QB("hasAdvertising", hasAdvertising)}{QB("stationId", stationId)}{QB("country", country)}{QB("category", categoryId)}{QB("sortby", sortby)}{QB("languages", languages)}{QB("stationCountry", stationCountry)}{QB("keywords", keywords)}{QB("streamFormat", streamFormat)}{QB("bitrate", bitrate)}{QB("bitsPerSample", bitsPerSample)}{QB("sampleRate", sampleRate)}{QB("location", location)}{QB("count", 20000)}{QB("format", format)}", ctok);
		}

		/// <summary>
		/// country and stationCountry are distinct filters, each sent under its own query name;
		/// count is fixed at 20000.
		/// </summary>
		public Task<Base.Result<CountriesContainer>> Countries(string genre=null, int? minRating=null, bool? isExplicit=null, bool? hasAdvertising=null, string stationId=null, string country=null, string categoryId=null, string sortby=null, string languages=null, string stationCountry=null, string keywords=null, string streamFormat=null, float? maxDistance=null, int? bitrate=null, int? bitsPerSample=null, int? sampleRate=null, float? distance=null, string location=null, string format="msgpack", System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken))
		{
			return Get<Zalsabex.ServiceProxies.InternetRadioService.CountriesContainer>($"api/countries/all?{QB("genre", genre)}{QB("minRating", minRating)}{QB("maxDistance", maxDistance)}{QB("isExplicit", isExplicit)}{QB("hasAdvertising", hasAdvertising)}{QB("stationId", stationId)}{QB("country", country)}{QB("category", categoryId)}{QB("sortby", sortby)}{QB("languages", languages)}{QB("stationCountry", stationCountry)}{QB("keywords", keywords)}{QB("streamFormat", streamFormat)}{QB("bitrate", bitrate)}{QB("bitsPerSample", bitsPerSample)}{QB("sampleRate", sampleRate)}{QB("location", location)}{QB("count", 20000)}{QB("format", format)}", ctok);
		}

		/// <summary>
		/// Takes no filters; the response decodes into Location, which carries an iso_code and a
		/// geoname_id.
		/// </summary>
		public Task<Base.Result<Location>> Location(string format="msgpack", System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken))
		{
			return Get<Zalsabex.ServiceProxies.InternetRadioService.Location>("api/location?" + QB("format", format), ctok);
		}

		/// <summary>
		/// Reports a playback event. All five values go in the body, with playEvent under the key
		/// event. when is passed through as a string, so its format is whatever the caller
		/// supplies.
		/// </summary>
		public Task<Base.Result<WriteStatus>> PostEvents(string country, string profileId, string stationId, string playEvent, string when, string format="msgpack", System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken))
		{
			string url = "api/reporting/internetradioplayback/events?" + QB("format", format);
			JDictionary body = new JDictionary()
			{{"country", country}, {"profileId", profileId}, {"stationId", stationId}, {"event", playEvent}, {"when", when}};

			return Post<Zalsabex.ServiceProxies.InternetRadioService.WriteStatus>(url, body, ctok);
		}

		/// <summary>
		/// Has the same body shape as PostEvents, but carries playedSeconds as an int in place of
		/// the event and targets the plays endpoint.
		/// </summary>
		public Task<Base.Result<WriteStatus>> PostPlay(string country, string profileId, string stationId, int playedSeconds, string when, string format="msgpack", System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken))
		{
			string url = "api/reporting/internetradioplayback/plays?" + QB("format", format);
			JDictionary body = new JDictionary()
			{{"country", country}, {"profileId", profileId}, {"stationId", stationId}, {"playedSeconds", playedSeconds}, {"when", when}};

			return Post<Zalsabex.ServiceProxies.InternetRadioService.WriteStatus>(url, body, ctok);
		}

		/// <summary>
		/// Fetches the raw image bytes into a ByteBuffer through GetStream; unlike the decoded
		/// endpoints, no format pair is added.
		/// </summary>
		public Task<Base.Result<ByteBuffer>> Image(string image, System.Threading.CancellationToken ctok = default(System.Threading.CancellationToken))
		{
			return GetStream("api/images/" + image, ctok);
		}

		/// <summary>
		/// Builds an absolute image address from the inherited BaseUrl without making a request; a
		/// null image yields null rather than a bare prefix.
		/// </summary>
		public string GetImageUrl(string image)
		{
			if (image != null)
				return BaseUrl + "/api/images/" + image;
			return null;
		}
	}
}
