/// <summary>
/// Converts eleven broker API types between objects and a tagged binary form, with one adapter
/// class per type. Each adapter holds the remoting context it was built with. Populate reads pairs
/// of a flex-encoded property id and a value from a byte array, translating each id through the
/// supplied property mappings and skipping properties it does not map, until it reads a zero id.
/// Serialize does the reverse: for each property that is non-null, nonzero or true, it writes the
/// local id and then the value, and it ends with a zero terminator. Strings, booleans and integers
/// are encoded inline through RemotingUtils, while nested objects and lists go through the
/// context's GetObject and PutObject, and Call always answers NotSupported.
/// </summary>
public class Eldelin_Broker_Api_PerformerWithExtras_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Context used by both Populate and Serialize for every nested object or list field; it is set
    /// once in the constructor and never reassigned.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_PerformerWithExtras_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// Ignores oid and returns a fresh PerformerWithExtras; its fields are filled only by a later
    /// Populate call.
    /// </summary>
    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.PerformerWithExtras();
    }

    /// <summary>
    /// Reads properties starting at pos and leaves pos past the terminating zero id, so the caller
    /// can go on reading the same array. Each id read from the stream is an index into props, and
    /// the mapping's LocalId, not the raw id, selects the field: a stream id of 3 whose mapping has
    /// LocalId 1 sets Performer. Properties absent from the stream keep whatever value the object
    /// already had.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // obj must be a PerformerWithExtras, normally the one Create returned; any other type
        // throws InvalidCastException here.
        Zalsabex.Broker.Api.PerformerWithExtras h = (Zalsabex.Broker.Api.PerformerWithExtras)obj;
        int id;
        // A zero id ends the property list, which is why no property may use id 0.
        while ((id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // An id at or beyond props.Length throws IndexOutOfRangeException, so the mapping
            // array must cover every id the sender can write.
            Zalsabex.Broker.Remoting.PropertyMapping p = props[id];
            // Each case must read exactly the kind of value Serialize wrote under that id; reading
            // a different kind would leave pos misaligned for every later property.
            switch (p.LocalId)
            {
                case (1):
                    // GetObject decodes the nested value and advances pos; if it yields an object
                    // of another type, the cast throws InvalidCastException.
                    h.Performer = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
                    break;
                case (2):
                    h.Touchstones = (Zalsabex.Broker.Api.DataList<string>)_cx.GetObject(r, ref pos);
                    break;
                case (3):
                    h.Biography = (Zalsabex.Broker.Api.Biography)_cx.GetObject(r, ref pos);
                    break;
                case (4):
                    h.Tracks = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TrackLite>)_cx.GetObject(r, ref pos);
                    break;
                case (5):
                    h.Albums = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(r, ref pos);
                    break;
                case (6):
                    h.Works = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WorkLite>)_cx.GetObject(r, ref pos);
                    break;
                default:
                    // The mapping's Skip moves pos over a value this adapter does not map, so the
                    // loop can read the next id instead of misreading the value's bytes as one.
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    /// <summary>
    /// Writes properties in ascending id order and omits each null field, so an object with only
    /// Biography set produces id 3, the biography, and then id 0. On the receiving side an omitted
    /// field keeps its prior value rather than being set to null.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.PerformerWithExtras h = (Zalsabex.Broker.Api.PerformerWithExtras)obj;
        if (h.Performer != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            // The nested performer's bytes follow id 1 directly, which is the position Populate
            // hands to GetObject after reading that id.
            _cx.PutObject(h.Performer, stream, false);
        }
        if (h.Touchstones != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.Touchstones, stream, false);
        }
        if (h.Biography != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(h.Biography, stream, false);
        }
        if (h.Tracks != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            _cx.PutObject(h.Tracks, stream, false);
        }
        if (h.Albums != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            _cx.PutObject(h.Albums, stream, false);
        }
        if (h.Works != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
            _cx.PutObject(h.Works, stream, false);
        }
        // Populate's loop stops only on this zero, so without it the reader would go on consuming
        // whatever bytes follow.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Bind and Unbind keep no state, so calling them in any order or any number of times has no
    /// effect.
    /// </summary>
    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// Every method id is answered with NotSupported through the callback, and args and pos are
    /// left unread.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        cb_result(Base.Status.NotSupported);
    }
}

