/*
 * Turns an AlbumQueryCriteria into the remoting byte format and back. Serialize visits the fields
 * in a fixed order and writes only those that differ from a new object's defaults. Populate reads
 * records until the terminator into an object from Create, and picks each field by the local id
 * that the property mapping gives the wire id. Nested objects such as orderings, locations, tags,
 * genres, performers and albums pass through the shared remoting context in both directions, and
 * the four dates pass through one shared NullDate custom value. Bind, Unbind and Call fill out the
 * adapter interface without doing any work for this type.
 */
using Zalsabex;
namespace Eldelin.Broker.Api
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using Eldelin;
    using Zalsabex.Broker;
    using Zalsabex.Broker.Api;
    using Zalsabex.Broker.Remoting;

    /// <summary>
    /// Adapter that moves AlbumQueryCriteria to and from the tagged binary form used by the
    /// remoting layer. Each field is written as a wire id followed by its value, and a zero id ends
    /// the record. Serialize and Populate must agree on every id number and every value encoding,
    /// or the reader will misparse every field after the first mismatch.
    /// </summary>
    public class Eldelin_Broker_Api_AlbumQueryCriteria_Adapter : ITypeAdapter
    {
        /// <summary>
        /// Context used to read and write nested remoted objects (ordering, locations, tags,
        /// genres, performers, albums) and enum-free object references.
        /// </summary>
        private readonly IRemotingContext _cx;
        /// <summary>
        /// The context is stored once and shared by every nested read and write this adapter makes.
        /// It is not checked here, so a null context fails only when a field that needs it is met.
        /// </summary>
        public Eldelin_Broker_Api_AlbumQueryCriteria_Adapter (IRemotingContext cx) {
            _cx = cx;
        }

        /// <summary>
        /// Caps the capacity passed to a List constructor at the number of bytes left in the
        /// buffer. A count read from the wire then cannot force a huge up-front allocation. Every
        /// element takes at least one byte, so the list never needs more capacity than that.
        /// Example: count 1000, buffer length 50, pos 40 gives capacity 10. A pos at or past the
        /// end gives 0. A negative count stays negative, and the List constructor throws
        /// ArgumentOutOfRangeException for it.
        /// </summary>
        private static int InitialCapacity (int count, byte[] r, int pos) {
            // pos has already moved past the count, so r.Length - pos counts only the bytes that
            // can still hold elements.
            return Math.Min (count, Math.Max (0, r.Length - pos));
        }

        /// <summary>
        /// The oid is not used. Every call returns a new criteria object with its default values,
        /// and Populate then fills in only the fields present on the wire.
        /// </summary>
        public object Create (long oid) {
            return new AlbumQueryCriteria ();
        }

        /// <summary>
        /// Reads fields from r starting at pos until a zero id, and advances pos past everything it
        /// consumes. The id read from the stream indexes props, and the switch goes on the mapped
        /// LocalId. The wire id and the local id can therefore differ, as long as props maps one to
        /// the other. Only fields present on the wire are assigned. Any field the sender left out
        /// keeps the value obj already had. On a fresh object from Create that is the default,
        /// because Serialize leaves out null, false and zero values.
        /// </summary>
        public void Populate (PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
            // The cast throws InvalidCastException for any other type. The initial flag is not
            // read anywhere in this method, so a first fill and a later one behave the same.
            var item = (AlbumQueryCriteria) obj;
            int id;

            // Zero is the end marker written last by Serialize, so no field may ever use id 0.
            while ((id = RemotingUtils.ReadFlexInt (r,ref  pos)) != 0) {
                // An id outside props throws IndexOutOfRangeException here. No field after it is
                // read.
                var prop = props [id];

                // Example: if props[7].LocalId is 3, a record with wire id 7 is read as
                // LanguagePreferences. A wire id whose LocalId matches no case goes to default and
                // is skipped.
                switch (prop.LocalId) {
                    // public AlbumQueryOrdering Ordering ()
                    case 1:
                        // Nested object read through the context. The cast throws
                        // InvalidCastException if the stream holds a different type at this point.
                        item.Ordering = (AlbumQueryOrdering) _cx.GetObject (r, ref pos);
                        // Ordering is replaced as a whole. Nothing from an Ordering that obj
                        // already held is merged into the new one.
                        break;
                    // public string UiLanguage ()
                    case 2:
                        // Pairs with WriteString under id 2. Serialize writes this record only for
                        // a non-null UiLanguage, so an absent record leaves the value obj already
                        // had.
                        item.UiLanguage = RemotingUtils.ReadString (r,ref  pos);
                        break;
                    // public IList<string> LanguagePreferences ()
                    case 3:
                        // Discards the length prefix that Serialize wraps around each list with
                        // BeginLengthPrefix. The element count follows it. This case reads the
                        // elements one by one, so the byte length itself is not needed. Every list
                        // case below repeats this same prefix, count, elements layout.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        // The loop below trusts this count. If it is larger than the number of
                        // strings actually sent, the extra reads consume bytes that belong to
                        // later records.
                        int length383_993 = RemotingUtils.ReadInteger (r,ref  pos);
                        // The count is read before the list is allocated, so InitialCapacity can
                        // bound the allocation against the remaining bytes. A count of zero gives
                        // an empty list that is not null, which keeps it distinct from a field
                        // that was left out.
                        item.LanguagePreferences = new List<string> (InitialCapacity (length383_993, r, pos));
                        // Strings are appended in wire order, which is the order in which
                        // Serialize enumerated the source list, so element order survives the
                        // round trip.
                        for (int idx383_993 = 0; idx383_993 < length383_993; idx383_993++) {
                            string item383_993 = RemotingUtils.ReadString (r,ref  pos);
                            item.LanguagePreferences.Add (item383_993);
                        }

                        // The break comes only after all elements are read, so pos then sits on
                        // the next record's id.
                        break;
                    // public bool RequiresMissingItems ()
                    case 4:
                        // Serialize writes this record only when the flag is true, but a false
                        // value read here is stored just the same.
                        item.RequiresMissingItems = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public IList<AlbumType> RequireTypes ()
                    case 5:
                        // Same layout as LanguagePreferences, with each element a single integer
                        // instead of a string.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length384_994 = RemotingUtils.ReadInteger (r,ref  pos);
                        // Example: a count of 3 with 100 bytes left gives capacity 3. A count of 3
                        // with 2 bytes left gives 2, and the list grows on the third Add.
                        item.RequireTypes = new List<AlbumType> (InitialCapacity (length384_994, r, pos));
                        for (int idx384_994 = 0; idx384_994 < length384_994; idx384_994++) {
                            // Enum values travel as plain integers, and the cast does not check
                            // them. A number with no named AlbumType member is stored as that
                            // number unchanged.
                            AlbumType item384_994 = (AlbumType) RemotingUtils.ReadInteger (r,ref  pos);
                            item.RequireTypes.Add (item384_994);
                        }

                        break;
                    // public IList<AlbumType> ExcludeTypes ()
                    case 6:
                        // ExcludeTypes uses the same integer-per-element layout as RequireTypes,
                        // only under its own id.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length385_995 = RemotingUtils.ReadInteger (r,ref  pos);
                        // Assigning a new list replaces any ExcludeTypes list obj held before.
                        // Elements are never merged with an earlier list.
                        item.ExcludeTypes = new List<AlbumType> (InitialCapacity (length385_995, r, pos));
                        for (int idx385_995 = 0; idx385_995 < length385_995; idx385_995++) {
                            AlbumType item385_995 = (AlbumType) RemotingUtils.ReadInteger (r,ref  pos);
                            item.ExcludeTypes.Add (item385_995);
                        }

                        break;
                    // public IList<ImageSize> RequireMainImageSizes ()
                    case 7:
                        // The main image size lists reuse the enum-as-integer layout of the album
                        // type lists.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length386_996 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.RequireMainImageSizes = new List<ImageSize> (InitialCapacity (length386_996, r, pos));
                        for (int idx386_996 = 0; idx386_996 < length386_996; idx386_996++) {
                            // As with AlbumType, the cast to ImageSize keeps any integer, whether
                            // or not it names a member.
                            ImageSize item386_996 = (ImageSize) RemotingUtils.ReadInteger (r,ref  pos);
                            item.RequireMainImageSizes.Add (item386_996);
                        }

                        break;
                    // public IList<ImageSize> ExcludeMainImageSizes ()
                    case 8:
                        // ExcludeMainImageSizes mirrors case 7 under its own id.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length387_997 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.ExcludeMainImageSizes = new List<ImageSize> (InitialCapacity (length387_997, r, pos));
                        for (int idx387_997 = 0; idx387_997 < length387_997; idx387_997++) {
                            // Elements are added in the order Serialize wrote them.
                            ImageSize item387_997 = (ImageSize) RemotingUtils.ReadInteger (r,ref  pos);
                            item.ExcludeMainImageSizes.Add (item387_997);
                        }

                        break;
                    // public IList<Location> RequireLocations ()
                    case 9:
                        // Location lists use the same prefix and count, but each element is a
                        // nested object rather than a fixed-width value.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length388_998 = RemotingUtils.ReadInteger (r,ref  pos);
                        // The capacity bound still applies. An object element can take more than
                        // one byte, so the capacity can exceed the final count.
                        item.RequireLocations = new List<Location> (InitialCapacity (length388_998, r, pos));
                        for (int idx388_998 = 0; idx388_998 < length388_998; idx388_998++) {
                            // Each element is a full nested object read through the context, not a
                            // plain integer or string. Its length on the wire depends on that
                            // object's own encoding.
                            Location item388_998 = (Location) _cx.GetObject (r, ref pos);
                            item.RequireLocations.Add (item388_998);
                        }

                        break;
                    // public IList<Location> ExcludeLocations ()
                    case 10:
                        // ExcludeLocations mirrors case 9.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length389_998 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.ExcludeLocations = new List<Location> (InitialCapacity (length389_998, r, pos));
                        for (int idx389_998 = 0; idx389_998 < length389_998; idx389_998++) {
                            // The cast throws InvalidCastException if GetObject returns something
                            // other than a Location.
                            Location item389_998 = (Location) _cx.GetObject (r, ref pos);
                            item.ExcludeLocations.Add (item389_998);
                        }

                        break;
                    // public string TextFilter ()
                    case 11:
                        // TextFilter is read like UiLanguage: one string that Serialize sends only
                        // when it is not null.
                        item.TextFilter = RemotingUtils.ReadString (r,ref  pos);
                        break;
                    // public IList<TagLite> RequireTags ()
                    case 12:
                        // Tag lists follow the object-per-element layout of the location lists.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length390_232 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.RequireTags = new List<TagLite> (InitialCapacity (length390_232, r, pos));
                        for (int idx390_232 = 0; idx390_232 < length390_232; idx390_232++) {
                            // Each tag is rebuilt by the context, and the cast to TagLite throws
                            // if another type was encoded here.
                            TagLite item390_232 = (TagLite) _cx.GetObject (r, ref pos);
                            item.RequireTags.Add (item390_232);
                        }

                        break;
                    // public IList<TagLite> ExcludeTags ()
                    case 13:
                        // ExcludeTags mirrors case 12.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length391_232 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.ExcludeTags = new List<TagLite> (InitialCapacity (length391_232, r, pos));
                        for (int idx391_232 = 0; idx391_232 < length391_232; idx391_232++) {
                            TagLite item391_232 = (TagLite) _cx.GetObject (r, ref pos);
                            item.ExcludeTags.Add (item391_232);
                        }

                        break;
                    // public CriteriaMode LabelsMode ()
                    case 14:
                        // Mode enums travel as integers. Serialize leaves out the value 0, so an
                        // absent field leaves the object's default mode in place.
                        item.LabelsMode = (CriteriaMode) RemotingUtils.ReadInteger (r,ref  pos);
                        break;
                    // public IList<string> RequireLabels ()
                    case 15:
                        // Labels are plain strings, read exactly like LanguagePreferences.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length393_233 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.RequireLabels = new List<string> (InitialCapacity (length393_233, r, pos));
                        for (int idx393_233 = 0; idx393_233 < length393_233; idx393_233++) {
                            // Each label goes through ReadString, the reader that matches
                            // WriteString in Serialize.
                            string item393_233 = RemotingUtils.ReadString (r,ref  pos);
                            item.RequireLabels.Add (item393_233);
                        }

                        break;
                    // public IList<string> ExcludeLabels ()
                    case 16:
                        // ExcludeLabels mirrors case 15.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length394_233 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.ExcludeLabels = new List<string> (InitialCapacity (length394_233, r, pos));
                        for (int idx394_233 = 0; idx394_233 < length394_233; idx394_233++) {
                            string item394_233 = RemotingUtils.ReadString (r,ref  pos);
                            item.ExcludeLabels.Add (item394_233);
                        }

                        break;
                    // public CriteriaMode GenresMode ()
                    case 17:
                        // GenresMode is an unchecked integer cast to CriteriaMode, like
                        // LabelsMode.
                        item.GenresMode = (CriteriaMode) RemotingUtils.ReadInteger (r,ref  pos);
                        break;
                    // public IList<string> RequireGenres ()
                    case 18:
                        // Genres arrive here as plain strings. GenreLite objects come separately
                        // under cases 20 and 21, and both kinds can be set on one object.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length396_234 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.RequireGenres = new List<string> (InitialCapacity (length396_234, r, pos));
                        for (int idx396_234 = 0; idx396_234 < length396_234; idx396_234++) {
                            string item396_234 = RemotingUtils.ReadString (r,ref  pos);
                            item.RequireGenres.Add (item396_234);
                        }

                        break;
                    // public IList<string> ExcludeGenres ()
                    case 19:
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length397_234 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.ExcludeGenres = new List<string> (InitialCapacity (length397_234, r, pos));
                        for (int idx397_234 = 0; idx397_234 < length397_234; idx397_234++) {
                            string item397_234 = RemotingUtils.ReadString (r,ref  pos);
                            item.ExcludeGenres.Add (item397_234);
                        }

                        break;
                    // public IList<GenreLite> RequireGenreObjects ()
                    case 20:
                        // Genre objects use the object-per-element layout and are read through the
                        // context.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length398_233 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.RequireGenreObjects = new List<GenreLite> (InitialCapacity (length398_233, r, pos));
                        for (int idx398_233 = 0; idx398_233 < length398_233; idx398_233++) {
                            GenreLite item398_233 = (GenreLite) _cx.GetObject (r, ref pos);
                            item.RequireGenreObjects.Add (item398_233);
                        }

                        break;
                    // public IList<GenreLite> ExcludeGenreObjects ()
                    case 21:
                        // ExcludeGenreObjects mirrors case 20.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length399_233 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.ExcludeGenreObjects = new List<GenreLite> (InitialCapacity (length399_233, r, pos));
                        for (int idx399_233 = 0; idx399_233 < length399_233; idx399_233++) {
                            GenreLite item399_233 = (GenreLite) _cx.GetObject (r, ref pos);
                            item.ExcludeGenreObjects.Add (item399_233);
                        }

                        break;
                    // public CriteriaMode MainPerformersMode ()
                    case 22:
                        // MainPerformersMode is stored as read, with no check against the
                        // CriteriaMode members.
                        item.MainPerformersMode = (CriteriaMode) RemotingUtils.ReadInteger (r,ref  pos);
                        break;
                    // public IList<PerformerLite> RequireMainPerformers ()
                    case 23:
                        // The performer cases 23 through 36 all share the object-per-element
                        // layout. Each group has a mode case followed by a require list and an
                        // exclude list.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length401_237 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.RequireMainPerformers = new List<PerformerLite> (InitialCapacity (length401_237, r, pos));
                        for (int idx401_237 = 0; idx401_237 < length401_237; idx401_237++) {
                            PerformerLite item401_237 = (PerformerLite) _cx.GetObject (r, ref pos);
                            item.RequireMainPerformers.Add (item401_237);
                        }

                        break;
                    // public IList<PerformerLite> ExcludeMainPerformers ()
                    case 24:
                        // ExcludeMainPerformers mirrors case 23.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length402_237 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.ExcludeMainPerformers = new List<PerformerLite> (InitialCapacity (length402_237, r, pos));
                        for (int idx402_237 = 0; idx402_237 < length402_237; idx402_237++) {
                            // Each PerformerLite comes from GetObject, and the cast throws if the
                            // stream holds another type.
                            PerformerLite item402_237 = (PerformerLite) _cx.GetObject (r, ref pos);
                            item.ExcludeMainPerformers.Add (item402_237);
                        }

                        break;
                    // public CriteriaMode PerformersMode ()
                    case 25:
                        // PerformersMode is stored as read, like MainPerformersMode.
                        item.PerformersMode = (CriteriaMode) RemotingUtils.ReadInteger (r,ref  pos);
                        break;
                    // public IList<PerformerLite> RequirePerformers ()
                    case 26:
                        // RequirePerformers is a list separate from RequireMainPerformers, with
                        // its own id, so the two can carry different performers.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length404_238 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.RequirePerformers = new List<PerformerLite> (InitialCapacity (length404_238, r, pos));
                        for (int idx404_238 = 0; idx404_238 < length404_238; idx404_238++) {
                            PerformerLite item404_238 = (PerformerLite) _cx.GetObject (r, ref pos);
                            item.RequirePerformers.Add (item404_238);
                        }

                        break;
                    // public IList<PerformerLite> ExcludePerformers ()
                    case 27:
                        // ExcludePerformers mirrors case 26.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length405_238 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.ExcludePerformers = new List<PerformerLite> (InitialCapacity (length405_238, r, pos));
                        for (int idx405_238 = 0; idx405_238 < length405_238; idx405_238++) {
                            PerformerLite item405_238 = (PerformerLite) _cx.GetObject (r, ref pos);
                            item.ExcludePerformers.Add (item405_238);
                        }

                        break;
                    // public CriteriaMode ProductionMode ()
                    case 28:
                        // ProductionMode starts the production group of a mode, a require list and
                        // an exclude list.
                        item.ProductionMode = (CriteriaMode) RemotingUtils.ReadInteger (r,ref  pos);
                        break;
                    // public IList<PerformerLite> RequireProduction ()
                    case 29:
                        // Production entries are PerformerLite objects as well, read exactly like
                        // the performer lists.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length407_238 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.RequireProduction = new List<PerformerLite> (InitialCapacity (length407_238, r, pos));
                        for (int idx407_238 = 0; idx407_238 < length407_238; idx407_238++) {
                            PerformerLite item407_238 = (PerformerLite) _cx.GetObject (r, ref pos);
                            item.RequireProduction.Add (item407_238);
                        }

                        break;
                    // public IList<PerformerLite> ExcludeProduction ()
                    case 30:
                        // ExcludeProduction mirrors case 29.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length408_238 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.ExcludeProduction = new List<PerformerLite> (InitialCapacity (length408_238, r, pos));
                        for (int idx408_238 = 0; idx408_238 < length408_238; idx408_238++) {
                            PerformerLite item408_238 = (PerformerLite) _cx.GetObject (r, ref pos);
                            item.ExcludeProduction.Add (item408_238);
                        }

                        break;
                    // public CriteriaMode ComposersMode ()
                    case 31:
                        // ComposersMode starts the composer group, which is laid out like the
                        // production group.
                        item.ComposersMode = (CriteriaMode) RemotingUtils.ReadInteger (r,ref  pos);
                        break;
                    // public IList<PerformerLite> RequireComposers ()
                    case 32:
                        // Composers are PerformerLite objects read through the context.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length410_238 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.RequireComposers = new List<PerformerLite> (InitialCapacity (length410_238, r, pos));
                        for (int idx410_238 = 0; idx410_238 < length410_238; idx410_238++) {
                            PerformerLite item410_238 = (PerformerLite) _cx.GetObject (r, ref pos);
                            item.RequireComposers.Add (item410_238);
                        }

                        break;
                    // public IList<PerformerLite> ExcludeComposers ()
                    case 33:
                        // ExcludeComposers mirrors case 32.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length411_238 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.ExcludeComposers = new List<PerformerLite> (InitialCapacity (length411_238, r, pos));
                        for (int idx411_238 = 0; idx411_238 < length411_238; idx411_238++) {
                            PerformerLite item411_238 = (PerformerLite) _cx.GetObject (r, ref pos);
                            item.ExcludeComposers.Add (item411_238);
                        }

                        break;
                    // public CriteriaMode ConductorsMode ()
                    case 34:
                        // ConductorsMode starts the last performer group.
                        item.ConductorsMode = (CriteriaMode) RemotingUtils.ReadInteger (r,ref  pos);
                        break;
                    // public IList<PerformerLite> RequireConductors ()
                    case 35:
                        // Conductors are PerformerLite objects read through the context.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length413_239 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.RequireConductors = new List<PerformerLite> (InitialCapacity (length413_239, r, pos));
                        for (int idx413_239 = 0; idx413_239 < length413_239; idx413_239++) {
                            PerformerLite item413_239 = (PerformerLite) _cx.GetObject (r, ref pos);
                            item.RequireConductors.Add (item413_239);
                        }

                        break;
                    // public IList<PerformerLite> ExcludeConductors ()
                    case 36:
                        // ExcludeConductors mirrors case 35.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length414_239 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.ExcludeConductors = new List<PerformerLite> (InitialCapacity (length414_239, r, pos));
                        for (int idx414_239 = 0; idx414_239 < length414_239; idx414_239++) {
                            PerformerLite item414_239 = (PerformerLite) _cx.GetObject (r, ref pos);
                            item.ExcludeConductors.Add (item414_239);
                        }

                        break;
                    // public IList<int> RequireSampleRates ()
                    case 37:
                        // Sample rates are plain integers, one ReadInteger per element and no
                        // cast.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length416_990 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.RequireSampleRates = new List<int> (InitialCapacity (length416_990, r, pos));
                        for (int idx416_990 = 0; idx416_990 < length416_990; idx416_990++) {
                            // Values are stored as read, and nothing here checks them against any
                            // set of known rates.
                            int item416_990 = RemotingUtils.ReadInteger (r,ref  pos);
                            item.RequireSampleRates.Add (item416_990);
                        }

                        break;
                    // public IList<int> ExcludeSampleRates ()
                    case 38:
                        // ExcludeSampleRates mirrors case 37.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length417_990 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.ExcludeSampleRates = new List<int> (InitialCapacity (length417_990, r, pos));
                        for (int idx417_990 = 0; idx417_990 < length417_990; idx417_990++) {
                            int item417_990 = RemotingUtils.ReadInteger (r,ref  pos);
                            item.ExcludeSampleRates.Add (item417_990);
                        }

                        break;
                    // public Nullable<int> MinLossyBitRate ()
                    case 39:
                        // Optional integers carry their own presence encoding through
                        // ReadOptionalInteger and WriteOptionalInteger. Serialize still writes
                        // them only when they have a value.
                        item.MinLossyBitRate = RemotingUtils.ReadOptionalInteger (r,ref  pos);
                        break;
                    // public Nullable<int> MaxLossyBitRate ()
                    case 40:
                        // Pairs with WriteOptionalInteger under id 40 in Serialize.
                        item.MaxLossyBitRate = RemotingUtils.ReadOptionalInteger (r,ref  pos);
                        break;
                    // public Nullable<double> MinLoudnessRange ()
                    case 41:
                        // Optional double, paired with WriteOptionalDouble on the sending side.
                        item.MinLoudnessRange = RemotingUtils.ReadOptionalDouble (r,ref  pos);
                        break;
                    // public Nullable<double> MaxLoudnessRange ()
                    case 42:
                        // Pairs with WriteOptionalDouble under id 42 in Serialize.
                        item.MaxLoudnessRange = RemotingUtils.ReadOptionalDouble (r,ref  pos);
                        break;
                    // public IList<int> RequireBitsPerSample ()
                    case 43:
                        // Bits-per-sample values use the plain integer list layout of the sample
                        // rates.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length423_234 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.RequireBitsPerSample = new List<int> (InitialCapacity (length423_234, r, pos));
                        for (int idx423_234 = 0; idx423_234 < length423_234; idx423_234++) {
                            int item423_234 = RemotingUtils.ReadInteger (r,ref  pos);
                            item.RequireBitsPerSample.Add (item423_234);
                        }

                        break;
                    // public IList<int> ExcludeBitsPerSample ()
                    case 44:
                        // ExcludeBitsPerSample mirrors case 43.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length424_234 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.ExcludeBitsPerSample = new List<int> (InitialCapacity (length424_234, r, pos));
                        for (int idx424_234 = 0; idx424_234 < length424_234; idx424_234++) {
                            int item424_234 = RemotingUtils.ReadInteger (r,ref  pos);
                            item.ExcludeBitsPerSample.Add (item424_234);
                        }

                        break;
                    // public IList<string> RequireChannelLayout ()
                    case 45:
                        // Channel layouts arrive as strings, not enum values, in the string list
                        // layout.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length425_234 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.RequireChannelLayout = new List<string> (InitialCapacity (length425_234, r, pos));
                        for (int idx425_234 = 0; idx425_234 < length425_234; idx425_234++) {
                            string item425_234 = RemotingUtils.ReadString (r,ref  pos);
                            item.RequireChannelLayout.Add (item425_234);
                        }

                        break;
                    // public IList<string> ExcludeChannelLayout ()
                    case 46:
                        // ExcludeChannelLayout mirrors case 45.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length426_234 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.ExcludeChannelLayout = new List<string> (InitialCapacity (length426_234, r, pos));
                        for (int idx426_234 = 0; idx426_234 < length426_234; idx426_234++) {
                            string item426_234 = RemotingUtils.ReadString (r,ref  pos);
                            item.ExcludeChannelLayout.Add (item426_234);
                        }

                        break;
                    // public IList<FileFormat> RequireFileFormats ()
                    case 47:
                        // File formats travel as integers and are cast to FileFormat without a
                        // check.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length427_234 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.RequireFileFormats = new List<FileFormat> (InitialCapacity (length427_234, r, pos));
                        for (int idx427_234 = 0; idx427_234 < length427_234; idx427_234++) {
                            // An integer with no named FileFormat member is kept as that number.
                            FileFormat item427_234 = (FileFormat) RemotingUtils.ReadInteger (r,ref  pos);
                            item.RequireFileFormats.Add (item427_234);
                        }

                        break;
                    // public IList<FileFormat> ExcludeFileFormats ()
                    case 48:
                        // ExcludeFileFormats mirrors case 47.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length428_234 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.ExcludeFileFormats = new List<FileFormat> (InitialCapacity (length428_234, r, pos));
                        for (int idx428_234 = 0; idx428_234 < length428_234; idx428_234++) {
                            FileFormat item428_234 = (FileFormat) RemotingUtils.ReadInteger (r,ref  pos);
                            item.ExcludeFileFormats.Add (item428_234);
                        }

                        break;
                    // public bool RequireMultipleFileFormats ()
                    case 49:
                        // Cases 49 to 72 are single flags in require and exclude pairs, and each
                        // record holds one ReadBoolean value.
                        item.RequireMultipleFileFormats = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool ExcludeMultipleFileFormats ()
                    case 50:
                        // ExcludeMultipleFileFormats is read on its own. Nothing here stops it
                        // from being true together with RequireMultipleFileFormats.
                        item.ExcludeMultipleFileFormats = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool RequireIsFavorite ()
                    case 51:
                        // RequireIsFavorite and ExcludeIsFavorite are read independently, and
                        // setting one does not clear the other.
                        item.RequireIsFavorite = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool ExcludeIsFavorite ()
                    case 52:
                        item.ExcludeIsFavorite = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool RequireIsBanned ()
                    case 53:
                        // The banned flags follow the same independent pattern.
                        item.RequireIsBanned = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool ExcludeIsBanned ()
                    case 54:
                        item.ExcludeIsBanned = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool RequireIsBannedTrack ()
                    case 55:
                        // The banned-track flags are separate from the album banned flags in cases
                        // 53 and 54.
                        item.RequireIsBannedTrack = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool ExcludeIsBannedTrack ()
                    case 56:
                        item.ExcludeIsBannedTrack = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool RequireIsAvailableTrack ()
                    case 57:
                        // Available-track flags, read like the other flag pairs.
                        item.RequireIsAvailableTrack = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool ExcludeIsAvailableTrack ()
                    case 58:
                        item.ExcludeIsAvailableTrack = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool RequireIsPick ()
                    case 59:
                        // Pick flags, read like the other flag pairs.
                        item.RequireIsPick = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool ExcludeIsPick ()
                    case 60:
                        item.ExcludeIsPick = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public IList<int> RequireRatings ()
                    case 61:
                        // Ratings are plain integers in the integer list layout, and any value is
                        // kept as read.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length439_234 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.RequireRatings = new List<int> (InitialCapacity (length439_234, r, pos));
                        for (int idx439_234 = 0; idx439_234 < length439_234; idx439_234++) {
                            int item439_234 = RemotingUtils.ReadInteger (r,ref  pos);
                            item.RequireRatings.Add (item439_234);
                        }

                        break;
                    // public IList<int> ExcludeRatings ()
                    case 62:
                        // ExcludeRatings mirrors case 61.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length440_234 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.ExcludeRatings = new List<int> (InitialCapacity (length440_234, r, pos));
                        for (int idx440_234 = 0; idx440_234 < length440_234; idx440_234++) {
                            int item440_234 = RemotingUtils.ReadInteger (r,ref  pos);
                            item.ExcludeRatings.Add (item440_234);
                        }

                        break;
                    // public bool RequireIsExportSupported ()
                    case 63:
                        // Export-supported flags, read like the other flag pairs.
                        item.RequireIsExportSupported = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool ExcludeIsExportSupported ()
                    case 64:
                        item.ExcludeIsExportSupported = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool RequireIsMQA ()
                    case 65:
                        // MQA flags, read like the other flag pairs.
                        item.RequireIsMQA = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool ExcludeIsMQA ()
                    case 66:
                        item.ExcludeIsMQA = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool RequireHasMainImage ()
                    case 67:
                        // The main image flags are separate from the image size lists in cases 7
                        // and 8.
                        item.RequireHasMainImage = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool ExcludeHasMainImage ()
                    case 68:
                        item.ExcludeHasMainImage = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool RequireIsIdentified ()
                    case 69:
                        // Identified flags, read like the other flag pairs.
                        item.RequireIsIdentified = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool ExcludeIsIdentified ()
                    case 70:
                        item.ExcludeIsIdentified = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool RequireHasCorruptTracks ()
                    case 71:
                        // The corrupt-track flags close the first run of flag pairs.
                        item.RequireHasCorruptTracks = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool ExcludeHasCorruptTracks ()
                    case 72:
                        item.ExcludeHasCorruptTracks = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public Nullable<int> MinImageCount ()
                    case 73:
                        // Cases 73 to 84 are optional integers read like MinLossyBitRate. Each
                        // minimum and maximum is read independently, with no check that the
                        // minimum is below the maximum.
                        item.MinImageCount = RemotingUtils.ReadOptionalInteger (r,ref  pos);
                        break;
                    // public Nullable<int> MaxImageCount ()
                    case 74:
                        // Pairs with WriteOptionalInteger under id 74 in Serialize.
                        item.MaxImageCount = RemotingUtils.ReadOptionalInteger (r,ref  pos);
                        break;
                    // public Nullable<int> MinTrackCount ()
                    case 75:
                        // Track count bounds, read like the image count bounds.
                        item.MinTrackCount = RemotingUtils.ReadOptionalInteger (r,ref  pos);
                        break;
                    // public Nullable<int> MaxTrackCount ()
                    case 76:
                        item.MaxTrackCount = RemotingUtils.ReadOptionalInteger (r,ref  pos);
                        break;
                    // public Nullable<int> MinMediaCount ()
                    case 77:
                        item.MinMediaCount = RemotingUtils.ReadOptionalInteger (r,ref  pos);
                        break;
                    // public Nullable<int> MaxMediaCount ()
                    case 78:
                        item.MaxMediaCount = RemotingUtils.ReadOptionalInteger (r,ref  pos);
                        break;
                    // public Nullable<int> RequirePlayedInLastNDays ()
                    case 79:
                        // Day-window values are stored as read, and nothing here checks for zero
                        // or negative numbers.
                        item.RequirePlayedInLastNDays = RemotingUtils.ReadOptionalInteger (r,ref  pos);
                        break;
                    // public Nullable<int> ExcludePlayedInLastNDays ()
                    case 80:
                        item.ExcludePlayedInLastNDays = RemotingUtils.ReadOptionalInteger (r,ref  pos);
                        break;
                    // public Nullable<int> RequireImportedInLastNDays ()
                    case 81:
                        // Import day windows, read like the played day windows.
                        item.RequireImportedInLastNDays = RemotingUtils.ReadOptionalInteger (r,ref  pos);
                        break;
                    // public Nullable<int> ExcludeImportedInLastNDays ()
                    case 82:
                        item.ExcludeImportedInLastNDays = RemotingUtils.ReadOptionalInteger (r,ref  pos);
                        break;
                    // public Nullable<int> RequireInTheMostPlayedN ()
                    case 83:
                        // Most-played limits are optional integers, like the other counts.
                        item.RequireInTheMostPlayedN = RemotingUtils.ReadOptionalInteger (r,ref  pos);
                        break;
                    // public Nullable<int> ExcludeInTheMostPlayedN ()
                    case 84:
                        item.ExcludeInTheMostPlayedN = RemotingUtils.ReadOptionalInteger (r,ref  pos);
                        break;
                    // public bool RequireIsLive ()
                    case 85:
                        // Cases 85 to 90 are further flag pairs, read the same way as cases 49 to
                        // 72.
                        item.RequireIsLive = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool ExcludeIsLive ()
                    case 86:
                        item.ExcludeIsLive = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool RequireIsCompilation ()
                    case 87:
                        // Compilation flags, read like the other flag pairs.
                        item.RequireIsCompilation = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool ExcludeIsCompilation ()
                    case 88:
                        item.ExcludeIsCompilation = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool RequireIsBootleg ()
                    case 89:
                        // Bootleg flags, read like the other flag pairs.
                        item.RequireIsBootleg = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool ExcludeIsBootleg ()
                    case 90:
                        item.ExcludeIsBootleg = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public NullDate MinDate ()
                    case 91:
                        // Discards the length prefix that Serialize writes around the NullDate
                        // custom value. The custom reader then consumes the date itself.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        // The date is decoded by the shared NullDate custom value from
                        // CustomValues, and the cast fixes its type to ICustomValue<NullDate>.
                        // WriteTo in Serialize must use the same instance so the two encodings
                        // match.
                        item.MinDate = ((ICustomValue<NullDate>) CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read (r,ref  pos);
                        break;
                    // public NullDate MaxDate ()
                    case 92:
                        RemotingUtils.ReadInteger (r,ref  pos);
                        // MaxDate uses the same prefix and the same NullDate reader as MinDate.
                        item.MaxDate = ((ICustomValue<NullDate>) CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read (r,ref  pos);
                        break;
                    // public bool InvertDateRange ()
                    case 93:
                        // The invert flag is read apart from the two dates, and it arrives only
                        // when Serialize found it true.
                        item.InvertDateRange = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool RequireHasDate ()
                    case 94:
                        // RequireHasDate and ExcludeHasDate are separate from the date bounds and
                        // are read as plain flags.
                        item.RequireHasDate = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool ExcludeHasDate ()
                    case 95:
                        item.ExcludeHasDate = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public NullDate MinImportDate ()
                    case 96:
                        RemotingUtils.ReadInteger (r,ref  pos);
                        // The import date bounds use the same prefix and the same NullDate reader
                        // as MinDate.
                        item.MinImportDate = ((ICustomValue<NullDate>) CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read (r,ref  pos);
                        break;
                    // public NullDate MaxImportDate ()
                    case 97:
                        RemotingUtils.ReadInteger (r,ref  pos);
                        // MaxImportDate mirrors case 96.
                        item.MaxImportDate = ((ICustomValue<NullDate>) CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read (r,ref  pos);
                        break;
                    // public bool InvertImportDateRange ()
                    case 98:
                        // Read as a plain flag, like InvertDateRange.
                        item.InvertImportDateRange = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool IncludeHidden ()
                    case 99:
                        // IncludeHidden and RequireHidden are two separate flags, each read on its
                        // own.
                        item.IncludeHidden = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool RequireHidden ()
                    case 100:
                        item.RequireHidden = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool RequireDuplicates ()
                    case 101:
                        // Cases 101 to 113 are further single flags read with ReadBoolean.
                        item.RequireDuplicates = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool RequireHasGenres ()
                    case 102:
                        item.RequireHasGenres = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool ExcludeHasGenres ()
                    case 103:
                        item.ExcludeHasGenres = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool RequireContiguousTracks ()
                    case 104:
                        // Contiguous-track flags, read like the other flag pairs.
                        item.RequireContiguousTracks = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool ExcludeContiguousTracks ()
                    case 105:
                        item.ExcludeContiguousTracks = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool RequireHasBackCover ()
                    case 106:
                        // Back cover flags, read like the other flag pairs.
                        item.RequireHasBackCover = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool ExcludeHasBackCover ()
                    case 107:
                        item.ExcludeHasBackCover = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool RequireHasAdditionalImages ()
                    case 108:
                        // Additional image flags, read like the other flag pairs.
                        item.RequireHasAdditionalImages = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool ExcludeHasAdditionalImages ()
                    case 109:
                        item.ExcludeHasAdditionalImages = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool RequireHasLinerNotes ()
                    case 110:
                        // Liner notes flags, read like the other flag pairs.
                        item.RequireHasLinerNotes = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool ExcludeHasLinerNotes ()
                    case 111:
                        item.ExcludeHasLinerNotes = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool RequireHasPdf ()
                    case 112:
                        // Pdf flags, the last flag pair before the id lists.
                        item.RequireHasPdf = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public bool ExcludeHasPdf ()
                    case 113:
                        item.ExcludeHasPdf = RemotingUtils.ReadBoolean (r,ref  pos);
                        break;
                    // public IList<long> RequireDownloadedAlbumIds ()
                    case 114:
                        // Downloaded album ids use the list layout, with each element a long.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length462_234 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.RequireDownloadedAlbumIds = new List<long> (InitialCapacity (length462_234, r, pos));
                        for (int idx462_234 = 0; idx462_234 < length462_234; idx462_234++) {
                            // Album ids are read as longs, to match WriteLong in Serialize.
                            // Reading them with ReadInteger would desynchronise the stream.
                            long item462_234 = RemotingUtils.ReadLong (r,ref  pos);
                            item.RequireDownloadedAlbumIds.Add (item462_234);
                        }

                        break;
                    // public IList<long> ExcludeDownloadedAlbumIds ()
                    case 115:
                        // ExcludeDownloadedAlbumIds mirrors case 114.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length463_273 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.ExcludeDownloadedAlbumIds = new List<long> (InitialCapacity (length463_273, r, pos));
                        for (int idx463_273 = 0; idx463_273 < length463_273; idx463_273++) {
                            // Each id is read with ReadLong, which matches WriteLong under id 115.
                            long item463_273 = RemotingUtils.ReadLong (r,ref  pos);
                            item.ExcludeDownloadedAlbumIds.Add (item463_273);
                        }

                        break;
                    // public IList<AlbumLite> SimilarToAlbums ()
                    case 116:
                        // SimilarToAlbums is the last list, made of AlbumLite objects read through
                        // the context.
                        RemotingUtils.ReadInteger (r,ref  pos);
                        int length464_401 = RemotingUtils.ReadInteger (r,ref  pos);
                        item.SimilarToAlbums = new List<AlbumLite> (InitialCapacity (length464_401, r, pos));
                        for (int idx464_401 = 0; idx464_401 < length464_401; idx464_401++) {
                            // The cast throws if the stream holds something other than an
                            // AlbumLite here.
                            AlbumLite item464_401 = (AlbumLite) _cx.GetObject (r, ref pos);
                            item.SimilarToAlbums.Add (item464_401);
                        }

                        break;
                    // Reached for any LocalId outside 1 to 116.
                    default:
                        // Ids this adapter does not know are skipped through the property mapping,
                        // so pos still lands on the next id. The property has to know how to skip
                        // its own encoding for this to work.
                        prop.Skip (r, ref pos);
                        break;
                }
            }
        }

        /// <summary>
        /// Writes each field that differs from its default as a wire id and a value, then a zero
        /// terminator. Reference fields are left out when null, bools when false, mode enums when
        /// 0, nullables when empty and dates when equal to null. The receiver rebuilds these from
        /// the defaults of a new object. obj must be an AlbumQueryCriteria, or the cast throws.
        /// </summary>
        public void Serialize (object obj, Stream stream) {
            // A null obj passes the cast and then throws NullReferenceException at the first
            // property read.
            var target = (AlbumQueryCriteria) obj;

            // The id numbers written here must match the LocalId cases in Populate, as mapped
            // through props on the reading side.
            if (target.Ordering != null) {
                // Every record begins with its id written by WriteFlexInt, the encoding that
                // Populate reads with ReadFlexInt. Ids are written in ascending order from 1 to
                // 116.
                RemotingUtils.WriteFlexInt(1, stream);
                // The nested ordering is written through the context, and Populate reads it back
                // with GetObject.
                _cx.PutObject (target.Ordering, stream, false);
            }
            // A null UiLanguage is left out entirely, so the receiver keeps its own value.
            if (target.UiLanguage != null) {
                RemotingUtils.WriteFlexInt(2, stream);
                RemotingUtils.WriteString (target.UiLanguage, stream);
            }
            // The list record is framed as id, length prefix, count and then elements, the exact
            // order in which Populate reads it back.
            if (target.LanguagePreferences != null) {
                RemotingUtils.WriteFlexInt(3, stream);
                // Opens a length prefix that EndLengthPrefix closes once the elements are written.
                // Populate reads this prefix and discards it.
                var memlen446_273 = RemotingUtils.BeginLengthPrefix (stream);
                // The count is written even when it is 0. A non-null empty list therefore arrives
                // as an empty list and not as null.
                RemotingUtils.WriteInteger (target.LanguagePreferences.Count, stream);
                // Elements are written in the list's enumeration order.
                foreach (var item in target.LanguagePreferences) {
                    // Individual strings are passed straight to WriteString, including any null
                    // entries in the list.
                    RemotingUtils.WriteString (item, stream);
                }
                // EndLengthPrefix takes the marker from the matching BeginLengthPrefix. Calling it
                // after the last element makes the prefix cover the count and every element.
                RemotingUtils.EndLengthPrefix (stream, memlen446_273);
            }
            // False is the default, so only true is written. The value written here is always
            // true.
            if (target.RequiresMissingItems) {
                RemotingUtils.WriteFlexInt(4, stream);
                RemotingUtils.WriteBoolean (target.RequiresMissingItems, stream);
            }
            // Enum lists share the framing of LanguagePreferences, and only the element writer
            // changes.
            if (target.RequireTypes != null) {
                RemotingUtils.WriteFlexInt(5, stream);
                // Each list opens its own prefix marker, so markers never mix between records.
                var memlen447_231 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.RequireTypes.Count, stream);
                foreach (var item in target.RequireTypes) {
                    // Enums are written as their integer value, and Populate casts them back.
                    RemotingUtils.WriteInteger ((int) item, stream);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen447_231);
            }
            // ExcludeTypes mirrors id 5.
            if (target.ExcludeTypes != null) {
                RemotingUtils.WriteFlexInt(6, stream);
                var memlen448_248 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.ExcludeTypes.Count, stream);
                foreach (var item in target.ExcludeTypes) {
                    RemotingUtils.WriteInteger ((int) item, stream);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen448_248);
            }
            // The image size lists write each enum as an integer, like the album type lists.
            if (target.RequireMainImageSizes != null) {
                RemotingUtils.WriteFlexInt(7, stream);
                var memlen449_247 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.RequireMainImageSizes.Count, stream);
                foreach (var item in target.RequireMainImageSizes) {
                    RemotingUtils.WriteInteger ((int) item, stream);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen449_247);
            }
            // ExcludeMainImageSizes mirrors id 7.
            if (target.ExcludeMainImageSizes != null) {
                RemotingUtils.WriteFlexInt(8, stream);
                var memlen450_281 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.ExcludeMainImageSizes.Count, stream);
                foreach (var item in target.ExcludeMainImageSizes) {
                    RemotingUtils.WriteInteger ((int) item, stream);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen450_281);
            }
            // Location lists keep the same framing but write nested objects, so the length prefix
            // must cover whatever bytes PutObject emits.
            if (target.RequireLocations != null) {
                RemotingUtils.WriteFlexInt(9, stream);
                var memlen451_230 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.RequireLocations.Count, stream);
                foreach (var item in target.RequireLocations) {
                    // Each element is written as a nested object through the context, matching
                    // GetObject in Populate.
                    _cx.PutObject (item, stream, false);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen451_230);
            }
            // ExcludeLocations mirrors id 9.
            if (target.ExcludeLocations != null) {
                RemotingUtils.WriteFlexInt(10, stream);
                var memlen452_246 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.ExcludeLocations.Count, stream);
                foreach (var item in target.ExcludeLocations) {
                    _cx.PutObject (item, stream, false);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen452_246);
            }
            // TextFilter is written only when it is not null, like UiLanguage.
            if (target.TextFilter != null) {
                RemotingUtils.WriteFlexInt(11, stream);
                RemotingUtils.WriteString (target.TextFilter, stream);
            }
            // Tag lists write each TagLite through the context.
            if (target.RequireTags != null) {
                RemotingUtils.WriteFlexInt(12, stream);
                var memlen453_278 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.RequireTags.Count, stream);
                foreach (var item in target.RequireTags) {
                    _cx.PutObject (item, stream, false);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen453_278);
            }
            // ExcludeTags mirrors id 12.
            if (target.ExcludeTags != null) {
                RemotingUtils.WriteFlexInt(13, stream);
                var memlen454_290 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.ExcludeTags.Count, stream);
                foreach (var item in target.ExcludeTags) {
                    _cx.PutObject (item, stream, false);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen454_290);
            }
            // Mode 0 is left out. The receiver then keeps the default of a new object, which for
            // an enum is also 0.
            if ((int) target.LabelsMode != 0) {
                RemotingUtils.WriteFlexInt(14, stream);
                RemotingUtils.WriteInteger ((int) target.LabelsMode, stream);
            }
            // Label lists write plain strings.
            if (target.RequireLabels != null) {
                RemotingUtils.WriteFlexInt(15, stream);
                var memlen455_229 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.RequireLabels.Count, stream);
                foreach (var item in target.RequireLabels) {
                    RemotingUtils.WriteString (item, stream);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen455_229);
            }
            // ExcludeLabels mirrors id 15.
            if (target.ExcludeLabels != null) {
                RemotingUtils.WriteFlexInt(16, stream);
                var memlen456_245 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.ExcludeLabels.Count, stream);
                foreach (var item in target.ExcludeLabels) {
                    RemotingUtils.WriteString (item, stream);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen456_245);
            }
            // GenresMode is left out at 0, like LabelsMode.
            if ((int) target.GenresMode != 0) {
                RemotingUtils.WriteFlexInt(17, stream);
                RemotingUtils.WriteInteger ((int) target.GenresMode, stream);
            }
            // Genre names are written as strings, and the GenreLite lists follow under ids 20 and
            // 21.
            if (target.RequireGenres != null) {
                RemotingUtils.WriteFlexInt(18, stream);
                var memlen457_228 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.RequireGenres.Count, stream);
                foreach (var item in target.RequireGenres) {
                    RemotingUtils.WriteString (item, stream);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen457_228);
            }
            if (target.ExcludeGenres != null) {
                RemotingUtils.WriteFlexInt(19, stream);
                var memlen458_244 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.ExcludeGenres.Count, stream);
                foreach (var item in target.ExcludeGenres) {
                    RemotingUtils.WriteString (item, stream);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen458_244);
            }
            // Genre objects go through the context one by one.
            if (target.RequireGenreObjects != null) {
                RemotingUtils.WriteFlexInt(20, stream);
                var memlen459_241 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.RequireGenreObjects.Count, stream);
                foreach (var item in target.RequireGenreObjects) {
                    _cx.PutObject (item, stream, false);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen459_241);
            }
            // ExcludeGenreObjects mirrors id 20.
            if (target.ExcludeGenreObjects != null) {
                RemotingUtils.WriteFlexInt(21, stream);
                var memlen460_227 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.ExcludeGenreObjects.Count, stream);
                foreach (var item in target.ExcludeGenreObjects) {
                    _cx.PutObject (item, stream, false);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen460_227);
            }
            // Each performer group writes its mode first, left out at 0, then its require list and
            // then its exclude list.
            if ((int) target.MainPerformersMode != 0) {
                RemotingUtils.WriteFlexInt(22, stream);
                RemotingUtils.WriteInteger ((int) target.MainPerformersMode, stream);
            }
            // The main performer lists write PerformerLite objects through the context.
            if (target.RequireMainPerformers != null) {
                RemotingUtils.WriteFlexInt(23, stream);
                var memlen461_236 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.RequireMainPerformers.Count, stream);
                foreach (var item in target.RequireMainPerformers) {
                    _cx.PutObject (item, stream, false);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen461_236);
            }
            // ExcludeMainPerformers mirrors id 23.
            if (target.ExcludeMainPerformers != null) {
                RemotingUtils.WriteFlexInt(24, stream);
                var memlen462_273 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.ExcludeMainPerformers.Count, stream);
                foreach (var item in target.ExcludeMainPerformers) {
                    _cx.PutObject (item, stream, false);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen462_273);
            }
            // PerformersMode follows the same rule as MainPerformersMode.
            if ((int) target.PerformersMode != 0) {
                RemotingUtils.WriteFlexInt(25, stream);
                RemotingUtils.WriteInteger ((int) target.PerformersMode, stream);
            }
            // RequirePerformers has its own id, apart from the main performer list.
            if (target.RequirePerformers != null) {
                RemotingUtils.WriteFlexInt(26, stream);
                var memlen463_227 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.RequirePerformers.Count, stream);
                foreach (var item in target.RequirePerformers) {
                    _cx.PutObject (item, stream, false);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen463_227);
            }
            // ExcludePerformers mirrors id 26.
            if (target.ExcludePerformers != null) {
                RemotingUtils.WriteFlexInt(27, stream);
                var memlen464_233 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.ExcludePerformers.Count, stream);
                foreach (var item in target.ExcludePerformers) {
                    _cx.PutObject (item, stream, false);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen464_233);
            }
            // ProductionMode starts the production group.
            if ((int) target.ProductionMode != 0) {
                RemotingUtils.WriteFlexInt(28, stream);
                RemotingUtils.WriteInteger ((int) target.ProductionMode, stream);
            }
            if (target.RequireProduction != null) {
                RemotingUtils.WriteFlexInt(29, stream);
                var memlen465_227 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.RequireProduction.Count, stream);
                foreach (var item in target.RequireProduction) {
                    _cx.PutObject (item, stream, false);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen465_227);
            }
            if (target.ExcludeProduction != null) {
                RemotingUtils.WriteFlexInt(30, stream);
                var memlen466_233 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.ExcludeProduction.Count, stream);
                foreach (var item in target.ExcludeProduction) {
                    _cx.PutObject (item, stream, false);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen466_233);
            }
            // ComposersMode starts the composer group.
            if ((int) target.ComposersMode != 0) {
                RemotingUtils.WriteFlexInt(31, stream);
                RemotingUtils.WriteInteger ((int) target.ComposersMode, stream);
            }
            if (target.RequireComposers != null) {
                RemotingUtils.WriteFlexInt(32, stream);
                var memlen467_227 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.RequireComposers.Count, stream);
                foreach (var item in target.RequireComposers) {
                    _cx.PutObject (item, stream, false);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen467_227);
            }
            if (target.ExcludeComposers != null) {
                RemotingUtils.WriteFlexInt(33, stream);
                var memlen468_233 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.ExcludeComposers.Count, stream);
                foreach (var item in target.ExcludeComposers) {
                    _cx.PutObject (item, stream, false);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen468_233);
            }
            // ConductorsMode starts the last performer group.
            if ((int) target.ConductorsMode != 0) {
                RemotingUtils.WriteFlexInt(34, stream);
                RemotingUtils.WriteInteger ((int) target.ConductorsMode, stream);
            }
            if (target.RequireConductors != null) {
                RemotingUtils.WriteFlexInt(35, stream);
                var memlen469_238 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.RequireConductors.Count, stream);
                foreach (var item in target.RequireConductors) {
                    _cx.PutObject (item, stream, false);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen469_238);
            }
            if (target.ExcludeConductors != null) {
                RemotingUtils.WriteFlexInt(36, stream);
                var memlen470_244 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.ExcludeConductors.Count, stream);
                foreach (var item in target.ExcludeConductors) {
                    _cx.PutObject (item, stream, false);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen470_244);
            }
            // Sample rates are written as plain integers with no cast.
            if (target.RequireSampleRates != null) {
                RemotingUtils.WriteFlexInt(37, stream);
                var memlen471_212 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.RequireSampleRates.Count, stream);
                foreach (var item in target.RequireSampleRates) {
                    RemotingUtils.WriteInteger (item, stream);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen471_212);
            }
            // ExcludeSampleRates mirrors id 37.
            if (target.ExcludeSampleRates != null) {
                RemotingUtils.WriteFlexInt(38, stream);
                var memlen472_214 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.ExcludeSampleRates.Count, stream);
                foreach (var item in target.ExcludeSampleRates) {
                    RemotingUtils.WriteInteger (item, stream);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen472_214);
            }
            // Written only when it has a value. A receiver that does not get this field keeps
            // null.
            if (target.MinLossyBitRate != null) {
                RemotingUtils.WriteFlexInt(39, stream);
                RemotingUtils.WriteOptionalInteger (target.MinLossyBitRate, stream);
            }
            // MaxLossyBitRate follows the rule for MinLossyBitRate, under id 40.
            if (target.MaxLossyBitRate != null) {
                RemotingUtils.WriteFlexInt(40, stream);
                RemotingUtils.WriteOptionalInteger (target.MaxLossyBitRate, stream);
            }
            // The loudness bounds use WriteOptionalDouble, which pairs with ReadOptionalDouble in
            // Populate.
            if (target.MinLoudnessRange != null) {
                RemotingUtils.WriteFlexInt(41, stream);
                RemotingUtils.WriteOptionalDouble (target.MinLoudnessRange, stream);
            }
            // MaxLoudnessRange mirrors id 41.
            if (target.MaxLoudnessRange != null) {
                RemotingUtils.WriteFlexInt(42, stream);
                RemotingUtils.WriteOptionalDouble (target.MaxLoudnessRange, stream);
            }
            // The bits-per-sample lists use the plain integer list framing.
            if (target.RequireBitsPerSample != null) {
                RemotingUtils.WriteFlexInt(43, stream);
                var memlen473_212 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.RequireBitsPerSample.Count, stream);
                foreach (var item in target.RequireBitsPerSample) {
                    RemotingUtils.WriteInteger (item, stream);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen473_212);
            }
            if (target.ExcludeBitsPerSample != null) {
                RemotingUtils.WriteFlexInt(44, stream);
                var memlen474_216 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.ExcludeBitsPerSample.Count, stream);
                foreach (var item in target.ExcludeBitsPerSample) {
                    RemotingUtils.WriteInteger (item, stream);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen474_216);
            }
            // Channel layouts are written as strings.
            if (target.RequireChannelLayout != null) {
                RemotingUtils.WriteFlexInt(45, stream);
                var memlen475_222 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.RequireChannelLayout.Count, stream);
                foreach (var item in target.RequireChannelLayout) {
                    RemotingUtils.WriteString (item, stream);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen475_222);
            }
            if (target.ExcludeChannelLayout != null) {
                RemotingUtils.WriteFlexInt(46, stream);
                var memlen476_227 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.ExcludeChannelLayout.Count, stream);
                foreach (var item in target.ExcludeChannelLayout) {
                    RemotingUtils.WriteString (item, stream);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen476_227);
            }
            // File formats are written as their integer values.
            if (target.RequireFileFormats != null) {
                RemotingUtils.WriteFlexInt(47, stream);
                var memlen477_220 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.RequireFileFormats.Count, stream);
                foreach (var item in target.RequireFileFormats) {
                    // The cast to int writes the raw enum number, and Populate casts it back
                    // without checking.
                    RemotingUtils.WriteInteger ((int) item, stream);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen477_220);
            }
            if (target.ExcludeFileFormats != null) {
                RemotingUtils.WriteFlexInt(48, stream);
                var memlen478_213 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.ExcludeFileFormats.Count, stream);
                foreach (var item in target.ExcludeFileFormats) {
                    RemotingUtils.WriteInteger ((int) item, stream);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen478_213);
            }
            // Ids 49 to 72 are flag pairs, each written only when true.
            if (target.RequireMultipleFileFormats) {
                RemotingUtils.WriteFlexInt(49, stream);
                RemotingUtils.WriteBoolean (target.RequireMultipleFileFormats, stream);
            }
            // Require and exclude flags are written independently, so if both are true, both
            // records go out.
            if (target.ExcludeMultipleFileFormats) {
                RemotingUtils.WriteFlexInt(50, stream);
                RemotingUtils.WriteBoolean (target.ExcludeMultipleFileFormats, stream);
            }
            // The favorite flags follow the same rule.
            if (target.RequireIsFavorite) {
                RemotingUtils.WriteFlexInt(51, stream);
                RemotingUtils.WriteBoolean (target.RequireIsFavorite, stream);
            }
            if (target.ExcludeIsFavorite) {
                RemotingUtils.WriteFlexInt(52, stream);
                RemotingUtils.WriteBoolean (target.ExcludeIsFavorite, stream);
            }
            // The banned flags follow the same rule.
            if (target.RequireIsBanned) {
                RemotingUtils.WriteFlexInt(53, stream);
                RemotingUtils.WriteBoolean (target.RequireIsBanned, stream);
            }
            if (target.ExcludeIsBanned) {
                RemotingUtils.WriteFlexInt(54, stream);
                RemotingUtils.WriteBoolean (target.ExcludeIsBanned, stream);
            }
            if (target.RequireIsBannedTrack) {
                RemotingUtils.WriteFlexInt(55, stream);
                RemotingUtils.WriteBoolean (target.RequireIsBannedTrack, stream);
            }
            if (target.ExcludeIsBannedTrack) {
                RemotingUtils.WriteFlexInt(56, stream);
                RemotingUtils.WriteBoolean (target.ExcludeIsBannedTrack, stream);
            }
            if (target.RequireIsAvailableTrack) {
                RemotingUtils.WriteFlexInt(57, stream);
                RemotingUtils.WriteBoolean (target.RequireIsAvailableTrack, stream);
            }
            if (target.ExcludeIsAvailableTrack) {
                RemotingUtils.WriteFlexInt(58, stream);
                RemotingUtils.WriteBoolean (target.ExcludeIsAvailableTrack, stream);
            }
            if (target.RequireIsPick) {
                RemotingUtils.WriteFlexInt(59, stream);
                RemotingUtils.WriteBoolean (target.RequireIsPick, stream);
            }
            if (target.ExcludeIsPick) {
                RemotingUtils.WriteFlexInt(60, stream);
                RemotingUtils.WriteBoolean (target.ExcludeIsPick, stream);
            }
            // Ratings are written as plain integers.
            if (target.RequireRatings != null) {
                RemotingUtils.WriteFlexInt(61, stream);
                var memlen479_212 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.RequireRatings.Count, stream);
                foreach (var item in target.RequireRatings) {
                    RemotingUtils.WriteInteger (item, stream);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen479_212);
            }
            if (target.ExcludeRatings != null) {
                RemotingUtils.WriteFlexInt(62, stream);
                var memlen480_216 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.ExcludeRatings.Count, stream);
                foreach (var item in target.ExcludeRatings) {
                    RemotingUtils.WriteInteger (item, stream);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen480_216);
            }
            // The export-supported flags follow the flag rule.
            if (target.RequireIsExportSupported) {
                RemotingUtils.WriteFlexInt(63, stream);
                RemotingUtils.WriteBoolean (target.RequireIsExportSupported, stream);
            }
            if (target.ExcludeIsExportSupported) {
                RemotingUtils.WriteFlexInt(64, stream);
                RemotingUtils.WriteBoolean (target.ExcludeIsExportSupported, stream);
            }
            // The MQA flags follow the flag rule.
            if (target.RequireIsMQA) {
                RemotingUtils.WriteFlexInt(65, stream);
                RemotingUtils.WriteBoolean (target.RequireIsMQA, stream);
            }
            if (target.ExcludeIsMQA) {
                RemotingUtils.WriteFlexInt(66, stream);
                RemotingUtils.WriteBoolean (target.ExcludeIsMQA, stream);
            }
            // The main image flags follow the flag rule.
            if (target.RequireHasMainImage) {
                RemotingUtils.WriteFlexInt(67, stream);
                RemotingUtils.WriteBoolean (target.RequireHasMainImage, stream);
            }
            if (target.ExcludeHasMainImage) {
                RemotingUtils.WriteFlexInt(68, stream);
                RemotingUtils.WriteBoolean (target.ExcludeHasMainImage, stream);
            }
            if (target.RequireIsIdentified) {
                RemotingUtils.WriteFlexInt(69, stream);
                RemotingUtils.WriteBoolean (target.RequireIsIdentified, stream);
            }
            if (target.ExcludeIsIdentified) {
                RemotingUtils.WriteFlexInt(70, stream);
                RemotingUtils.WriteBoolean (target.ExcludeIsIdentified, stream);
            }
            if (target.RequireHasCorruptTracks) {
                RemotingUtils.WriteFlexInt(71, stream);
                RemotingUtils.WriteBoolean (target.RequireHasCorruptTracks, stream);
            }
            if (target.ExcludeHasCorruptTracks) {
                RemotingUtils.WriteFlexInt(72, stream);
                RemotingUtils.WriteBoolean (target.ExcludeHasCorruptTracks, stream);
            }
            // Ids 73 to 84 are optional integers written only when they have a value. Min and max
            // are written on their own, with no check that they form a valid range.
            if (target.MinImageCount != null) {
                RemotingUtils.WriteFlexInt(73, stream);
                RemotingUtils.WriteOptionalInteger (target.MinImageCount, stream);
            }
            if (target.MaxImageCount != null) {
                RemotingUtils.WriteFlexInt(74, stream);
                RemotingUtils.WriteOptionalInteger (target.MaxImageCount, stream);
            }
            // The track count bounds follow the same rule.
            if (target.MinTrackCount != null) {
                RemotingUtils.WriteFlexInt(75, stream);
                RemotingUtils.WriteOptionalInteger (target.MinTrackCount, stream);
            }
            if (target.MaxTrackCount != null) {
                RemotingUtils.WriteFlexInt(76, stream);
                RemotingUtils.WriteOptionalInteger (target.MaxTrackCount, stream);
            }
            if (target.MinMediaCount != null) {
                RemotingUtils.WriteFlexInt(77, stream);
                RemotingUtils.WriteOptionalInteger (target.MinMediaCount, stream);
            }
            if (target.MaxMediaCount != null) {
                RemotingUtils.WriteFlexInt(78, stream);
                RemotingUtils.WriteOptionalInteger (target.MaxMediaCount, stream);
            }
            // Day windows are written as they are, including zero or negative values.
            if (target.RequirePlayedInLastNDays != null) {
                RemotingUtils.WriteFlexInt(79, stream);
                RemotingUtils.WriteOptionalInteger (target.RequirePlayedInLastNDays, stream);
            }
            if (target.ExcludePlayedInLastNDays != null) {
                RemotingUtils.WriteFlexInt(80, stream);
                RemotingUtils.WriteOptionalInteger (target.ExcludePlayedInLastNDays, stream);
            }
            if (target.RequireImportedInLastNDays != null) {
                RemotingUtils.WriteFlexInt(81, stream);
                RemotingUtils.WriteOptionalInteger (target.RequireImportedInLastNDays, stream);
            }
            if (target.ExcludeImportedInLastNDays != null) {
                RemotingUtils.WriteFlexInt(82, stream);
                RemotingUtils.WriteOptionalInteger (target.ExcludeImportedInLastNDays, stream);
            }
            // The most-played limits follow the optional integer rule.
            if (target.RequireInTheMostPlayedN != null) {
                RemotingUtils.WriteFlexInt(83, stream);
                RemotingUtils.WriteOptionalInteger (target.RequireInTheMostPlayedN, stream);
            }
            if (target.ExcludeInTheMostPlayedN != null) {
                RemotingUtils.WriteFlexInt(84, stream);
                RemotingUtils.WriteOptionalInteger (target.ExcludeInTheMostPlayedN, stream);
            }
            // Ids 85 to 90 are further flag pairs.
            if (target.RequireIsLive) {
                RemotingUtils.WriteFlexInt(85, stream);
                RemotingUtils.WriteBoolean (target.RequireIsLive, stream);
            }
            if (target.ExcludeIsLive) {
                RemotingUtils.WriteFlexInt(86, stream);
                RemotingUtils.WriteBoolean (target.ExcludeIsLive, stream);
            }
            if (target.RequireIsCompilation) {
                RemotingUtils.WriteFlexInt(87, stream);
                RemotingUtils.WriteBoolean (target.RequireIsCompilation, stream);
            }
            if (target.ExcludeIsCompilation) {
                RemotingUtils.WriteFlexInt(88, stream);
                RemotingUtils.WriteBoolean (target.ExcludeIsCompilation, stream);
            }
            if (target.RequireIsBootleg) {
                RemotingUtils.WriteFlexInt(89, stream);
                RemotingUtils.WriteBoolean (target.RequireIsBootleg, stream);
            }
            if (target.ExcludeIsBootleg) {
                RemotingUtils.WriteFlexInt(90, stream);
                RemotingUtils.WriteBoolean (target.ExcludeIsBootleg, stream);
            }
            // The date is written only when it is not equal to a null NullDate. The comparison
            // uses whatever equality NullDate defines for null.
            if (target.MinDate != (NullDate) null) {
                RemotingUtils.WriteFlexInt(91, stream);
                // The date gets its own length prefix. Populate reads that prefix before handing
                // the rest to the NullDate reader.
                var memlen481_193 = RemotingUtils.BeginLengthPrefix (stream);
                ((ICustomValue<NullDate>) CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo (target.MinDate, stream);
                RemotingUtils.EndLengthPrefix (stream, memlen481_193);
            }
            // MaxDate uses the same framing and the same writer as MinDate.
            if (target.MaxDate != (NullDate) null) {
                RemotingUtils.WriteFlexInt(92, stream);
                var memlen482_195 = RemotingUtils.BeginLengthPrefix (stream);
                ((ICustomValue<NullDate>) CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo (target.MaxDate, stream);
                RemotingUtils.EndLengthPrefix (stream, memlen482_195);
            }
            // InvertDateRange is written as a plain flag, apart from the dates.
            if (target.InvertDateRange) {
                RemotingUtils.WriteFlexInt(93, stream);
                RemotingUtils.WriteBoolean (target.InvertDateRange, stream);
            }
            if (target.RequireHasDate) {
                RemotingUtils.WriteFlexInt(94, stream);
                RemotingUtils.WriteBoolean (target.RequireHasDate, stream);
            }
            if (target.ExcludeHasDate) {
                RemotingUtils.WriteFlexInt(95, stream);
                RemotingUtils.WriteBoolean (target.ExcludeHasDate, stream);
            }
            // The import dates are framed and written like MinDate and MaxDate.
            if (target.MinImportDate != (NullDate) null) {
                RemotingUtils.WriteFlexInt(96, stream);
                var memlen483_193 = RemotingUtils.BeginLengthPrefix (stream);
                ((ICustomValue<NullDate>) CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo (target.MinImportDate, stream);
                RemotingUtils.EndLengthPrefix (stream, memlen483_193);
            }
            // MaxImportDate mirrors id 96.
            if (target.MaxImportDate != (NullDate) null) {
                RemotingUtils.WriteFlexInt(97, stream);
                var memlen484_195 = RemotingUtils.BeginLengthPrefix (stream);
                ((ICustomValue<NullDate>) CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo (target.MaxImportDate, stream);
                RemotingUtils.EndLengthPrefix (stream, memlen484_195);
            }
            // InvertImportDateRange is written as a plain flag.
            if (target.InvertImportDateRange) {
                RemotingUtils.WriteFlexInt(98, stream);
                RemotingUtils.WriteBoolean (target.InvertImportDateRange, stream);
            }
            // IncludeHidden and RequireHidden are separate flags, each written only when true.
            if (target.IncludeHidden) {
                RemotingUtils.WriteFlexInt(99, stream);
                RemotingUtils.WriteBoolean (target.IncludeHidden, stream);
            }
            if (target.RequireHidden) {
                RemotingUtils.WriteFlexInt(100, stream);
                RemotingUtils.WriteBoolean (target.RequireHidden, stream);
            }
            // Ids 101 to 113 are further flags, written only when true.
            if (target.RequireDuplicates) {
                RemotingUtils.WriteFlexInt(101, stream);
                RemotingUtils.WriteBoolean (target.RequireDuplicates, stream);
            }
            if (target.RequireHasGenres) {
                RemotingUtils.WriteFlexInt(102, stream);
                RemotingUtils.WriteBoolean (target.RequireHasGenres, stream);
            }
            if (target.ExcludeHasGenres) {
                RemotingUtils.WriteFlexInt(103, stream);
                RemotingUtils.WriteBoolean (target.ExcludeHasGenres, stream);
            }
            // The contiguous-track flags follow the flag rule.
            if (target.RequireContiguousTracks) {
                RemotingUtils.WriteFlexInt(104, stream);
                RemotingUtils.WriteBoolean (target.RequireContiguousTracks, stream);
            }
            if (target.ExcludeContiguousTracks) {
                RemotingUtils.WriteFlexInt(105, stream);
                RemotingUtils.WriteBoolean (target.ExcludeContiguousTracks, stream);
            }
            if (target.RequireHasBackCover) {
                RemotingUtils.WriteFlexInt(106, stream);
                RemotingUtils.WriteBoolean (target.RequireHasBackCover, stream);
            }
            if (target.ExcludeHasBackCover) {
                RemotingUtils.WriteFlexInt(107, stream);
                RemotingUtils.WriteBoolean (target.ExcludeHasBackCover, stream);
            }
            if (target.RequireHasAdditionalImages) {
                RemotingUtils.WriteFlexInt(108, stream);
                RemotingUtils.WriteBoolean (target.RequireHasAdditionalImages, stream);
            }
            if (target.ExcludeHasAdditionalImages) {
                RemotingUtils.WriteFlexInt(109, stream);
                RemotingUtils.WriteBoolean (target.ExcludeHasAdditionalImages, stream);
            }
            if (target.RequireHasLinerNotes) {
                RemotingUtils.WriteFlexInt(110, stream);
                RemotingUtils.WriteBoolean (target.RequireHasLinerNotes, stream);
            }
            if (target.ExcludeHasLinerNotes) {
                RemotingUtils.WriteFlexInt(111, stream);
                RemotingUtils.WriteBoolean (target.ExcludeHasLinerNotes, stream);
            }
            // The pdf flags are the last flags before the id lists.
            if (target.RequireHasPdf) {
                RemotingUtils.WriteFlexInt(112, stream);
                RemotingUtils.WriteBoolean (target.RequireHasPdf, stream);
            }
            if (target.ExcludeHasPdf) {
                RemotingUtils.WriteFlexInt(113, stream);
                RemotingUtils.WriteBoolean (target.ExcludeHasPdf, stream);
            }
            // Downloaded album ids are framed as a list, with each element a long.
            if (target.RequireDownloadedAlbumIds != null) {
                RemotingUtils.WriteFlexInt(114, stream);
                var memlen485_212 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.RequireDownloadedAlbumIds.Count, stream);
                foreach (var item in target.RequireDownloadedAlbumIds) {
                    // Ids are written as longs, matching ReadLong in Populate.
                    RemotingUtils.WriteLong (item, stream);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen485_212);
            }
            // ExcludeDownloadedAlbumIds mirrors id 114.
            if (target.ExcludeDownloadedAlbumIds != null) {
                RemotingUtils.WriteFlexInt(115, stream);
                var memlen486_212 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.ExcludeDownloadedAlbumIds.Count, stream);
                foreach (var item in target.ExcludeDownloadedAlbumIds) {
                    RemotingUtils.WriteLong (item, stream);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen486_212);
            }
            // SimilarToAlbums is the last record before the terminator, written as AlbumLite
            // objects through the context.
            if (target.SimilarToAlbums != null) {
                RemotingUtils.WriteFlexInt(116, stream);
                var memlen487_229 = RemotingUtils.BeginLengthPrefix (stream);
                RemotingUtils.WriteInteger (target.SimilarToAlbums.Count, stream);
                foreach (var item in target.SimilarToAlbums) {
                    _cx.PutObject (item, stream, false);
                }
                RemotingUtils.EndLengthPrefix (stream, memlen487_229);
            }
            // End-of-record marker. Populate stops at this zero, so it must come after every
            // field.
            RemotingUtils.WriteFlexInt(0, stream);
        }

        /// <summary>
        /// Criteria objects hold no binding state, so Bind and Unbind do nothing.
        /// </summary>
        public void Bind (object obj) { }
        /// <summary>
        /// Unbind, like Bind, leaves obj untouched.
        /// </summary>
        public void Unbind (object obj) { }
        /// <summary>
        /// The criteria object exposes no remote methods. Every call, whatever its method id, is
        /// answered with NotSupported, and args and pos are never read.
        /// </summary>
        public void Call (object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
            // The callback is invoked once and synchronously, before Call returns.
            cb_result (Base.Status.NotSupported);
        }
    }
}
