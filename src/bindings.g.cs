public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_System_String_l {
  public static Zendazo.Runtime.Value property_get_count(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((QuameRio.ListDataSource< string >)(object)@object).property_count);
  }
  public static System.Reflection.MethodBase[] method_index_of() {
    var methodBases = new System.Reflection.MethodBase[1];
    methodBases[0] = typeof(QuameRio.ListDataSource< string >).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(string) }, null);
    return methodBases;
  }
  public static System.Reflection.MethodBase[] constmethod_index_of() {
    var methodBases = new System.Reflection.MethodBase[1];
    methodBases[0] = typeof(QuameRio.ListDataSource< string >).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(string) }, null);
    return methodBases;
  }
  public static Zendazo.Runtime.Value subscript_get(Zendazo.Runtime.Binding @this, object @object, Zendazo.Runtime.Value _int) {
    return @this.MakeDynamic(((QuameRio.ListDataSource< string >)(object)@object).subscript_get((int)@this.CoerceValue(_int, typeof(int))));
  }
  public static void subscribe(Zendazo.Runtime.Binding @this, object @object) {
    ((QuameRio.ListDataSource< string >)(object)@object).Changed += (System.DataSourceChangedDelegate)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), @this, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
  }
  public static void unsubscribe(Zendazo.Runtime.Binding @this, object @object) {
    ((QuameRio.ListDataSource< string >)(object)@object).Changed -= (System.DataSourceChangedDelegate)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), @this, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
  }
}
public static class TypeAdapter_Zalsabex_Client_Models_DetailsBrowser_bt_4l_Zalsabex_Client_Models_PerformerWorksBrowser_c_Zalsabex_Broker_Api_PerformerWorksBrowser_c_Zalsabex_Broker_Api_WorkBrowserItem_c_Zalsabex_Client_Models_WorkBrowserItem_l {
  public static void subscribe(Zendazo.Runtime.Binding @this, object @object) {
    ((Zalsabex.Client.Models.DetailsBrowser< Zalsabex.Client.Models.PerformerWorksBrowser, Zalsabex.Broker.Api.PerformerWorksBrowser, Zalsabex.Broker.Api.WorkBrowserItem, Zalsabex.Client.Models.WorkBrowserItem >)(object)@object).Changed += (System.Action<Zalsabex.Client.Models.PerformerWorksBrowser>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.PerformerWorksBrowser>), @this, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
  }
  public static void unsubscribe(Zendazo.Runtime.Binding @this, object @object) {
    ((Zalsabex.Client.Models.DetailsBrowser< Zalsabex.Client.Models.PerformerWorksBrowser, Zalsabex.Broker.Api.PerformerWorksBrowser, Zalsabex.Broker.Api.WorkBrowserItem, Zalsabex.Client.Models.WorkBrowserItem >)(object)@object).Changed -= (System.Action<Zalsabex.Client.Models.PerformerWorksBrowser>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.PerformerWorksBrowser>), @this, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
  }
}
public static class TypeAdapter_Zalsabex_Client_Models_FilterableWorkAlbumsBrowser {
  public static Zendazo.Runtime.Value property_get_text_filter(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).TextFilter);
  }
  public static Zendazo.Runtime.Value property_get_sources(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).Sources);
  }
  public static Zendazo.Runtime.Value property_get_roles_mode(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).RolesMode);
  }
  public static Zendazo.Runtime.Value property_get_roles(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).Roles);
  }
  public static Zendazo.Runtime.Value property_get_require_is_played(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).RequireIsPlayed);
  }
  public static Zendazo.Runtime.Value property_get_require_is_live(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).RequireIsLive);
  }
  public static Zendazo.Runtime.Value property_get_require_is_favorite(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).RequireIsFavorite);
  }
  public static Zendazo.Runtime.Value property_get_require_in_library(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).RequireInLibrary);
  }
  public static Zendazo.Runtime.Value property_get_qualities(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).Qualities);
  }
  public static Zendazo.Runtime.Value property_get_producers_mode(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).ProducersMode);
  }
  public static Zendazo.Runtime.Value property_get_producers(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).Producers);
  }
  public static Zendazo.Runtime.Value property_get_performers_mode(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).PerformersMode);
  }
  public static Zendazo.Runtime.Value property_get_performers(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).Performers);
  }
  public static Zendazo.Runtime.Value property_get_ordering_is_ascending(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).OrderingIsAscending);
  }
  public static Zendazo.Runtime.Value property_get_ordering(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).Ordering);
  }
  public static Zendazo.Runtime.Value property_get_labels_mode(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).LabelsMode);
  }
  public static Zendazo.Runtime.Value property_get_labels(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).Labels);
  }
  public static Zendazo.Runtime.Value property_get_include_hidden(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).IncludeHidden);
  }
  public static Zendazo.Runtime.Value property_get_genres_mode(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).GenresMode);
  }
  public static Zendazo.Runtime.Value property_get_genres(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).Genres);
  }
  public static Zendazo.Runtime.Value property_get_genreobjects(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).GenreObjects);
  }
  public static Zendazo.Runtime.Value property_get_filter_info(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).FilterInfo);
  }
  public static Zendazo.Runtime.Value property_get_exclude_in_library(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).ExcludeInLibrary);
  }
  public static Zendazo.Runtime.Value property_get_ensembles_mode(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).EnsemblesMode);
  }
  public static Zendazo.Runtime.Value property_get_ensembles(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).Ensembles);
  }
  public static Zendazo.Runtime.Value property_get_conductors_mode(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).ConductorsMode);
  }
  public static Zendazo.Runtime.Value property_get_conductors(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).Conductors);
  }
  public static Zendazo.Runtime.Value property_get_composers_mode(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).ComposersMode);
  }
  public static Zendazo.Runtime.Value property_get_composers(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).Composers);
  }
  public static Zendazo.Runtime.Value property_get_browser(Zendazo.Runtime.Binding @this, object @object) {
    return @this.MakeDynamic(((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).Browser);
  }
  public static void property_set_text_filter(Zendazo.Runtime.Binding @this, object @object, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).TextFilter = (string)@this.CoerceValue(value, typeof(string));
  }
  public static void property_set_roles_mode(Zendazo.Runtime.Binding @this, object @object, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).RolesMode = (Zalsabex.Broker.Api.CriteriaMode)@this.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
  }
  public static void property_set_require_is_played(Zendazo.Runtime.Binding @this, object @object, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).RequireIsPlayed = (bool)@this.CoerceValue(value, typeof(bool));
  }
  public static void property_set_require_is_live(Zendazo.Runtime.Binding @this, object @object, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).RequireIsLive = (bool)@this.CoerceValue(value, typeof(bool));
  }
  public static void property_set_require_is_favorite(Zendazo.Runtime.Binding @this, object @object, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).RequireIsFavorite = (bool)@this.CoerceValue(value, typeof(bool));
  }
  public static void property_set_require_in_library(Zendazo.Runtime.Binding @this, object @object, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).RequireInLibrary = (bool)@this.CoerceValue(value, typeof(bool));
  }
  public static void property_set_producers_mode(Zendazo.Runtime.Binding @this, object @object, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).ProducersMode = (Zalsabex.Broker.Api.CriteriaMode)@this.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
  }
  public static void property_set_performers_mode(Zendazo.Runtime.Binding @this, object @object, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).PerformersMode = (Zalsabex.Broker.Api.CriteriaMode)@this.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
  }
  public static void property_set_ordering_is_ascending(Zendazo.Runtime.Binding @this, object @object, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).OrderingIsAscending = (bool)@this.CoerceValue(value, typeof(bool));
  }
  public static void property_set_ordering(Zendazo.Runtime.Binding @this, object @object, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).Ordering = (string)@this.CoerceValue(value, typeof(string));
  }
  public static void property_set_labels_mode(Zendazo.Runtime.Binding @this, object @object, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).LabelsMode = (Zalsabex.Broker.Api.CriteriaMode)@this.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
  }
  public static void property_set_include_hidden(Zendazo.Runtime.Binding @this, object @object, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).IncludeHidden = (bool)@this.CoerceValue(value, typeof(bool));
  }
  public static void property_set_genres_mode(Zendazo.Runtime.Binding @this, object @object, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).GenresMode = (Zalsabex.Broker.Api.CriteriaMode)@this.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
  }
  public static void property_set_exclude_in_library(Zendazo.Runtime.Binding @this, object @object, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).ExcludeInLibrary = (bool)@this.CoerceValue(value, typeof(bool));
  }
  public static void property_set_ensembles_mode(Zendazo.Runtime.Binding @this, object @object, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).EnsemblesMode = (Zalsabex.Broker.Api.CriteriaMode)@this.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
  }
  public static void property_set_conductors_mode(Zendazo.Runtime.Binding @this, object @object, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).ConductorsMode = (Zalsabex.Broker.Api.CriteriaMode)@this.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
  }
  public static void property_set_composers_mode(Zendazo.Runtime.Binding @this, object @object, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).ComposersMode = (Zalsabex.Broker.Api.CriteriaMode)@this.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
  }
  public static System.Reflection.MethodBase[] method_load() {
    var methodBases = new System.Reflection.MethodBase[1];
    methodBases[0] = typeof(Zalsabex.Client.Models.FilterableWorkAlbumsBrowser).GetMethod("Load", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Action) }, null);
    return methodBases;
  }
  public static System.Reflection.MethodBase[] method_discard() {
    var methodBases = new System.Reflection.MethodBase[1];
    methodBases[0] = typeof(Zalsabex.Client.Models.FilterableWorkAlbumsBrowser).GetMethod("Discard", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
    return methodBases;
  }
  public static void subscribe(Zendazo.Runtime.Binding @this, object @object) {
    ((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).Changed += (System.Action< Zalsabex.Client.Models.FilterableWorkAlbumsBrowser >)System.Delegate.CreateDelegate(typeof(System.Action< Zalsabex.Client.Models.FilterableWorkAlbumsBrowser >), @this, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
  }
  public static void unsubscribe(Zendazo.Runtime.Binding @this, object @object) {
    ((Zalsabex.Client.Models.FilterableWorkAlbumsBrowser)(object)@object).Changed -= (System.Action< Zalsabex.Client.Models.FilterableWorkAlbumsBrowser >)System.Delegate.CreateDelegate(typeof(System.Action< Zalsabex.Client.Models.FilterableWorkAlbumsBrowser >), @this, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
  }
}
public static class TypeAdapter_Zalsabex_Client_Models_DetailsBrowser_bt_4l_Zalsabex_Client_Models_WorkAlbumsBrowser_c_Zalsabex_Broker_Api_WorkAlbumsBrowser_c_Zalsabex_Broker_Api_AlbumBrowserItem_c_Zalsabex_Client_Models_AlbumBrowserItem_l {
  public static void subscribe(Zendazo.Runtime.Binding @this, object @object) {
    ((Zalsabex.Client.Models.DetailsBrowser< Zalsabex.Client.Models.WorkAlbumsBrowser, Zalsabex.Broker.Api.WorkAlbumsBrowser, Zalsabex.Broker.Api.AlbumBrowserItem, Zalsabex.Client.Models.AlbumBrowserItem >)(object)@object).Changed += (System.Action<Zalsabex.Client.Models.WorkAlbumsBrowser>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.WorkAlbumsBrowser>), @this, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
  }
  public static void unsubscribe(Zendazo.Runtime.Binding @this, object @object) {
    ((Zalsabex.Client.Models.DetailsBrowser< Zalsabex.Client.Models.WorkAlbumsBrowser, Zalsabex.Broker.Api.WorkAlbumsBrowser, Zalsabex.Broker.Api.AlbumBrowserItem, Zalsabex.Client.Models.AlbumBrowserItem >)(object)@object).Changed -= (System.Action<Zalsabex.Client.Models.WorkAlbumsBrowser>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.WorkAlbumsBrowser>), @this, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
  }
}
