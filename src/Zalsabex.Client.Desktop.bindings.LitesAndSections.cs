/*
 * Exposes broker API objects (related URLs, discs, lite catalog entries, genres, tags, version
 * sets, parts, sections, catalog numbers, instrumentation elements and histogram items) to a
 * Zendazo.Runtime binding under snake_case member names. Each static class serves one broker type.
 * Its getters cast the untyped receiver to that type, read one property and wrap the result with
 * binding.MakeDynamic. Its setters pass the incoming Value through binding.CoerceValue with the
 * property's declared type and assign the cast result. Subscribe and unsubscribe pairs attach a
 * type's Changed event to the binding's Handler1 method, and method_ members return reflection
 * handles to methods that take the receiver or run on it; none of the classes keeps state of its
 * own.
 */
using Zendazo.Runtime;

/// <summary>
/// Adapter for RelatedUrl with a getter and a setter for each of url and type; each script name is
/// the lower-cased C# property name.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_RelatedUrl
{
  /// <summary>
  /// The receiver arrives as object, so a receiver of another type throws InvalidCastException at
  /// the cast, and a null receiver throws when Url is read; every getter in this file works the
  /// same way.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_url(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.RelatedUrl)__this).Url);
  }

  public static Zendazo.Runtime.Value property_get_type(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.RelatedUrl)__this).Type);
  }

  /// <summary>
  /// Converting the script Value is left to binding.CoerceValue, which is given typeof(string) to
  /// match the cast; the setter adds no check of its own before assigning Url.
  /// </summary>
  public static void property_set_url(Zendazo.Runtime.Binding binding, object __this, Zendazo.Runtime.Value value)
  {
    ((global::Zalsabex.Broker.Api.RelatedUrl)__this).Url = (string)binding.CoerceValue(value, typeof(string));
  }

  /// <summary>
  /// The enum type is passed to CoerceValue so that the script value becomes a RelatedUrlType
  /// before the cast; which script values convert to the enum is decided inside the binding.
  /// </summary>
  public static void property_set_type(Zendazo.Runtime.Binding binding, object __this, Zendazo.Runtime.Value value)
  {
    ((global::Zalsabex.Broker.Api.RelatedUrl)__this).Type = (global::Zalsabex.Broker.Api.RelatedUrlType)binding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.RelatedUrlType));
  }
}

