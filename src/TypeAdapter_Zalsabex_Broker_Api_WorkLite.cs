/*
 * Exposes WorkLite to the Zendazo.Runtime binding layer as flat static functions. Each
 * property_get_* casts the untyped arg0 to WorkLite, takes either a member of it or a value the
 * brooexposure_BROKERWorkLite helper computes from it, boxes the result to object and wraps it
 * with binding.MakeDynamic. The two method_* entries do not call the helper setters; they return
 * the reflected methods, and the caller invokes those with its own arguments. subscribe and
 * unsubscribe attach and detach binding.Handler1 on WorkLite.Changed, so they must be called in
 * pairs with the same binding and WorkLite. None of these functions keep any state of their own.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;

/// <summary>
/// Adapter for WorkLite. Fields mix direct reads with helper-derived values: composition_dates,
/// is_classical_work, image, date, has_content, is_banned, is_favorite and composition_year.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_WorkLite
{
    /// <summary>
    /// Each getter name is the snake_case form of the WorkLite member it reads. Helper-backed
    /// getters use the same name as the helper method they call.
    /// </summary>
    public static Value property_get_sort_key(Binding binding, object arg0)
    {
            // The explicit cast throws InvalidCastException when arg0 is not a WorkLite. A null
            // arg0 passes the cast and then throws NullReferenceException at the member read, and
            // every direct getter below behaves the same way.
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.WorkLite)arg0 ).SortKey ));
    }
    public static Value property_get_composition_dates(Binding binding, object arg0)
    {
            // Derived by the helper, separate from the raw CompositionStartDate and
            // CompositionEndDate getters also exposed here.
            return binding.MakeDynamic((object) ( Zalsabex.Client.Models.brooexposure_BROKERWorkLite.property_get_composition_dates((Zalsabex.Broker.Api.WorkLite)arg0) ));
    }
    public static Value property_get_catalog_numbers(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.WorkLite)arg0 ).CatalogNumbers ));
    }
    /// <summary>
    /// This is the raw end of the composition period as stored on WorkLite, paired with
    /// composition_start_date further down. Nothing here checks whether the start comes before the
    /// end.
    /// </summary>
    public static Value property_get_composition_end_date(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.WorkLite)arg0 ).CompositionEndDate ));
    }
    /// <summary>
    /// Helper-backed getters pass the cast WorkLite straight to the static helper. A null arg0
    /// reaches the helper unchanged, and what happens then depends on the helper.
    /// </summary>
    public static Value property_get_is_classical_work(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( Zalsabex.Client.Models.brooexposure_BROKERWorkLite.property_get_is_classical_work((Zalsabex.Broker.Api.WorkLite)arg0) ));
    }
    /// <summary>
    /// image comes from the helper and is singular. images, further down, returns the raw Images
    /// member, so the two can differ.
    /// </summary>
    public static Value property_get_image(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( Zalsabex.Client.Models.brooexposure_BROKERWorkLite.property_get_image((Zalsabex.Broker.Api.WorkLite)arg0) ));
    }
    /// <summary>
    /// date comes from the helper, not from either of this adapter's raw composition date getters.
    /// </summary>
    public static Value property_get_date(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( Zalsabex.Client.Models.brooexposure_BROKERWorkLite.property_get_date((Zalsabex.Broker.Api.WorkLite)arg0) ));
    }
    public static Value property_get_has_content(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( Zalsabex.Client.Models.brooexposure_BROKERWorkLite.property_get_has_content((Zalsabex.Broker.Api.WorkLite)arg0) ));
    }
    public static Value property_get_tags(Binding binding, object arg0)
    {
            // Tags, CatalogNumbers, Composers and Images are handed to MakeDynamic as whatever
            // object WorkLite returns; no conversion is done here.
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.WorkLite)arg0 ).Tags ));
    }
    /// <summary>
    /// Direct count. performance_count_including_hidden is a separate property, so the two can
    /// differ.
    /// </summary>
    public static Value property_get_performance_count(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.WorkLite)arg0 ).PerformanceCount ));
    }
    public static Value property_get_zalsabex_work_id(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.WorkLite)arg0 ).ZalsabexWorkId ));
    }
    /// <summary>
    /// Ban state is computed by the helper. It is changed only through method_set_is_banned.
    /// </summary>
    public static Value property_get_is_banned(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( Zalsabex.Client.Models.brooexposure_BROKERWorkLite.property_get_is_banned((Zalsabex.Broker.Api.WorkLite)arg0) ));
    }
    public static Value property_get_length_seconds(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.WorkLite)arg0 ).LengthSeconds ));
    }
    public static Value property_get_is_work_interesting(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.WorkLite)arg0 ).IsWorkInteresting ));
    }
    /// <summary>
    /// Favourite state is computed by the helper. It is changed only through
    /// method_set_is_favorite.
    /// </summary>
    public static Value property_get_is_favorite(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( Zalsabex.Client.Models.brooexposure_BROKERWorkLite.property_get_is_favorite((Zalsabex.Broker.Api.WorkLite)arg0) ));
    }
    public static Value property_get_is_export_supported(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.WorkLite)arg0 ).IsExportSupported ));
    }
    public static Value property_get_period(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.WorkLite)arg0 ).Period ));
    }
    /// <summary>
    /// Derived year from the helper, distinct from the raw composition dates.
    /// </summary>
    public static Value property_get_composition_year(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( Zalsabex.Client.Models.brooexposure_BROKERWorkLite.property_get_composition_year((Zalsabex.Broker.Api.WorkLite)arg0) ));
    }
    public static Value property_get_instrumentation(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.WorkLite)arg0 ).Instrumentation ));
    }
    /// <summary>
    /// This is the counterpart of performance_count. Both are read directly from WorkLite, and
    /// nothing here relates one to the other.
    /// </summary>
    public static Value property_get_performance_count_including_hidden(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.WorkLite)arg0 ).PerformanceCountIncludingHidden ));
    }
    public static Value property_get_images(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.WorkLite)arg0 ).Images ));
    }
    public static Value property_get_has_work_level_metadata(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.WorkLite)arg0 ).HasWorkLevelMetadata ));
    }
    public static Value property_get_title(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.WorkLite)arg0 ).Title ));
    }
    public static Value property_get_form(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.WorkLite)arg0 ).Form ));
    }
    public static Value property_get_description(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.WorkLite)arg0 ).Description ));
    }
    public static Value property_get_composition_start_date(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.WorkLite)arg0 ).CompositionStartDate ));
    }
    public static Value property_get_composers(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.WorkLite)arg0 ).Composers ));
    }
    public static Value property_get_popularity(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.WorkLite)arg0 ).Popularity ));
    }
    /// <summary>
    /// Reflected setter taking (WorkLite, bool, Action&lt;string&gt;). The types must match the
    /// helper or the entry is null.
    /// </summary>
    public static MethodBase[] method_set_is_banned()
    {
            // The lookup covers public and non-public static methods, with the default binder
            // (null) and no parameter modifiers. The array always has exactly one element, even
            // when that element is null, and it is built again on every call without caching.
            return new MethodBase[] {
                typeof(Zalsabex.Client.Models.brooexposure_BROKERWorkLite).GetMethod("method_set_is_banned", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static
                    , null
                    , new System.Type[]{ typeof(Zalsabex.Broker.Api.WorkLite), typeof(bool), typeof(Action<string>) }
                    , null
                )
            };
    }
    /// <summary>
    /// Same signature rule as method_set_is_banned.
    /// </summary>
    public static MethodBase[] method_set_is_favorite()
    {
            // The method is found by name on the same helper type. If the helper method is renamed
            // and this string is not, the lookup yields a null entry instead of throwing.
            return new MethodBase[] {
                typeof(Zalsabex.Client.Models.brooexposure_BROKERWorkLite).GetMethod("method_set_is_favorite", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static
                    , null
                    , new System.Type[]{ typeof(Zalsabex.Broker.Api.WorkLite), typeof(bool), typeof(Action<string>) }
                    , null
                )
            };
    }
    /// <summary>
    /// Attaches the binding's Handler1 to WorkLite.Changed through a delegate typed
    /// Action&lt;WorkLite&gt;.
    /// </summary>
    public static void subscribe(Binding binding, object arg0)
    {
            ((Zalsabex.Broker.Api.WorkLite)arg0).Changed += (Action<Zalsabex.Broker.Api.WorkLite>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.WorkLite>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new System.Type[]{ typeof(object) }, null));
    }
    /// <summary>
    /// Detaches only because the rebuilt delegate equals the subscribed one by target and method.
    /// </summary>
    public static void unsubscribe(Binding binding, object arg0)
    {
            ((Zalsabex.Broker.Api.WorkLite)arg0).Changed -= (Action<Zalsabex.Broker.Api.WorkLite>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.WorkLite>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new System.Type[]{ typeof(object) }, null));
    }
}
