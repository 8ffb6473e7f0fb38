/*
 * Wraps arrays of per-profile library records so callers can look up one profile's value through
 * an indexer or enumerate every profile's value as tuples. Each struct keeps a reference to the
 * array passed to its constructor. Lookups scan that array linearly, comparing each record's id
 * with the requested profile's id converted to a guid; enumeration instead converts each stored id
 * to a Sooid. A null profile yields a default (null, false, zero or the shared empty play info),
 * and enumerating a null array yields nothing. EmptyPlayInfo supplies the placeholder returned
 * when no play record matches.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Zalsabex.Broker.Api;

using Zalsabex.Broker;

namespace Zalsabex.Broker.Music
{
	using Profile = Zalsabex.Broker.Api.Profile;
	// All of the structs are wrappers around an array of the associated type,
	// with a custom indexer for searching for the value based on profile 
	// guid.
	public struct RatingProfileData : ProfileData<int?>, IEnumerable<Tuple<Sooid, int?>>
	{
		/// <summary>
		/// A default-constructed struct leaves this null, which enumeration handles by yielding
		/// nothing.
		/// </summary>
		LibraryProfileRatingData[] _datas;

		public RatingProfileData(LibraryProfileRatingData[] datas)
		{
			_datas = datas;
		}

		public int? this[Profile profile] 
		{
			get {
				if (profile == null)
					return null;

				// Returns the first matching entry, so duplicates rated 3 then 5 give 3; a
				// matching entry with a null rating returns null, the same as no match.
				foreach (var i in _datas)
					if (i.ProfileId == profile.ProfileId.ToProfileGuid())
						return i.Rating;

				return null;
			}		
		}
		
		public IEnumerator<Tuple<Sooid, int?>> GetEnumerator()
		{
			if (_datas == null)
				yield break;

			// Unrated entries are skipped, so the Rating in every yielded tuple has a value.
			foreach (var i in _datas)
				if (i.Rating.HasValue)
					yield return Tuple.Create(i.ProfileId.ToProfileSooid(), i.Rating);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}

	public struct IsFavoriteProfileData : ProfileData<bool>, IEnumerable<Tuple<Sooid, bool>>
	{
		LibraryProfileFavoriteBanData[] _datas;
		
		public IsFavoriteProfileData(LibraryProfileFavoriteBanData[] datas)
		{
			_datas = datas;
		}
		
		public bool this[Profile profile] { 
			get {
				if (profile == null)
					return false;

				// True when any entry for the profile is marked favorite, so entries {false, true}
				// for one profile give true in either order.
				return _datas.Any(x => x.ProfileId == profile.ProfileId.ToProfileGuid() && x.IsFavorite); 
			}
		}
		
		public IEnumerator<Tuple<Sooid, bool>> GetEnumerator()
		{
			if (_datas == null)
				yield break;
			
			// Only favorite entries are yielded, so every tuple carries true; profiles that have
			// not favorited are absent rather than listed as false.
			foreach (var i in _datas)
				if (i.IsFavorite)
					yield return Tuple.Create(i.ProfileId.ToProfileSooid(), true);
		}
		
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}

	public struct IsBannedProfileData : ProfileData<bool>, IEnumerable<Tuple<Sooid, bool>>
	{
		LibraryProfileFavoriteBanData[] _datas;
		
		public IsBannedProfileData(LibraryProfileFavoriteBanData[] datas)
		{
			_datas = datas;
		}
		
		public bool this[Profile profile] { 
			get {
				if (profile == null)
					return false;
				
				// Converted once before the scan, so the lambda compares against a single guid.
				var id = profile.ProfileId.ToProfileGuid();
				// One matching entry with the flag set is enough; other entries for the same
				// profile cannot turn the result back to false.
				return _datas.Any(x => x.ProfileId == id && x.IsBanned); 
			}
		}
		
		public IEnumerator<Tuple<Sooid, bool>> GetEnumerator()
		{
			if (_datas == null)
				yield break;
			
			foreach (var i in _datas)
				if (i.IsBanned)
					yield return Tuple.Create(i.ProfileId.ToProfileSooid(), true);
		}
		
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}

	public struct IsListenLaterPendingData : ProfileData<bool>, IEnumerable<Tuple<Sooid, bool>>
	{
		LibraryProfileListenLaterData[] _datas;
		
		public IsListenLaterPendingData(LibraryProfileListenLaterData[] datas)
		{
			_datas = datas;
		}
		
		public bool this[Profile profile] { 
			get {
				if (profile == null)
					return false;
				
				var id = profile.ProfileId.ToProfileGuid();
				// Pending and played are separate flags on the same record type, read here and by
				// IsListenLaterPlayedData, so one entry can make both true.
				return _datas.Any(x => x.ProfileId == id && x.IsPending); 
			}
		}
		
		public IEnumerator<Tuple<Sooid, bool>> GetEnumerator()
		{
			if (_datas == null)
				yield break;
			
			foreach (var i in _datas)
				if (i.IsPending)
					yield return Tuple.Create(i.ProfileId.ToProfileSooid(), true);
		}
		
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}

	public struct IsDiscoveryStripHiddenData : ProfileData<bool>, IEnumerable<Tuple<Sooid, bool>>
	{
		LibraryProfileDiscoveryStripData[] _datas;
		
		public IsDiscoveryStripHiddenData(LibraryProfileDiscoveryStripData[] datas)
		{
			_datas = datas;
		}
		
		public bool this[Profile profile] { 
			get {
				if (profile == null)
					return false;
				
				var id = profile.ProfileId.ToProfileGuid();
				// Hidden follows the same any-match rule as the other flag wrappers.
				return _datas.Any(x => x.ProfileId == id && x.Hidden); 
			}
		}
		
		public IEnumerator<Tuple<Sooid, bool>> GetEnumerator()
		{
			if (_datas == null)
				yield break;
			
			foreach (var i in _datas)
				if (i.Hidden)
					yield return Tuple.Create(i.ProfileId.ToProfileSooid(), true);
		}
		
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}

	public struct IsListenLaterPlayedData : ProfileData<bool>, IEnumerable<Tuple<Sooid, bool>>
	{
		LibraryProfileListenLaterData[] _datas;
		
		public IsListenLaterPlayedData(LibraryProfileListenLaterData[] datas)
		{
			_datas = datas;
		}
		
		public bool this[Profile profile] { 
			get {
				if (profile == null)
					return false;
				
				var id = profile.ProfileId.ToProfileGuid();
				return _datas.Any(x => x.ProfileId == id && x.IsPlayed); 
			}
		}
		
		public IEnumerator<Tuple<Sooid, bool>> GetEnumerator()
		{
			if (_datas == null)
				yield break;
			
			foreach (var i in _datas)
				if (i.IsPlayed)
					yield return Tuple.Create(i.ProfileId.ToProfileSooid(), true);
		}
		
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}

	public struct PlayInfoProfileData : ProfileData<PlayInfo>, IEnumerable<Tuple<Sooid, PlayInfo>>
	{
		LibraryProfileLastPlay[] _plays;
		
		public PlayInfoProfileData(LibraryProfileLastPlay[] plays)
		{
			_plays = plays;
		}
		
		public PlayInfo this[Profile profile] {
			get {
				if (profile == null)
					return EmptyPlayInfo.Instance;
				
				var profileId = profile.ProfileId.ToProfileGuid();
				
				// The matching record itself is returned as PlayInfo, so LibraryProfileLastPlay
				// must implement that interface; the first match wins.
				foreach (var i in _plays)
					if (i.ProfileId == profileId)
						return i;
				
				// The shared empty instance instead of null lets callers read LastPlayedTime and
				// PlayCount without a null check.
				return EmptyPlayInfo.Instance;
			}
		}
		
		public IEnumerator<Tuple<Sooid, PlayInfo>> GetEnumerator()
		{
			if (_plays == null)
				yield break;
			
			// Unlike the flag wrappers, every record is yielded without filtering; the cast makes
			// the tuple's element type PlayInfo rather than the record type.
			foreach (var i in _plays)
				yield return Tuple.Create(i.ProfileId.ToProfileSooid(), (PlayInfo)i);
		}
		
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}

	public struct FavoriteCountProfileData : ProfileData<int>, IEnumerable<Tuple<Sooid, int>>
	{
		LibraryProfileFavoriteCount[] _counts;
		
		public FavoriteCountProfileData(LibraryProfileFavoriteCount[] counts)
		{
			_counts = counts;
		}
		
		public int this[Profile profile] {
			get {
				if (profile == null)
					return 0;
				
				var profileId = profile.ProfileId.ToProfileGuid();
				
				foreach (var i in _counts)
					if (i.ProfileId == profileId)
						return i.FavoriteCount;
				
				// A profile with no count entry reads as zero, the same as an explicit count of
				// zero.
				return 0;
			}
		}
		
		public IEnumerator<Tuple<Sooid, int>> GetEnumerator()
		{
			if (_counts == null)
				yield break;
			
			// All entries are yielded, including ones whose count is zero.
			foreach (var i in _counts)
				yield return Tuple.Create(i.ProfileId.ToProfileSooid(), i.FavoriteCount);
		}
		
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}

	/// <summary>
	/// Placeholder meaning no plays: a null last-played time and a count of zero.
	/// </summary>
	public class EmptyPlayInfo : PlayInfo
	{		
		/// <summary>
		/// Members are implemented explicitly, so they are reachable only through a PlayInfo
		/// reference.
		/// </summary>
		DateTime? PlayInfo.LastPlayedTime {
			get { return null; }
		}
		
		int PlayInfo.PlayCount {
			get { return 0; }
		}

		/// <summary>
		/// The private constructor leaves Instance as the only object created in this class, so
		/// callers can compare against it by reference.
		/// </summary>
		EmptyPlayInfo()
		{ }
		
		public static readonly EmptyPlayInfo Instance = new EmptyPlayInfo();
	}
}
