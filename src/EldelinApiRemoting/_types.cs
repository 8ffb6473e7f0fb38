/*
 * Converts Zalsabex.Broker.Api data objects to and from the broker's remoting byte format, with
 * one ITypeAdapter class per type. Create makes an empty instance. Serialize writes each field
 * that is not at its default as a numeric tag followed by its value, then ends with a 0 tag.
 * Populate reads tags until it meets a 0 and maps each one through the supplied PropertyMapping
 * table to a local field number. It fills the matching property and skips numbers it does not
 * know. Nested API objects pass through the IRemotingContext given to each constructor, string
 * lists are written inside a length-prefixed block, and Call answers every method id with
 * NotSupported.
 */
using System;

using DalriVik = global::DalriVik;


using Zalsabex.Broker.Remoting;

/// <summary>
/// Adapter for a record of four optional strings; apart from the context it keeps no state, so
/// Populate and Serialize depend only on their arguments.
/// </summary>
public class Eldelin_Broker_Api_MetadataContentSource_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_MetadataContentSource_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// Returns a fresh default instance whatever oid is; Populate fills it afterwards, so any field
    /// missing from the stream keeps its constructor default.
    /// </summary>
    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.MetadataContentSource();
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.MetadataContentSource h = (Zalsabex.Broker.Api.MetadataContentSource)obj;

        // The loop reads tag after tag until a 0 tag, which is the terminator Serialize always
        // writes last; when the loop ends, pos sits just past that 0.
        int id;
        while ((id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // The wire id indexes props, which turns it into this type's local field number; an id
            // beyond the array's length throws IndexOutOfRangeException before any value is read.
            PropertyMapping prop = props[id];
            switch (prop.LocalId)
            {
                case 1: // sourceName
                    h.SourceName = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 2: // languageName
                    h.LanguageName = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 3: // languageTag
                    h.LanguageTag = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 4: // displayName
                    h.DisplayName = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                // Local numbers this switch does not know go to the mapping's Skip, which must
                // move pos past the value so that the next tag is read from the right byte.
                default:
                    prop.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.MetadataContentSource h = (Zalsabex.Broker.Api.MetadataContentSource)obj;

        
        // Only non-null strings get a tag and a value; a null field is left out entirely. An empty
        // string is not null, so it is written and comes back as empty rather than as the default.
        if (h.SourceName != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.SourceName, stream);
        }
        
        if (h.LanguageName != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.LanguageName, stream);
        }
        
        if (h.LanguageTag != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.LanguageTag, stream);
        }
        
        if (h.DisplayName != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.DisplayName, stream);
        }
        
        // The 0 tag closes the field list and Populate stops on it, so it must come after every
        // field and no field may use 0 as its number.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// Every method id gets NotSupported through the callback; args is not read and pos is left
    /// unchanged.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        cb_result(Base.Status.NotSupported);
    }
}