/// <summary>
/// Adapter for Disc with eight properties, each with a getter and a setter; multi-word names gain
/// underscores, for example track_count maps to TrackCount and member_album_id maps to
/// MemberAlbumId.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_Disc
{
  /// <summary>
  /// Year is passed to MakeDynamic unchanged, including when it has no value, so the binding
  /// decides how an empty int? is represented to the script.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_year(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Disc)__this).Year);
  }

  public static Zendazo.Runtime.Value property_get_track_count(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Disc)__this).TrackCount);
  }

  public static Zendazo.Runtime.Value property_get_title(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Disc)__this).Title);
  }

  public static Zendazo.Runtime.Value property_get_member_album_id(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Disc)__this).MemberAlbumId);
  }

  public static Zendazo.Runtime.Value property_get_media_number(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Disc)__this).MediaNumber);
  }

  public static Zendazo.Runtime.Value property_get_link_source(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Disc)__this).LinkSource);
  }

  public static Zendazo.Runtime.Value property_get_length_seconds(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Disc)__this).LengthSeconds);
  }

  public static Zendazo.Runtime.Value property_get_image(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Disc)__this).Image);
  }

  /// <summary>
  /// The target type is int?, so a null coerced result casts to an empty year and clears it;
  /// track_count, media_number and length_seconds use plain int and have no empty state.
  /// </summary>
  public static void property_set_year(Zendazo.Runtime.Binding binding, object __this, Zendazo.Runtime.Value value)
  {
    ((global::Zalsabex.Broker.Api.Disc)__this).Year = (int?)binding.CoerceValue(value, typeof(int?));
  }

  /// <summary>
  /// TrackCount is coerced to a non-nullable int, so the unboxing cast throws if CoerceValue
  /// returns null instead of assigning anything.
  /// </summary>
  public static void property_set_track_count(Zendazo.Runtime.Binding binding, object __this, Zendazo.Runtime.Value value)
  {
    ((global::Zalsabex.Broker.Api.Disc)__this).TrackCount = (int)binding.CoerceValue(value, typeof(int));
  }

  public static void property_set_title(Zendazo.Runtime.Binding binding, object __this, Zendazo.Runtime.Value value)
  {
    ((global::Zalsabex.Broker.Api.Disc)__this).Title = (string)binding.CoerceValue(value, typeof(string));
  }

  /// <summary>
  /// MemberAlbumId is a long?, so the coercion target is the wider nullable type; a script integer
  /// reaches it through the same CoerceValue call, and a null result leaves the id empty.
  /// </summary>
  public static void property_set_member_album_id(Zendazo.Runtime.Binding binding, object __this, Zendazo.Runtime.Value value)
  {
    ((global::Zalsabex.Broker.Api.Disc)__this).MemberAlbumId = (long?)binding.CoerceValue(value, typeof(long?));
  }

  public static void property_set_media_number(Zendazo.Runtime.Binding binding, object __this, Zendazo.Runtime.Value value)
  {
    ((global::Zalsabex.Broker.Api.Disc)__this).MediaNumber = (int)binding.CoerceValue(value, typeof(int));
  }

  /// <summary>
  /// LinkSource is a nullable enum, so the type passed is DiscLinkSource? and not the bare enum; a
  /// null result clears the link source instead of throwing.
  /// </summary>
  public static void property_set_link_source(Zendazo.Runtime.Binding binding, object __this, Zendazo.Runtime.Value value)
  {
    ((global::Zalsabex.Broker.Api.Disc)__this).LinkSource = (global::Zalsabex.Broker.Api.DiscLinkSource?)binding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.DiscLinkSource?));
  }

  public static void property_set_length_seconds(Zendazo.Runtime.Binding binding, object __this, Zendazo.Runtime.Value value)
  {
    ((global::Zalsabex.Broker.Api.Disc)__this).LengthSeconds = (int)binding.CoerceValue(value, typeof(int));
  }

  /// <summary>
  /// Image is coerced to the Image type and assigned by reference; the cast makes no copy, so the
  /// Disc holds the object CoerceValue returned.
  /// </summary>
  public static void property_set_image(Zendazo.Runtime.Binding binding, object __this, Zendazo.Runtime.Value value)
  {
    ((global::Zalsabex.Broker.Api.Disc)__this).Image = (global::Zalsabex.Broker.Api.Image)binding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.Image));
  }
}

/// <summary>
/// Adapter for CreditRoleLite with getters for type, sort_key and name and no setters, plus the
/// pair that connects its Changed event to the binding.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_CreditRoleLite
{
  public static Zendazo.Runtime.Value property_get_type(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.CreditRoleLite)__this).Type);
  }

  public static Zendazo.Runtime.Value property_get_sort_key(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.CreditRoleLite)__this).SortKey);
  }

  public static Zendazo.Runtime.Value property_get_name(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.CreditRoleLite)__this).Name);
  }

  /// <summary>
  /// Builds an Action&lt;CreditRoleLite&gt; bound to this binding instance that targets
  /// Binding.Handler1, found by reflection among public and non-public instance methods whose only
  /// parameter is object. The CreditRoleLite argument fits that object parameter, so each raise of
  /// Changed calls Handler1 with the changed item. Calling subscribe twice adds two handlers, and
  /// Handler1 then runs twice per change until unsubscribe has been called as many times.
  /// </summary>
  public static void subscribe(Zendazo.Runtime.Binding binding, object __this)
  {
    ((global::Zalsabex.Broker.Api.CreditRoleLite)__this).Changed += (global::System.Action<global::Zalsabex.Broker.Api.CreditRoleLite>)global::System.Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Broker.Api.CreditRoleLite>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(object) }, null));
  }

  /// <summary>
  /// A new delegate is created here and not stored, yet it still removes the one from subscribe,
  /// because delegates with the same target and method compare equal. The binding passed must be
  /// the same instance that was given to subscribe; any other instance matches nothing and the
  /// removal has no effect.
  /// </summary>
  public static void unsubscribe(Zendazo.Runtime.Binding binding, object __this)
  {
    ((global::Zalsabex.Broker.Api.CreditRoleLite)__this).Changed -= (global::System.Action<global::Zalsabex.Broker.Api.CreditRoleLite>)global::System.Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Broker.Api.CreditRoleLite>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(object) }, null));
  }
}

