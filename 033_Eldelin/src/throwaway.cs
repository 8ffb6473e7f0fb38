public class Eldelin_Broker_Api_SwimParameters_Adapter : Eldelin.Broker.Remoting.ITypeAdapter {
    private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_SwimParameters_Adapter(Eldelin.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin.Broker.Api.SwimParameters();
    }

    /// <summary>
    /// Caps the preallocated list capacity at the bytes left in the buffer, so a corrupt or
    /// oversized count cannot force a huge allocation before any element is read. Example: len
    /// 1,000,000 with 40 bytes left after pos gives capacity 40; pos past the end gives 0.
    /// </summary>
    private static int InitialCapacity(int len, byte[] r, int pos) {
        return System.Math.Min(len, System.Math.Max(0, r.Length - pos));
    }

    public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin.Broker.Api.SwimParameters h = (Eldelin.Broker.Api.SwimParameters)obj;
        int pos_prop_maybe;
        // Each property is a flex-int index into props followed by its value; index 0 ends the
        // object, which is why Serialize always finishes with WriteFlexInt(0). Properties can
        // arrive in any order and absent ones leave the object's existing values untouched.
        while((pos_prop_maybe = Eldelin.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            // The wire index is mapped through props to a LocalId, so the sender's numbering can
            // differ from the case numbers below as long as the mapping agrees.
            Eldelin.Broker.Remoting.PropertyMapping p = props[pos_prop_maybe];
            switch((int)p.LocalId) {
                case 1:
                {
                    h.BrokerId = Eldelin.Broker.Remoting.RemotingUtils.ReadGuid(r, ref pos);
                    break;
                }
                case 2:
                {
                    // The integer is cast to the enum without a range check, so a value unknown to
                    // this build is kept as an unnamed enum value.
                    h.Priority = (Eldelin.Broker.Api.SwimPriority)Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    break;
                }
                case 3:
                {
                    // The integer read first is the byte length written by
                    // BeginLengthPrefix/EndLengthPrefix; this reader discards it and relies on the
                    // element count that follows, so the two must stay in the order Serialize
                    // writes them.
                    Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int len = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    h.Tracks = new System.Collections.Generic.List<Eldelin.Broker.Api.TrackBase>(InitialCapacity(len, r, pos));
                    for(int i = 0; i < len; i++) {
                        Eldelin.Broker.Api.TrackBase elem = (Eldelin.Broker.Api.TrackBase)_cx.GetObject(r, ref pos);
                        h.Tracks.Add(elem);
                    }
                    break;
                }
                case 4:
                {
                    Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int len = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    h.Albums = new System.Collections.Generic.List<Eldelin.Broker.Api.AlbumBase>(InitialCapacity(len, r, pos));
                    for(int i = 0; i < len; i++) {
                        Eldelin.Broker.Api.AlbumBase elem = (Eldelin.Broker.Api.AlbumBase)_cx.GetObject(r, ref pos);
                        h.Albums.Add(elem);
                    }
                    break;
                }
                case 5:
                {
                    Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int len = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    h.Composers = new System.Collections.Generic.List<Eldelin.Broker.Api.PerformerBase>(InitialCapacity(len, r, pos));
                    for(int i = 0; i < len; i++) {
                        Eldelin.Broker.Api.PerformerBase elem = (Eldelin.Broker.Api.PerformerBase)_cx.GetObject(r, ref pos);
                        h.Composers.Add(elem);
                    }
                    break;
                }
                case 6:
                {
                    Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int len = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    h.Performers = new System.Collections.Generic.List<Eldelin.Broker.Api.PerformerBase>(InitialCapacity(len, r, pos));
                    for(int i = 0; i < len; i++) {
                        Eldelin.Broker.Api.PerformerBase elem = (Eldelin.Broker.Api.PerformerBase)_cx.GetObject(r, ref pos);
                        h.Performers.Add(elem);
                    }
                    break;
                }
                case 7:
                {
                    Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int len = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    h.Genres = new System.Collections.Generic.List<string>(InitialCapacity(len, r, pos));
                    for(int i = 0; i < len; i++) {
                        string elem = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                        h.Genres.Add(elem);
                    }
                    break;
                }
                case 8:
                {
                    Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int len = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    h.Labels = new System.Collections.Generic.List<string>(InitialCapacity(len, r, pos));
                    for(int i = 0; i < len; i++) {
                        string elem = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                        h.Labels.Add(elem);
                    }
                    break;
                }
                case 9:
                {
                    Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int len = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    h.Tags = new System.Collections.Generic.List<Eldelin.Broker.Api.TagBase>(InitialCapacity(len, r, pos));
                    for(int i = 0; i < len; i++) {
                        Eldelin.Broker.Api.TagBase elem = (Eldelin.Broker.Api.TagBase)_cx.GetObject(r, ref pos);
                        h.Tags.Add(elem);
                    }
                    break;
                }
                case 10:
                {
                    Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int len = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    h.Playlists = new System.Collections.Generic.List<Eldelin.Broker.Api.PlaylistBase>(InitialCapacity(len, r, pos));
                    for(int i = 0; i < len; i++) {
                        Eldelin.Broker.Api.PlaylistBase elem = (Eldelin.Broker.Api.PlaylistBase)_cx.GetObject(r, ref pos);
                        h.Playlists.Add(elem);
                    }
                    break;
                }
                case 11:
                {
                    Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int len = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    h.Mixes = new System.Collections.Generic.List<Eldelin.Broker.Api.MixBase>(InitialCapacity(len, r, pos));
                    for(int i = 0; i < len; i++) {
                        Eldelin.Broker.Api.MixBase elem = (Eldelin.Broker.Api.MixBase)_cx.GetObject(r, ref pos);
                        h.Mixes.Add(elem);
                    }
                    break;
                }
                case 12:
                {
                    Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int len = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    h.Works = new System.Collections.Generic.List<Eldelin.Broker.Api.WorkBase>(InitialCapacity(len, r, pos));
                    for(int i = 0; i < len; i++) {
                        Eldelin.Broker.Api.WorkBase elem = (Eldelin.Broker.Api.WorkBase)_cx.GetObject(r, ref pos);
                        h.Works.Add(elem);
                    }
                    break;
                }
                case 13:
                {
                    Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int len = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    h.Performances = new System.Collections.Generic.List<Eldelin.Broker.Api.PerformanceBase>(InitialCapacity(len, r, pos));
                    for(int i = 0; i < len; i++) {
                        Eldelin.Broker.Api.PerformanceBase elem = (Eldelin.Broker.Api.PerformanceBase)_cx.GetObject(r, ref pos);
                        h.Performances.Add(elem);
                    }
                    break;
                }
                case 14:
                {
                    Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int len = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    // Each element is read with ReadSooid and written with WriteSooid, so both
                    // sides must keep that pairing.
                    h.Sooids = new System.Collections.Generic.List<System.Sooid>(InitialCapacity(len, r, pos));
                    for(int i = 0; i < len; i++) {
                        System.Sooid elem = Eldelin.Broker.Remoting.RemotingUtils.ReadSooid(r, ref pos);
                        h.Sooids.Add(elem);
                    }
                    break;
                }
                case 15:
                {
                    h.LimitToSeed = Eldelin.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
                case 16:
                {
                    h.LimitToLibrary = Eldelin.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
                case 17:
                {
                    h.PreplayTrackFromSeed = Eldelin.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
                case 18:
                {
                    // The criteria object is read through the remoting context and cast; a value
                    // of another type makes the cast throw.
                    h.AlbumCriteria = (Eldelin.Broker.Api.AlbumQueryCriteria)_cx.GetObject(r, ref pos);
                    break;
                }
                case 19:
                {
                    h.PerformerCriteria = (Eldelin.Broker.Api.PerformerQueryCriteria)_cx.GetObject(r, ref pos);
                    break;
                }
                case 20:
                {
                    h.ComposerCriteria = (Eldelin.Broker.Api.PerformerQueryCriteria)_cx.GetObject(r, ref pos);
                    break;
                }
                case 21:
                {
                    h.WorkCriteria = (Eldelin.Broker.Api.WorkQueryCriteria)_cx.GetObject(r, ref pos);
                    break;
                }
                case 22:
                {
                    h.TrackCriteria = (Eldelin.Broker.Api.TrackQueryCriteria)_cx.GetObject(r, ref pos);
                    break;
                }
                case 23:
                {
                    h.UseLocalGenres = Eldelin.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                }
                case 24:
                {
                    h.UseMetadataGenres = Eldelin.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                }
                case 25:
                {
                    h.IncludeHidden = Eldelin.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                }
                // Properties this adapter does not know are skipped by their mapping, which lets a
                // newer peer add fields without breaking this reader.
                default: {
                    p.Skip(r, ref pos);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Fields equal to their default (empty Guid, zero enum, false, null list or criteria, unset
    /// nullable) are not written at all; the reader then leaves them at whatever Create produced,
    /// so a default must mean the same thing on both sides.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
        Eldelin.Broker.Api.SwimParameters h = (Eldelin.Broker.Api.SwimParameters)obj;
        // Writes the same numbers that Populate's cases expect as LocalId; renumbering here needs
        // the matching change there and in the property mapping.
        if(h.BrokerId != default(System.Guid)) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteGuid(h.BrokerId, stream);
        }
        if(h.Priority != default(Eldelin.Broker.Api.SwimPriority)) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteInteger((int)h.Priority, stream);
        }
        // A null list is omitted, but an empty list is still written with count 0, so the reader
        // can tell "no list" from "empty list".
        if(h.Tracks != null) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            // BeginLengthPrefix reserves room for a length that EndLengthPrefix fills once the
            // elements are written; the returned position must be passed back unchanged and
            // nothing else may be written between the two calls except this property's count and
            // elements.
            int pos = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(h.Tracks.Count, stream);
            foreach(Eldelin.Broker.Api.TrackBase elem in h.Tracks)
                _cx.PutObject(elem, stream, false);
            Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if(h.Albums != null) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            int pos = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(h.Albums.Count, stream);
            foreach(Eldelin.Broker.Api.AlbumBase elem in h.Albums)
                _cx.PutObject(elem, stream, false);
            Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if(h.Composers != null) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            int pos = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(h.Composers.Count, stream);
            foreach(Eldelin.Broker.Api.PerformerBase elem in h.Composers)
                _cx.PutObject(elem, stream, false);
            Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if(h.Performers != null) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
            int pos = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(h.Performers.Count, stream);
            foreach(Eldelin.Broker.Api.PerformerBase elem in h.Performers)
                _cx.PutObject(elem, stream, false);
            Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if(h.Genres != null) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
            int pos = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(h.Genres.Count, stream);
            foreach(string elem in h.Genres)
                Eldelin.Broker.Remoting.RemotingUtils.WriteString(elem, stream);
            Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if(h.Labels != null) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
            int pos = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(h.Labels.Count, stream);
            foreach(string elem in h.Labels)
                Eldelin.Broker.Remoting.RemotingUtils.WriteString(elem, stream);
            Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if(h.Tags != null) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
            int pos = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(h.Tags.Count, stream);
            foreach(Eldelin.Broker.Api.TagBase elem in h.Tags)
                _cx.PutObject(elem, stream, false);
            Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if(h.Playlists != null) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream);
            int pos = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(h.Playlists.Count, stream);
            foreach(Eldelin.Broker.Api.PlaylistBase elem in h.Playlists)
                _cx.PutObject(elem, stream, false);
            Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if(h.Mixes != null) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(11, stream);
            int pos = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(h.Mixes.Count, stream);
            foreach(Eldelin.Broker.Api.MixBase elem in h.Mixes)
                _cx.PutObject(elem, stream, false);
            Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if(h.Works != null) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(12, stream);
            int pos = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(h.Works.Count, stream);
            foreach(Eldelin.Broker.Api.WorkBase elem in h.Works)
                _cx.PutObject(elem, stream, false);
            Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if(h.Performances != null) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(13, stream);
            int pos = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(h.Performances.Count, stream);
            foreach(Eldelin.Broker.Api.PerformanceBase elem in h.Performances)
                _cx.PutObject(elem, stream, false);
            Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if(h.Sooids != null) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(14, stream);
            int pos = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(h.Sooids.Count, stream);
            foreach(System.Sooid elem in h.Sooids)
                Eldelin.Broker.Remoting.RemotingUtils.WriteSooid(elem, stream);
            Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, pos);
        }
        // Only true is sent; false is the default and is expressed by leaving the property out.
        if(h.LimitToSeed) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(15, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteBoolean(h.LimitToSeed, stream);
        }
        if(h.LimitToLibrary) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(16, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteBoolean(h.LimitToLibrary, stream);
        }
        if(h.PreplayTrackFromSeed) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(17, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteBoolean(h.PreplayTrackFromSeed, stream);
        }
        if(h.AlbumCriteria != null) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(18, stream);
            _cx.PutObject(h.AlbumCriteria, stream, false);
        }
        if(h.PerformerCriteria != null) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(19, stream);
            _cx.PutObject(h.PerformerCriteria, stream, false);
        }
        if(h.ComposerCriteria != null) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(20, stream);
            _cx.PutObject(h.ComposerCriteria, stream, false);
        }
        if(h.WorkCriteria != null) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(21, stream);
            _cx.PutObject(h.WorkCriteria, stream, false);
        }
        if(h.TrackCriteria != null) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(22, stream);
            _cx.PutObject(h.TrackCriteria, stream, false);
        }
        // Nullable booleans are written whenever they hold a value, including false, so the reader
        // can distinguish false from unset.
        if(h.UseLocalGenres.HasValue) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(23, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.UseLocalGenres, stream);
        }
        if(h.UseMetadataGenres.HasValue) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(24, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.UseMetadataGenres, stream);
        }
        if(h.IncludeHidden.HasValue) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(25, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.IncludeHidden, stream);
        }
        // Terminates the property list; without it Populate would keep reading into whatever
        // follows in the buffer.
        Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// No per-object setup or teardown is needed when an instance is bound to or released from the
    /// remoting context.
    /// </summary>
    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    /// <summary>
    /// This type carries data only and exposes no remotely callable methods, so every call is
    /// answered with NotSupported.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        cb_result(Base.Status.NotSupported);
    }
}

