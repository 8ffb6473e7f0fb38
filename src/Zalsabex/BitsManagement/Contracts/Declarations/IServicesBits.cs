/*
 * Declares overrides for the service endpoints the broker calls, plus a metadata environment
 * selector and the minimum audio analysis version. Each override is typed object, with
 * DefaultJson("null") and no getter body, so implementations must supply it and the stored value
 * is JSON: null keeps the shipped endpoint, and a URL has to be a quoted JSON string.
 */
namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.services")]
public interface IServicesBits : ITypedBitGroup
{
	/// <summary>
	/// MetadataEnv yields null or alpha; being JSON like the URLs, a set value is a quoted string.
	/// </summary>
	[Bit("unified bit for metadata links - returns null or alpha")]
	[DefaultJson("null")]
	object MetadataEnv { get; }

	/// <summary>
	/// Precedence, highest first: the command line argument, then this value, then the compiled-in
	/// endpoint; with the argument absent, a null here falls through to the compiled-in one.
	/// </summary>
	[Bit("Retargets the dotTrace upload proxy for a box or a fleet with no rebuild and no restart. The -dottraceuploadproxy command line argument takes precedence; without either, the compiled-in endpoint applies.")]
	[DefaultJson("null")]
	object DottraceuploadproxyBaseUrl { get; }

	/// <summary>
	/// Every override with a format note takes the same form: a quoted JSON string that ends in a
	/// slash, with the protocol version left off so that it is appended afterward.
	/// </summary>
	[Bit("Include trailing slash but no protocol version, and don't forget the quotes: \"https://metadata5.musicvendor.example/md/\"")]
	[DefaultJson("null")]
	object MetadataBaseUrl { get; }

	[Bit("Include trailing slash but no protocol version, and don't forget the quotes: \"https://metadata5.musicvendor.example/identifier/\"")]
	[DefaultJson("null")]
	object IdentifierBaseUrl { get; }

	[Bit("Include trailing slash but no protocol version, and don't forget the quotes: \"http://images.musicvendor.example/im/\"")]
	[DefaultJson("null")]
	object ImagecacheBaseUrl { get; }

	[Bit("Include trailing slash but no protocol version, and don't forget the quotes: \"https://swim.musicservices.example/\"")]
	[DefaultJson("null")]
	object SwimBaseUrl { get; }

	[Bit("Include trailing slash but no protocol version, and don't forget the quotes: \"https://metadata.musicservices.example/\"")]
	[DefaultJson("null")]
	object Metadataservice2BaseUrl { get; }

	/// <summary>
	/// MetadatatextserviceBaseUrl, BrowseserviceBaseUrl, InternetradioserviceBaseUrl and
	/// DiscoveryserviceBaseUrl have no format note, but they share the object type and null default
	/// of the other overrides.
	/// </summary>
	[Bit("[INFERRED] Send requests for editorial text, the biographies, reviews and descriptions shown alongside an album or artist, to this base URL instead of the shipped one.")]
	[DefaultJson("null")]
	object MetadatatextserviceBaseUrl { get; }

	[Bit("Include trailing slash but no protocol version, and don't forget the quotes: \"https://qobuz.musicservices.example/\"")]
	[DefaultJson("null")]
	object QobuzserviceBaseUrl { get; }

	[Bit("Include trailing slash but no protocol version, and don't forget the quotes: \"https://tidal.musicservices.example/\"")]
	[DefaultJson("null")]
	object TidalserviceBaseUrl { get; }

	[Bit("Include trailing slash but no protocol version, and don't forget the quotes: \"https://kkbox.musicservices.example/\"")]
	[DefaultJson("null")]
	object KkboxserviceBaseUrl { get; }

	[Bit("Include trailing slash but no protocol version, and don't forget the quotes: \"https://search.musicservices.example/\"")]
	[DefaultJson("null")]
	object SearchserviceBaseUrl { get; }

	[Bit("Include trailing slash but no protocol version, and don't forget the quotes: \"https://discover.musicservices.example/\"")]
	[DefaultJson("null")]
	object DiscoverserviceBaseUrl { get; }

	[Bit("[INFERRED] Send cloud browse requests, the hierarchies clients page through that are not built from the local library, to this base URL instead of the shipped one.")]
	[DefaultJson("null")]
	object BrowseserviceBaseUrl { get; }

	[Bit("[INFERRED] Send internet radio directory requests, the station list and stream resolution behind Zalsabex's live radio browser, to this base URL instead of the shipped one.")]
	[DefaultJson("null")]
	object InternetradioserviceBaseUrl { get; }

	[Bit("sets base url for the oauthcb service, used for Tidal and KKBox logins")]
	[DefaultJson("null")]
	object OauthcbBaseUrl { get; }

	[Bit("[INFERRED] Send internet service-discovery queries, the lookup that finds Zalsabex services by service id and domain when they cannot be found on the local network, to this base URL instead of the shipped one.")]
	[DefaultJson("null")]
	object DiscoveryserviceBaseUrl { get; }

	/// <summary>
	/// Unlike the base URLs, DropsindalriVikUrl is a complete URL with nothing appended, so a value
	/// for another environment must be spelled out in full.
	/// </summary>
	[Bit("[INFERRED] Send Drops discovery requests, through the dropsinroon gateway, to this URL instead of the shipped one. Give the full URL. The protocol version is not added to it, and an environment suffix cannot name the Drops staging host, dropsinroon-stg.musicservices.example.")]
	[DefaultJson("null")]
	object DropsindalriVikUrl { get; }

	/// <summary>
	/// AudioAnalysisMinversion is the one member here with a getter body, so it has a plain integer
	/// default of 6 and needs no JSON.
	/// </summary>
	[Bit("sets the minimum analysis version to trigger re-analysis of user's library.")]
	int AudioAnalysisMinversion { get => 6; }
}