/// <summary>
/// Adapter for OneBox_SimilarAlbums, whose wire form holds a string under id 1 and an album list
/// under id 2.
/// </summary>
public class Eldelin_Broker_Api_OneBox_SimilarAlbums_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_OneBox_SimilarAlbums_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// Creates an empty instance for Populate to fill; oid is not used.
    /// </summary>
    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.OneBox_SimilarAlbums();
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.OneBox_SimilarAlbums h = (Zalsabex.Broker.Api.OneBox_SimilarAlbums)obj;
        int id;
        while ((id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            Zalsabex.Broker.Remoting.PropertyMapping p = props[id];
            switch (p.LocalId)
            {
                case (1):
                    // The string is read inline through RemotingUtils rather than through the
                    // context, matching WriteString in Serialize.
                    h.SimilarityType = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case (2):
                    h.Albums = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(r, ref pos);
                    break;
                default:
                    // Lets senders that write properties this type does not map still be read.
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.OneBox_SimilarAlbums h = (Zalsabex.Broker.Api.OneBox_SimilarAlbums)obj;
        // Example: with SimilarityType set and Albums null, Serialize writes id 1, the string,
        // then id 0. Populate on that input reads id 1 and looks up props[1]; if its LocalId is 1
        // it reads the string, then stops at 0 and leaves Albums untouched.
        if (h.SimilarityType != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.SimilarityType, stream);
        }
        if (h.Albums != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.Albums, stream, false);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        // As in the other adapters here, remote calls are refused with NotSupported.
        cb_result(Base.Status.NotSupported);
    }
}

/// <summary>
/// Adapter for OneBox_GenreForYou: a nested genre object under id 1 and a performer list under id
/// 2, both carried through the context.
/// </summary>
public class Eldelin_Broker_Api_OneBox_GenreForYou_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_OneBox_GenreForYou_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.OneBox_GenreForYou();
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.OneBox_GenreForYou h = (Zalsabex.Broker.Api.OneBox_GenreForYou)obj;
        int id;
        while ((id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            Zalsabex.Broker.Remoting.PropertyMapping p = props[id];
            // Only local ids 1 and 2 are assigned here; any other mapped id is skipped.
            switch (p.LocalId)
            {
                case (1):
                    h.Genre = (Zalsabex.Broker.Api.GenreLite)_cx.GetObject(r, ref pos);
                    break;
                case (2):
                    h.Performers = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>)_cx.GetObject(r, ref pos);
                    break;
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.OneBox_GenreForYou h = (Zalsabex.Broker.Api.OneBox_GenreForYou)obj;
        // Genre and Performers are each written only when non-null, so an instance with both null
        // serializes to the single terminator 0.
        if (h.Genre != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.Genre, stream, false);
        }
        if (h.Performers != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.Performers, stream, false);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        cb_result(Base.Status.NotSupported);
    }
}

/// <summary>
/// Adapter for OneBox_MoreFromCollaborators, carrying a performer list under id 1 and an album list
/// under id 2.
/// </summary>
public class Eldelin_Broker_Api_OneBox_MoreFromCollaborators_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_OneBox_MoreFromCollaborators_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.OneBox_MoreFromCollaborators();
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.OneBox_MoreFromCollaborators h = (Zalsabex.Broker.Api.OneBox_MoreFromCollaborators)obj;
        int id;
        while ((id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            Zalsabex.Broker.Remoting.PropertyMapping p = props[id];
            // Property order in the stream does not matter here: id 2 arriving before id 1 fills
            // the same fields.
            switch (p.LocalId)
            {
                case (1):
                    h.Performers = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>)_cx.GetObject(r, ref pos);
                    break;
                case (2):
                    h.Albums = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(r, ref pos);
                    break;
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.OneBox_MoreFromCollaborators h = (Zalsabex.Broker.Api.OneBox_MoreFromCollaborators)obj;
        // Performers is always written before Albums when both are set, though Populate accepts
        // either order.
        if (h.Performers != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.Performers, stream, false);
        }
        if (h.Albums != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.Albums, stream, false);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        cb_result(Base.Status.NotSupported);
    }
}

/// <summary>
/// Adapter for OneBox_FeaturedCollaboration, with performer and track lists under ids 1 and 2.
/// </summary>
public class Eldelin_Broker_Api_OneBox_FeaturedCollaboration_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_OneBox_FeaturedCollaboration_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.OneBox_FeaturedCollaboration();
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.OneBox_FeaturedCollaboration h = (Zalsabex.Broker.Api.OneBox_FeaturedCollaboration)obj;
        int id;
        while ((id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            Zalsabex.Broker.Remoting.PropertyMapping p = props[id];
            switch (p.LocalId)
            {
                case (1):
                    // If the same id appears twice in one stream, the later value overwrites the
                    // earlier one.
                    h.Performers = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>)_cx.GetObject(r, ref pos);
                    break;
                case (2):
                    h.Tracks = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TrackLite>)_cx.GetObject(r, ref pos);
                    break;
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.OneBox_FeaturedCollaboration h = (Zalsabex.Broker.Api.OneBox_FeaturedCollaboration)obj;
        // Lists are passed to PutObject whole, so their element encoding is handled by the
        // context, not by this adapter.
        if (h.Performers != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.Performers, stream, false);
        }
        if (h.Tracks != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.Tracks, stream, false);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        cb_result(Base.Status.NotSupported);
    }
}

