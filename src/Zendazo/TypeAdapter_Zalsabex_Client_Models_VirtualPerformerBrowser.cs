/*
 * Exposes properties of a VirtualPerformerBrowser to the Zendazo runtime through static getters
 * with one shared signature. Each getter casts the untyped object, reads one property and returns
 * the value wrapped by Binding.MakeDynamic. No state lives in the class, so every call reads the
 * live property and calls can come in any order.
 */
using System.Runtime.CompilerServices;
using System.Numerics;
using Zendazo.Runtime;

namespace Zendazo { 
/// <summary>
/// Callers must pass a VirtualPerformerBrowser. Another type throws InvalidCastException, and null
/// throws NullReferenceException when the property is read.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_VirtualPerformerBrowser
{
	/// <summary>
	/// The stats value is fetched on each call, not cached.
	/// </summary>
	public static Value property_get_stats(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualPerformerBrowser)o).property_stats);}
	/// <summary>
	/// Composer and performer tags are separate properties, each with its own getter.
	/// </summary>
	public static Value property_get_selection_composer_tags(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualPerformerBrowser)o).property_selection_composer_tags);}
	public static Value property_get_selection_performer_tags(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualPerformerBrowser)o).property_selection_performer_tags);}
	public static Value property_get_selection_is_banned_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualPerformerBrowser)o).property_selection_is_banned_count);}
	public static Value property_get_selection_is_favorite_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualPerformerBrowser)o).property_selection_is_favorite_count);}
	/// <summary>
	/// The composer-exportable count and the general exportable count on the next line come from
	/// different properties.
	/// </summary>
	public static Value property_get_selection_composer_exportable_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualPerformerBrowser)o).property_selection_composer_exportable_count);}
	public static Value property_get_selection_exportable_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualPerformerBrowser)o).property_selection_exportable_count);}
	public static Value property_get_selection_editable_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualPerformerBrowser)o).property_selection_editable_count);}
	public static Value property_get_selection_is_identified_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualPerformerBrowser)o).property_selection_is_identified_count);}
	/// <summary>
	/// The removable and addable listen-later counts are two independent reads. If the selection
	/// changes between calls, they can describe different selections.
	/// </summary>
	public static Value property_get_selection_removable_listen_later_items_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualPerformerBrowser)o).property_selection_removable_listen_later_items_count);}
	public static Value property_get_selection_addable_listen_later_items_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualPerformerBrowser)o).property_selection_addable_listen_later_items_count);}
	/// <summary>
	/// The composer export flag and the general export flag that follows are separate properties
	/// read by separate calls.
	/// </summary>
	public static Value property_get_selection_supports_composer_export(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualPerformerBrowser)o).property_selection_supports_composer_export);}
	public static Value property_get_selection_supports_export(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualPerformerBrowser)o).property_selection_supports_export);}
	public static Value property_get_selection_contains_library_items(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualPerformerBrowser)o).property_selection_contains_library_items);}
}

} /* Broo */