/// <summary>
/// Adapter for PeriodLite: sort_key and name getters and the Changed subscription pair, the same
/// shape as CreditRoleLite without type.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_PeriodLite
{
  public static Zendazo.Runtime.Value property_get_sort_key(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.PeriodLite)__this).SortKey);
  }

  public static Zendazo.Runtime.Value property_get_name(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.PeriodLite)__this).Name);
  }

  /// <summary>
  /// The Handler1 lookup runs on every call. If no method matched the name and the single object
  /// parameter, GetMethod would return null and CreateDelegate would throw instead of subscribing.
  /// </summary>
  public static void subscribe(Zendazo.Runtime.Binding binding, object __this)
  {
    ((global::Zalsabex.Broker.Api.PeriodLite)__this).Changed += (global::System.Action<global::Zalsabex.Broker.Api.PeriodLite>)global::System.Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Broker.Api.PeriodLite>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(object) }, null));
  }

  public static void unsubscribe(Zendazo.Runtime.Binding binding, object __this)
  {
    ((global::Zalsabex.Broker.Api.PeriodLite)__this).Changed -= (global::System.Action<global::Zalsabex.Broker.Api.PeriodLite>)global::System.Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Broker.Api.PeriodLite>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(object) }, null));
  }
}

/// <summary>
/// Adapter for CountryLite with the same members as PeriodLite.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_CountryLite
{
  public static Zendazo.Runtime.Value property_get_sort_key(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.CountryLite)__this).SortKey);
  }

  public static Zendazo.Runtime.Value property_get_name(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.CountryLite)__this).Name);
  }

  /// <summary>
  /// The wiring matches the other Lite adapters; only the delegate type changes, to
  /// Action&lt;CountryLite&gt;, to match this Changed event.
  /// </summary>
  public static void subscribe(Zendazo.Runtime.Binding binding, object __this)
  {
    ((global::Zalsabex.Broker.Api.CountryLite)__this).Changed += (global::System.Action<global::Zalsabex.Broker.Api.CountryLite>)global::System.Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Broker.Api.CountryLite>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(object) }, null));
  }

  public static void unsubscribe(Zendazo.Runtime.Binding binding, object __this)
  {
    ((global::Zalsabex.Broker.Api.CountryLite)__this).Changed -= (global::System.Action<global::Zalsabex.Broker.Api.CountryLite>)global::System.Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Broker.Api.CountryLite>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(object) }, null));
  }
}

/// <summary>
/// Adapter for PlaceLite, with the same sort_key and name getters and the same Changed subscription
/// pair as the other Lite types.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_PlaceLite
{
  public static Zendazo.Runtime.Value property_get_sort_key(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.PlaceLite)__this).SortKey);
  }

  public static Zendazo.Runtime.Value property_get_name(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.PlaceLite)__this).Name);
  }

  public static void subscribe(Zendazo.Runtime.Binding binding, object __this)
  {
    ((global::Zalsabex.Broker.Api.PlaceLite)__this).Changed += (global::System.Action<global::Zalsabex.Broker.Api.PlaceLite>)global::System.Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Broker.Api.PlaceLite>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(object) }, null));
  }

  public static void unsubscribe(Zendazo.Runtime.Binding binding, object __this)
  {
    ((global::Zalsabex.Broker.Api.PlaceLite)__this).Changed -= (global::System.Action<global::Zalsabex.Broker.Api.PlaceLite>)global::System.Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Broker.Api.PlaceLite>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(object) }, null));
  }
}

