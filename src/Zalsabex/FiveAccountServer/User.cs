/*
 * Defines the account models built from server JSON: users with an optional expiring license and
 * nag, profiles, license types with their slots, and licenses. Each FromJSON reads required keys
 * with Get* and optional ones with GetOpt*, and several types write themselves back with ToJSON.
 * Before parsing a user, User.FromJSON can merge a locally configured test nag into the reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.BitsManagement;
using Zalsabex.JSONExtensions;

namespace Zalsabex.FiveAccountServer
{
	/// <summary>
	/// One license nearing expiration, as reported inside a user reply.
	/// </summary>
	public sealed class LicenseExpiringSoon
	{
		public string    LicenseId  { get; set; }
		public string    Type       { get; set; }
		public DateTime  Expiration { get; set; }

		public static LicenseExpiringSoon FromJSON( object jobj )
		{
			return new LicenseExpiringSoon{ LicenseId  = jobj.GetString("licenseid"),
				                              Type       = jobj.GetString("type"),
				                              Expiration = jobj.GetDateTime("expiration") };
		}

		/// <summary>
		/// Expiration is written in the round-trip "o" format, which keeps its full precision and
		/// kind.
		/// </summary>
		public JDictionary ToJSON()
		{
			return new JDictionary { { "licenseid", LicenseId },
				                       { "type", Type },
				                       { "expiration", Expiration.ToString("o") } };
		}
	}

	/// <summary>
	/// A server-sent notice made of a severity, text maps keyed by string and an optional url.
	/// </summary>
	public sealed class Nag
	{
		/// <summary>
		/// The JSON object this nag was parsed from, kept so that ToJSON can hand it back.
		/// </summary>
		private object _internalobj;
		public string Severity { get; set; }

		public IDictionary<string,string> AlertText  { get; set; }
		public IDictionary<string,string> PopupTitle { get; set; }
		public IDictionary<string,string> PopupBody  { get; set; }
		public IDictionary<string,string> ButtonText { get; set; }
    public string Url { get; set; }

		/// <summary>
		/// Severity defaults to "Info" when absent. Any text map whose key is missing stays null.
		/// </summary>
		public static Nag FromJSON( object jobj )
		{
			return new Nag { _internalobj = jobj,
				               Severity   = jobj.GetOptString( "severity" ) ?? "Info",
				               AlertText  = jMap( jobj, "alerttext" ),
				               PopupTitle = jMap( jobj, "popuptitle", required: false ),
				               PopupBody  = jMap( jobj, "popupbody",  required: false ),
				               ButtonText = jMap( jobj, "buttontext", required: false ),
                       Url        = jobj.GetOptString( "url" ) };
		}

		/// <summary>
		/// Returns the same object FromJSON received, not a copy, so keys this class never read are
		/// kept.
		/// </summary>
		public JDictionary ToJSON() { return (JDictionary) _internalobj; }
		
		/// <summary>
		/// Accepts a text either as a plain string or as an object mapping keys to strings. A plain
		/// string is stored under "american", so "Renew" becomes a one-entry map from "american" to
		/// "Renew". A missing key, or any other value type, yields null.
		/// </summary>
		static Dictionary<string,string> jMap( object j, string propname, bool required = true )
		{
			if ( !((JDictionary) j).TryGetValue( propname, out j ) )
				return null;
			
			string s = j as string;
			if ( s != null )
				return new Dictionary<string,string> { { "american", s } };
			
			JDictionary map = j as JDictionary;
			if ( map == null )
				return null;
			
			return map.ToDictionary(x => (string) x.Key, x => (string) x.Value);
		}
	}

	public sealed class User
	{
		public string Email    { get; set; }
		public string FirstName{ get; set; }
		public string LastName { get; set; }
		public string Country  { get; set; }
		public bool   JoinMailingList { get; set; }
		public long   Privileges { get; set; }
		public LicenseExpiringSoon ExpiringSoon { get; set; }
		public Nag Nag { get; set; }
		/// <summary>
		/// When the zalsabex.broker.nagtest bits setting yields a dictionary, it overwrites the
		/// "nag" key in jobj itself before parsing. A bad setting only logs a warning, and parsing
		/// carries on.
		/// </summary>
		public static User FromJSON( object jobj )
		{
			try
			{ 
				var nag = BitsManagement.Bits.Get( "zalsabex.broker.nagtest" ).GetJDictionary( null );
				if ( nag != null )
					((JDictionary) jobj)[ "nag" ] = nag;
			}
			catch ( Exception e )
			{
				Log.WriteWarning( "[accounts] invalid nag test JSON: " + e );
			}

      // Email and names are required. Country, expiringsoon and nag may be absent and then stay
      // null; joinmailinglist defaults to false and privileges to 0.
      return new User{ Email           = jobj.GetString("email"),
				               FirstName       = jobj.GetString("firstname"),
				               LastName        = jobj.GetString("lastname"),
				               Country         = jobj.GetOptString("country"),
				               JoinMailingList = jobj.GetOptBool("joinmailinglist") ?? false,
				               ExpiringSoon    = jobj.GetOptObject("expiringsoon",LicenseExpiringSoon.FromJSON),
				               Privileges      = jobj.GetOptLong("privileges") ?? 0,
				               Nag             = jobj.GetOptObject("nag",Nag.FromJSON) };
		}

		/// <summary>
		/// Optional members are written only when set, matching the GetOpt reads, so null fields
		/// are left out rather than written as null.
		/// </summary>
		public JDictionary ToJSON()
		{
			var j = new JDictionary { { "email",           Email },
				                        { "firstname",       FirstName },
				                        { "lastname",        LastName },
				                        { "joinmailinglist", JoinMailingList },
				                        { "privileges",      Privileges } };

			if ( Country != null ) j["country"] = Country;
			if ( ExpiringSoon != null ) j["expiringsoon"] = ExpiringSoon.ToJSON();
			if ( Nag != null ) j["nag"] = Nag.ToJSON();

			return j;
		}
	}

	public sealed class Profile
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string BirthDate { get; set; }
		public string PhotoUrl { get; set; }
		public string ScrobblerToken { get; set; }
		public string ListenBrainzToken { get; set; }
		public string FacebookAuth { get; set; }
		public string TwitterAuth { get; set; }

		public static Profile FromJSON( object jobj )
		{
			// A fresh GUID query parameter is appended on every parse, so "x.jpg" becomes
			// "x.jpg?random=" followed by a new GUID. Each fetch therefore gives a URL not seen
			// before, and a URL-keyed image cache treats it as new.
			string photo = jobj.GetOptString( "photo" );
			if ( photo != null )
				photo += "?random=" + Guid.NewGuid().ToString();

			return new Profile{ Id               = jobj.GetString( "id" ),
				                  Name             = jobj.GetString( "name" ),
				                  BirthDate        = jobj.GetOptString( "birthdate" ),
				                  PhotoUrl         = photo,
				                  ScrobblerToken   = jobj.GetOptString( "scrobbler_token" ),
				                  ListenBrainzToken= jobj.GetOptString( "listenbrainz_token" ),
				                  FacebookAuth     = jobj.GetOptString( "facebook_auth" ),
				                  TwitterAuth      = jobj.GetOptString( "twitter_auth" )
			};
		}

		public JDictionary ToJSON()
		{
			return new JDictionary { { "id", Id },
				                       { "name", Name },
				                       { "birthdate", BirthDate },
				                       { "photo", PhotoUrl },
				                       { "scrobbler_token", ScrobblerToken },
				                       { "listenbrainz_token", ListenBrainzToken },
				                       { "facebook_auth", FacebookAuth },
				                       { "twitter_auth", TwitterAuth } };
		}
	}

	public sealed class LicenseType
	{
		/// <summary>
		/// Slots starts as an empty dictionary. FromJSON replaces it with one entry per key of the
		/// "slots" object, each value parsed by Slot.FromJSON.
		/// </summary>
		public LicenseType() { Slots = new Dictionary<string, Slot>(); }
		public string Type { get; set; }
		public string Name { get; set; }
		public IDictionary<string, Slot> Slots { get; set; }

		public static LicenseType FromJSON( object jobj )
		{
			return new LicenseType{ Type  = jobj.GetString("type"),
				                      Name  = jobj.GetString("name"),
				                      Slots = jobj.GetObject("slots").ToJDictionary().ToDictionary( kvp => (string) kvp.Key, kvp => Slot.FromJSON( kvp.Value ) )
			};
		}
	}

	public sealed class SlotMachine
	{
		public int Count { get; set; }
		public string Name { get; set; }

		public static SlotMachine FromJSON( object jobj )
		{
			return new SlotMachine{ Count = jobj.GetInt("count"),
				                      Name  = jobj.GetString("name") };
		}
	}

	public sealed class Slot
	{
		public int Count { get; set; }
		public SlotMachine Machine { get; set; }

		public static Slot FromJSON( object jobj )
		{
			// machine is read with GetObject rather than an optional form, unlike the optional
			// fields of the other models.
			return new Slot{ Count   = jobj.GetInt("count"),
				               Machine = jobj.GetObject("machine", SlotMachine.FromJSON) };
		}
	}

	public sealed class License
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string Type { get; set; }
		public DateTime Expiration { get; set; }

		public static License FromJSON( object jobj )
		{
			// Expiration is read with GetYYYYMMDDDateTime, whereas LicenseExpiringSoon reads its
			// expiration with GetDateTime.
			return new License{ Id   = jobj.GetString("id"),
				                  Name = jobj.GetString("name"),
				                  Type = jobj.GetString("type"),
				                  Expiration = jobj.GetYYYYMMDDDateTime("expiration") };
		}
	}
}