public class Eldelin_Broker_Api_PlayFeedback_Adapter : Eldelin.Broker.Remoting.ITypeAdapter {
    private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_PlayFeedback_Adapter(Eldelin.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin.Broker.Api.PlayFeedback();
    }

    /// <summary>
    /// Same property loop as the stream parameters adapter: flex-int index, value, terminated by 0,
    /// with unknown properties skipped.
    /// </summary>
    public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin.Broker.Api.PlayFeedback h = (Eldelin.Broker.Api.PlayFeedback)obj;
        int pos_prop_maybe;
        while((pos_prop_maybe = Eldelin.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            Eldelin.Broker.Remoting.PropertyMapping p = props[pos_prop_maybe];
            switch((int)p.LocalId) {
                case 1:
                {
                    h.Action = (Eldelin.Broker.Api.PlayAction)Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    break;
                }
                case 2:
                {
                    h.ItemCount = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    break;
                }
                case 3:
                {
                    h.DidLimitItemCount = Eldelin.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                }
                case 4:
                {
                    h.ItemCountLimit = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    break;
                }
                default: {
                    p.Skip(r, ref pos);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Zero counts, false and the default action are left out; a receiver reading an omitted field
    /// keeps the value from Create.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
        Eldelin.Broker.Api.PlayFeedback h = (Eldelin.Broker.Api.PlayFeedback)obj;
        if(h.Action != default(Eldelin.Broker.Api.PlayAction)) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteInteger((int)h.Action, stream);
        }
        // An ItemCount of 0 is indistinguishable on the wire from a missing ItemCount.
        if(h.ItemCount != default(int)) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(h.ItemCount, stream);
        }
        if(h.DidLimitItemCount != default(bool)) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteBoolean(h.DidLimitItemCount, stream);
        }
        // ItemCountLimit is sent independently of DidLimitItemCount; either can appear without the
        // other.
        if(h.ItemCountLimit != default(int)) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(h.ItemCountLimit, stream);
        }
        Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        cb_result(Base.Status.NotSupported);
    }
}
