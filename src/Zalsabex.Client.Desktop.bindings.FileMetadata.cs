/// <summary>
/// Exposes every FileMetadata property to the Zendazo runtime as a getter and a setter. Each getter
/// casts the untyped self to FileMetadata and wraps the property value with engine.MakeDynamic.
/// Each setter converts the incoming Value with engine.CoerceValue to the property's declared type
/// before assigning it. Most runtime names are snake_case forms of the property names, except
/// file_track_number, file_media_number and album_artist, which map to TrackNumberFromFilename,
/// MediaNumberFromFilename and AlbumMainPerformer. No state is kept here, so each call works only
/// on the object passed in.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_FileMetadata
{
    /// <summary>
    /// The self argument must be a FileMetadata, because the cast throws InvalidCastException for
    /// any other type. A null self throws NullReferenceException when the property is read, and the
    /// same holds for each accessor in this class.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_track_number(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((Zalsabex.Broker.Api.FileMetadata)self).TrackNumber);
    }
    
    public static Zendazo.Runtime.Value property_get_title(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((Zalsabex.Broker.Api.FileMetadata)self).Title);
    }
    
    public static Zendazo.Runtime.Value property_get_media_number(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((Zalsabex.Broker.Api.FileMetadata)self).MediaNumber);
    }
    
    /// <summary>
    /// The value comes from TrackNumberFromFilename rather than TrackNumber, so the runtime sees
    /// the filename value and the tag value as two separate properties.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_file_track_number(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((Zalsabex.Broker.Api.FileMetadata)self).TrackNumberFromFilename);
    }
    
    /// <summary>
    /// Reads the filename-derived media number, which is kept apart from the tag value read through
    /// media_number.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_file_media_number(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((Zalsabex.Broker.Api.FileMetadata)self).MediaNumberFromFilename);
    }
    
    public static Zendazo.Runtime.Value property_get_date(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((Zalsabex.Broker.Api.FileMetadata)self).Date);
    }
    
    public static Zendazo.Runtime.Value property_get_album_title(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((Zalsabex.Broker.Api.FileMetadata)self).AlbumTitle);
    }
    
    /// <summary>
    /// The runtime name album_artist is backed by AlbumMainPerformer, so renaming either side needs
    /// this mapping kept in step.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_album_artist(Zendazo.Runtime.Binding engine, object self)
    {
        return engine.MakeDynamic(((Zalsabex.Broker.Api.FileMetadata)self).AlbumMainPerformer);
    }
    
    /// <summary>
    /// CoerceValue returns object, and the (int?) cast unboxes it. A null result clears the track
    /// number, a boxed int sets it, and any other runtime type throws InvalidCastException before
    /// the assignment.
    /// </summary>
    public static void property_set_track_number(Zendazo.Runtime.Binding engine, object self, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.FileMetadata)self).TrackNumber = (int?)engine.CoerceValue(value, typeof(int?));
    }
    
    public static void property_set_title(Zendazo.Runtime.Binding engine, object self, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.FileMetadata)self).Title = (string)engine.CoerceValue(value, typeof(string));
    }
    
    public static void property_set_media_number(Zendazo.Runtime.Binding engine, object self, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.FileMetadata)self).MediaNumber = (int?)engine.CoerceValue(value, typeof(int?));
    }
    
    public static void property_set_file_track_number(Zendazo.Runtime.Binding engine, object self, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.FileMetadata)self).TrackNumberFromFilename = (int?)engine.CoerceValue(value, typeof(int?));
    }
    
    /// <summary>
    /// Writes the filename-derived media number, which is kept apart from the tag value set through
    /// media_number.
    /// </summary>
    public static void property_set_file_media_number(Zendazo.Runtime.Binding engine, object self, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.FileMetadata)self).MediaNumberFromFilename = (int?)engine.CoerceValue(value, typeof(int?));
    }
    
    /// <summary>
    /// If CoerceValue yields an object that is not a NullDate, the cast throws before the
    /// assignment, and Date keeps its old value.
    /// </summary>
    public static void property_set_date(Zendazo.Runtime.Binding engine, object self, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.FileMetadata)self).Date = (Zalsabex.NullDate)engine.CoerceValue(value, typeof(Zalsabex.NullDate));
    }
    
    public static void property_set_album_title(Zendazo.Runtime.Binding engine, object self, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.FileMetadata)self).AlbumTitle = (string)engine.CoerceValue(value, typeof(string));
    }
    
    /// <summary>
    /// Writes AlbumMainPerformer, the same property that album_artist reads. A null coerced value
    /// passes the string cast and is assigned as null.
    /// </summary>
    public static void property_set_album_artist(Zendazo.Runtime.Binding engine, object self, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Broker.Api.FileMetadata)self).AlbumMainPerformer = (string)engine.CoerceValue(value, typeof(string));
    }
}
