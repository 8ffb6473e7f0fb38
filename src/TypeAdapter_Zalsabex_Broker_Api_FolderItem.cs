/*
 * Exposes a broker folder item's properties to the Zendazo runtime. Every getter casts its
 * argument to Zalsabex.Broker.Api.FolderItem, reads one value and wraps it with
 * binding.MakeDynamic.
 */
using Zendazo.Runtime;

/// <summary>
/// The as_* getters go through the client helper, which presumably gives a typed view of the item.
/// Other fields are read directly.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_FolderItem
{
    public static Value property_get_track_count(Binding binding, object arg0)
    {
            // The (object) cast makes every getter hand MakeDynamic an object, boxing value-type
            // properties, whatever the property's own type.
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.FolderItem)arg0 ).TrackCount ));
    }
    public static Value property_get_path_name(Binding binding, object arg0)
    {
            // The cast throws InvalidCastException for any other type. A null argument passes the
            // cast but fails with NullReferenceException on the property read.
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.FolderItem)arg0 ).PathName ));
    }
    public static Value property_get_as_auxfile(Binding binding, object arg0)
    {
            // Derived view supplied by the helper. Its result for non-matching items is decided
            // there.
            return binding.MakeDynamic((object) ( Zalsabex.Client.brooexposure_BROKERFolderItem.property_get_as_auxfile((Zalsabex.Broker.Api.FolderItem)arg0) ));
    }
    public static Value property_get_as_folder(Binding binding, object arg0)
    {
            // Whatever the helper returns is wrapped as is, so these getters add no checks of
            // their own.
            return binding.MakeDynamic((object) ( Zalsabex.Client.brooexposure_BROKERFolderItem.property_get_as_folder((Zalsabex.Broker.Api.FolderItem)arg0) ));
    }
    public static Value property_get_modification_time(Binding binding, object arg0)
    {
            // Times and sizes are read straight from the item with no conversion here.
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.FolderItem)arg0 ).ModificationTime ));
    }
    public static Value property_get_file_size(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.FolderItem)arg0 ).FileSize ));
    }
    public static Value property_get_content_location(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.FolderItem)arg0 ).ContentLocation ));
    }
    public static Value property_get_as_skippedfile(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( Zalsabex.Client.brooexposure_BROKERFolderItem.property_get_as_skippedfile((Zalsabex.Broker.Api.FolderItem)arg0) ));
    }
    public static Value property_get_added_time(Binding binding, object arg0)
    {
            return binding.MakeDynamic((object) ( ( (Zalsabex.Broker.Api.FolderItem)arg0 ).AddedTime ));
    }
    public static Value property_get_as_track(Binding binding, object arg0)
    {
            // This is the last of the four helper-backed views; each one takes the item as its
            // only argument.
            return binding.MakeDynamic((object) ( Zalsabex.Client.brooexposure_BROKERFolderItem.property_get_as_track((Zalsabex.Broker.Api.FolderItem)arg0) ));
    }
}