/// <summary>
/// Adapter for LabelLite, with the same members as the other Lite adapters.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_LabelLite
{
  public static Zendazo.Runtime.Value property_get_sort_key(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.LabelLite)__this).SortKey);
  }

  public static Zendazo.Runtime.Value property_get_name(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.LabelLite)__this).Name);
  }

  public static void subscribe(Zendazo.Runtime.Binding binding, object __this)
  {
    ((global::Zalsabex.Broker.Api.LabelLite)__this).Changed += (global::System.Action<global::Zalsabex.Broker.Api.LabelLite>)global::System.Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Broker.Api.LabelLite>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(object) }, null));
  }

  /// <summary>
  /// This must use the same binding and the same Handler1 signature as subscribe. Otherwise the
  /// removal finds no equal delegate and the handler stays attached to the label's Changed event.
  /// </summary>
  public static void unsubscribe(Zendazo.Runtime.Binding binding, object __this)
  {
    ((global::Zalsabex.Broker.Api.LabelLite)__this).Changed -= (global::System.Action<global::Zalsabex.Broker.Api.LabelLite>)global::System.Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Broker.Api.LabelLite>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(object) }, null));
  }
}

/// <summary>
/// Read-only adapter for Genre with seven getters and no setters, plus one reflected method that
/// the script calls discard.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_Genre
{
  public static Zendazo.Runtime.Value property_get_subgenres(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Genre)__this).Subgenres);
  }

  public static Zendazo.Runtime.Value property_get_sample_performers(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Genre)__this).SamplePerformers);
  }

  public static Zendazo.Runtime.Value property_get_sample_albums(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Genre)__this).SampleAlbums);
  }

  public static Zendazo.Runtime.Value property_get_main_performer_count(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Genre)__this).MainPerformerCount);
  }

  /// <summary>
  /// Exposed as imageobj, although the member read is Image; the script name is not derived from
  /// the property name, so renaming either one means updating this mapping.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_imageobj(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Genre)__this).Image);
  }

  public static Zendazo.Runtime.Value property_get_description(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Genre)__this).Description);
  }

  public static Zendazo.Runtime.Value property_get_album_count(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Genre)__this).AlbumCount);
  }

  /// <summary>
  /// Takes no binding and no receiver. It returns a one-element array holding Genre's instance
  /// method Destroy, so the script name discard resolves to Destroy. The empty Type array limits
  /// the match to an overload with no parameters; if none exists, the array's only element is null.
  /// </summary>
  public static global::System.Reflection.MethodBase[] method_discard()
  {
    global::System.Reflection.MethodBase[] __objs = new global::System.Reflection.MethodBase[1];
    __objs[0] = typeof(global::Zalsabex.Broker.Api.Genre).GetMethod("Destroy", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] {  }, null);
    return __objs;
  }
}

public static class TypeAdapter_Zalsabex_Broker_Api_ExplicitTag
{
  public static Zendazo.Runtime.Value property_get_item_count(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ExplicitTag)__this).ItemCount);
  }

  /// <summary>
  /// Resolves a static helper on brooexposure_BROKERExplicitTag that takes the ExplicitTag as its
  /// only parameter, so the receiver is passed as an explicit argument and not as this. The Static
  /// flag is required, because GetMethod with only the Instance flag would not find a static
  /// method.
  /// </summary>
  public static global::System.Reflection.MethodBase[] method_get_item_browser()
  {
    global::System.Reflection.MethodBase[] __objs = new global::System.Reflection.MethodBase[1];
    __objs[0] = typeof(global::Zalsabex.Client.Models.brooexposure_BROKERExplicitTag).GetMethod("method_get_item_browser", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Static, null, new global::System.Type[] { typeof(global::Zalsabex.Broker.Api.ExplicitTag) }, null);
    return __objs;
  }
}

/// <summary>
/// Read-only adapter for TagItem with nine getters. Each one reads its own property independently,
/// and the adapter does not choose among work, track, playlist, performer, genre, composer and
/// album.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_TagItem
{
  public static Zendazo.Runtime.Value property_get_work(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.TagItem)__this).Work);
  }

  public static Zendazo.Runtime.Value property_get_track(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.TagItem)__this).Track);
  }

  public static Zendazo.Runtime.Value property_get_tag(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.TagItem)__this).Tag);
  }

  public static Zendazo.Runtime.Value property_get_playlist(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.TagItem)__this).Playlist);
  }

  public static Zendazo.Runtime.Value property_get_performer(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.TagItem)__this).Performer);
  }

  public static Zendazo.Runtime.Value property_get_genre(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.TagItem)__this).Genre);
  }

  public static Zendazo.Runtime.Value property_get_composer(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.TagItem)__this).Composer);
  }

  public static Zendazo.Runtime.Value property_get_album(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.TagItem)__this).Album);
  }

  public static Zendazo.Runtime.Value property_get_added_timestamp(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.TagItem)__this).AddedTimestamp);
  }
}

