/*
 * Exposes selection-related properties of a VirtualPeopleBrowser to the Zendazo runtime, one
 * static getter each. Every getter casts the object to VirtualPeopleBrowser, reads one property
 * and wraps it through Binding.MakeDynamic into a Value. Nothing is stored between calls, so the
 * getters may run in any order, and each result reflects the browser's state when it was called.
 */
using System.Runtime.CompilerServices;
using System.Numerics;
using Zendazo.Runtime;

namespace Zendazo { 
/// <summary>
/// Every getter has the (Binding, object) -&gt; Value shape. Unlike the other browser adapters,
/// this one has no stats getter. Passing another type throws InvalidCastException at the cast, and
/// null throws when the property is accessed.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_VirtualPeopleBrowser
{
	/// <summary>
	/// Composer tags and performer tags come from two separate properties through two calls.
	/// </summary>
	public static Value property_get_selection_composer_tags(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualPeopleBrowser)o).property_selection_composer_tags);}
	public static Value property_get_selection_performer_tags(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualPeopleBrowser)o).property_selection_performer_tags);}
	public static Value property_get_selection_is_banned_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualPeopleBrowser)o).property_selection_is_banned_count);}
	public static Value property_get_selection_is_favorite_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualPeopleBrowser)o).property_selection_is_favorite_count);}
	/// <summary>
	/// The composer-exportable count and the exportable count that follows are read from distinct
	/// properties.
	/// </summary>
	public static Value property_get_selection_composer_exportable_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualPeopleBrowser)o).property_selection_composer_exportable_count);}
	public static Value property_get_selection_exportable_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualPeopleBrowser)o).property_selection_exportable_count);}
	public static Value property_get_selection_editable_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualPeopleBrowser)o).property_selection_editable_count);}
	/// <summary>
	/// The composer export flag and the general export flag near the end are separate reads, not
	/// one combined value.
	/// </summary>
	public static Value property_get_selection_supports_composer_export(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualPeopleBrowser)o).property_selection_supports_composer_export);}
	public static Value property_get_selection_is_identified_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualPeopleBrowser)o).property_selection_is_identified_count);}
	/// <summary>
	/// The removable and addable listen-later counts are likewise read independently.
	/// </summary>
	public static Value property_get_selection_removable_listen_later_items_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualPeopleBrowser)o).property_selection_removable_listen_later_items_count);}
	public static Value property_get_selection_addable_listen_later_items_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualPeopleBrowser)o).property_selection_addable_listen_later_items_count);}
	public static Value property_get_selection_supports_export(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualPeopleBrowser)o).property_selection_supports_export);}
	public static Value property_get_selection_contains_library_items(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualPeopleBrowser)o).property_selection_contains_library_items);}
}

} /* Broo */
