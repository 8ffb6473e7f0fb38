/*
 * Six adapters that turn remoting data objects into tagged byte streams and back, one class per
 * object type, each holding the remoting context handed to its constructor. Create makes an empty
 * instance, Populate then reads tag/value pairs into it until a zero tag, and Serialize writes the
 * same pairs in the reverse direction. Serialize writes only fields that differ from zero, false
 * or null. Nested objects are read and written through the context's GetObject and PutObject
 * rather than inline. None of the adapters exposes callable methods: Bind and Unbind do nothing
 * and Call always answers NotSupported.
 */
using Base;
using Base;

namespace Eldelin.Broker.Api
{
    /// <summary>
    /// Adapter for AlbumQueryOrdering, whose fields are all scalar: enums sent as integers,
    /// booleans, one integer and one string. Because no field is a nested object, the context is
    /// stored but never used by Populate or Serialize.
    /// </summary>
    public class Eldelin_Broker_Api_AlbumQueryOrdering_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
    {
    
        /// <summary>
        /// Remoting context supplied at construction; adapters with nested object fields use it to
        /// read and write those values, and this one keeps it only to match the others.
        /// </summary>
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        public Eldelin_Broker_Api_AlbumQueryOrdering_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
        { _cx = cx; }
    
        /// <summary>
        /// Returns a fresh, unfilled instance; the caller is expected to fill it afterwards through
        /// Populate, since nothing here reads data.
        /// </summary>
        public object Create(long oid)
        { return new Zalsabex.Broker.Api.AlbumQueryOrdering(); }
        
        /// <summary>
        /// Reads from r starting at pos and advances pos past everything it consumes, including the
        /// closing zero tag, so the caller can continue reading right after this object. Fields
        /// whose tags never appear keep the value they already held, which after Create is whatever
        /// the constructor set.
        /// </summary>
        public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
            Zalsabex.Broker.Api.AlbumQueryOrdering h = (Zalsabex.Broker.Api.AlbumQueryOrdering)obj;
            int flag;
            // A tag of 0 ends the object, which is why Serialize numbers its fields from 1 and
            // writes a trailing 0; a stream with no fields at all is just that single 0.
            while((flag = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0 /* eof */)
            {
                // The wire tag is used as an index into props, and the entry's LocalId, not the
                // raw tag, chooses the field. props therefore needs an entry at every index a
                // sender may write, here 1 through 8.
                Zalsabex.Broker.Remoting.PropertyMapping p = props[flag];
                switch(p.LocalId)
                {
                    // Enums travel as plain integers and are cast back without a range check, so a
                    // value this side does not define still lands in the field unchanged.
                    case 1: h.Ordering = (Zalsabex.Broker.Api.AlbumOrdering)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
                    case 2: h.Direction = (Zalsabex.Broker.Api.OrderingDirection)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
                    case 3: h.OrderByLastFirstName = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
                    case 4: h.OrderComposersByLastFirstName = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
                    case 5: h.OrderVariousArtistsByAlbumTitle = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
                    case 6: h.AlbumDatePreference = (Zalsabex.Broker.Api.AlbumDatePreference)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
                    case 7: h.RandomSeed = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
                    case 8: h.VariousArtistsSortKey = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
                    // An entry whose LocalId matches no case is stepped over by its own Skip, so
                    // pos stays aligned and the fields after it are still read correctly.
                    default: p.Skip(r, ref pos); break;
                }
            }
        }
        