/// <summary>
/// Adapter for OneBox_FeaturedCoveredPerformer: a single performer under id 1 and a track list
/// under id 2.
/// </summary>
public class Eldelin_Broker_Api_OneBox_FeaturedCoveredPerformer_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_OneBox_FeaturedCoveredPerformer_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.OneBox_FeaturedCoveredPerformer();
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.OneBox_FeaturedCoveredPerformer h = (Zalsabex.Broker.Api.OneBox_FeaturedCoveredPerformer)obj;
        int id;
        while ((id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            Zalsabex.Broker.Remoting.PropertyMapping p = props[id];
            switch (p.LocalId)
            {
                case (1):
                    // Id 1 here carries one PerformerLite rather than a list, so the cast differs
                    // from the list-typed performer fields of the other adapters.
                    h.Performer = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
                    break;
                case (2):
                    h.Tracks = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TrackLite>)_cx.GetObject(r, ref pos);
                    break;
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.OneBox_FeaturedCoveredPerformer h = (Zalsabex.Broker.Api.OneBox_FeaturedCoveredPerformer)obj;
        if (h.Performer != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.Performer, stream, false);
        }
        if (h.Tracks != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.Tracks, stream, false);
        }
        // Without this terminator Populate would not stop after the tracks.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        cb_result(Base.Status.NotSupported);
    }
}

/// <summary>
/// Adapter for OneBox_PerformerAlsoFrom: a location string under id 1, a boolean flag under id 2
/// and a list of PerformerWithExtras under id 3.
/// </summary>
public class Eldelin_Broker_Api_OneBox_PerformerAlsoFrom_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_OneBox_PerformerAlsoFrom_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.OneBox_PerformerAlsoFrom();
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.OneBox_PerformerAlsoFrom h = (Zalsabex.Broker.Api.OneBox_PerformerAlsoFrom)obj;
        int id;
        while ((id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            Zalsabex.Broker.Remoting.PropertyMapping p = props[id];
            switch (p.LocalId)
            {
                case (1):
                    h.Location = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case (2):
                    // The flag is read as an inline boolean; when id 2 is absent the field is left
                    // as it was.
                    h.IsGroupsOnly = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case (3):
                    // The list elements are PerformerWithExtras, the type handled by the first
                    // adapter in this file, but decoding them is left to GetObject.
                    h.Performers = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>)_cx.GetObject(r, ref pos);
                    break;
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.OneBox_PerformerAlsoFrom h = (Zalsabex.Broker.Api.OneBox_PerformerAlsoFrom)obj;
        if (h.Location != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.Location, stream);
        }
        // IsGroupsOnly is written only when true, so false travels as an absent id 2, and a
        // Populate into an object already holding true keeps true. Example: Location null,
        // IsGroupsOnly true and Performers null write id 2, the boolean, then 0.
        if (h.IsGroupsOnly)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.IsGroupsOnly, stream);
        }
        if (h.Performers != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(h.Performers, stream, false);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        cb_result(Base.Status.NotSupported);
    }
}

/// <summary>
/// Adapter for OneBox_WorksByForm: a form string under id 1 and a work list under id 2.
/// </summary>
public class Eldelin_Broker_Api_OneBox_WorksByForm_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_OneBox_WorksByForm_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.OneBox_WorksByForm();
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.OneBox_WorksByForm h = (Zalsabex.Broker.Api.OneBox_WorksByForm)obj;
        int id;
        while ((id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            Zalsabex.Broker.Remoting.PropertyMapping p = props[id];
            switch (p.LocalId)
            {
                case (1):
                    // Read inline as a string, paired with WriteString under id 1.
                    h.Form = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case (2):
                    h.Works = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WorkLite>)_cx.GetObject(r, ref pos);
                    break;
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.OneBox_WorksByForm h = (Zalsabex.Broker.Api.OneBox_WorksByForm)obj;
        // An empty string is non-null and is still written; only null is omitted.
        if (h.Form != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.Form, stream);
        }
        if (h.Works != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.Works, stream, false);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        cb_result(Base.Status.NotSupported);
    }
}

