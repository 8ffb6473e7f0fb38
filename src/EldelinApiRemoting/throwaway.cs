/// <summary>
/// Two adapters convert `SwimParameters` and `PlayFeedback` objects to and from a tagged property
/// stream. `Serialize` writes only properties that differ from their default. Each one is written
/// as a flex-int tag equal to its local id, then its value, and a tag of 0 ends the object.
/// `Populate` reads tags until that 0, looks each tag up in the `props` array to get a
/// `PropertyMapping`, and switches on its `LocalId`. Nested objects and list elements are read and
/// written through the shared `IRemotingContext` rather than encoded here. Callers must use
/// `Create` to get an empty instance before calling `Populate` on it.
/// </summary>
public class Eldelin_Broker_Api_SwimParameters_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    /// <summary>
    /// Remoting context used for every nested object, both when reading (`GetObject`) and when
    /// writing (`PutObject`); it is kept for the adapter's whole lifetime.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_SwimParameters_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }

    /// <summary>
    /// The `oid` argument is ignored. The result is a freshly constructed, empty `SwimParameters`
    /// that `Populate` is expected to fill afterwards.
    /// </summary>
    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.SwimParameters();
    }

    /// <summary>
    /// Caps a declared element count by the bytes left after `pos`, so a large count does not
    /// preallocate a huge list. For example, len 1000000, `r.Length` 200 and pos 150 give capacity
    /// 50. A pos past the end gives 0. The list still grows through `Add` if more elements are
    /// actually read. A negative len gives a negative capacity, which the `List` constructor
    /// rejects with `ArgumentOutOfRangeException`.
    /// </summary>
    private static int InitialCapacity(int len, byte[] r, int pos) {
        return System.Math.Min(len, System.Math.Max(0, r.Length - pos));
    }

    /// <summary>
    /// Advances `pos` through `r`, assigning only the properties whose tags appear. Any property
    /// whose tag is absent keeps the value it already had on `obj`, which for a `Create` result is
    /// its constructor default.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Zalsabex.Broker.Api.SwimParameters h = (Zalsabex.Broker.Api.SwimParameters)obj;
        int pos_prop_maybe;
        // Tag 0 is the terminator that `Serialize` always writes last, so the loop stops exactly
        // at the end of this object's data.
        while((pos_prop_maybe = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            // The tag read from the stream is an index into `props`, not the local id itself; the
            // mapping's `LocalId` chooses the case. An index outside the array throws
            // `IndexOutOfRangeException`.
            Zalsabex.Broker.Remoting.PropertyMapping p = props[pos_prop_maybe];
            switch((int)p.LocalId) {
                case 1:
                {
                    h.BrokerId = Zalsabex.Broker.Remoting.RemotingUtils.ReadGuid(r, ref pos);
                    break;
                }
                case 2:
                {
                    // The integer is cast straight to the enum, so a value that no `SwimPriority`
                    // member names is still stored without a check.
                    h.Priority = (Zalsabex.Broker.Api.SwimPriority)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    break;
                }
                case 3:
                {
                    // This first integer sits where `Serialize` places its
                    // `BeginLengthPrefix`/`EndLengthPrefix` value. It is consumed and discarded
                    // here, and the element count read next drives the loop.
                    Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int len = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    // A list is assigned even when len is 0, so an empty list written by
                    // `Serialize` comes back as empty rather than null. A null list is never
                    // written, so that property simply stays untouched.
                    h.Tracks = new System.Collections.Generic.List<Zalsabex.Broker.Api.TrackBase>(InitialCapacity(len, r, pos));
                    for(int i = 0; i < len; i++) {
                        // `GetObject` returns an untyped object; if it is not a `TrackBase`, the
                        // cast throws `InvalidCastException` and the rest of the stream is left
                        // unread.
                        Zalsabex.Broker.Api.TrackBase elem = (Zalsabex.Broker.Api.TrackBase)_cx.GetObject(r, ref pos);
                        h.Tracks.Add(elem);
                    }
                    break;
                }
                case 4:
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int len = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    h.Albums = new System.Collections.Generic.List<Zalsabex.Broker.Api.AlbumBase>(InitialCapacity(len, r, pos));
                    for(int i = 0; i < len; i++) {
                        Zalsabex.Broker.Api.AlbumBase elem = (Zalsabex.Broker.Api.AlbumBase)_cx.GetObject(r, ref pos);
                        h.Albums.Add(elem);
                    }
                    break;
                }
                case 5:
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int len = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    // `Composers` and `Performers` share the element type `PerformerBase`; only
                    // tags 5 and 6 tell them apart.
                    h.Composers = new System.Collections.Generic.List<Zalsabex.Broker.Api.PerformerBase>(InitialCapacity(len, r, pos));
                    for(int i = 0; i < len; i++) {
                        Zalsabex.Broker.Api.PerformerBase elem = (Zalsabex.Broker.Api.PerformerBase)_cx.GetObject(r, ref pos);
                        h.Composers.Add(elem);
                    }
                    break;
                }
                case 6:
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int len = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    h.Performers = new System.Collections.Generic.List<Zalsabex.Broker.Api.PerformerBase>(InitialCapacity(len, r, pos));
                    for(int i = 0; i < len; i++) {
                        Zalsabex.Broker.Api.PerformerBase elem = (Zalsabex.Broker.Api.PerformerBase)_cx.GetObject(r, ref pos);
                        h.Performers.Add(elem);
                    }
                    break;
                }
                case 7:
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int len = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    // Genres and `Labels` hold plain strings, read inline with `ReadString`
                    // instead of through the context.
                    h.Genres = new System.Collections.Generic.List<string>(InitialCapacity(len, r, pos));
                    for(int i = 0; i < len; i++) {
                        string elem = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                        h.Genres.Add(elem);
                    }
                    break;
                }
                case 8:
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int len = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    h.Labels = new System.Collections.Generic.List<string>(InitialCapacity(len, r, pos));
                    for(int i = 0; i < len; i++) {
                        string elem = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                        h.Labels.Add(elem);
                    }
                    break;
                }
                case 9:
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int len = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    h.Tags = new System.Collections.Generic.List<Zalsabex.Broker.Api.TagBase>(InitialCapacity(len, r, pos));
                    for(int i = 0; i < len; i++) {
                        Zalsabex.Broker.Api.TagBase elem = (Zalsabex.Broker.Api.TagBase)_cx.GetObject(r, ref pos);
                        h.Tags.Add(elem);
                    }
                    break;
                }
                case 10:
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int len = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    h.Playlists = new System.Collections.Generic.List<Zalsabex.Broker.Api.PlaylistBase>(InitialCapacity(len, r, pos));
                    for(int i = 0; i < len; i++) {
                        Zalsabex.Broker.Api.PlaylistBase elem = (Zalsabex.Broker.Api.PlaylistBase)_cx.GetObject(r, ref pos);
                        h.Playlists.Add(elem);
                    }
                    break;
                }
                case 11:
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int len = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    h.Mixes = new System.Collections.Generic.List<Zalsabex.Broker.Api.MixBase>(InitialCapacity(len, r, pos));
                    for(int i = 0; i < len; i++) {
                        Zalsabex.Broker.Api.MixBase elem = (Zalsabex.Broker.Api.MixBase)_cx.GetObject(r, ref pos);
                        h.Mixes.Add(elem);
                    }
                    break;
                }
                case 12:
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int len = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    h.Works = new System.Collections.Generic.List<Zalsabex.Broker.Api.WorkBase>(InitialCapacity(len, r, pos));
                    for(int i = 0; i < len; i++) {
                        Zalsabex.Broker.Api.WorkBase elem = (Zalsabex.Broker.Api.WorkBase)_cx.GetObject(r, ref pos);
                        h.Works.Add(elem);
                    }
                    break;
                }
                case 13:
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int len = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    h.Performances = new System.Collections.Generic.List<Zalsabex.Broker.Api.PerformanceBase>(InitialCapacity(len, r, pos));
                    for(int i = 0; i < len; i++) {
                        Zalsabex.Broker.Api.PerformanceBase elem = (Zalsabex.Broker.Api.PerformanceBase)_cx.GetObject(r, ref pos);
                        h.Performances.Add(elem);
                    }
                    break;
                }
                case 14:
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int len = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    h.Sooids = new System.Collections.Generic.List<System.Sooid>(InitialCapacity(len, r, pos));
                    for(int i = 0; i < len; i++) {
                        // Each element is read inline by `ReadSooid`, matching `WriteSooid` in
                        // `Serialize`.
                        System.Sooid elem = Zalsabex.Broker.Remoting.RemotingUtils.ReadSooid(r, ref pos);
                        h.Sooids.Add(elem);
                    }
                    break;
                }
                case 15:
                {
                    // Tags 15 to 17 are only ever written when the flag is true, so reading one
                    // normally sets true. A false flag arrives as an absent tag.
                    h.LimitToSeed = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
                case 16:
                {
                    h.LimitToLibrary = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
                case 17:
                {
                    h.PreplayTrackFromSeed = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
                case 18:
                {
                    // Criteria objects are single nested values read through the context and cast
                    // to their declared type. Tags 19 and 20 both use `PerformerQueryCriteria`.
                    h.AlbumCriteria = (Zalsabex.Broker.Api.AlbumQueryCriteria)_cx.GetObject(r, ref pos);
                    break;
                }
                case 19:
                {
                    h.PerformerCriteria = (Zalsabex.Broker.Api.PerformerQueryCriteria)_cx.GetObject(r, ref pos);
                    break;
                }
                case 20:
                {
                    h.ComposerCriteria = (Zalsabex.Broker.Api.PerformerQueryCriteria)_cx.GetObject(r, ref pos);
                    break;
                }
                case 21:
                {
                    h.WorkCriteria = (Zalsabex.Broker.Api.WorkQueryCriteria)_cx.GetObject(r, ref pos);
                    break;
                }
                case 22:
                {
                    h.TrackCriteria = (Zalsabex.Broker.Api.TrackQueryCriteria)_cx.GetObject(r, ref pos);
                    break;
                }
                case 23:
                {
                    // Nullable flags are written only when they have a value, so an absent tag 23
                    // leaves `UseLocalGenres` as it was.
                    h.UseLocalGenres = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                }
                case 24:
                {
                    h.UseMetadataGenres = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                }
                case 25:
                {
                    h.IncludeHidden = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                }
                // Tags whose local id this adapter does not know are passed over by the mapping's
                // own `Skip`. This keeps `pos` aligned for the properties that follow.
                default: {
                    p.Skip(r, ref pos);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Writes each property in fixed order 1 to 25, followed by tag 0. Properties equal to their
    /// default (`Guid.Empty`, enum value 0, null, false, or a nullable without value) are left out
    /// entirely, and `Populate` then keeps its default.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
        Zalsabex.Broker.Api.SwimParameters h = (Zalsabex.Broker.Api.SwimParameters)obj;
        if(h.BrokerId != default(System.Guid)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteGuid(h.BrokerId, stream);
        }
        if(h.Priority != default(Zalsabex.Broker.Api.SwimPriority)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)h.Priority, stream);
        }
        if(h.Tracks != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            // The value returned by `BeginLengthPrefix` is the marker handed back to
            // `EndLengthPrefix`. That call completes the prefix once the count and elements are
            // written, so these two calls must enclose them.
            int pos = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Tracks.Count, stream);
            // A non-null but empty list still writes its tag, prefix and a count of 0, so
            // emptiness survives the round trip.
            foreach(Zalsabex.Broker.Api.TrackBase elem in h.Tracks)
                _cx.PutObject(elem, stream, false);
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if(h.Albums != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            int pos = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Albums.Count, stream);
            foreach(Zalsabex.Broker.Api.AlbumBase elem in h.Albums)
                _cx.PutObject(elem, stream, false);
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if(h.Composers != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            int pos = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Composers.Count, stream);
            foreach(Zalsabex.Broker.Api.PerformerBase elem in h.Composers)
                _cx.PutObject(elem, stream, false);
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if(h.Performers != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
            int pos = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Performers.Count, stream);
            foreach(Zalsabex.Broker.Api.PerformerBase elem in h.Performers)
                _cx.PutObject(elem, stream, false);
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if(h.Genres != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
            int pos = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Genres.Count, stream);
            foreach(string elem in h.Genres)
                Zalsabex.Broker.Remoting.RemotingUtils.WriteString(elem, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if(h.Labels != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
            int pos = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Labels.Count, stream);
            foreach(string elem in h.Labels)
                Zalsabex.Broker.Remoting.RemotingUtils.WriteString(elem, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if(h.Tags != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
            int pos = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Tags.Count, stream);
            foreach(Zalsabex.Broker.Api.TagBase elem in h.Tags)
                _cx.PutObject(elem, stream, false);
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if(h.Playlists != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream);
            int pos = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Playlists.Count, stream);
            foreach(Zalsabex.Broker.Api.PlaylistBase elem in h.Playlists)
                _cx.PutObject(elem, stream, false);
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if(h.Mixes != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11, stream);
            int pos = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Mixes.Count, stream);
            foreach(Zalsabex.Broker.Api.MixBase elem in h.Mixes)
                _cx.PutObject(elem, stream, false);
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if(h.Works != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(12, stream);
            int pos = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Works.Count, stream);
            foreach(Zalsabex.Broker.Api.WorkBase elem in h.Works)
                _cx.PutObject(elem, stream, false);
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if(h.Performances != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(13, stream);
            int pos = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Performances.Count, stream);
            foreach(Zalsabex.Broker.Api.PerformanceBase elem in h.Performances)
                _cx.PutObject(elem, stream, false);
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if(h.Sooids != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(14, stream);
            int pos = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Sooids.Count, stream);
            foreach(System.Sooid elem in h.Sooids)
                Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(elem, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, pos);
        }
        // Written only when true, so `WriteBoolean` here only ever writes true.
        if(h.LimitToSeed) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(15, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.LimitToSeed, stream);
        }
        if(h.LimitToLibrary) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(16, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.LimitToLibrary, stream);
        }
        if(h.PreplayTrackFromSeed) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(17, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.PreplayTrackFromSeed, stream);
        }
        if(h.AlbumCriteria != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(18, stream);
            // Null criteria are skipped above, so `PutObject` always receives a non-null object
            // here.
            _cx.PutObject(h.AlbumCriteria, stream, false);
        }
        if(h.PerformerCriteria != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(19, stream);
            _cx.PutObject(h.PerformerCriteria, stream, false);
        }
        if(h.ComposerCriteria != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(20, stream);
            _cx.PutObject(h.ComposerCriteria, stream, false);
        }
        if(h.WorkCriteria != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(21, stream);
            _cx.PutObject(h.WorkCriteria, stream, false);
        }
        if(h.TrackCriteria != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(22, stream);
            _cx.PutObject(h.TrackCriteria, stream, false);
        }
        // `HasValue` gates the write, so `WriteOptionalBoolean` is only ever given a nullable that
        // has a value.
        if(h.UseLocalGenres.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(23, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.UseLocalGenres, stream);
        }
        if(h.UseMetadataGenres.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(24, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.UseMetadataGenres, stream);
        }
        if(h.IncludeHidden.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(25, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.IncludeHidden, stream);
        }
        // The terminating tag 0 is always written, even for an object with every property at its
        // default. That object then serializes as this single tag.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// `Bind` and `Unbind` do nothing for this type.
    /// </summary>
    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    /// <summary>
    /// Remote method calls are not handled. The callback is told `NotSupported` straight away, and
    /// `args` and `pos` are left untouched.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        cb_result(Base.Status.NotSupported);
    }
}

