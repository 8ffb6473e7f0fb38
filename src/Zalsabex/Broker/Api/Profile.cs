/*
 * User profile with identity, image and birth date, tokens and auth strings for linked services,
 * and per-service scrobbling settings, login states, user names and image URLs. Edits, deletion
 * and setting changes are asynchronous and confirm through ResultCallback, and Changed notifies
 * listeners.
 */
using System;
using Base;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	[ByRef]
	public partial interface Profile
	{
		Sooid           ProfileId                 { get; }
		string          Name                      { get; }
		Image         	Image                     { get; }
		/// <summary>
		/// The birth date is a plain string, not a date type, so any parsing is up to callers.
		/// </summary>
		string          BirthDate				  { get; }
		string			ScrobblerToken		      { get; }
		string			ListenBrainzToken		  { get; }
		string          FacebookAuth			  { get; }
		string			TwitterAuth				  { get; }
		bool            ScrobbleRadioTracksLastFm { get; }
		bool            ScrobbleRadioTracksListenBrainz { get; }
		LoginStatus     LastFmLoginStatus         { get; }
		LoginStatus     ListenBrainzLoginStatus   { get; }
		string          LastFmUsername            { get; }
		string          ListenBrainzUsername      { get; }
		string          LastFmImageUrl			  { get; }
		string          ListenBrainzImageUrl	  { get; }
		bool            DropsCreationOffered      { get; }

		void Edit(ProfileEdit edit, ResultCallback cb_result);
		void Delete(ResultCallback cb_result);

		/// <summary>
		/// Each service has its own setter; the matching ScrobbleRadioTracks property reads the
		/// current value.
		/// </summary>
		void SetScrobbleRadioTracksLastFm(bool value, ResultCallback cb_result);
		void SetScrobbleRadioTracksListenBrainz(bool value, ResultCallback cb_result);

		/// <summary>
		/// Separate retry calls exist per service; the matching LoginStatus property reflects the
		/// connection state.
		/// </summary>
		void RetryLastFmConnection(ResultCallback cb_result);
		void RetryListenBrainzConnection(ResultCallback cb_result);

		event Action<Profile> Changed;
	}
}