        /// <summary>
        /// Writes each field as its tag number followed by its value, in tag order from 1 to 8,
        /// then a 0. For example, Direction stored as integer 1 and RandomSeed 42 with everything
        /// else at default produce: tag 2, integer 1, tag 7, integer 42, tag 0.
        /// </summary>
        public void Serialize(object obj, System.IO.Stream stream)
        {
            Zalsabex.Broker.Api.AlbumQueryOrdering h = (Zalsabex.Broker.Api.AlbumQueryOrdering)obj;

            // Fields equal to zero are left out; Populate then keeps the receiver's existing
            // value, so a zero cannot overwrite a nonzero value already held by the target object.
            if ((int)(h.Ordering) != 0)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)h.Ordering, stream);
            }

            if ((int)(h.Direction) != 0)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)h.Direction, stream);
            }

            // For booleans only true is sent, so the written value is always true, and false is
            // expressed by omitting the tag.
            if (h.OrderByLastFirstName)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.OrderByLastFirstName, stream);
            }

            if (h.OrderComposersByLastFirstName)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.OrderComposersByLastFirstName, stream);
            }

            if (h.OrderVariousArtistsByAlbumTitle)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.OrderVariousArtistsByAlbumTitle, stream);
            }

            if ((int)(h.AlbumDatePreference) != 0)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)h.AlbumDatePreference, stream);
            }

            // A seed of 0 is never written, so receiving no tag 7 and having a seed of 0 look the
            // same to the reader.
            if (h.RandomSeed != 0)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.RandomSeed, stream);
            }

            // Only null is left out: an empty string is still written, so the reader can tell an
            // empty key from a missing one.
            if (h.VariousArtistsSortKey != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.VariousArtistsSortKey, stream);
            }

            // The closing tag that stops the Populate loop; without it the reader would run on
            // into whatever data follows this object.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream); // eof
        }
        
        /// <summary>
        /// Neither hook does anything, so instances of this type keep no link to the context once
        /// built.
        /// </summary>
        public void Bind(object obj) {}
        public void Unbind(object obj) {}
    
        /// <summary>
        /// The type exposes no remote methods; any methodid is answered at once with NotSupported,
        /// and args and pos are left untouched.
        /// </summary>
        public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
        {
            cb_result(Status.NotSupported);
        }
    }
}


namespace Eldelin.Broker.Api
{
    /// <summary>
    /// Adapter for DeleteResult, which pairs a nested preview object with a status enum carried as
    /// an integer.
    /// </summary>
    public class Eldelin_Broker_Api_DeleteResult_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
    {
    
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        public Eldelin_Broker_Api_DeleteResult_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
        { _cx = cx; }
    
        public object Create(long oid)
        { return new Zalsabex.Broker.Api.DeleteResult(); }
        
        public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
            Zalsabex.Broker.Api.DeleteResult h = (Zalsabex.Broker.Api.DeleteResult)obj;
            int flag;
            while((flag = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0 /* eof */)
            {
                Zalsabex.Broker.Remoting.PropertyMapping p = props[flag];
                switch(p.LocalId)
                {
                    // Nested objects are read through the context, which consumes their bytes and
                    // advances pos; the result is cast to the field's type, so a different object
                    // type at this tag throws InvalidCastException.
                    case 1: h.Preview = (Zalsabex.Broker.Api.DeletePreview)_cx.GetObject(r, ref pos); break;
                    case 2: h.Status = (Zalsabex.Broker.Api.DeleteStatus)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
                    default: p.Skip(r, ref pos); break;
                }
            }
        }
        
        public void Serialize(object obj, System.IO.Stream stream)
        {
            Zalsabex.Broker.Api.DeleteResult h = (Zalsabex.Broker.Api.DeleteResult)obj;

            // A null Preview is left out, and the reader then keeps whatever Preview it already
            // had instead of getting null.
            if (h.Preview != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
                // The nested object is written through the context right after its tag, mirroring
                // the GetObject call in Populate so both sides agree on the layout.
                _cx.PutObject(h.Preview, stream);
            }

            // A status stored as integer 0 is not sent, so the receiver keeps its current Status.
            if ((int)(h.Status) != 0)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)h.Status, stream);
            }

            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream); // eof
        }
        
        public void Bind(object obj) {}
        public void Unbind(object obj) {}
    
        public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
        {
            cb_result(Status.NotSupported);
        }
    }
}


namespace Eldelin.Broker.Api
{
    /// <summary>
    /// Adapter for DeletePreview: an action enum plus an optional track and an optional album, both
    /// handled by the context as nested objects.
    /// </summary>
    public class Eldelin_Broker_Api_DeletePreview_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
    {
    
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        public Eldelin_Broker_Api_DeletePreview_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
        { _cx = cx; }
    
        public object Create(long oid)
        { return new Zalsabex.Broker.Api.DeletePreview(); }
        