/// <summary>
/// Adapter for `PlayFeedback`, using the same tag-per-property format with four properties, tags 1
/// to 4, and a closing 0.
/// </summary>
public class Eldelin_Broker_Api_PlayFeedback_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_PlayFeedback_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }

    /// <summary>
    /// The `oid` argument is ignored, and an empty `PlayFeedback` is returned for `Populate` to
    /// fill.
    /// </summary>
    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.PlayFeedback();
    }

    /// <summary>
    /// Same loop as for `SwimParameters`: each tag indexes `props`, `LocalId` picks the field,
    /// unknown ids are skipped, and tag 0 ends the object.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Zalsabex.Broker.Api.PlayFeedback h = (Zalsabex.Broker.Api.PlayFeedback)obj;
        int pos_prop_maybe;
        while((pos_prop_maybe = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            Zalsabex.Broker.Remoting.PropertyMapping p = props[pos_prop_maybe];
            switch((int)p.LocalId) {
                case 1:
                {
                    // The integer is cast to `PlayAction` without checking that a member with that
                    // value exists.
                    h.Action = (Zalsabex.Broker.Api.PlayAction)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    break;
                }
                case 2:
                {
                    h.ItemCount = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    break;
                }
                case 3:
                {
                    h.DidLimitItemCount = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
                case 4:
                {
                    h.ItemCountLimit = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    break;
                }
                default: {
                    // Skipping keeps `pos` aligned when the stream carries properties this adapter
                    // has no case for.
                    p.Skip(r, ref pos);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Zero counts, a false `DidLimitItemCount` and the default `Action` are left out. For example,
    /// `ItemCount` 0 writes no tag 2, and `Populate` then keeps the field's existing value.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
        Zalsabex.Broker.Api.PlayFeedback h = (Zalsabex.Broker.Api.PlayFeedback)obj;
        if(h.Action != default(Zalsabex.Broker.Api.PlayAction)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)h.Action, stream);
        }
        if(h.ItemCount != default(int)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.ItemCount, stream);
        }
        // Tag 3 is written only when the flag is true, so absence on the wire means false.
        if(h.DidLimitItemCount != default(bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.DidLimitItemCount, stream);
        }
        // `ItemCountLimit` is independent of `DidLimitItemCount`: each is written on its own
        // condition, so a limit can be sent without the flag and the other way round.
        if(h.ItemCountLimit != default(int)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.ItemCountLimit, stream);
        }
        // Closing tag that stops the `Populate` loop on the reading side.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    /// <summary>
    /// No remote methods are supported; the callback receives `NotSupported` and `pos` does not
    /// move.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        cb_result(Base.Status.NotSupported);
    }
}
