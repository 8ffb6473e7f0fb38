/*
 * Exposes properties of a VirtualComposerBrowser to the Zendazo runtime as static getters. Each
 * getter casts the untyped object to VirtualComposerBrowser, reads one property and returns it
 * wrapped by Binding.MakeDynamic as a Value. The class keeps nothing between calls, so each read
 * reflects the browser's state at that moment. Every getter has the same (Binding, object)
 * signature, so callers can use them interchangeably.
 */
using System.Runtime.CompilerServices;
using System.Numerics;
using Zendazo.Runtime;

namespace Zendazo { 
/// <summary>
/// A wrong object type makes the cast throw InvalidCastException, and a null object fails with
/// NullReferenceException on the property read.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_VirtualComposerBrowser
{
	/// <summary>
	/// Reads the stats property afresh on every call; no value is held by the adapter.
	/// </summary>
	public static Value property_get_stats(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualComposerBrowser)o).property_stats);}
	/// <summary>
	/// Composer tags and performer tags are two separate properties, read by two separate getters.
	/// </summary>
	public static Value property_get_selection_composer_tags(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualComposerBrowser)o).property_selection_composer_tags);}
	public static Value property_get_selection_performer_tags(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualComposerBrowser)o).property_selection_performer_tags);}
	public static Value property_get_selection_is_banned_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualComposerBrowser)o).property_selection_is_banned_count);}
	public static Value property_get_selection_is_favorite_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualComposerBrowser)o).property_selection_is_favorite_count);}
	/// <summary>
	/// The composer-exportable count and the general exportable count on the next line read
	/// different properties. One is not derived from the other here.
	/// </summary>
	public static Value property_get_selection_composer_exportable_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualComposerBrowser)o).property_selection_composer_exportable_count);}
	public static Value property_get_selection_exportable_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualComposerBrowser)o).property_selection_exportable_count);}
	public static Value property_get_selection_editable_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualComposerBrowser)o).property_selection_editable_count);}
	/// <summary>
	/// The composer export flag and the general export flag further down are also separate reads.
	/// </summary>
	public static Value property_get_selection_supports_composer_export(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualComposerBrowser)o).property_selection_supports_composer_export);}
	public static Value property_get_selection_is_identified_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualComposerBrowser)o).property_selection_is_identified_count);}
	/// <summary>
	/// The removable and addable listen-later counts are independent property reads with no shared
	/// snapshot.
	/// </summary>
	public static Value property_get_selection_removable_listen_later_items_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualComposerBrowser)o).property_selection_removable_listen_later_items_count);}
	public static Value property_get_selection_addable_listen_later_items_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualComposerBrowser)o).property_selection_addable_listen_later_items_count);}
	public static Value property_get_selection_supports_export(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualComposerBrowser)o).property_selection_supports_export);}
	public static Value property_get_selection_contains_library_items(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualComposerBrowser)o).property_selection_contains_library_items);}
}

} /* Broo */
