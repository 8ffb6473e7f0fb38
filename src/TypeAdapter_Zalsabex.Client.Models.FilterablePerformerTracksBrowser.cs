/*
 * Exposes a FilterablePerformerTracksBrowser to the Zendazo runtime through static entry points,
 * each taking the binding and an untyped receiver. Getters cast the receiver and hand the property
 * value to binding.MakeDynamic. Setters run the incoming Value through binding.CoerceValue for the
 * property's declared type and cast the result before assigning it. Method entries return
 * reflected MethodBase arrays instead of invoking anything, and subscribe/unsubscribe tie
 * Binding.Handler1 to the browser's Changed event. Properties such as Works, Sources, Roles,
 * Composers and Browser have getters but no setter here, while the matching ...Mode properties can
 * be written.
 */
using System;

using Zendazo.Runtime;

using Zalsabex.Broker.Api;

public static class TypeAdapter_Zalsabex_Client_Models_FilterablePerformerTracksBrowser
{
    /// <summary>
    /// A receiver of any other type makes the cast throw InvalidCastException, and a null receiver
    /// throws NullReferenceException. The same holds for every getter and setter below.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_works_mode(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).WorksMode);
    }
    /// <summary>
    /// Works pairs with WorksMode above, but only the mode has a setter, so Works itself cannot be
    /// assigned through this adapter.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_works(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).Works);
    }
    /// <summary>
    /// TextFilter can also be written through property_set_text_filter, which coerces the incoming
    /// value to string.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_text_filter(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).TextFilter);
    }
    /// <summary>
    /// Sources can only be read here, and this adapter has no mode property to go with it.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_sources(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).Sources);
    }
    /// <summary>
    /// RolesMode and the other ...Mode getters read values whose setters below coerce to
    /// Zalsabex.Broker.Api.CriteriaMode.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_roles_mode(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).RolesMode);
    }
    /// <summary>
    /// Roles can only be read here; RolesMode is its writable counterpart.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_roles(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).Roles);
    }
    /// <summary>
    /// This getter and the other Require... getters that follow are each matched by a setter that
    /// coerces to bool.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_require_is_played(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).RequireIsPlayed);
    }
    public static Zendazo.Runtime.Value property_get_require_is_live(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).RequireIsLive);
    }
    public static Zendazo.Runtime.Value property_get_require_is_favorite(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).RequireIsFavorite);
    }
    public static Zendazo.Runtime.Value property_get_require_is_complete_performance(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).RequireIsCompletePerformance);
    }
    public static Zendazo.Runtime.Value property_get_require_in_library(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).RequireInLibrary);
    }
    /// <summary>
    /// Qualities has a getter only, with no companion mode property in this adapter.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_qualities(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).Qualities);
    }
    public static Zendazo.Runtime.Value property_get_producers_mode(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).ProducersMode);
    }
    /// <summary>
    /// Producers can only be read here; only ProducersMode can be set.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_producers(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).Producers);
    }
    public static Zendazo.Runtime.Value property_get_periods_mode(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).PeriodsMode);
    }
    /// <summary>
    /// Periods can only be read here; PeriodsMode is the writable side.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_periods(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).Periods);
    }
    public static Zendazo.Runtime.Value property_get_performers_mode(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).PerformersMode);
    }
    /// <summary>
    /// Performers can only be read here; only PerformersMode has a setter.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_performers(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).Performers);
    }
    /// <summary>
    /// OrderingIsAscending and Ordering can both be set below, the first coerced to bool and the
    /// second to string.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_ordering_is_ascending(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).OrderingIsAscending);
    }
    public static Zendazo.Runtime.Value property_get_ordering(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).Ordering);
    }
    public static Zendazo.Runtime.Value property_get_labels_mode(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).LabelsMode);
    }
    /// <summary>
    /// Labels has no setter here, unlike LabelsMode.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_labels(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).Labels);
    }
    public static Zendazo.Runtime.Value property_get_instrumentations_mode(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).InstrumentationsMode);
    }
    /// <summary>
    /// Instrumentations can only be read; InstrumentationsMode is the writable side.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_instrumentations(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).Instrumentations);
    }
    /// <summary>
    /// IncludeHidden is a bool, with a matching setter below.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_include_hidden(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).IncludeHidden);
    }
    /// <summary>
    /// Grouping is written back as a string, because property_set_grouping coerces to string.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_grouping(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).Grouping);
    }
    public static Zendazo.Runtime.Value property_get_genres_mode(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).GenresMode);
    }
    /// <summary>
    /// Genres can only be read here; GenresMode can be set.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_genres(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).Genres);
    }
    /// <summary>
    /// GenreObjects is read separately from Genres and has neither a setter nor a mode of its own.
    /// Its entry is named genreobjects, without the underscore that the other entry names place
    /// between words.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_genreobjects(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).GenreObjects);
    }
    public static Zendazo.Runtime.Value property_get_forms_mode(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).FormsMode);
    }
    /// <summary>
    /// Forms can only be read; only FormsMode can be set.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_forms(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).Forms);
    }
    /// <summary>
    /// FilterInfo can only be read; nothing in this adapter writes it.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_filter_info(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).FilterInfo);
    }
    /// <summary>
    /// ExcludeInLibrary sits beside RequireInLibrary as a separate bool with its own setter, and
    /// nothing here stops both from being true at once.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_exclude_in_library(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).ExcludeInLibrary);
    }
    public static Zendazo.Runtime.Value property_get_ensembles_mode(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).EnsemblesMode);
    }
    /// <summary>
    /// Ensembles can only be read; EnsemblesMode is its writable counterpart.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_ensembles(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).Ensembles);
    }
    public static Zendazo.Runtime.Value property_get_conductors_mode(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).ConductorsMode);
    }
    /// <summary>
    /// Conductors can only be read here; ConductorsMode can be set.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_conductors(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).Conductors);
    }
    public static Zendazo.Runtime.Value property_get_composers_mode(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).ComposersMode);
    }
    /// <summary>
    /// Composers can only be read; ComposersMode is the writable side.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_composers(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).Composers);
    }
    /// <summary>
    /// Browser is exposed only for reading.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_browser(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).Browser);
    }
    /// <summary>
    /// CoerceValue is asked for CriteriaMode, and its result is unboxed with an enum cast. A null
    /// result makes that unbox throw NullReferenceException, and every ...Mode setter below behaves
    /// the same way.
    /// </summary>
    public static void property_set_works_mode(Zendazo.Runtime.Binding binding, object this_, Zendazo.Runtime.Value value) {
        ((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).WorksMode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }
    /// <summary>
    /// A string cast accepts null, so a coerced null is assigned to TextFilter without throwing
    /// here.
    /// </summary>
    public static void property_set_text_filter(Zendazo.Runtime.Binding binding, object this_, Zendazo.Runtime.Value value) {
        ((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).TextFilter = (string)binding.CoerceValue(value, typeof(string));
    }
    public static void property_set_roles_mode(Zendazo.Runtime.Binding binding, object this_, Zendazo.Runtime.Value value) {
        ((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).RolesMode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }
    /// <summary>
    /// The bool unbox throws NullReferenceException if CoerceValue returns null. The other bool
    /// setters share this behaviour.
    /// </summary>
    public static void property_set_require_is_played(Zendazo.Runtime.Binding binding, object this_, Zendazo.Runtime.Value value) {
        ((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).RequireIsPlayed = (bool)binding.CoerceValue(value, typeof(bool));
    }
    public static void property_set_require_is_live(Zendazo.Runtime.Binding binding, object this_, Zendazo.Runtime.Value value) {
        ((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).RequireIsLive = (bool)binding.CoerceValue(value, typeof(bool));
    }
    public static void property_set_require_is_favorite(Zendazo.Runtime.Binding binding, object this_, Zendazo.Runtime.Value value) {
        ((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).RequireIsFavorite = (bool)binding.CoerceValue(value, typeof(bool));
    }
    public static void property_set_require_is_complete_performance(Zendazo.Runtime.Binding binding, object this_, Zendazo.Runtime.Value value) {
        ((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).RequireIsCompletePerformance = (bool)binding.CoerceValue(value, typeof(bool));
    }
    public static void property_set_require_in_library(Zendazo.Runtime.Binding binding, object this_, Zendazo.Runtime.Value value) {
        ((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).RequireInLibrary = (bool)binding.CoerceValue(value, typeof(bool));
    }
    /// <summary>
    /// ProducersMode is writable even though Producers has only a getter.
    /// </summary>
    public static void property_set_producers_mode(Zendazo.Runtime.Binding binding, object this_, Zendazo.Runtime.Value value) {
        ((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).ProducersMode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }
    public static void property_set_periods_mode(Zendazo.Runtime.Binding binding, object this_, Zendazo.Runtime.Value value) {
        ((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).PeriodsMode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }
    /// <summary>
    /// PerformersMode uses the same CriteriaMode coercion as the other mode setters.
    /// </summary>
    public static void property_set_performers_mode(Zendazo.Runtime.Binding binding, object this_, Zendazo.Runtime.Value value) {
        ((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).PerformersMode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }
    /// <summary>
    /// OrderingIsAscending is coerced to bool and is independent of the Ordering string set next.
    /// </summary>
    public static void property_set_ordering_is_ascending(Zendazo.Runtime.Binding binding, object this_, Zendazo.Runtime.Value value) {
        ((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).OrderingIsAscending = (bool)binding.CoerceValue(value, typeof(bool));
    }
    /// <summary>
    /// Ordering takes a coerced string, and a null coerced value is assigned as null.
    /// </summary>
    public static void property_set_ordering(Zendazo.Runtime.Binding binding, object this_, Zendazo.Runtime.Value value) {
        ((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).Ordering = (string)binding.CoerceValue(value, typeof(string));
    }
    public static void property_set_labels_mode(Zendazo.Runtime.Binding binding, object this_, Zendazo.Runtime.Value value) {
        ((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).LabelsMode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }
    public static void property_set_instrumentations_mode(Zendazo.Runtime.Binding binding, object this_, Zendazo.Runtime.Value value) {
        ((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).InstrumentationsMode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }
    public static void property_set_include_hidden(Zendazo.Runtime.Binding binding, object this_, Zendazo.Runtime.Value value) {
        ((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).IncludeHidden = (bool)binding.CoerceValue(value, typeof(bool));
    }
    /// <summary>
    /// Grouping, like Ordering, is coerced to string, so null passes through the cast.
    /// </summary>
    public static void property_set_grouping(Zendazo.Runtime.Binding binding, object this_, Zendazo.Runtime.Value value) {
        ((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).Grouping = (string)binding.CoerceValue(value, typeof(string));
    }
    public static void property_set_genres_mode(Zendazo.Runtime.Binding binding, object this_, Zendazo.Runtime.Value value) {
        ((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).GenresMode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }
    public static void property_set_forms_mode(Zendazo.Runtime.Binding binding, object this_, Zendazo.Runtime.Value value) {
        ((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).FormsMode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }
    /// <summary>
    /// Setting ExcludeInLibrary does not touch RequireInLibrary; each flag has its own setter.
    /// </summary>
    public static void property_set_exclude_in_library(Zendazo.Runtime.Binding binding, object this_, Zendazo.Runtime.Value value) {
        ((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).ExcludeInLibrary = (bool)binding.CoerceValue(value, typeof(bool));
    }
    public static void property_set_ensembles_mode(Zendazo.Runtime.Binding binding, object this_, Zendazo.Runtime.Value value) {
        ((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).EnsemblesMode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }
    public static void property_set_conductors_mode(Zendazo.Runtime.Binding binding, object this_, Zendazo.Runtime.Value value) {
        ((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).ConductorsMode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }
    public static void property_set_composers_mode(Zendazo.Runtime.Binding binding, object this_, Zendazo.Runtime.Value value) {
        ((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).ComposersMode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }
    /// <summary>
    /// Both this entry and constmethod_get_sections resolve the same GetSections overload taking
    /// one Int32. An overload with any other parameter list is not matched, and a failed match
    /// leaves a null element in the array.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_sections() {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.FilterablePerformerTracksBrowser).GetMethod("GetSections", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(Int32) }, null) };
    }
    public static System.Reflection.MethodBase[] constmethod_get_sections() {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.FilterablePerformerTracksBrowser).GetMethod("GetSections", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(Int32) }, null) };
    }
    /// <summary>
    /// Load is matched only with a single System.Action parameter.
    /// </summary>
    public static System.Reflection.MethodBase[] method_load() {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.FilterablePerformerTracksBrowser).GetMethod("Load", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(System.Action) }, null) };
    }
    /// <summary>
    /// The empty Type array matches only a parameterless Discard.
    /// </summary>
    public static System.Reflection.MethodBase[] method_discard() {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.FilterablePerformerTracksBrowser).GetMethod("Discard", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new Type[] {  }, null) };
    }
    /// <summary>
    /// The delegate targets this binding instance, so each Changed raise reaches Handler1 on that
    /// binding. If Handler1 is missing, CreateDelegate throws ArgumentNullException.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object this_) {
        ((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).Changed += (System.Action<Zalsabex.Client.Models.FilterablePerformerTracksBrowser>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.FilterablePerformerTracksBrowser>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(object) }, null));
    }
    /// <summary>
    /// A freshly built delegate with the same target and method compares equal to the one subscribe
    /// added, so each call removes one earlier subscription.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object this_) {
        ((Zalsabex.Client.Models.FilterablePerformerTracksBrowser)this_).Changed -= (System.Action<Zalsabex.Client.Models.FilterablePerformerTracksBrowser>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.FilterablePerformerTracksBrowser>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(object) }, null));
    }
}
