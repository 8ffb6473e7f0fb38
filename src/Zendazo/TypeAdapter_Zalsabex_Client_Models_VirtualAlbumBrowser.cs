/*
 * Exposes properties of a VirtualAlbumBrowser to the Zendazo runtime, one static getter per
 * property. Each getter casts the untyped object to VirtualAlbumBrowser, reads one property and
 * passes its value to Binding.MakeDynamic, returning the resulting Value. The class holds no
 * state, so the getters can be called in any order and any number of times.
 */
using System.Runtime.CompilerServices;
using System.Numerics;
using Zendazo.Runtime;

namespace Zendazo { 
/// <summary>
/// Every member has the signature (Binding, object) -&gt; Value. An object of another type makes
/// the cast throw InvalidCastException. A null object throws NullReferenceException when the
/// property is read.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_VirtualAlbumBrowser
{
	/// <summary>
	/// The stats property is read at the moment of the call. Nothing is cached here, so a call made
	/// after the browser changes sees the new value.
	/// </summary>
	public static Value property_get_stats(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualAlbumBrowser)o).property_stats);}
	public static Value property_get_selection_tags(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualAlbumBrowser)o).property_selection_tags);}
	/// <summary>
	/// The not-hidden and hidden counts come from two separate properties read by separate calls.
	/// If the browser changes between the calls, the two results are not from one snapshot.
	/// </summary>
	public static Value property_get_selection_not_is_hidden_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualAlbumBrowser)o).property_selection_not_is_hidden_count);}
	public static Value property_get_selection_is_hidden_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualAlbumBrowser)o).property_selection_is_hidden_count);}
	public static Value property_get_selection_is_banned_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualAlbumBrowser)o).property_selection_is_banned_count);}
	public static Value property_get_selection_is_favorite_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualAlbumBrowser)o).property_selection_is_favorite_count);}
	public static Value property_get_selection_exportable_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualAlbumBrowser)o).property_selection_exportable_count);}
	public static Value property_get_selection_editable_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualAlbumBrowser)o).property_selection_editable_count);}
	/// <summary>
	/// The removable and addable listen-later counts are likewise two independent property reads.
	/// </summary>
	public static Value property_get_selection_removable_listen_later_items_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualAlbumBrowser)o).property_selection_removable_listen_later_items_count);}
	public static Value property_get_selection_is_identified_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualAlbumBrowser)o).property_selection_is_identified_count);}
	public static Value property_get_selection_addable_listen_later_items_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualAlbumBrowser)o).property_selection_addable_listen_later_items_count);}
	/// <summary>
	/// The remaining getters use the same cast, read and wrap steps; only the property differs.
	/// </summary>
	public static Value property_get_selection_supports_add_to_library(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualAlbumBrowser)o).property_selection_supports_add_to_library);}
	public static Value property_get_selection_supports_export(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualAlbumBrowser)o).property_selection_supports_export);}
	public static Value property_get_selection_contains_library_items(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualAlbumBrowser)o).property_selection_contains_library_items);}
	public static Value property_get_selection_contains_local_items(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualAlbumBrowser)o).property_selection_contains_local_items);}
}

} /* Broo */