/// <summary>
/// Adapter for a language record holding three strings and one string list; the list is the only
/// field with a nested layout.
/// </summary>
public class Eldelin_Broker_Api_MetadataLanguage_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_MetadataLanguage_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// Returns an empty instance; Scripts gets a list only if tag 4 appears in the stream.
    /// </summary>
    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.MetadataLanguage();
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.MetadataLanguage h = (Zalsabex.Broker.Api.MetadataLanguage)obj;

        int id;
        while ((id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping prop = props[id];
            switch (prop.LocalId)
            {
                case 1: // name
                    h.Name = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 2: // native
                    h.Native = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 3: // tag
                    h.Tag = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 4: // scripts
                    {
                        // Reads and drops the leading integer of the list block, which is the slot
                        // Serialize fills through BeginLengthPrefix and EndLengthPrefix; after it,
                        // pos points at the element count.
                        Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                        int count = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                        // Initial capacity is clamped to the bytes still left in r. For example,
                        // count 1000 with 40 bytes remaining gives capacity 40, and a negative
                        // count gives 0 and the loop below does not run. The loop still reads
                        // exactly count strings.
                        h.Scripts = new System.Collections.Generic.List<string>(Math.Max(0, Math.Min(count, r.Length - pos)));
                        for (int i = 0; i < count; i++)
                        {
                            var el = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                            h.Scripts.Add(el);
                        }
                    }
                    break;
                default:
                    prop.Skip(r, ref pos);
                    break;
            }
        }
    }

    /// <summary>
    /// Fields are written in tag order 1 to 4, but the reader accepts any order, because each value
    /// is picked by its tag.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.MetadataLanguage h = (Zalsabex.Broker.Api.MetadataLanguage)obj;

        
        if (h.Name != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.Name, stream);
        }
        
        if (h.Native != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.Native, stream);
        }
        
        if (h.Tag != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.Tag, stream);
        }
        
        // A null list is left out entirely, while an empty list is written as tag 4 with count 0,
        // so the reader can tell null from empty: the first leaves Scripts at its default, the
        // second gives an empty list.
        if (h.Scripts != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            {
                // pos here is the marker returned by BeginLengthPrefix, not a read position; it
                // has to be passed to EndLengthPrefix once the count and all strings have been
                // written.
                var pos = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Scripts.Count, stream);
                foreach (var el in h.Scripts)
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteString(el, stream);
                }
                // Ends the prefixed block before the next tag is written, so the block closes
                // right after the last string.
                Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, pos);
            }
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
/// Adapter for a result that pairs a nested playlist object with an integer count.
/// </summary>
public class Eldelin_Broker_Api_MoveIfTranslatableOrCopyResult_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Used here to read and write the nested Playlist by reference: GetObject reads it from r, and
    /// PutObject writes it to the stream.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_MoveIfTranslatableOrCopyResult_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.MoveIfTranslatableOrCopyResult();
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.MoveIfTranslatableOrCopyResult h = (Zalsabex.Broker.Api.MoveIfTranslatableOrCopyResult)obj;

        int id;
        while ((id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping prop = props[id];
            switch (prop.LocalId)
            {
                case 1: // playlist
                    // The context's result is cast to Playlist; an object of another type throws
                    // InvalidCastException, while a null result simply stays null.
                    h.Playlist = (Zalsabex.Broker.Api.Playlist) _cx.GetObject(r, ref pos);
                    break;
                case 2: // untranslatedTracksCount
                    h.UntranslatedTracksCount = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    break;
                default:
                    prop.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.MoveIfTranslatableOrCopyResult h = (Zalsabex.Broker.Api.MoveIfTranslatableOrCopyResult)obj;

        
        if (h.Playlist != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            // The nested playlist is written by the context rather than field by field by this
            // adapter, so its encoding depends on the adapter the context picks for Playlist.
            _cx.PutObject(h.Playlist, stream, false);
        }
        
        // A count of exactly 0 is left out, but negative values are not 0 and are written; for
        // example, -1 goes out as tag 2 followed by -1.
        if (h.UntranslatedTracksCount != 0) // 0 for integral
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.UntranslatedTracksCount, stream);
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
/// Adapter for two integer counts. Each is written only when it is non-zero, so an instance with
/// both counts at 0 serializes to nothing but the 0 terminator.
/// </summary>
public class Eldelin_Broker_Api_PlaylistInsertionResult_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_PlaylistInsertionResult_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.PlaylistInsertionResult();
    }

    /// <summary>
    /// Since a 0 count is never sent, a count missing from the stream is taken to be whatever value
    /// the target object already holds.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.PlaylistInsertionResult h = (Zalsabex.Broker.Api.PlaylistInsertionResult)obj;

        int id;
        while ((id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping prop = props[id];
            switch (prop.LocalId)
            {
                case 1: // totalTrackCount
                    h.TotalTrackCount = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 2: // untranslatedTrackCount
                    h.UntranslatedTrackCount = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    break;
                default:
                    prop.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.PlaylistInsertionResult h = (Zalsabex.Broker.Api.PlaylistInsertionResult)obj;

        
        // With TotalTrackCount 12 and UntranslatedTrackCount 0, the output is tag 1 with 12, then
        // the 0 terminator, and tag 2 does not appear.
        if (h.TotalTrackCount != 0) // 0 for integral
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.TotalTrackCount, stream);
        }
        
        if (h.UntranslatedTrackCount != 0) // 0 for integral
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.UntranslatedTrackCount, stream);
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
/// Adapter for playlist parameters: two optional ids, two strings and three nested objects
/// (profile, album criteria and track criteria), with the nested objects read and written through
/// _cx.
/// </summary>
public class Eldelin_Broker_Api_PlaylistParameters_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_PlaylistParameters_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.PlaylistParameters();
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.PlaylistParameters h = (Zalsabex.Broker.Api.PlaylistParameters)obj;

        int id;
        // Any subset of the fields may arrive, in any order; if a tag repeats, the later value
        // overwrites the earlier one, because each case simply assigns.
        while ((id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping prop = props[id];
            switch (prop.LocalId)
            {
                case 1: // playlistId
                    // ReadOptionalSooid on this side must match WriteOptionalSooid on the writing
                    // side, since both ids use that pair.
                    h.PlaylistId = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalSooid(r, ref pos);
                    break;
                case 2: // profile
                    h.Profile = (Zalsabex.Broker.Api.Profile) _cx.GetObject(r, ref pos);
                    break;
                case 3: // name
                    h.Name = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 4: // description
                    h.Description = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 5: // playlistFolderId
                    h.PlaylistFolderId = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalSooid(r, ref pos);
                    break;
                case 6: // albumCriteria
                    // The album criteria and track criteria are independent fields, so either,
                    // both or neither may be present.
                    h.AlbumCriteria = (Zalsabex.Broker.Api.AlbumQueryCriteria) _cx.GetObject(r, ref pos);
                    break;
                case 7: // trackCriteria
                    h.TrackCriteria = (Zalsabex.Broker.Api.TrackQueryCriteria) _cx.GetObject(r, ref pos);
                    break;
                default:
                    prop.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.PlaylistParameters h = (Zalsabex.Broker.Api.PlaylistParameters)obj;

        
        // A null id is not written at all; a non-null id still goes through the optional writer,
        // so that the reader's ReadOptionalSooid sees the encoding it expects.
        if (h.PlaylistId != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalSooid(h.PlaylistId, stream);
        }
        
        // The profile is written by reference through the context, like the two criteria objects
        // below; a null profile is left out.
        if (h.Profile != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.Profile, stream, false);
        }
        
        if (h.Name != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.Name, stream);
        }
        
        if (h.Description != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.Description, stream);
        }
        
        if (h.PlaylistFolderId != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalSooid(h.PlaylistFolderId, stream);
        }
        
        if (h.AlbumCriteria != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
            _cx.PutObject(h.AlbumCriteria, stream, false);
        }
        
        if (h.TrackCriteria != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
            _cx.PutObject(h.TrackCriteria, stream, false);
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
/// Adapter for playlist item query criteria: six text filters, a UI language, a nested ordering
/// object, a boolean flag and a list of language preference strings.
/// </summary>
public class Eldelin_Broker_Api_PlaylistItemQueryCriteria_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_PlaylistItemQueryCriteria_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.PlaylistItemQueryCriteria();
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.PlaylistItemQueryCriteria h = (Zalsabex.Broker.Api.PlaylistItemQueryCriteria)obj;

        int id;
        while ((id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping prop = props[id];
            switch (prop.LocalId)
            {
                case 1: // uiLanguage
                    h.UiLanguage = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 2: // ordering
                    // The ordering comes back as an object through the context and is cast to
                    // PlaylistItemQueryOrdering, whose own adapter appears further down.
                    h.Ordering = (Zalsabex.Broker.Api.PlaylistItemQueryOrdering) _cx.GetObject(r, ref pos);
                    break;
                case 3: // trackTitleTextFilter
                    h.TrackTitleTextFilter = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 4: // albumTitleTextFilter
                    h.AlbumTitleTextFilter = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 5: // albumPerformedByTextFilter
                    h.AlbumPerformedByTextFilter = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 6: // trackMainPerformerTextFilter
                    h.TrackMainPerformerTextFilter = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 7: // trackComposerTextFilter
                    h.TrackComposerTextFilter = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 8: // pathTextFilter
                    h.PathTextFilter = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 9: // requireDuplicates
                    // Any value read here is assigned as it is, but Serialize only ever sends
                    // true, so on a normal stream this case only sets the flag to true.
                    h.RequireDuplicates = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 10: // languagePreferences
                    {
                        Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                        int count = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                        // Uses the same capacity clamp as the scripts list: with count 3 and 100
                        // bytes left, the capacity is 3.
                        h.LanguagePreferences = new System.Collections.Generic.List<string>(Math.Max(0, Math.Min(count, r.Length - pos)));
                        for (int i = 0; i < count; i++)
                        {
                            var el = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                            h.LanguagePreferences.Add(el);
                        }
                    }
                    break;
                default:
                    prop.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.PlaylistItemQueryCriteria h = (Zalsabex.Broker.Api.PlaylistItemQueryCriteria)obj;

        
        if (h.UiLanguage != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.UiLanguage, stream);
        }
        
        if (h.Ordering != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.Ordering, stream, false);
        }
        
        // Each text filter is written only when it is non-null, so a filter set to an empty string
        // is still sent, and the reader can tell it apart from no filter.
        if (h.TrackTitleTextFilter != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.TrackTitleTextFilter, stream);
        }
        
        if (h.AlbumTitleTextFilter != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.AlbumTitleTextFilter, stream);
        }
        
        if (h.AlbumPerformedByTextFilter != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.AlbumPerformedByTextFilter, stream);
        }
        
        if (h.TrackMainPerformerTextFilter != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.TrackMainPerformerTextFilter, stream);
        }
        
        if (h.TrackComposerTextFilter != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.TrackComposerTextFilter, stream);
        }
        
        if (h.PathTextFilter != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.PathTextFilter, stream);
        }
        
        // Populate never resets a field, so false reaches the reader only as the reader's own
        // default when tag 9 is missing.
        if (h.RequireDuplicates) // false for booleans
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.RequireDuplicates, stream);
        }
        
        if (h.LanguagePreferences != null)
        {
            // Tag 10 opens a list block of prefix, count and strings, and that layout has to stay
            // in step with the case 10 reader above.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream);
            {
                var pos = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.LanguagePreferences.Count, stream);
                foreach (var el in h.LanguagePreferences)
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteString(el, stream);
                }
                Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, pos);
            }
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
/// Adapter for ordering options: three enum fields sent as integers, one optional enum, two
/// booleans and a string sort key.
/// </summary>
public class Eldelin_Broker_Api_PlaylistItemQueryOrdering_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_PlaylistItemQueryOrdering_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.PlaylistItemQueryOrdering();
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.PlaylistItemQueryOrdering h = (Zalsabex.Broker.Api.PlaylistItemQueryOrdering)obj;

        int id;
        while ((id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping prop = props[id];
            switch (prop.LocalId)
            {
                case 1: // ordering
                    // The integer is cast to the enum without any range check, so a value matching
                    // no defined member is stored exactly as it arrives.
                    h.Ordering = (Zalsabex.Broker.Api.PlaylistItemOrdering) Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 2: // trackOrdering
                    // ReadOptionalInteger gives an int? that is cast to the nullable enum; a
                    // missing value leaves TrackOrdering null rather than a zero member.
                    h.TrackOrdering = (Zalsabex.Broker.Api.TrackOrdering?) Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 3: // direction
                    h.Direction = (Zalsabex.Broker.Api.OrderingDirection) Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 4: // orderByLastFirstName
                    h.OrderByLastFirstName = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 5: // orderComposersByLastFirstName
                    h.OrderComposersByLastFirstName = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 6: // albumDatePreference
                    h.AlbumDatePreference = (Zalsabex.Broker.Api.AlbumDatePreference) Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 7: // variousArtistsSortKey
                    h.VariousArtistsSortKey = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                default:
                    prop.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.PlaylistItemQueryOrdering h = (Zalsabex.Broker.Api.PlaylistItemQueryOrdering)obj;

        
        // The member whose underlying value is 0 is never sent, so the reader only gets it through
        // its own default.
        if (h.Ordering != 0) // 0 for enums
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int) h.Ordering, stream);
        }
        
        // The nullable enum is written whenever it has a value, including a 0 member, because only
        // null is left out here, unlike the plain enums.
        if (h.TrackOrdering != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            // After the check above the value is never null, but the optional writer is still used
            // so that the encoding matches ReadOptionalInteger.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalInteger((int?) h.TrackOrdering, stream);
        }
        
        if (h.Direction != 0) // 0 for enums
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int) h.Direction, stream);
        }
        
        // Only true is written for either name-order flag; for example, with OrderByLastFirstName
        // true and the composer flag false, only tag 4 appears.
        if (h.OrderByLastFirstName) // false for booleans
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.OrderByLastFirstName, stream);
        }
        
        if (h.OrderComposersByLastFirstName) // false for booleans
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.OrderComposersByLastFirstName, stream);
        }
        
        if (h.AlbumDatePreference != 0) // 0 for enums
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int) h.AlbumDatePreference, stream);
        }
        
        if (h.VariousArtistsSortKey != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.VariousArtistsSortKey, stream);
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
/// Adapter for a genre mix description: a name plus two nested DataList objects that the context
/// carries.
/// </summary>
public class Eldelin_Broker_Api_GenreMixDescription_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_GenreMixDescription_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.GenreMixDescription();
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.GenreMixDescription h = (Zalsabex.Broker.Api.GenreMixDescription)obj;

        int id;
        while ((id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping prop = props[id];
            switch (prop.LocalId)
            {
                case 1: // genreName
                    h.GenreName = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 2: // images
                    // Images and Touchstones are read as objects through the context, not as
                    // inline lists like the scripts list above, so the element layout is up to the
                    // DataList adapter.
                    h.Images = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>) _cx.GetObject(r, ref pos);
                    break;
                case 3: // touchstones
                    // The result is cast to DataList of string; an object of another list type
                    // throws InvalidCastException.
                    h.Touchstones = (Zalsabex.Broker.Api.DataList<string>) _cx.GetObject(r, ref pos);
                    break;
                default:
                    prop.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.GenreMixDescription h = (Zalsabex.Broker.Api.GenreMixDescription)obj;

        
        if (h.GenreName != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.GenreName, stream);
        }
        
        // A null list is left out; a non-null one, even if empty, is handed to the context as an
        // object.
        if (h.Images != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.Images, stream, false);
        }
        
        if (h.Touchstones != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(h.Touchstones, stream, false);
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