/// <summary>
/// Adapter for AlbumLiteVersions. Only albums is read directly; sources, the indexer and both has_
/// methods go through static helpers on brooexposure_BROKERAlbumLiteVersions, which receive the
/// receiver as their first argument.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_AlbumLiteVersions
{
  /// <summary>
  /// sources is not read from a member of AlbumLiteVersions; the value comes from the helper's
  /// property_get_sources, called with the receiver, and MakeDynamic wraps whatever it returns.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_sources(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(global::Zalsabex.Client.Models.brooexposure_BROKERAlbumLiteVersions.property_get_sources((global::Zalsabex.Broker.Api.AlbumLiteVersions)__this));
  }

  public static Zendazo.Runtime.Value property_get_albums(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.AlbumLiteVersions)__this).Albums);
  }

  /// <summary>
  /// Both has_ methods resolve to static helpers with the same parameter list (AlbumLiteVersions,
  /// MediaSource) and differ only in name. A lookup that failed would leave null in the returned
  /// array.
  /// </summary>
  public static global::System.Reflection.MethodBase[] method_has_media_content_source_version()
  {
    global::System.Reflection.MethodBase[] __objs = new global::System.Reflection.MethodBase[1];
    __objs[0] = typeof(global::Zalsabex.Client.Models.brooexposure_BROKERAlbumLiteVersions).GetMethod("method_has_media_content_source_version", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Static, null, new global::System.Type[] { typeof(global::Zalsabex.Broker.Api.AlbumLiteVersions), typeof(global::Zalsabex.Broker.Api.MediaSource) }, null);
    return __objs;
  }

  public static global::System.Reflection.MethodBase[] method_has_media_source_version()
  {
    global::System.Reflection.MethodBase[] __objs = new global::System.Reflection.MethodBase[1];
    __objs[0] = typeof(global::Zalsabex.Client.Models.brooexposure_BROKERAlbumLiteVersions).GetMethod("method_has_media_source_version", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Static, null, new global::System.Type[] { typeof(global::Zalsabex.Broker.Api.AlbumLiteVersions), typeof(global::Zalsabex.Broker.Api.MediaSource) }, null);
    return __objs;
  }

  /// <summary>
  /// Supports indexing: the index Value is coerced to int and then passed with the receiver to the
  /// helper's subscript_get, so a Value that coerces to 2 arrives as the int 2. Range checking is
  /// left to the helper.
  /// </summary>
  public static Zendazo.Runtime.Value subscript_get(Zendazo.Runtime.Binding binding, object __this, Zendazo.Runtime.Value ix0)
  {
    return binding.MakeDynamic(global::Zalsabex.Client.Models.brooexposure_BROKERAlbumLiteVersions.subscript_get((global::Zalsabex.Broker.Api.AlbumLiteVersions)__this, (int)binding.CoerceValue(ix0, typeof(int))));
  }
}

/// <summary>
/// Adapter for TrackLiteVersions with a single getter that passes the Tracks property through
/// MakeDynamic.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_TrackLiteVersions
{
  public static Zendazo.Runtime.Value property_get_tracks(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.TrackLiteVersions)__this).Tracks);
  }
}

/// <summary>
/// Adapter for ReviewedAlbumLite with settable review and album properties, both of reference type.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ReviewedAlbumLite
{
  public static Zendazo.Runtime.Value property_get_review(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ReviewedAlbumLite)__this).Review);
  }

  public static Zendazo.Runtime.Value property_get_album(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.ReviewedAlbumLite)__this).Album);
  }

  public static void property_set_review(Zendazo.Runtime.Binding binding, object __this, Zendazo.Runtime.Value value)
  {
    ((global::Zalsabex.Broker.Api.ReviewedAlbumLite)__this).Review = (global::Zalsabex.Broker.Api.Review)binding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.Review));
  }

  /// <summary>
  /// Album is replaced as a whole object coerced to AlbumLite; nothing here keeps the review and
  /// the album consistent with each other.
  /// </summary>
  public static void property_set_album(Zendazo.Runtime.Binding binding, object __this, Zendazo.Runtime.Value value)
  {
    ((global::Zalsabex.Broker.Api.ReviewedAlbumLite)__this).Album = (global::Zalsabex.Broker.Api.AlbumLite)binding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.AlbumLite));
  }
}

