/*
 * Declares the shapes the internet radio proxy decodes responses into. There are small records
 * such as Station, Stream, Category and StationMetadata, plus container classes that wrap a single
 * record or an array under the key the service uses. Every class carries MessagePackObject(true),
 * which makes MessagePack key each public field by its name. Field names are therefore the wire
 * keys, and renaming a field changes what is read or written.
 */
using Zalsabex;

namespace Zalsabex.ServiceProxies.InternetRadioService
{
	using Base;

	using System;



	using System.Net.Http;


	using MessagePack;

	[MessagePackObject(true)]
	public class Keyword
	{
		public string keyword;

	}

	[MessagePackObject(true)]
	public class Location
	{
		public string iso_code;
		public int geoname_id;

	}

	[MessagePackObject(true)]
	public class Language
	{
		public string language;

	}

	[MessagePackObject(true)]
	public class Country
	{
		public string country;

	}

	[MessagePackObject(true)]
	public class Coordinates
	{
		public double longitude;
		public double latitude;

	}

	[MessagePackObject(true)]
	public class WriteStatus
	{
		public string updateType;

	}

	/// <summary>
	/// The nullable numeric fields can hold null when the payload sends nil, so an unknown bitrate
	/// stays distinct from zero.
	/// </summary>
	[MessagePackObject(true)]
	public class Stream
	{
		public string streamId;
		public string streamUrl;
		public string format;
		public Nullable<int> bitrate;
		public Nullable<int> sampleRate;
		public Nullable<int> bitsPerSample;
		public Nullable<double> reliability;
		public string[] restrictedToCountries;

	}

	[MessagePackObject(true)]
	public class Category
	{
		public string name;
		public string categoryId;
		public string imageUrl;
		public string description;

	}

	/// <summary>
	/// isExplicit, hasAdvertising and hasMetadata are plain bools and cannot represent an unknown
	/// value, unlike the nullable popularity.
	/// </summary>
	[MessagePackObject(true)]
	public class Station
	{
		public string stationId;
		public string name;
		public string description;
		public bool isExplicit;
		public string website;
		public bool hasAdvertising;
		public string location;
		public string country;
		public string frequency;
		public string band;
		public string imageUrl;
		public Nullable<double> popularity;
		public Coordinates coordinates;
		public Stream[] streams;
		public Category[] categories;
		public string[] keywords;
		public string[] languages;
		public bool hasMetadata;

	}

	[MessagePackObject(true)]
	public class StationsContainer
	{
		public Station[] stations;

	}

	[MessagePackObject(true)]
	public class StationContainer
	{
		public Station station;

	}

	[MessagePackObject(true)]
	public class KeywordsContainer
	{
		public Keyword[] keywords;

	}

	[MessagePackObject(true)]
	public class KeywordContainer
	{
		public Keyword keyword;

	}

	[MessagePackObject(true)]
	public class CategoriesContainer
	{
		public Category[] categories;

	}

	[MessagePackObject(true)]
	public class CategoryContainer
	{
		public Category category;

	}

	[MessagePackObject(true)]
	public class LanguagesContainer
	{
		public Language[] languages;

	}

	[MessagePackObject(true)]
	public class CountriesContainer
	{
		public Country[] countries;

	}

	[MessagePackObject(true)]
	public class LanguageContainer
	{
		public Language language;

	}

	[MessagePackObject(true)]
	public class StationMetadataContainer
	{
		public StationMetadata stationMetadata;

	}

	/// <summary>
	/// timestamp and year are strings here, although StationMetadata in Proxy sends its timestamp
	/// parameter as an int.
	/// </summary>
	[MessagePackObject(true)]
	public class StationMetadata
	{
		public string stationId;
		public string metadata;
		public string trackTitle;
		public string albumTitle;
		public string label;
		public string year;
		public string[] artists;
		public string timestamp;

	}
}
