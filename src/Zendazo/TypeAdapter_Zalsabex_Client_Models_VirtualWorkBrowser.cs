/*
 * Exposes properties of a VirtualWorkBrowser to the Zendazo runtime. Each getter casts the object
 * to VirtualWorkBrowser, reads one property and returns it wrapped through Binding.MakeDynamic,
 * keeping no state between calls.
 */
using System.Runtime.CompilerServices;
using System.Numerics;
using Zendazo.Runtime;

namespace Zendazo { 
/// <summary>
/// A non-VirtualWorkBrowser object throws InvalidCastException, and null throws when the property
/// is read.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_VirtualWorkBrowser
{
	public static Value property_get_stats(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualWorkBrowser)o).property_stats);}
	/// <summary>
	/// A single tags property is exposed for this browser.
	/// </summary>
	public static Value property_get_selection_tags(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualWorkBrowser)o).property_selection_tags);}
	public static Value property_get_selection_is_banned_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualWorkBrowser)o).property_selection_is_banned_count);}
	public static Value property_get_selection_is_favorite_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualWorkBrowser)o).property_selection_is_favorite_count);}
	public static Value property_get_selection_exportable_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualWorkBrowser)o).property_selection_exportable_count);}
	public static Value property_get_selection_editable_count(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualWorkBrowser)o).property_selection_editable_count);}
	/// <summary>
	/// The export flag and the exportable count are separate property reads.
	/// </summary>
	public static Value property_get_selection_supports_export(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualWorkBrowser)o).property_selection_supports_export);}
	public static Value property_get_selection_contains_library_items(Binding b, object o) {return b.MakeDynamic(((Zalsabex.Client.Models.VirtualWorkBrowser)o).property_selection_contains_library_items);}
}

} /* Broo */