/// <summary>
/// Read-only adapter for Part with eight getters and no setters, so a script cannot change a Part
/// through this adapter.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_Part
{
  public static Zendazo.Runtime.Value property_get_title(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Part)__this).Title);
  }

  public static Zendazo.Runtime.Value property_get_sequence_number(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Part)__this).SequenceNumber);
  }

  public static Zendazo.Runtime.Value property_get_section(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Part)__this).Section);
  }

  public static Zendazo.Runtime.Value property_get_role(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Part)__this).Role);
  }

  public static Zendazo.Runtime.Value property_get_part_id(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Part)__this).PartId);
  }

  public static Zendazo.Runtime.Value property_get_is_alternate(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Part)__this).IsAlternate);
  }

  public static Zendazo.Runtime.Value property_get_importance(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Part)__this).Importance);
  }

  public static Zendazo.Runtime.Value property_get_first_line(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Part)__this).FirstLine);
  }
}

/// <summary>
/// Read-only adapter for Section with six getters. It shares title, sequence_number, role,
/// importance and first_line with Part, lacks section, part_id and is_alternate, and adds
/// section_id.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_Section
{
  public static Zendazo.Runtime.Value property_get_title(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Section)__this).Title);
  }

  public static Zendazo.Runtime.Value property_get_sequence_number(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Section)__this).SequenceNumber);
  }

  public static Zendazo.Runtime.Value property_get_section_id(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Section)__this).SectionId);
  }

  public static Zendazo.Runtime.Value property_get_role(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Section)__this).Role);
  }

  public static Zendazo.Runtime.Value property_get_importance(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Section)__this).Importance);
  }

  public static Zendazo.Runtime.Value property_get_first_line(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.Section)__this).FirstLine);
  }
}

/// <summary>
/// Adapter for CatalogNumber. system and number are settable, and to_string is a computed,
/// read-only value.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_CatalogNumber
{
  /// <summary>
  /// to_string is exposed as a property, not as a callable method: the helper receives the
  /// CatalogNumber, and its result is wrapped like any other getter value.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_to_string(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(global::Zalsabex.Client.Models.brooexposure_BROKERCatalogNumber.property_get_to_string((global::Zalsabex.Broker.Api.CatalogNumber)__this));
  }

  /// <summary>
  /// The script name system differs from the C# member SystemName; both this getter and the setter
  /// below read or write SystemName.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_system(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.CatalogNumber)__this).SystemName);
  }

  public static Zendazo.Runtime.Value property_get_number(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.CatalogNumber)__this).Number);
  }

  public static void property_set_system(Zendazo.Runtime.Binding binding, object __this, Zendazo.Runtime.Value value)
  {
    ((global::Zalsabex.Broker.Api.CatalogNumber)__this).SystemName = (string)binding.CoerceValue(value, typeof(string));
  }

  public static void property_set_number(Zendazo.Runtime.Binding binding, object __this, Zendazo.Runtime.Value value)
  {
    ((global::Zalsabex.Broker.Api.CatalogNumber)__this).Number = (string)binding.CoerceValue(value, typeof(string));
  }
}

