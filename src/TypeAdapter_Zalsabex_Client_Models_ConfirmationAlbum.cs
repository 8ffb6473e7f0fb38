/*
 * Binds a ConfirmationAlbum model for scripts. tracks, files, selected_edition, selected_index and
 * all_editions can be read through MakeDynamic, and selected_index is the only one scripts can
 * write. commit, add_blank_row and move_file are each resolved by reflection to a single candidate
 * overload. subscribe hooks the album's Changed event to the binding's Handler1, so each raise of
 * Changed reaches this binding, and unsubscribe undoes that.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Client.Models;
public static class TypeAdapter_Zalsabex_Client_Models_ConfirmationAlbum
{
    public static Value property_get_tracks(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.ConfirmationAlbum)boxedThis).property_tracks);
    }
    public static Value property_get_files(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.ConfirmationAlbum)boxedThis).property_files);
    }
    public static Value property_get_selected_edition(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.ConfirmationAlbum)boxedThis).property_selected_edition);
    }
    public static Value property_get_selected_index(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.ConfirmationAlbum)boxedThis).property_selected_index);
    }
    public static Value property_get_all_editions(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.ConfirmationAlbum)boxedThis).property_all_editions);
    }
    /// <summary>
    /// The script value is coerced to a plain Int32, not a nullable one, so the index cannot be set
    /// to an empty value. No bounds check is made here before the assignment.
    /// </summary>
    public static void property_set_selected_index(Binding binding, object boxedThis, Value value)
    {
        ((Zalsabex.Client.Models.ConfirmationAlbum)boxedThis).property_selected_index = (Int32)binding.CoerceValue(value, typeof(Int32));
    }
    /// <summary>
    /// The single candidate takes one Action&lt;String&gt; callback as its only parameter.
    /// </summary>
    public static MethodBase[] method_commit()
    {
	Type typeof_this = typeof(Zalsabex.Client.Models.ConfirmationAlbum);
	MethodBase[] methods = new MethodBase[1];
	methods[0] = typeof_this.GetMethod("method_commit", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(System.Action<System.String>) }, null);
	return methods;
    }
    /// <summary>
    /// The empty parameter list matches only a parameterless method_add_blank_row.
    /// </summary>
    public static MethodBase[] method_add_blank_row()
    {
	Type typeof_this = typeof(Zalsabex.Client.Models.ConfirmationAlbum);
	MethodBase[] methods = new MethodBase[1];
	methods[0] = typeof_this.GetMethod("method_add_blank_row", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null);
	return methods;
    }
    /// <summary>
    /// The candidate signature is (ConfirmationFile, Int32). The slot is null if the model lacks
    /// exactly that signature.
    /// </summary>
    public static MethodBase[] method_move_file()
    {
	Type typeof_this = typeof(Zalsabex.Client.Models.ConfirmationAlbum);
	MethodBase[] methods = new MethodBase[1];
	methods[0] = typeof_this.GetMethod("method_move_file", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Client.Models.ConfirmationFile), typeof(Int32) }, null);
	return methods;
    }
    /// <summary>
    /// Changed is an Action&lt;ConfirmationAlbum&gt; while Handler1 takes object. CreateDelegate
    /// accepts this because a reference-type parameter may bind to a method whose parameter is a
    /// base type.
    /// </summary>
    public static void subscribe(Binding binding, object boxedThis)
    {
        ((Zalsabex.Client.Models.ConfirmationAlbum)boxedThis).Changed += (System.Action<Zalsabex.Client.Models.ConfirmationAlbum>)Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.ConfirmationAlbum>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
    /// <summary>
    /// Removal works with a newly created delegate because it has the same target binding and
    /// method as the one subscribe attached.
    /// </summary>
    public static void unsubscribe(Binding binding, object boxedThis)
    {
        ((Zalsabex.Client.Models.ConfirmationAlbum)boxedThis).Changed -= (System.Action<Zalsabex.Client.Models.ConfirmationAlbum>)Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.ConfirmationAlbum>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
}
