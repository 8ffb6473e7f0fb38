/*
 * Adapts broker API objects to the Zendazo binding runtime through static per-type adapter classes
 * whose methods take the target as an untyped object and cast it to the concrete type. Getters
 * read a C# property, or call a helper in a brooexposure_BROKER class, and wrap the result with
 * Binding.MakeDynamic. Setters convert an incoming Value with Binding.CoerceValue to the
 * property's exact type before assigning it. Exposed names are snake_case forms of the property
 * names, so a caller addressing "top_albums" reaches TopAlbums. ProfileStats and
 * UnifiedSearchResults also expose a discard method found by reflection, and ProfileStats alone
 * forwards its Changed event to the binding through subscribe and unsubscribe.
 */
using Zendazo.Runtime;
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Client;

/// <summary>
/// Gives read and write access to all eight listening-detail properties, with a setter for each
/// getter.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ProfileListeningDetails
{
	/// <summary>
	/// The cast happens before anything is wrapped, so a target of another type throws
	/// InvalidCastException and a null target throws NullReferenceException on the member read;
	/// every adapter method in this document behaves the same way.
	/// </summary>
	public static Value property_get_top_performers( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ProfileListeningDetails)obj).TopPerformers );
	}
	public static Value property_get_top_albums( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ProfileListeningDetails)obj).TopAlbums );
	}
	public static Value property_get_time_span_type( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ProfileListeningDetails)obj).TimeSpanType );
	}
	/// <summary>
	/// The minute count is passed on as the int the property holds, so no unit conversion or
	/// rounding happens in the adapter.
	/// </summary>
	public static Value property_get_max_performer_play_time_minutes( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ProfileListeningDetails)obj).MaxPerformerPlayTimeMinutes );
	}
	public static Value property_get_max_album_play_time_minutes( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ProfileListeningDetails)obj).MaxAlbumPlayTimeMinutes );
	}
	public static Value property_get_last_day( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ProfileListeningDetails)obj).LastDay );
	}
	public static Value property_get_genres( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ProfileListeningDetails)obj).Genres );
	}
	public static Value property_get_first_day( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ProfileListeningDetails)obj).FirstDay );
	}
	/// <summary>
	/// CoerceValue is asked for the full generic list type. The reference cast then accepts an
	/// instance of that DataList type, a derived one, or null, and any other list shape throws
	/// InvalidCastException before assignment.
	/// </summary>
	public static void property_set_top_performers( Binding binding, object obj, Value value )
	{
		((ProfileListeningDetails)obj).TopPerformers = (DataList<HistogramItem<PerformerLite>>)binding.CoerceValue( value, typeof(DataList<HistogramItem<PerformerLite>>) );
	}
	public static void property_set_top_albums( Binding binding, object obj, Value value )
	{
		((ProfileListeningDetails)obj).TopAlbums = (DataList<HistogramItem<AlbumLite>>)binding.CoerceValue( value, typeof(DataList<HistogramItem<AlbumLite>>) );
	}
	/// <summary>
	/// The time-span type is stored as free text, and nothing here limits it to known values.
	/// </summary>
	public static void property_set_time_span_type( Binding binding, object obj, Value value )
	{
		((ProfileListeningDetails)obj).TimeSpanType = (string)binding.CoerceValue( value, typeof(string) );
	}
	/// <summary>
	/// The (int) cast unboxes CoerceValue's object result, so coercion has to yield a boxed int. A
	/// null result throws NullReferenceException, and a boxed long such as 90L throws
	/// InvalidCastException, because unboxing needs the exact type.
	/// </summary>
	public static void property_set_max_performer_play_time_minutes( Binding binding, object obj, Value value )
	{
		((ProfileListeningDetails)obj).MaxPerformerPlayTimeMinutes = (int)binding.CoerceValue( value, typeof(int) );
	}
	public static void property_set_max_album_play_time_minutes( Binding binding, object obj, Value value )
	{
		((ProfileListeningDetails)obj).MaxAlbumPlayTimeMinutes = (int)binding.CoerceValue( value, typeof(int) );
	}
	/// <summary>
	/// Unboxing to DateTime has the same rule: the coerced value must be a boxed DateTime, and null
	/// throws rather than giving a default date.
	/// </summary>
	public static void property_set_last_day( Binding binding, object obj, Value value )
	{
		((ProfileListeningDetails)obj).LastDay = (DateTime)binding.CoerceValue( value, typeof(DateTime) );
	}
	public static void property_set_genres( Binding binding, object obj, Value value )
	{
		((ProfileListeningDetails)obj).Genres = (DataList<HistogramItem<BrowserGenre>>)binding.CoerceValue( value, typeof(DataList<HistogramItem<BrowserGenre>>) );
	}
	public static void property_set_first_day( Binding binding, object obj, Value value )
	{
		((ProfileListeningDetails)obj).FirstDay = (DateTime)binding.CoerceValue( value, typeof(DateTime) );
	}
}
/// <summary>
/// Exposes eight ProfileStats properties for reading only, because no setters are defined, plus the
/// Discard method and the Changed event wiring.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ProfileStats
{
	public static Value property_get_valid_periods( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ProfileStats)obj).ValidPeriods );
	}
	public static Value property_get_top_performers( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ProfileStats)obj).TopPerformers );
	}
	public static Value property_get_top_albums( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ProfileStats)obj).TopAlbums );
	}
	public static Value property_get_period( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ProfileStats)obj).Period );
	}
	public static Value property_get_max_performer_play_time_minutes( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ProfileStats)obj).MaxPerformerPlayTimeMinutes );
	}
	public static Value property_get_max_album_play_time_minutes( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ProfileStats)obj).MaxAlbumPlayTimeMinutes );
	}
	public static Value property_get_is_profile_empty( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ProfileStats)obj).IsProfileEmpty );
	}
	public static Value property_get_genres( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ProfileStats)obj).Genres );
	}
	/// <summary>
	/// Returns a one-element array holding the parameterless instance method Discard, matched by
	/// name among public and non-public members. The empty Type array selects the overload with no
	/// parameters. If nothing matches, GetMethod yields null, and that null becomes the array's
	/// only element.
	/// </summary>
	public static System.Reflection.MethodBase[] method_discard()
	{
		return new System.Reflection.MethodBase[1]{typeof(ProfileStats).GetMethod("Discard", System.Reflection.BindingFlags.Public |System.Reflection.BindingFlags.NonPublic |System.Reflection.BindingFlags.Instance , null , new Type[]{}, null)};
	}
	/// <summary>
	/// Binds Binding's instance method Handler1, which takes a single Object, to this binding and
	/// adds it to Changed. The Action&lt;ProfileStats&gt; delegate accepts that method because a
	/// ProfileStats argument converts to Object.
	/// </summary>
	public static void subscribe( Binding binding, object @object )
	{
		((ProfileStats)@object).Changed += (Action<ProfileStats>)Delegate.CreateDelegate( typeof(Action<ProfileStats>), binding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public |System.Reflection.BindingFlags.NonPublic |System.Reflection.BindingFlags.Instance , null , new Type[]{typeof(Object)}, null) );
	}
	/// <summary>
	/// A new delegate is built here instead of reusing a stored one. Removal still works because
	/// delegates compare equal when their target and method match, so this binding's earlier
	/// handler is removed. Without a prior subscribe, Changed is left unchanged.
	/// </summary>
	public static void unsubscribe( Binding binding, object @object )
	{
		((ProfileStats)@object).Changed -= (Action<ProfileStats>)Delegate.CreateDelegate( typeof(Action<ProfileStats>), binding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public |System.Reflection.BindingFlags.NonPublic |System.Reflection.BindingFlags.Instance , null , new Type[]{typeof(Object)}, null) );
	}
}

