/*
 * Read-only adapter for Theme that exposes Name, IsDark, FolderName and Background; with no
 * setters and no subscribe, a binding can read the values but gets no notice when they change.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_Models_Theme
{
    public static Value property_get_name( Binding arg0, object arg1 )
    {
        return arg0.MakeDynamic( ( ( global::Zalsabex.Client.Models.Theme) arg1 ).Name );
    }
    public static Value property_get_is_dark( Binding arg0, object arg1 )
    {
        return arg0.MakeDynamic( ( ( global::Zalsabex.Client.Models.Theme) arg1 ).IsDark );
    }
    public static Value property_get_folder_name( Binding arg0, object arg1 )
    {
        return arg0.MakeDynamic( ( ( global::Zalsabex.Client.Models.Theme) arg1 ).FolderName );
    }
    public static Value property_get_background( Binding arg0, object arg1 )
    {
        return arg0.MakeDynamic( ( ( global::Zalsabex.Client.Models.Theme) arg1 ).Background );
    }
}