/// <summary>
/// Adapter for InstrumentationElement with four properties, each with a getter and a setter.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_InstrumentationElement
{
  public static Zendazo.Runtime.Value property_get_type(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.InstrumentationElement)__this).Type);
  }

  public static Zendazo.Runtime.Value property_get_name(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.InstrumentationElement)__this).Name);
  }

  public static Zendazo.Runtime.Value property_get_is_custom(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.InstrumentationElement)__this).IsCustom);
  }

  public static Zendazo.Runtime.Value property_get_count(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.InstrumentationElement)__this).Count);
  }

  /// <summary>
  /// The type is coerced to the InstrumentationElementType enum before assignment, in the same way
  /// as RelatedUrl's type setter.
  /// </summary>
  public static void property_set_type(Zendazo.Runtime.Binding binding, object __this, Zendazo.Runtime.Value value)
  {
    ((global::Zalsabex.Broker.Api.InstrumentationElement)__this).Type = (global::Zalsabex.Broker.Api.InstrumentationElementType)binding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.InstrumentationElementType));
  }

  public static void property_set_name(Zendazo.Runtime.Binding binding, object __this, Zendazo.Runtime.Value value)
  {
    ((global::Zalsabex.Broker.Api.InstrumentationElement)__this).Name = (string)binding.CoerceValue(value, typeof(string));
  }

  /// <summary>
  /// IsCustom is a non-nullable bool, so a null coerced result would fail at the unboxing cast
  /// instead of clearing the flag.
  /// </summary>
  public static void property_set_is_custom(Zendazo.Runtime.Binding binding, object __this, Zendazo.Runtime.Value value)
  {
    ((global::Zalsabex.Broker.Api.InstrumentationElement)__this).IsCustom = (bool)binding.CoerceValue(value, typeof(bool));
  }

  /// <summary>
  /// Count is an int?, so a null result leaves the count empty, unlike the non-nullable ItemCount
  /// in the section adapter below.
  /// </summary>
  public static void property_set_count(Zendazo.Runtime.Binding binding, object __this, Zendazo.Runtime.Value value)
  {
    ((global::Zalsabex.Broker.Api.InstrumentationElement)__this).Count = (int?)binding.CoerceValue(value, typeof(int?));
  }
}

/// <summary>
/// Adapter for VirtualQuerySection with three settable properties; shortlabel has no underscore
/// even though it maps to ShortLabel.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_VirtualQuerySection
{
  public static Zendazo.Runtime.Value property_get_shortlabel(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.VirtualQuerySection)__this).ShortLabel);
  }

  public static Zendazo.Runtime.Value property_get_label(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.VirtualQuerySection)__this).Label);
  }

  public static Zendazo.Runtime.Value property_get_item_count(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.VirtualQuerySection)__this).ItemCount);
  }

  public static void property_set_shortlabel(Zendazo.Runtime.Binding binding, object __this, Zendazo.Runtime.Value value)
  {
    ((global::Zalsabex.Broker.Api.VirtualQuerySection)__this).ShortLabel = (string)binding.CoerceValue(value, typeof(string));
  }

  public static void property_set_label(Zendazo.Runtime.Binding binding, object __this, Zendazo.Runtime.Value value)
  {
    ((global::Zalsabex.Broker.Api.VirtualQuerySection)__this).Label = (string)binding.CoerceValue(value, typeof(string));
  }

  /// <summary>
  /// ItemCount is coerced to plain int, so the script cannot leave it without a value.
  /// </summary>
  public static void property_set_item_count(Zendazo.Runtime.Binding binding, object __this, Zendazo.Runtime.Value value)
  {
    ((global::Zalsabex.Broker.Api.VirtualQuerySection)__this).ItemCount = (int)binding.CoerceValue(value, typeof(int));
  }
}

/// <summary>
/// Adapter for HistogramItem closed over MediaSource; the class name encodes that type argument.
/// Only this instantiation is handled, so a HistogramItem with any other type argument fails every
/// cast here.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_HistogramItem_bt_1l_Zalsabex_Broker_Api_MediaSource_l
{
  public static Zendazo.Runtime.Value property_get_value(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.MediaSource>)__this).Value);
  }

  public static Zendazo.Runtime.Value property_get_count(Zendazo.Runtime.Binding binding, object __this)
  {
    return binding.MakeDynamic(((global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.MediaSource>)__this).Count);
  }

  /// <summary>
  /// The value is coerced to MediaSource, the type argument of this closed HistogramItem, before it
  /// replaces Value.
  /// </summary>
  public static void property_set_value(Zendazo.Runtime.Binding binding, object __this, Zendazo.Runtime.Value value)
  {
    ((global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.MediaSource>)__this).Value = (global::Zalsabex.Broker.Api.MediaSource)binding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.MediaSource));
  }

  /// <summary>
  /// Count is a plain int, coerced in the same way as the other non-nullable counters in this file.
  /// </summary>
  public static void property_set_count(Zendazo.Runtime.Binding binding, object __this, Zendazo.Runtime.Value value)
  {
    ((global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.MediaSource>)__this).Count = (int)binding.CoerceValue(value, typeof(int));
  }
}