/// <summary>
/// Adapter for OneBox_MoreFromGenre: a genre as a plain string, two optional year values and an
/// album list, under ids 1 to 4.
/// </summary>
public class Eldelin_Broker_Api_OneBox_MoreFromGenre_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_OneBox_MoreFromGenre_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.OneBox_MoreFromGenre();
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.OneBox_MoreFromGenre h = (Zalsabex.Broker.Api.OneBox_MoreFromGenre)obj;
        int id;
        while ((id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            Zalsabex.Broker.Remoting.PropertyMapping p = props[id];
            switch (p.LocalId)
            {
                case (1):
                    // Unlike OneBox_GenreForYou, the genre here is a string read inline rather
                    // than a nested object.
                    h.Genre = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case (2):
                    // Optional integers use their own reader, which must stay paired with
                    // WriteOptionalInteger in Serialize so the byte layout matches.
                    h.StartYear = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case (3):
                    h.EndYear = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case (4):
                    h.Albums = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(r, ref pos);
                    break;
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.OneBox_MoreFromGenre h = (Zalsabex.Broker.Api.OneBox_MoreFromGenre)obj;
        if (h.Genre != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.Genre, stream);
        }
        // A null year is sent by leaving its id out, so the receiver keeps its prior value for
        // that field.
        if (h.StartYear != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalInteger(h.StartYear, stream);
        }
        if (h.EndYear != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalInteger(h.EndYear, stream);
        }
        if (h.Albums != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            _cx.PutObject(h.Albums, stream, false);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        cb_result(Base.Status.NotSupported);
    }
}

/// <summary>
/// Adapter for OneBox_MoreFromDateRange, with start and end years as plain integers under ids 1 and
/// 2 and an album list under id 3.
/// </summary>
public class Eldelin_Broker_Api_OneBox_MoreFromDateRange_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_OneBox_MoreFromDateRange_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.OneBox_MoreFromDateRange();
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.OneBox_MoreFromDateRange h = (Zalsabex.Broker.Api.OneBox_MoreFromDateRange)obj;
        int id;
        while ((id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            Zalsabex.Broker.Remoting.PropertyMapping p = props[id];
            switch (p.LocalId)
            {
                case (1):
                    // Plain integers are read with ReadInteger, matching WriteInteger in
                    // Serialize.
                    h.StartYear = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case (2):
                    h.EndYear = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case (3):
                    h.Albums = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(r, ref pos);
                    break;
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.OneBox_MoreFromDateRange h = (Zalsabex.Broker.Api.OneBox_MoreFromDateRange)obj;
        // A year equal to default(int), which is 0, is not written, and the receiver then keeps
        // whatever the field held. Example: StartYear 1990, EndYear 0 and Albums null write id 1,
        // 1990, then 0.
        if (h.StartYear != default(int))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.StartYear, stream);
        }
        if (h.EndYear != default(int))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.EndYear, stream);
        }
        if (h.Albums != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(h.Albums, stream, false);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        cb_result(Base.Status.NotSupported);
    }
}

/// <summary>
/// Adapter for OneBox_HeydayAlbums; its wire layout matches OneBox_MoreFromDateRange except that
/// the album list holds AlbumWithExtras.
/// </summary>
public class Eldelin_Broker_Api_OneBox_HeydayAlbums_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_OneBox_HeydayAlbums_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.OneBox_HeydayAlbums();
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.OneBox_HeydayAlbums h = (Zalsabex.Broker.Api.OneBox_HeydayAlbums)obj;
        int id;
        while ((id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            Zalsabex.Broker.Remoting.PropertyMapping p = props[id];
            switch (p.LocalId)
            {
                case (1):
                    h.StartYear = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case (2):
                    h.EndYear = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case (3):
                    // The cast names DataList of AlbumWithExtras, so a list decoded with another
                    // element type throws InvalidCastException here.
                    h.Albums = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>)_cx.GetObject(r, ref pos);
                    break;
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.OneBox_HeydayAlbums h = (Zalsabex.Broker.Api.OneBox_HeydayAlbums)obj;
        // The same zero-omission rule as OneBox_MoreFromDateRange applies: with both years 0 and a
        // null list, only the terminator is written.
        if (h.StartYear != default(int))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.StartYear, stream);
        }
        if (h.EndYear != default(int))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.EndYear, stream);
        }
        if (h.Albums != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(h.Albums, stream, false);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        // Every call is refused with NotSupported, as in the other adapters.
        cb_result(Base.Status.NotSupported);
    }
}