        public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
            Zalsabex.Broker.Api.DeletePreview h = (Zalsabex.Broker.Api.DeletePreview)obj;
            int flag;
            while((flag = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0 /* eof */)
            {
                Zalsabex.Broker.Remoting.PropertyMapping p = props[flag];
                switch(p.LocalId)
                {
                    // Tag 1 is an integer cast to the action enum, while tags 2 and 3 are nested
                    // objects; the value format follows from the matched LocalId, not from the
                    // bytes.
                    case 1: h.Action = (Zalsabex.Broker.Api.DeleteAction)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
                    case 2: h.Track = (Zalsabex.Broker.Api.TrackLite)_cx.GetObject(r, ref pos); break;
                    case 3: h.Album = (Zalsabex.Broker.Api.AlbumLite)_cx.GetObject(r, ref pos); break;
                    default: p.Skip(r, ref pos); break;
                }
            }
        }
        
        public void Serialize(object obj, System.IO.Stream stream)
        {
            Zalsabex.Broker.Api.DeletePreview h = (Zalsabex.Broker.Api.DeletePreview)obj;

            if ((int)(h.Action) != 0)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)h.Action, stream);
            }

            // Track and Album are written independently; each is sent only when set, so the stream
            // may carry either, both or neither of them.
            if (h.Track != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
                _cx.PutObject(h.Track, stream);
            }

            if (h.Album != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
                _cx.PutObject(h.Album, stream);
            }

            // The object ends here no matter how many of the three fields were written.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream); // eof
        }
        
        public void Bind(object obj) {}
        public void Unbind(object obj) {}
    
        public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
        {
            cb_result(Status.NotSupported);
        }
    }
}


namespace Eldelin.Broker.Api
{
    /// <summary>
    /// Adapter for PerformerEdit. Apart from the identifier and the trailing boolean, every field
    /// is a wrapper object such as EditOptionalVal, EditOptionalRef, EditRequiredRef or EditList,
    /// and all of them go through the context.
    /// </summary>
    public class Eldelin_Broker_Api_PerformerEdit_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
    {
    
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        public Eldelin_Broker_Api_PerformerEdit_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
        { _cx = cx; }
    
        public object Create(long oid)
        { return new Zalsabex.Broker.Api.PerformerEdit(); }
        
