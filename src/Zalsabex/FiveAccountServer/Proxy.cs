/*
 * Wraps the account server's endpoints as callback-based methods on top of the GET and POST
 * helpers of ServiceProxyBase. Most calls first read the current token from the shared
 * account-token holder. If it is null, they report Status.NotLoggedIn through the callback without
 * sending anything; otherwise they send it as the "token" parameter. Each reply's JSON is turned
 * into a model object by a parser lambda or a FromJSON method and handed to the caller's callback.
 * Error statuses come back through OnErrorStatus, which may raise LoggedOut or Banned, but only
 * when the reply was for the token still held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker;
using Zalsabex.JSONExtensions;
using Eldelin;

namespace Zalsabex.FiveAccountServer
{
	public sealed class Proxy : ServiceProxyBase
	{
		/// <summary>
		/// Shared token holder. This class never sets it: it only reads Value and asks IsHeld about
		/// the token a request carried.
		/// </summary>
		private readonly IAccountToken _accounttoken;
		string _token { get { return _accounttoken.Value; } }

		/// <summary>
		/// The base URL comes from the accountserver command-line option, or the built-in default
		/// when CommandLine.Get returns null for it.
		/// </summary>
		internal Proxy( Broker.IAccountToken token )
			: base( "fiveaccountserver", CommandLine.Get("accountserver") ?? "https://accounts5.example/accounts/3", ClientUserAgent.Instance.Internal )
		{
			_accounttoken = token;
		}

		/// <summary>
		/// Current token value; null is treated throughout as not logged in.
		/// </summary>
		public string Token { get { return _token; } }

		/// <summary>
		/// Raised by the first callback handed to AccountErrorStatus.Apply, the path traced as an
		/// Unauthorized response.
		/// </summary>
		public event Action<Proxy> LoggedOut;
		/// <summary>
		/// Raised by the second callback handed to Apply, the path traced as a Banned response.
		/// </summary>
		public event Action<Proxy> Banned;

		#region ServiceProxyBase impl

		/// <summary>
		/// Receives each error status together with the token that the failed request carried.
		/// </summary>
		protected override void OnErrorStatus( Status status, string sentToken )
		{
			Debug.WriteTrace( "[fiveaccountserver] error status: {0}", status );
			// A reply for a token that is no longer held, such as one sent before a re-login
			// replaced it, must not log out or ban the session that now holds a different token.
			if ( !_accounttoken.IsHeld( sentToken ) )
			{
				Debug.WriteTrace( "[fiveaccountserver] ignoring {0}: reply was for a token no longer held", status );
				return;
			}
			// Apply gets the holder, the sent token, the status and two callbacks. Each callback
			// copies its event into a local before the null check, so the delegate cannot turn
			// null between the check and the call.
			AccountErrorStatus.Apply( _accounttoken, sentToken, status,
				() => { Debug.WriteTrace( "[fiveaccountserver] logging out due to Unauthorized response" ); var h = LoggedOut; if ( h != null ) h( this ); },
				() => { Debug.WriteTrace( "[fiveaccountserver] logging out due to Banned response" ); var h = Banned; if ( h != null ) h( this ); } );
		}

		/// <summary>
		/// Throws InvalidOperationException when no token is held. The public methods check for
		/// null first and report NotLoggedIn, so they reach the throw only if the token is cleared
		/// between that check and this call.
		/// </summary>
		string _RequireToken()
		{
			if ( _token == null )
				throw new InvalidOperationException( "This FiveAccountServer request requires a token" );
			return _token;
		}

		/// <summary>
		/// Logs in with a token passed in, so no held token is needed. The reply goes through
		/// LoginResult.FromJSON and is passed to cb_result unchanged on both success and failure,
		/// with a trace line on success.
		/// </summary>
		public void Login( string token, ResultCallback<LoginResult> cb_result )
		{
			POST( "login", Params( "token", token ), LoginResult.FromJSON,
				result => { if ( result.IsSuccess ) { Debug.WriteTrace( "[fiveaccountserver] login ok: userid={0} expires_in_days={1}", result.Value.UserId, result.Value.Expiration ); cb_result( result ); } else cb_result( result ); }
			);
		}

		/// <summary>
		/// Same login endpoint, using email and password credentials instead of a token.
		/// </summary>
		public void Login( string email, string password, ResultCallback<LoginResult> cb_result )
		{
			POST( "login", Params( "email", email, "password", password ), LoginResult.FromJSON,
				result => { if ( result.IsSuccess ) { Debug.WriteTrace( "[fiveaccountserver] login ok: userid={0} expires_in_days={1}", result.Value.UserId, result.Value.Expiration ); cb_result( result ); } else cb_result( result ); }
			);
		}

		#endregion

		#region from the old website JSON "API"

		/// <summary>
		/// machineid is optional. The user is parsed from the reply's nested "user" object, and its
		/// privileges and whether an expiring license was reported are traced.
		/// </summary>
		public void UserInfo( ResultCallback<User> cb_result, string machineid = null )
		{
			if ( _token == null )
				{ cb_result( Status.NotLoggedIn ); return; }

			GET( "userinfo", Params( "token", _RequireToken(),
				                       "machineid", machineid ),
				jobj => { var u = User.FromJSON( jobj.GetObject( "user" ) ); Debug.WriteTrace( "[fiveaccountserver] userinfo ok: privileges={0} expiringsoon={1}", u.Privileges, u.ExpiringSoon != null ); return u; },
				cb_result
			);
		}

		/// <summary>
		/// Yields the reply's "machinetypes" string list.
		/// </summary>
		public void UserMachineTypes( ResultCallback<IList<String>> cb_result )
		{
			if ( _token == null )
				{ cb_result( Status.NotLoggedIn ); return; }

			GET( "usermachinetypes", Params( "token", _RequireToken() ),
				jobj => jobj.GetStringList( "machinetypes" ),
				cb_result
			);
		}

		/// <summary>
		/// Sends the machine id under the "machine" key; the callback gets only a status, no value.
		/// </summary>
		public void MachineSetName( String machineid, String name, ResultCallback cb_result )
		{
			if ( _token == null )
				{ cb_result( Status.NotLoggedIn ); return; }

			POST( "machinesetname", Params( "token",     _RequireToken(),
				                              "machine", machineid,
				                              "name",    name ),
				cb_result
			);
		}

		/// <summary>
		/// Same shape as MachineSetName: the machine id goes under "machine" and the reply carries
		/// only a status.
		/// </summary>
		public void MachineDeallocate( string machineid, ResultCallback cb_result )
		{
			if ( _token == null )
				{ cb_result( Status.NotLoggedIn ); return; }
			POST( "machinedeallocate", Params( "token",   _RequireToken(),
				                                 "machine", machineid ), cb_result );
		}


		/// <summary>
		/// Each entry of the "profiles" array is parsed with Profile.FromJSON.
		/// </summary>
		public void ProfilesList( ResultCallback<IList<Profile>> cb_result )
		{
			if ( _token == null )
				{ cb_result( Status.NotLoggedIn ); return; }

			// The id list for the trace is joined only when trace logging is on, so that string
			// work is skipped otherwise.
			GET( "profileslist", Params( "token", _RequireToken() ),
				jobj => { var ps = jobj.GetList( "profiles", Profile.FromJSON ); if ( Base.Log.IsTraceEnabled ) Debug.WriteTrace( "[fiveaccountserver] profileslist ok: count={0} ids=[{1}]", ps.Count, string.Join( ",", ps.Select( p => p.Id ) ) ); return ps; },
				cb_result
			);
		}

		/// <summary>
		/// Each entry of the "licenses" array is parsed with License.FromJSON.
		/// </summary>
		public void LicensesList( ResultCallback<IList<License>> cb_result )
		{
			if ( _token == null )
				{ cb_result( Status.NotLoggedIn ); return; }

			GET( "licenseslist", Params( "token", _RequireToken() ), 
				jobj => jobj.GetList( "licenses", License.FromJSON ),
				cb_result
			);
		}

		/// <summary>
		/// Each entry of the "machines" array is parsed with Machine.FromJSON.
		/// </summary>
		public void MachinesList( ResultCallback<IList<Machine>> cb_result )
		{
			if ( _token == null )
				{ cb_result( Status.NotLoggedIn ); return; }

			GET( "machineslist", Params( "token", _RequireToken() ),
				jobj => jobj.GetList( "machines", Machine.FromJSON ),
				cb_result
			);
		}


		/// <summary>
		/// Yields the new profile's id from "profileid". Photo bytes are sent Base64-encoded, or as
		/// null when none are given.
		/// </summary>
		public void ProfileCreate( string name, string birthdate, byte[] photo, 
			string scrobbler_token, string listenbrainz_token, string facebook_auth, string twitter_auth, ResultCallback<string> cb_result )
		{
			if ( _token == null )
				{ cb_result( Status.NotLoggedIn ); return; }

			POST( "profilecreate", Params( "token",     _RequireToken(), 
				                             "name",    name, 
				                             "birthdate", birthdate,
				                             "photo",   photo == null ? null : Convert.ToBase64String( photo ),
				                             "scrobbler_token", scrobbler_token,
				                             "listenbrainz_token", listenbrainz_token,
				                             "facebook_auth",  facebook_auth,
				                             "twitter_auth",   twitter_auth ),
				jobj => jobj.GetString( "profileid" ),
				cb_result
			);
		}

		public void ProfileEdit( string profileid, string name, string birthdate, bool removephoto, byte[] photo, 
			string scrobbler_token, string listenbrainz_token, string facebook_auth, string twitter_auth, ResultCallback cb_result )
		{
			if ( _token == null )
				{ cb_result( Status.NotLoggedIn ); return; }

			// The photo value covers three cases. If removephoto is true, an empty string is sent
			// even when bytes are given. Otherwise null bytes send null, and bytes send their
			// Base64 text; for example, bytes 1, 2, 3 become "AQID".
			POST( "profileedit", Params( "token", _RequireToken(),
				                           "profile",     profileid, 
				                           "name",        name,
									                 "birthdate",   birthdate, 
									                 "photo", removephoto ? "" : photo == null ? null : Convert.ToBase64String( photo ),
				                           "scrobbler_token", scrobbler_token,
				                           "listenbrainz_token", listenbrainz_token,
				                           "facebook_auth", facebook_auth,
				                           "twitter_auth", twitter_auth ),
				cb_result
			);
		}

		/// <summary>
		/// The profile id goes under "profile"; the reply carries only a status.
		/// </summary>
		public void ProfileDelete( string profileid, ResultCallback cb_result )
		{
			if ( _token == null )
				{ cb_result( Status.NotLoggedIn ); return; }

			POST( "profiledelete", Params( "token", _RequireToken(), 
				                             "profile", profileid ),
				cb_result
			);
		}


		/// <summary>
		/// Yields the new license's id from "licenseid".
		/// </summary>
		public void LicenseAdd( string licensetype, ResultCallback<string> cb_result )
		{
			if ( _token == null )
				{ cb_result( Status.NotLoggedIn ); return; }

			POST( "licenseadd", Params( "token", _RequireToken(),
				                          "type", licensetype ),
				jobj => jobj.GetString( "licenseid" ),
				cb_result
			);
		}

		/// <summary>
		/// The machine details and bumpmachineid are sent as "machine", "serial", "name", "type"
		/// and "bump". Once the reply's status is read, each path below calls exactly one of
		/// cb_needsbump or cb_result.
		/// </summary>
		public void MachineAllocate( string machineid, string serial, string machinename, string machinetype, string bumpmachineid,
			Action<IList<BumpMachine>> cb_needsbump, ResultCallback<string> cb_result )
		{
			if ( _token == null )
				{ cb_result( Status.NotLoggedIn ); return; }

			POST( "machineallocate", Params( "token",   _RequireToken(),
				                               "machine", machineid,
				                               "serial",  serial,
				                               "name",    machinename,
				                               "type",    machinetype,
				                               "bump",    bumpmachineid ),
				result =>
				{
					// No parser is given, so the raw reply object is inspected here. A failed
					// request is passed on as a Result<string> built from that result.
					if ( !result.IsSuccess ) { cb_result( new Result<string>(result) ); return; }

					// The status is a string. Any value other than NeedsBump or Success is
					// reported on cb_result as a Status built from that string.
					string status = result.Value.GetString( "status" );
					// If the "bumps" list fails to parse, the caller gets InvalidRemoteData with
					// the exception text on cb_result, and cb_needsbump is not called.
					if ( status == "NeedsBump" )
					{
						IList<BumpMachine> bumps;
						try { bumps = result.Value.GetList( "bumps", BumpMachine.FromJSON ); }
						catch ( Exception e ) { cb_result( new Result<string>( Status.InvalidRemoteData, e.ToString() ) ); return; }
						cb_needsbump( bumps );
					}
					else if ( status == "Success" )
					{
						// A Success reply yields the allocated license id.
						string licenseid = result.Value.GetString( "licenseid" );
						Debug.WriteTrace( "[fiveaccountserver] machineallocate ok: licenseid={0}", licenseid );
						cb_result( licenseid );
					}
					else
						cb_result( new Result<string>( new Status( status ) ) );
				}
			);
		}


		/// <summary>
		/// The license id goes under "license"; the reply carries only a status.
		/// </summary>
		public void LicenseDelete( string licenseid, ResultCallback cb_result )
		{
			if ( _token == null )
				{ cb_result( Status.NotLoggedIn ); return; }

			POST( "licensedelete", Params( "token",   _RequireToken(),
				                             "license", licenseid ),
				cb_result
			);
		}


		/// <summary>
		/// Needs no held token. All account fields, including the bool and nullable bool options,
		/// are handed to Params as given.
		/// </summary>
		public void UserCreate( string branding, string firstname, string lastname, string email, string password, string source, string referredby, bool joinmailinglist, string birthdate, bool? sendemail, ResultCallback cb_result )
		{
			POST( "usercreate", Params( "branding", branding,
				                          "firstname",      firstname,
				                          "lastname",       lastname,
				                          "email",          email,
				                          "password",       password,
				                          "source",         source,
				                          "referredby",     referredby,
				                          "joinmailinglist",joinmailinglist,
				                          "birthdate",      birthdate,
				                          "sendemail",      sendemail ),
					cb_result
			);
		}

		/// <summary>
		/// Unlike UserCreate, this requires a held token.
		/// </summary>
		public void UserEdit( string firstname, string lastname, string email, bool? joinmailinglist, ResultCallback cb_result )
		{
			if ( _token == null ) { cb_result( Status.NotLoggedIn ); return; }

			POST( "useredit", Params( "token",          _RequireToken(),
				                        "firstname",      firstname,
				                        "lastname",       lastname,
				                        "email",          email,
				                        "joinmailinglist",joinmailinglist ),
				cb_result
			);
		}

		/// <summary>
		/// Sends a code with a new password to the resetpassword endpoint; no token is needed.
		/// </summary>
		public void ResetPassword( string code, string password, ResultCallback cb_result )
		{
			POST( "resetpassword", Params( "code",     code,
				                             "password", password ),
				cb_result
			);
		}

		/// <summary>
		/// Sends only an email to the same resetpassword endpoint.
		/// </summary>
		public void ResetPassword( string email, ResultCallback cb_result )
		{
			POST( "resetpassword", Params( "email", email ), cb_result );
		}

		/// <summary>
		/// Sends the current token to deletealltokens; the reply carries only a status.
		/// </summary>
		public void DeleteAllTokens( ResultCallback cb_result )
		{
			if ( _token == null ) { cb_result( Status.NotLoggedIn ); return; }
			POST( "deletealltokens", Params( "token", _RequireToken() ), cb_result );
		}

		/// <summary>
		/// Yields the user id that the reply gives for the profile under "userid".
		/// </summary>
		public void GetUserId( string profileid, ResultCallback<string> cb_result )
		{
			if ( _token == null ) { cb_result( Status.NotLoggedIn ); return; }
			GET( "getuserid", Params( "token", _RequireToken(), "profile", profileid ), jobj => jobj.GetString( "userid" ), cb_result );
		}

		#endregion
	}
}