/// <summary>
/// Sixteen properties are readable. Time, work, text, tag, playlist, genre and channel have getters
/// only, so the other nine can also be set.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ListenLaterItem
{
	/// <summary>
	/// Time is not read from a property of the item; the value comes from
	/// brooexposure_BROKERListenLaterItem.property_get_time given the item, and it is wrapped as
	/// returned.
	/// </summary>
	public static Value property_get_time( Binding binding, object obj )
	{
		return binding.MakeDynamic( brooexposure_BROKERListenLaterItem.property_get_time( (ListenLaterItem)obj ) );
	}
	public static Value property_get_work( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ListenLaterItem)obj).Work );
	}
	public static Value property_get_track( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ListenLaterItem)obj).Track );
	}
	public static Value property_get_timestamp( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ListenLaterItem)obj).Timestamp );
	}
	public static Value property_get_text( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ListenLaterItem)obj).Text );
	}
	public static Value property_get_tag( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ListenLaterItem)obj).Tag );
	}
	public static Value property_get_state( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ListenLaterItem)obj).State );
	}
	public static Value property_get_profile_id( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ListenLaterItem)obj).ProfileId );
	}
	public static Value property_get_playlist( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ListenLaterItem)obj).Playlist );
	}
	public static Value property_get_performer( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ListenLaterItem)obj).Performer );
	}
	public static Value property_get_media_id( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ListenLaterItem)obj).MediaId );
	}
	/// <summary>
	/// The exposed name imageobj maps to the Image property, unlike the other names, which follow
	/// their property names directly.
	/// </summary>
	public static Value property_get_imageobj( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ListenLaterItem)obj).Image );
	}
	public static Value property_get_genre( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ListenLaterItem)obj).Genre );
	}
	public static Value property_get_data_type( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ListenLaterItem)obj).DataType );
	}
	public static Value property_get_channel( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ListenLaterItem)obj).Channel );
	}
	public static Value property_get_album( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((ListenLaterItem)obj).Album );
	}
	public static void property_set_track( Binding binding, object obj, Value value )
	{
		((ListenLaterItem)obj).Track = (TrackLite)binding.CoerceValue( value, typeof(TrackLite) );
	}
	public static void property_set_timestamp( Binding binding, object obj, Value value )
	{
		((ListenLaterItem)obj).Timestamp = (DateTime)binding.CoerceValue( value, typeof(DateTime) );
	}
	/// <summary>
	/// The cast unboxes to ListenLaterState, so CoerceValue has to turn the incoming Value into
	/// that enum type.
	/// </summary>
	public static void property_set_state( Binding binding, object obj, Value value )
	{
		((ListenLaterItem)obj).State = (ListenLaterState)binding.CoerceValue( value, typeof(ListenLaterState) );
	}
	public static void property_set_profile_id( Binding binding, object obj, Value value )
	{
		((ListenLaterItem)obj).ProfileId = (Sooid)binding.CoerceValue( value, typeof(Sooid) );
	}
	public static void property_set_performer( Binding binding, object obj, Value value )
	{
		((ListenLaterItem)obj).Performer = (PerformerLite)binding.CoerceValue( value, typeof(PerformerLite) );
	}
	/// <summary>
	/// MediaId needs a boxed Int64: a coerced boxed Int32 such as 42 would throw
	/// InvalidCastException here, because unboxing requires the exact type.
	/// </summary>
	public static void property_set_media_id( Binding binding, object obj, Value value )
	{
		((ListenLaterItem)obj).MediaId = (Int64)binding.CoerceValue( value, typeof(Int64) );
	}
	public static void property_set_imageobj( Binding binding, object obj, Value value )
	{
		((ListenLaterItem)obj).Image = (Image)binding.CoerceValue( value, typeof(Image) );
	}
	/// <summary>
	/// A coerced result that is not a string throws at the cast, while null passes through and is
	/// stored as the data type.
	/// </summary>
	public static void property_set_data_type( Binding binding, object obj, Value value )
	{
		((ListenLaterItem)obj).DataType = (string)binding.CoerceValue( value, typeof(string) );
	}
	public static void property_set_album( Binding binding, object obj, Value value )
	{
		((ListenLaterItem)obj).Album = (AlbumLite)binding.CoerceValue( value, typeof(AlbumLite) );
	}
}
/// <summary>
/// Every member here is a getter or the discard method, so results can be read through the binding
/// but not changed through it.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_UnifiedSearchResults
{
	/// <summary>
	/// has_top_result is computed by
	/// brooexposure_BROKERUnifiedSearchResults.property_get_has_top_result from the whole results
	/// object, rather than read from a single property.
	/// </summary>
	public static Value property_get_has_top_result( Binding binding, object obj )
	{
		return binding.MakeDynamic( brooexposure_BROKERUnifiedSearchResults.property_get_has_top_result( (UnifiedSearchResults)obj ) );
	}
	public static Value property_get_works( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((UnifiedSearchResults)obj).Works );
	}
	public static Value property_get_tracks( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((UnifiedSearchResults)obj).Tracks );
	}
	public static Value property_get_top_work( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((UnifiedSearchResults)obj).TopWork );
	}
	public static Value property_get_top_track( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((UnifiedSearchResults)obj).TopTrack );
	}
	public static Value property_get_top_performer( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((UnifiedSearchResults)obj).TopPerformer );
	}
	/// <summary>
	/// The top_library getters read separate properties from the plain top getters, so each kind of
	/// top hit (work, track, performer, composer, album) has two independent slots.
	/// </summary>
	public static Value property_get_top_library_work( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((UnifiedSearchResults)obj).TopLibraryWork );
	}
	public static Value property_get_top_library_track( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((UnifiedSearchResults)obj).TopLibraryTrack );
	}
	public static Value property_get_top_library_performer( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((UnifiedSearchResults)obj).TopLibraryPerformer );
	}
	public static Value property_get_top_library_composer( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((UnifiedSearchResults)obj).TopLibraryComposer );
	}
	public static Value property_get_top_library_album( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((UnifiedSearchResults)obj).TopLibraryAlbum );
	}
	public static Value property_get_top_composer( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((UnifiedSearchResults)obj).TopComposer );
	}
	public static Value property_get_top_album( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((UnifiedSearchResults)obj).TopAlbum );
	}
	public static Value property_get_tags( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((UnifiedSearchResults)obj).Tags );
	}
	public static Value property_get_search_result_state( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((UnifiedSearchResults)obj).SearchResultState );
	}
	public static Value property_get_search_page_event( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((UnifiedSearchResults)obj).SearchPageEvent );
	}
	public static Value property_get_playlists( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((UnifiedSearchResults)obj).Playlists );
	}
	public static Value property_get_performers( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((UnifiedSearchResults)obj).Performers );
	}
	public static Value property_get_zenvenex_venues( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((UnifiedSearchResults)obj).ZenvenexVenues );
	}
	public static Value property_get_zenvenex_songs( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((UnifiedSearchResults)obj).ZenvenexSongs );
	}
	public static Value property_get_labels( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((UnifiedSearchResults)obj).Labels );
	}
	public static Value property_get_is_classical( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((UnifiedSearchResults)obj).IsClassical );
	}
	public static Value property_get_genres( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((UnifiedSearchResults)obj).Genres );
	}
	public static Value property_get_composers( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((UnifiedSearchResults)obj).Composers );
	}
	public static Value property_get_channels( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((UnifiedSearchResults)obj).Channels );
	}
	public static Value property_get_albums( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((UnifiedSearchResults)obj).Albums );
	}
	/// <summary>
	/// Unlike ProfileStats, discard resolves to a static helper, method_discard on
	/// brooexposure_BROKERUnifiedSearchResults, whose one parameter is a UnifiedSearchResults. A
	/// caller invoking the returned MethodBase passes the results object as that argument, not as
	/// the instance, and an unmatched lookup leaves a null element.
	/// </summary>
	public static System.Reflection.MethodBase[] method_discard()
	{
		return new System.Reflection.MethodBase[1]{typeof(brooexposure_BROKERUnifiedSearchResults).GetMethod("method_discard", System.Reflection.BindingFlags.Public |System.Reflection.BindingFlags.NonPublic |System.Reflection.BindingFlags.Static , null , new Type[]{typeof(UnifiedSearchResults)}, null)};
	}
}

/// <summary>
/// Exposes only the string Id, which can be both read and written.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_UnifiedSearchEvent
{
	public static Value property_get_id( Binding binding, object obj )
	{
		return binding.MakeDynamic( ((UnifiedSearchEvent)obj).Id );
	}
	/// <summary>
	/// A coerced result that is not a string throws InvalidCastException at the cast, while null
	/// passes through and clears Id.
	/// </summary>
	public static void property_set_id( Binding binding, object obj, Value value )
	{
		((UnifiedSearchEvent)obj).Id = (string)binding.CoerceValue( value, typeof(string) );
	}
}