        public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
            Zalsabex.Broker.Api.PerformerEdit h = (Zalsabex.Broker.Api.PerformerEdit)obj;
            int flag;
            while((flag = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0 /* eof */)
            {
                Zalsabex.Broker.Remoting.PropertyMapping p = props[flag];
                switch(p.LocalId)
                {
                    // The identifier is a 64-bit value read with ReadLong and written with
                    // WriteLong; it is the only field here that is not a wrapper object or a
                    // boolean.
                    case 1: h.PerformerId = Zalsabex.Broker.Remoting.RemotingUtils.ReadLong(r, ref pos); break;
                    // Each wrapper is read whole through the context and then cast to its exact
                    // generic type. The generic argument must match what was written, or the cast
                    // throws.
                    case 2: h.IsClassicalComposer = (Zalsabex.Broker.Api.EditOptionalVal<bool>)_cx.GetObject(r, ref pos); break;
                    case 3: h.Type = (Zalsabex.Broker.Api.EditOptionalVal<Zalsabex.Broker.Api.PerformerType>)_cx.GetObject(r, ref pos); break;
                    case 4: h.Rating = (Zalsabex.Broker.Api.EditOptionalVal<int>)_cx.GetObject(r, ref pos); break;
                    case 5: h.Name = (Zalsabex.Broker.Api.EditRequiredRef<string>)_cx.GetObject(r, ref pos); break;
                    case 6: h.LastFirstName = (Zalsabex.Broker.Api.EditOptionalRef<string>)_cx.GetObject(r, ref pos); break;
                    case 7: h.BirthPlace = (Zalsabex.Broker.Api.EditOptionalRef<string>)_cx.GetObject(r, ref pos); break;
                    case 8: h.DeathPlace = (Zalsabex.Broker.Api.EditOptionalRef<string>)_cx.GetObject(r, ref pos); break;
                    case 9: h.Country = (Zalsabex.Broker.Api.EditOptionalRef<string>)_cx.GetObject(r, ref pos); break;
                    case 10: h.BirthDate = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.NullDate>)_cx.GetObject(r, ref pos); break;
                    case 11: h.DeathDate = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.NullDate>)_cx.GetObject(r, ref pos); break;
                    // YearsActive, BirthDate and DeathDate wrap library value types rather than
                    // strings, but they travel the same way as the string fields.
                    case 12: h.YearsActive = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.YearRange>)_cx.GetObject(r, ref pos); break;
                    case 13: h.Images = (Zalsabex.Broker.Api.EditList<Zalsabex.Broker.Api.Image>)_cx.GetObject(r, ref pos); break;
                    case 14: h.MainImage = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.Image>)_cx.GetObject(r, ref pos); break;
                    case 15: h.Relationships = (Zalsabex.Broker.Api.EditList<Zalsabex.Broker.Api.PerformerRelationshipEdit>)_cx.GetObject(r, ref pos); break;
                    case 16: h.RelatedUrls = (Zalsabex.Broker.Api.EditList<Zalsabex.Broker.Api.RelatedUrl>)_cx.GetObject(r, ref pos); break;
                    case 17: h.Genres = (Zalsabex.Broker.Api.EditList<string>)_cx.GetObject(r, ref pos); break;
                    case 18: h.AlsoKnownAs = (Zalsabex.Broker.Api.EditList<string>)_cx.GetObject(r, ref pos); break;
                    // The last field is a plain boolean read inline, the same way as the booleans
                    // in the ordering adapter.
                    case 19: h.ClearMetadataEdits = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
                    default: p.Skip(r, ref pos); break;
                }
            }
        }
        
        public void Serialize(object obj, System.IO.Stream stream)
        {
            Zalsabex.Broker.Api.PerformerEdit h = (Zalsabex.Broker.Api.PerformerEdit)obj;

            // An identifier of 0 is left out, so a receiver that already holds an identifier keeps
            // it.
            if (h.PerformerId != 0)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteLong(h.PerformerId, stream);
            }

            // A null wrapper is not written at all. A wrapper that is present is sent through the
            // context whatever it holds, so absence and an empty wrapper stay distinct on the
            // wire.
            if (h.IsClassicalComposer != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
                _cx.PutObject(h.IsClassicalComposer, stream);
            }

            if (h.Type != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
                _cx.PutObject(h.Type, stream);
            }

            if (h.Rating != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
                _cx.PutObject(h.Rating, stream);
            }

            if (h.Name != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
                _cx.PutObject(h.Name, stream);
            }

            if (h.LastFirstName != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
                _cx.PutObject(h.LastFirstName, stream);
            }

            if (h.BirthPlace != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
                _cx.PutObject(h.BirthPlace, stream);
            }

            if (h.DeathPlace != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
                _cx.PutObject(h.DeathPlace, stream);
            }

            if (h.Country != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
                _cx.PutObject(h.Country, stream);
            }

            if (h.BirthDate != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream);
                _cx.PutObject(h.BirthDate, stream);
            }

            if (h.DeathDate != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11, stream);
                _cx.PutObject(h.DeathDate, stream);
            }

            if (h.YearsActive != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(12, stream);
                _cx.PutObject(h.YearsActive, stream);
            }

            // List wrappers follow the same rule: only a null list is omitted, while an EditList
            // with no entries is still sent.
            if (h.Images != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(13, stream);
                _cx.PutObject(h.Images, stream);
            }

            if (h.MainImage != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(14, stream);
                _cx.PutObject(h.MainImage, stream);
            }

            if (h.Relationships != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(15, stream);
                _cx.PutObject(h.Relationships, stream);
            }

            if (h.RelatedUrls != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(16, stream);
                _cx.PutObject(h.RelatedUrls, stream);
            }

            if (h.Genres != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(17, stream);
                _cx.PutObject(h.Genres, stream);
            }

            if (h.AlsoKnownAs != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(18, stream);
                _cx.PutObject(h.AlsoKnownAs, stream);
            }

            // Sent only when true; a receiver that already holds true keeps it when the sender has
            // false.
            if (h.ClearMetadataEdits)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(19, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.ClearMetadataEdits, stream);
            }

            // The end marker comes after tag 19, the highest tag this adapter writes.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream); // eof
        }
        
        public void Bind(object obj) {}
        public void Unbind(object obj) {}
    
        public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
        {
            cb_result(Status.NotSupported);
        }
    }
}


