/// <summary>
/// Gives the Zendazo runtime read-only access to a broker AlbumBrowserFilterInfo, with no setters.
/// Each getter casts the untyped target, reads one value and wraps it with binding.MakeDynamic.
/// Five getters (performers, producers, ensembles, conductors, composers) do not read the object
/// directly. They pass it to static helpers on brooexposure_BROKERAlbumBrowserFilterInfo in the
/// client models namespace. The other fifteen read a property of the same name in PascalCase.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_AlbumBrowserFilterInfo
{
	/// <summary>
	/// Asks the helper class for the performers of this filter info rather than reading a property.
	/// Whatever the helper returns is what the runtime sees.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_performers( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( Zalsabex.Client.Models.brooexposure_BROKERAlbumBrowserFilterInfo. property_get_performers( (Zalsabex.Broker.Api.AlbumBrowserFilterInfo)target ) );
	/// <summary>
	/// Same helper route as performers, for producers.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_producers( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( Zalsabex.Client.Models.brooexposure_BROKERAlbumBrowserFilterInfo. property_get_producers( (Zalsabex.Broker.Api.AlbumBrowserFilterInfo)target ) );
	/// <summary>
	/// Same helper route, for ensembles.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_ensembles( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( Zalsabex.Client.Models.brooexposure_BROKERAlbumBrowserFilterInfo. property_get_ensembles( (Zalsabex.Broker.Api.AlbumBrowserFilterInfo)target ) );
	/// <summary>
	/// Same helper route, for conductors.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_conductors( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( Zalsabex.Client.Models.brooexposure_BROKERAlbumBrowserFilterInfo. property_get_conductors( (Zalsabex.Broker.Api.AlbumBrowserFilterInfo)target ) );
	/// <summary>
	/// The last of the five helper-based getters, for composers.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_composers( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( Zalsabex.Client.Models.brooexposure_BROKERAlbumBrowserFilterInfo. property_get_composers( (Zalsabex.Broker.Api.AlbumBrowserFilterInfo)target ) );
	/// <summary>
	/// From here on, each getter reads the AlbumBrowserFilterInfo property directly, starting with
	/// Sources.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_sources( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Broker.Api.AlbumBrowserFilterInfo)target). Sources );
	public static Zendazo.Runtime.Value property_get_roles( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Broker.Api.AlbumBrowserFilterInfo)target). Roles );
	public static Zendazo.Runtime.Value property_get_qualities( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Broker.Api.AlbumBrowserFilterInfo)target). Qualities );
	public static Zendazo.Runtime.Value property_get_labels( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Broker.Api.AlbumBrowserFilterInfo)target). Labels );
	/// <summary>
	/// The is_*_count getters map snake_case to the property name. For example,
	/// property_get_is_played_count reads IsPlayedCount.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_is_played_count( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Broker.Api.AlbumBrowserFilterInfo)target). IsPlayedCount );
	public static Zendazo.Runtime.Value property_get_is_not_played_count( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Broker.Api.AlbumBrowserFilterInfo)target). IsNotPlayedCount );
	public static Zendazo.Runtime.Value property_get_is_not_live_count( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Broker.Api.AlbumBrowserFilterInfo)target). IsNotLiveCount );
	public static Zendazo.Runtime.Value property_get_is_not_in_library_count( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Broker.Api.AlbumBrowserFilterInfo)target). IsNotInLibraryCount );
	public static Zendazo.Runtime.Value property_get_is_live_count( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Broker.Api.AlbumBrowserFilterInfo)target). IsLiveCount );
	public static Zendazo.Runtime.Value property_get_is_in_library_count( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Broker.Api.AlbumBrowserFilterInfo)target). IsInLibraryCount );
	/// <summary>
	/// Reads IsInLibrary itself rather than a count; the getters around it read IsInLibraryCount
	/// and IsFavoriteCount.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_is_in_library( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Broker.Api.AlbumBrowserFilterInfo)target). IsInLibrary );
	public static Zendazo.Runtime.Value property_get_is_favorite_count( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Broker.Api.AlbumBrowserFilterInfo)target). IsFavoriteCount );
	public static Zendazo.Runtime.Value property_get_groups( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Broker.Api.AlbumBrowserFilterInfo)target). Groups );
	/// <summary>
	/// Genres and GenreObjects are two separate properties, exposed as genres and genreobjects.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_genres( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Broker.Api.AlbumBrowserFilterInfo)target). Genres );
	public static Zendazo.Runtime.Value property_get_genreobjects( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Broker.Api.AlbumBrowserFilterInfo)target). GenreObjects );
	
}
