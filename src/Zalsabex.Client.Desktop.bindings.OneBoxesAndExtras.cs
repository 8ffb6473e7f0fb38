/*
 * Lets a dynamic binding layer read and write broker API data objects, with one static adapter
 * class per broker type. Each getter casts the untyped instance to its concrete type, reads one
 * property and wraps the value with Binding.MakeDynamic. Each setter passes the incoming Value to
 * Binding.CoerceValue with the property's declared type, then casts the result and assigns it.
 * Count getters call separate helper classes instead of reading a property, and no adapter has a
 * setter for count. The SourceControl adapter also returns reflected method handles and attaches
 * or detaches a Binding handler on a Changed event, so its subscribe and unsubscribe calls must be
 * made in matched pairs.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
public static class TypeAdapter_Zalsabex_Broker_Api_OneBox_MoreFromGenre {
  /// <summary>
  /// Count is not a property read: the helper receives the whole instance and returns whatever it
  /// derives from it, and no setter exists to keep it in step.
  /// </summary>
  public static Value property_get_count(Binding constraints, object @this) {
    return constraints.MakeDynamic(Zalsabex.Client.brooexposure_BROKEROneBox_MoreFromGenre.property_get_count((global::Zalsabex.Broker.Api.OneBox_MoreFromGenre)@this));
  }


  /// <summary>
  /// StartYear is an int?, so the value may be a year with no value, and readers of the binding
  /// must allow for that.
  /// </summary>
  public static Value property_get_start_year(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.OneBox_MoreFromGenre)@this).StartYear);
  }


  /// <summary>
  /// Genre here is a plain string, unlike OneBox_GenreForYou, where the genre is a GenreLite
  /// object.
  /// </summary>
  public static Value property_get_genre(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.OneBox_MoreFromGenre)@this).Genre);
  }


  public static Value property_get_end_year(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.OneBox_MoreFromGenre)@this).EndYear);
  }


  public static Value property_get_albums(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.OneBox_MoreFromGenre)@this).Albums);
  }


  /// <summary>
  /// The type argument tells CoerceValue which target to produce and must agree with the int? cast
  /// that follows, or the assignment fails at run time.
  /// </summary>
  public static void property_set_start_year(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.OneBox_MoreFromGenre)@this).StartYear = (int?)constraints.CoerceValue(value, typeof(global::System.Nullable<global::System.Int32>));
  }


  /// <summary>
  /// Casting to string accepts null, so if coercion yields null, Genre is stored as null rather
  /// than rejected.
  /// </summary>
  public static void property_set_genre(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.OneBox_MoreFromGenre)@this).Genre = (string)constraints.CoerceValue(value, typeof(global::System.String));
  }


  /// <summary>
  /// Set on its own, independently of StartYear: nothing here checks that the end year is on or
  /// after the start year.
  /// </summary>
  public static void property_set_end_year(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.OneBox_MoreFromGenre)@this).EndYear = (int?)constraints.CoerceValue(value, typeof(global::System.Nullable<global::System.Int32>));
  }


  /// <summary>
  /// Replaces the whole DataList reference; the adapter does not merge the new albums into an
  /// existing list.
  /// </summary>
  public static void property_set_albums(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.OneBox_MoreFromGenre)@this).Albums = (global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.AlbumLite>)constraints.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.AlbumLite>));
  }


}


/// <summary>
/// Adapter for OneBox_FeaturedCoveredPerformer, where covering_performers and count are both
/// read-only values from the helper class, while tracks and performer each have a getter and a
/// setter.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_OneBox_FeaturedCoveredPerformer {
  /// <summary>
  /// No CoveringPerformers property is read. The helper is handed the entire instance and produces
  /// the value, so the result can change whenever tracks or performer change.
  /// </summary>
  public static Value property_get_covering_performers(Binding constraints, object @this) {
    return constraints.MakeDynamic(Zalsabex.Client.brooexposure_BROKEROneBox_FeaturedCoveredPerformer.property_get_covering_performers((global::Zalsabex.Broker.Api.OneBox_FeaturedCoveredPerformer)@this));
  }


  public static Value property_get_count(Binding constraints, object @this) {
    return constraints.MakeDynamic(Zalsabex.Client.brooexposure_BROKEROneBox_FeaturedCoveredPerformer.property_get_count((global::Zalsabex.Broker.Api.OneBox_FeaturedCoveredPerformer)@this));
  }


  /// <summary>
  /// Tracks is a DataList of TrackLite, the same type the matching setter below coerces to.
  /// </summary>
  public static Value property_get_tracks(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.OneBox_FeaturedCoveredPerformer)@this).Tracks);
  }


  public static Value property_get_performer(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.OneBox_FeaturedCoveredPerformer)@this).Performer);
  }


  public static void property_set_tracks(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.OneBox_FeaturedCoveredPerformer)@this).Tracks = (global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.TrackLite>)constraints.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.TrackLite>));
  }


  /// <summary>
  /// Performer is a single PerformerLite, not a list, so the coercion target is the element type
  /// itself; a null result clears it.
  /// </summary>
  public static void property_set_performer(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.OneBox_FeaturedCoveredPerformer)@this).Performer = (global::Zalsabex.Broker.Api.PerformerLite)constraints.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.PerformerLite));
  }


}


/// <summary>
/// Adapter for OneBox_FeaturedCollaboration, which pairs a track list with a performer list; count
/// is derived by the helper class.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_OneBox_FeaturedCollaboration {
  public static Value property_get_count(Binding constraints, object @this) {
    return constraints.MakeDynamic(Zalsabex.Client.brooexposure_BROKEROneBox_FeaturedCollaboration.property_get_count((global::Zalsabex.Broker.Api.OneBox_FeaturedCollaboration)@this));
  }


  public static Value property_get_tracks(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.OneBox_FeaturedCollaboration)@this).Tracks);
  }


  /// <summary>
  /// Performers is a DataList of PerformerLite, a list, unlike the single Performer on
  /// OneBox_FeaturedCoveredPerformer.
  /// </summary>
  public static Value property_get_performers(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.OneBox_FeaturedCollaboration)@this).Performers);
  }


  public static void property_set_tracks(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.OneBox_FeaturedCollaboration)@this).Tracks = (global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.TrackLite>)constraints.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.TrackLite>));
  }


  /// <summary>
  /// Each setter replaces one list on its own; setting Performers leaves Tracks exactly as it was.
  /// </summary>
  public static void property_set_performers(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.OneBox_FeaturedCollaboration)@this).Performers = (global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.PerformerLite>)constraints.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.PerformerLite>));
  }


}


/// <summary>
/// Adapter for OneBox_MoreFromCollaborators, with the same shape as OneBox_FeaturedCollaboration
/// but with albums in place of tracks.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_OneBox_MoreFromCollaborators {
  public static Value property_get_count(Binding constraints, object @this) {
    return constraints.MakeDynamic(Zalsabex.Client.brooexposure_BROKEROneBox_MoreFromCollaborators.property_get_count((global::Zalsabex.Broker.Api.OneBox_MoreFromCollaborators)@this));
  }


  public static Value property_get_performers(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.OneBox_MoreFromCollaborators)@this).Performers);
  }


  public static Value property_get_albums(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.OneBox_MoreFromCollaborators)@this).Albums);
  }


  /// <summary>
  /// The coercion target DataList&lt;PerformerLite&gt; must stay identical to the cast type, or a
  /// successfully coerced value would still fail the cast.
  /// </summary>
  public static void property_set_performers(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.OneBox_MoreFromCollaborators)@this).Performers = (global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.PerformerLite>)constraints.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.PerformerLite>));
  }


  public static void property_set_albums(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.OneBox_MoreFromCollaborators)@this).Albums = (global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.AlbumLite>)constraints.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.AlbumLite>));
  }


}


/// <summary>
/// Adapter for OneBox_GenreForYou, where the genre is a GenreLite object and the list holds
/// performers rather than albums.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_OneBox_GenreForYou {
  public static Value property_get_count(Binding constraints, object @this) {
    return constraints.MakeDynamic(Zalsabex.Client.brooexposure_BROKEROneBox_GenreForYou.property_get_count((global::Zalsabex.Broker.Api.OneBox_GenreForYou)@this));
  }


  public static Value property_get_performers(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.OneBox_GenreForYou)@this).Performers);
  }


  public static Value property_get_genre(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.OneBox_GenreForYou)@this).Genre);
  }


  public static void property_set_performers(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.OneBox_GenreForYou)@this).Performers = (global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.PerformerLite>)constraints.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.PerformerLite>));
  }


  /// <summary>
  /// The coercion target is GenreLite, not String, so a plain genre name given to this setter must
  /// be turned into a GenreLite by CoerceValue, or the cast fails.
  /// </summary>
  public static void property_set_genre(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.OneBox_GenreForYou)@this).Genre = (global::Zalsabex.Broker.Api.GenreLite)constraints.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.GenreLite));
  }


}


/// <summary>
/// Adapter for OneBox_SimilarAlbums, with a list of albums and a string that names the kind of
/// similarity.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_OneBox_SimilarAlbums {
  public static Value property_get_count(Binding constraints, object @this) {
    return constraints.MakeDynamic(Zalsabex.Client.brooexposure_BROKEROneBox_SimilarAlbums.property_get_count((global::Zalsabex.Broker.Api.OneBox_SimilarAlbums)@this));
  }


  public static Value property_get_similarity_type(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.OneBox_SimilarAlbums)@this).SimilarityType);
  }


  public static Value property_get_albums(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.OneBox_SimilarAlbums)@this).Albums);
  }


  /// <summary>
  /// SimilarityType is stored as any string CoerceValue returns; these adapters do not check its
  /// content against a fixed set of values.
  /// </summary>
  public static void property_set_similarity_type(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.OneBox_SimilarAlbums)@this).SimilarityType = (string)constraints.CoerceValue(value, typeof(global::System.String));
  }


  public static void property_set_albums(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.OneBox_SimilarAlbums)@this).Albums = (global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.AlbumLite>)constraints.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.AlbumLite>));
  }


}


/// <summary>
/// Adapter for PerformerWithExtras. Unlike the OneBox adapters it has no count getter, and each of
/// its six properties has both a getter and a setter.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_PerformerWithExtras {
  public static Value property_get_works(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.PerformerWithExtras)@this).Works);
  }


  public static Value property_get_tracks(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.PerformerWithExtras)@this).Tracks);
  }


  /// <summary>
  /// Touchstones is a DataList of plain strings rather than of lite objects.
  /// </summary>
  public static Value property_get_touchstones(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.PerformerWithExtras)@this).Touchstones);
  }


  public static Value property_get_performer(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.PerformerWithExtras)@this).Performer);
  }


  public static Value property_get_biography(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.PerformerWithExtras)@this).Biography);
  }


  public static Value property_get_albums(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.PerformerWithExtras)@this).Albums);
  }


  public static void property_set_works(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.PerformerWithExtras)@this).Works = (global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.WorkLite>)constraints.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.WorkLite>));
  }


  public static void property_set_tracks(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.PerformerWithExtras)@this).Tracks = (global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.TrackLite>)constraints.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.TrackLite>));
  }


  /// <summary>
  /// The cast names DataList&lt;System.String&gt; and the coercion target names
  /// DataList&lt;global::System.String&gt;. Both refer to the same closed type, so the cast matches
  /// what CoerceValue is asked to build.
  /// </summary>
  public static void property_set_touchstones(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.PerformerWithExtras)@this).Touchstones = (global::Zalsabex.Broker.Api.DataList<System.String>)constraints.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.DataList<global::System.String>));
  }


  public static void property_set_performer(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.PerformerWithExtras)@this).Performer = (global::Zalsabex.Broker.Api.PerformerLite)constraints.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.PerformerLite));
  }


  /// <summary>
  /// Biography is a single object of its own type, assigned whole; a null coerced value leaves the
  /// performer with no biography.
  /// </summary>
  public static void property_set_biography(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.PerformerWithExtras)@this).Biography = (global::Zalsabex.Broker.Api.Biography)constraints.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.Biography));
  }


  public static void property_set_albums(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.PerformerWithExtras)@this).Albums = (global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.AlbumLite>)constraints.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.AlbumLite>));
  }


}


/// <summary>
/// Adapter for AlbumWithExtras, holding one album and its review, each with a getter and a setter
/// and neither with a count.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_AlbumWithExtras {
  public static Value property_get_review(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.AlbumWithExtras)@this).Review);
  }


  public static Value property_get_album(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.AlbumWithExtras)@this).Album);
  }


  public static void property_set_review(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.AlbumWithExtras)@this).Review = (global::Zalsabex.Broker.Api.Review)constraints.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.Review));
  }


  /// <summary>
  /// Album is an AlbumLite, the same element type used in the album lists elsewhere, so coercion
  /// here produces a single item rather than a DataList.
  /// </summary>
  public static void property_set_album(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.AlbumWithExtras)@this).Album = (global::Zalsabex.Broker.Api.AlbumLite)constraints.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.AlbumLite));
  }


}


/// <summary>
/// Adapter for PerformerRecommendedAlbums, with three separate AlbumLite lists and an IsComposer
/// flag; count comes from the helper class.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_PerformerRecommendedAlbums {
  /// <summary>
  /// The helper receives the whole object, so the count can depend on any of the three lists; which
  /// lists it uses is decided there, not here.
  /// </summary>
  public static Value property_get_count(Binding constraints, object @this) {
    return constraints.MakeDynamic(Zalsabex.Client.brooexposure_BROKERPerformerRecommendedAlbums.property_get_count((global::Zalsabex.Broker.Api.PerformerRecommendedAlbums)@this));
  }


  public static Value property_get_recommended_albums(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.PerformerRecommendedAlbums)@this).RecommendedAlbums);
  }


  public static Value property_get_latest_albums(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.PerformerRecommendedAlbums)@this).LatestAlbums);
  }


  /// <summary>
  /// IsComposer is a plain bool, so the getter always yields true or false, never null.
  /// </summary>
  public static Value property_get_is_composer(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.PerformerRecommendedAlbums)@this).IsComposer);
  }


  public static Value property_get_appears_on_albums(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.PerformerRecommendedAlbums)@this).AppearsOnAlbums);
  }


  public static void property_set_recommended_albums(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.PerformerRecommendedAlbums)@this).RecommendedAlbums = (global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.AlbumLite>)constraints.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.AlbumLite>));
  }


  public static void property_set_latest_albums(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.PerformerRecommendedAlbums)@this).LatestAlbums = (global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.AlbumLite>)constraints.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.AlbumLite>));
  }


  /// <summary>
  /// Because the target is a non-nullable bool, the cast cannot take null. Coercion must produce a
  /// boolean, or the assignment throws at run time instead of storing false.
  /// </summary>
  public static void property_set_is_composer(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.PerformerRecommendedAlbums)@this).IsComposer = (bool)constraints.CoerceValue(value, typeof(global::System.Boolean));
  }


  public static void property_set_appears_on_albums(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.PerformerRecommendedAlbums)@this).AppearsOnAlbums = (global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.AlbumLite>)constraints.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.AlbumLite>));
  }


}


/// <summary>
/// Adapter for AlbumMoreFromArtist, combining a nested TimelineAlbums object with a flat AlbumLite
/// list of albums in the library.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_AlbumMoreFromArtist {
  public static Value property_get_count(Binding constraints, object @this) {
    return constraints.MakeDynamic(Zalsabex.Client.brooexposure_BROKERAlbumMoreFromArtist.property_get_count((global::Zalsabex.Broker.Api.AlbumMoreFromArtist)@this));
  }


  public static Value property_get_timeline(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.AlbumMoreFromArtist)@this).Timeline);
  }


  public static Value property_get_in_library(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.AlbumMoreFromArtist)@this).InLibrary);
  }


  /// <summary>
  /// Replaces the whole nested Timeline object. To change only its albums or its fallback flag, a
  /// caller goes through the TimelineAlbums adapter on that object.
  /// </summary>
  public static void property_set_timeline(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.AlbumMoreFromArtist)@this).Timeline = (global::Zalsabex.Broker.Api.TimelineAlbums)constraints.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.TimelineAlbums));
  }


  public static void property_set_in_library(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.AlbumMoreFromArtist)@this).InLibrary = (global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.AlbumLite>)constraints.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.AlbumLite>));
  }


}


/// <summary>
/// Adapter for TimelineAlbums, the nested value behind AlbumMoreFromArtist.Timeline, holding an
/// album list and an IsFallback flag.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_TimelineAlbums {
  public static Value property_get_is_fallback(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.TimelineAlbums)@this).IsFallback);
  }


  public static Value property_get_albums(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.TimelineAlbums)@this).Albums);
  }


  /// <summary>
  /// Same rule as the other bool setters: coercion must give a boolean, since null cannot be cast
  /// to bool.
  /// </summary>
  public static void property_set_is_fallback(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.TimelineAlbums)@this).IsFallback = (bool)constraints.CoerceValue(value, typeof(global::System.Boolean));
  }


  public static void property_set_albums(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.TimelineAlbums)@this).Albums = (global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.AlbumLite>)constraints.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.AlbumLite>));
  }


}


/// <summary>
/// Adapter for PerformerTopTracks, with two TrackLite lists, popular and in_library, and no count.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_PerformerTopTracks {
  public static Value property_get_popular(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.PerformerTopTracks)@this).Popular);
  }


  public static Value property_get_in_library(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.PerformerTopTracks)@this).InLibrary);
  }


  public static void property_set_popular(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.PerformerTopTracks)@this).Popular = (global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.TrackLite>)constraints.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.TrackLite>));
  }


  /// <summary>
  /// Replaces InLibrary as a whole; Popular is untouched, so the two lists are set independently.
  /// </summary>
  public static void property_set_in_library(Binding constraints, object @this, Value value) {
    ((global::Zalsabex.Broker.Api.PerformerTopTracks)@this).InLibrary = (global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.TrackLite>)constraints.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.TrackLite>));
  }


}


/// <summary>
/// Adapter for MixItem that only reads Tracks. With no setter, Tracks cannot be assigned through
/// this binding.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_MixItem {
  public static Value property_get_tracks(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.MixItem)@this).Tracks);
  }


}


/// <summary>
/// Adapter for SourceControl, which exposes read-only properties, reflected method handles for
/// invocation and change notification through the Changed event.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_SourceControl {
  /// <summary>
  /// SupportsStandby, Status and DisplayName have no setters here, so bound code can only observe
  /// them; changes reach the binding through the Changed event wired up in subscribe.
  /// </summary>
  public static Value property_get_supports_standby(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.SourceControl)@this).SupportsStandby);
  }


  public static Value property_get_status(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.SourceControl)@this).Status);
  }


  public static Value property_get_display_name(Binding constraints, object @this) {
    return constraints.MakeDynamic(((global::Zalsabex.Broker.Api.SourceControl)@this).DisplayName);
  }


  /// <summary>
  /// Looks up a static method on a separate helper class whose first parameter is the
  /// SourceControl, so the instance is passed as an ordinary argument, followed by an
  /// Action&lt;string&gt;. GetMethod matches name, binding flags and exact parameter types; if any
  /// of them differ it returns null, and the one-element array then holds null.
  /// </summary>
  public static MethodBase[] method_convenience_switch() {
    return new MethodBase[] { typeof(global::Zalsabex.Client.Models.brooexposure_BROKERSourceControl).GetMethod("method_convenience_switch", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(global::Zalsabex.Broker.Api.SourceControl), typeof(Action<string>) }, null) };
  }


  /// <summary>
  /// An empty Type array selects the parameterless instance overload of ToggleStandby; an overload
  /// that takes arguments would not match. Since it is an instance method, whoever invokes the
  /// handle must supply a SourceControl as the target.
  /// </summary>
  public static MethodBase[] method_toggle_standby() {
    return new MethodBase[] { typeof(global::Zalsabex.Broker.Api.SourceControl).GetMethod("ToggleStandby", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null) };
  }


  /// <summary>
  /// Same lookup as method_toggle_standby, but for Standby. The reflection runs again on every
  /// call, because nothing here caches the result.
  /// </summary>
  public static MethodBase[] method_standby() {
    return new MethodBase[] { typeof(global::Zalsabex.Broker.Api.SourceControl).GetMethod("Standby", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null) };
  }


  /// <summary>
  /// Builds a delegate bound to this Binding for its Handler1(object) method and adds it to
  /// Changed. Handler1 takes object while the event passes a SourceControl; CreateDelegate allows
  /// this because a reference-type argument converts to object. Each call adds one more handler, so
  /// subscribing twice makes Handler1 run twice per event.
  /// </summary>
  public static void subscribe(Binding constraints, object @this) {
    ((global::Zalsabex.Broker.Api.SourceControl)@this).Changed += (Action<Zalsabex.Broker.Api.SourceControl>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.SourceControl>), constraints, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }


  /// <summary>
  /// Builds a fresh delegate instead of reusing a stored one. Removal still works because delegates
  /// compare equal when their target and method match. The same Binding must be passed as to
  /// subscribe, or nothing is removed, and each call removes only one matching handler.
  /// </summary>
  public static void unsubscribe(Binding constraints, object @this) {
    ((global::Zalsabex.Broker.Api.SourceControl)@this).Changed -= (Action<Zalsabex.Broker.Api.SourceControl>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.SourceControl>), constraints, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
  }


}