namespace Eldelin.Broker.Api
{
    /// <summary>
    /// Adapter for PerformerEditInfo, which uses the Info forms of the edit wrappers and a nested
    /// performer object in place of the bare identifier. It uses the same numbering for tags 2 to
    /// 18 as the PerformerEdit adapter but has no tag 19.
    /// </summary>
    public class Eldelin_Broker_Api_PerformerEditInfo_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
    {
    
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        public Eldelin_Broker_Api_PerformerEditInfo_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
        { _cx = cx; }
    
        public object Create(long oid)
        { return new Zalsabex.Broker.Api.PerformerEditInfo(); }
        
        public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
            Zalsabex.Broker.Api.PerformerEditInfo h = (Zalsabex.Broker.Api.PerformerEditInfo)obj;
            int flag;
            while((flag = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0 /* eof */)
            {
                Zalsabex.Broker.Remoting.PropertyMapping p = props[flag];
                switch(p.LocalId)
                {
                    // Tag 1 is a nested performer object read through the context, unlike
                    // PerformerEdit, where tag 1 is a raw long.
                    case 1: h.Performer = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos); break;
                    case 2: h.IsClassicalComposer = (Zalsabex.Broker.Api.EditOptionalValInfo<bool>)_cx.GetObject(r, ref pos); break;
                    case 3: h.Type = (Zalsabex.Broker.Api.EditOptionalValInfo<Zalsabex.Broker.Api.PerformerType>)_cx.GetObject(r, ref pos); break;
                    case 4: h.Rating = (Zalsabex.Broker.Api.EditOptionalValInfo<int>)_cx.GetObject(r, ref pos); break;
                    case 5: h.Name = (Zalsabex.Broker.Api.EditRequiredRefInfo<string>)_cx.GetObject(r, ref pos); break;
                    case 6: h.LastFirstName = (Zalsabex.Broker.Api.EditOptionalRefInfo<string>)_cx.GetObject(r, ref pos); break;
                    case 7: h.BirthPlace = (Zalsabex.Broker.Api.EditOptionalRefInfo<string>)_cx.GetObject(r, ref pos); break;
                    case 8: h.DeathPlace = (Zalsabex.Broker.Api.EditOptionalRefInfo<string>)_cx.GetObject(r, ref pos); break;
                    case 9: h.Country = (Zalsabex.Broker.Api.EditOptionalRefInfo<string>)_cx.GetObject(r, ref pos); break;
                    case 10: h.BirthDate = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.NullDate>)_cx.GetObject(r, ref pos); break;
                    case 11: h.DeathDate = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.NullDate>)_cx.GetObject(r, ref pos); break;
                    case 12: h.YearsActive = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.YearRange>)_cx.GetObject(r, ref pos); break;
                    case 13: h.Images = (Zalsabex.Broker.Api.EditListInfo<Zalsabex.Broker.Api.Image>)_cx.GetObject(r, ref pos); break;
                    case 14: h.MainImage = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.Image>)_cx.GetObject(r, ref pos); break;
                    // This list holds PerformerRelationship items, while PerformerEdit's tag 15
                    // holds PerformerRelationshipEdit items; the two lists are not
                    // interchangeable.
                    case 15: h.Relationships = (Zalsabex.Broker.Api.EditListInfo<Zalsabex.Broker.Api.PerformerRelationship>)_cx.GetObject(r, ref pos); break;
                    case 16: h.RelatedUrls = (Zalsabex.Broker.Api.EditListInfo<Zalsabex.Broker.Api.RelatedUrl>)_cx.GetObject(r, ref pos); break;
                    case 17: h.Genres = (Zalsabex.Broker.Api.EditListInfo<string>)_cx.GetObject(r, ref pos); break;
                    case 18: h.AlsoKnownAs = (Zalsabex.Broker.Api.EditListInfo<string>)_cx.GetObject(r, ref pos); break;
                    // Any entry outside 1 to 18, including a 19 from a sender that writes one, is
                    // stepped over by its Skip.
                    default: p.Skip(r, ref pos); break;
                }
            }
        }
        
        public void Serialize(object obj, System.IO.Stream stream)
        {
            Zalsabex.Broker.Api.PerformerEditInfo h = (Zalsabex.Broker.Api.PerformerEditInfo)obj;

            // Every field of this type is a reference, so each one is written only when it is not
            // null.
            if (h.Performer != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
                _cx.PutObject(h.Performer, stream);
            }

            if (h.IsClassicalComposer != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
                _cx.PutObject(h.IsClassicalComposer, stream);
            }

            if (h.Type != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
                _cx.PutObject(h.Type, stream);
            }

            if (h.Rating != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
                _cx.PutObject(h.Rating, stream);
            }

            if (h.Name != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
                _cx.PutObject(h.Name, stream);
            }

            if (h.LastFirstName != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
                _cx.PutObject(h.LastFirstName, stream);
            }

            if (h.BirthPlace != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
                _cx.PutObject(h.BirthPlace, stream);
            }

            if (h.DeathPlace != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
                _cx.PutObject(h.DeathPlace, stream);
            }

            if (h.Country != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
                _cx.PutObject(h.Country, stream);
            }

            if (h.BirthDate != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream);
                _cx.PutObject(h.BirthDate, stream);
            }

            if (h.DeathDate != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11, stream);
                _cx.PutObject(h.DeathDate, stream);
            }

            if (h.YearsActive != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(12, stream);
                _cx.PutObject(h.YearsActive, stream);
            }

            if (h.Images != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(13, stream);
                _cx.PutObject(h.Images, stream);
            }

            if (h.MainImage != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(14, stream);
                _cx.PutObject(h.MainImage, stream);
            }

            if (h.Relationships != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(15, stream);
                _cx.PutObject(h.Relationships, stream);
            }

            if (h.RelatedUrls != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(16, stream);
                _cx.PutObject(h.RelatedUrls, stream);
            }

            if (h.Genres != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(17, stream);
                _cx.PutObject(h.Genres, stream);
            }

            if (h.AlsoKnownAs != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(18, stream);
                _cx.PutObject(h.AlsoKnownAs, stream);
            }

            // Unlike the PerformerEdit adapter, no boolean comes before the end marker, since this
            // type has none.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream); // eof
        }
        
        public void Bind(object obj) {}
        public void Unbind(object obj) {}
    
        public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
        {
            cb_result(Status.NotSupported);
        }
    }
}


namespace Eldelin.Broker.Api
{
    /// <summary>
    /// Adapter for PerformerRelationshipEdit: a performer held as a 64-bit number plus a
    /// relationship kind sent as an integer. The context is not used.
    /// </summary>
    public class Eldelin_Broker_Api_PerformerRelationshipEdit_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
    {
    
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        public Eldelin_Broker_Api_PerformerRelationshipEdit_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
        { _cx = cx; }
    
        public object Create(long oid)
        { return new Zalsabex.Broker.Api.PerformerRelationshipEdit(); }
        
        public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
            Zalsabex.Broker.Api.PerformerRelationshipEdit h = (Zalsabex.Broker.Api.PerformerRelationshipEdit)obj;
            int flag;
            while((flag = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0 /* eof */)
            {
                Zalsabex.Broker.Remoting.PropertyMapping p = props[flag];
                switch(p.LocalId)
                {
                    // The performer is read as a raw long, not through the context as a nested
                    // object, so the stream carries only the number.
                    case 1: h.Performer = Zalsabex.Broker.Remoting.RemotingUtils.ReadLong(r, ref pos); break;
                    case 2: h.RelationshipType = (Zalsabex.Broker.Api.PerformerRelationshipType)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
                    default: p.Skip(r, ref pos); break;
                }
            }
        }
        
        public void Serialize(object obj, System.IO.Stream stream)
        {
            Zalsabex.Broker.Api.PerformerRelationshipEdit h = (Zalsabex.Broker.Api.PerformerRelationshipEdit)obj;

            // A performer number of 0 is not written, so the reader keeps the field's existing
            // value.
            if (h.Performer != 0)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteLong(h.Performer, stream);
            }

            // A relationship type stored as integer 0 is left out in the same way.
            if ((int)(h.RelationshipType) != 0)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)h.RelationshipType, stream);
            }

            // At most two tag/value pairs come before this marker.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream); // eof
        }
        
        public void Bind(object obj) {}
        public void Unbind(object obj) {}
    
        /// <summary>
        /// Like the other adapters here, this one has no callable methods, so every call gets
        /// NotSupported.
        /// </summary>
        public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
        {
            cb_result(Status.NotSupported);
        }
    }
}
