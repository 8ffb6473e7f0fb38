/*
 * Converts a TrackQueryCriteria to and from the remoting wire format, as a run of tagged fields
 * closed by a zero tag. Serialize writes each field that is not at its default, with its tag
 * number. Populate reads the tags back, maps each one through the PropertyMapping table to a local
 * case, and sets the matching property on an object that Create supplies. Object-valued fields and
 * list elements go through the shared remoting context, while strings, booleans, integers,
 * optional numbers and dates use RemotingUtils and the NullDate custom value. Lists and dates
 * carry a byte length prefix, remote calls are refused, and Bind and Unbind do nothing.
 */
using Base;
using System;
using System.IO;
using System.Collections.Generic;
using Eldelin;
using Zalsabex.Broker.Remoting;
using System.Linq;
using Zalsabex.Broker.Api;

/// <summary>
/// Adapter that turns a TrackQueryCriteria into a stream of tagged fields and back again. Each
/// field is written as a flex-int tag, then its value. A tag of zero ends the record.
/// </summary>
public class Eldelin_Broker_Api_TrackQueryCriteria_Adapter : ITypeAdapter
{
    /// <summary>
    /// The remoting context kept for the adapter's lifetime. Populate uses it to read every
    /// object-typed value, which means Ordering and the performer, tag, location and genre lists.
    /// Serialize uses it to write those same values. Both ends of a round trip therefore need
    /// contexts that resolve these references in a matching way.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    /// <summary>
    /// The adapter keeps only the context passed in here and holds no state for any single criteria
    /// object. One instance can therefore be reused for Create, Populate and Serialize calls on
    /// different objects.
    /// </summary>
    public Eldelin_Broker_Api_TrackQueryCriteria_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
        // Every object-typed field and list element, in both directions, goes through this one
        // context. Nothing else in the adapter refers to it.
        _cx = cx;
    }

    /// <summary>
    /// This gives the initial capacity for a list read from the wire. The element count comes from
    /// the sender, so it is clamped by the bytes left in the buffer. A huge or negative count
    /// cannot then force a large allocation. With count 1000000, a 200-byte buffer and pos 150, the
    /// capacity is 50. A negative count, or pos past the end, gives 0.
    /// </summary>
    private static int ListCapacity(int count, byte[] r, int pos)
    {
      // The capacity is only a hint. The read loops still run xlen times, so a short buffer fails
      // inside the element reader and not at this point.
      return Math.Max(0, Math.Min(count, r.Length - pos));
    }
    /// <summary>
    /// The oid is ignored. Every call returns a fresh criteria object with default values, and
    /// Populate fills it in afterwards.
    /// </summary>
    public object Create(long oid)
    {
      // Nothing from oid is used, so the object returned has whatever defaults the parameterless
      // TrackQueryCriteria constructor sets. Those defaults are what any field that Serialize left
      // out will hold after Populate runs.
      return new Zalsabex.Broker.Api.TrackQueryCriteria();
    }

    /// <summary>
    /// This reads tagged fields until it reaches the zero terminator. The tag indexes props, which
    /// maps the wire id to a LocalId. Because of that, the sender's numbering can differ from the
    /// local case numbers. Fields that are absent keep whatever value obj already holds.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
      // The cast throws InvalidCastException when obj is not a TrackQueryCriteria. That happens
      // before any byte is read, so pos stays where the caller left it.
      Zalsabex.Broker.Api.TrackQueryCriteria vobj = (Zalsabex.Broker.Api.TrackQueryCriteria)obj;
      
      // id holds the sender's tag for the current field. Tags are read with ReadFlexInt, matching
      // WriteFlexInt in Serialize, while most values use ReadInteger. Reading a tag with the wrong
      // one of these encodings would misalign every field that follows.
      int id;
      // Tag 0 is reserved as the end marker, so no real field may use id 0. The loop only stops on
      // that marker; it does not stop at the end of the buffer.
      while ((id = r.ReadFlexInt(ref pos)) != 0) {
        // An id outside the bounds of props throws IndexOutOfRangeException, and the record is not
        // read any further.
        PropertyMapping pmap = props[id];
        // The switch uses the mapped LocalId, not the raw tag. Example: take the bytes tag 3, a
        // string, tag 63, a true boolean, then tag 0, with props[3].LocalId equal to 3 and
        // props[63].LocalId equal to 63. TextFilter gets the string, IncludeHidden becomes true,
        // and the zero ends the loop.
        switch (pmap.LocalId) {
          case 1: //UiLanguage
          {
            // Each scalar case reads exactly one value and moves pos past it. If the same tag
            // shows up twice in one record, the later value overwrites the earlier one.
            vobj.UiLanguage = r.ReadString( ref pos);
            break;
          }
          // Ordering is the only single field read through the context rather than with a
          // RemotingUtils reader. The cast throws if the context returns an object of another
          // type.
          case 2: //Ordering
          {
            // Ordering is read as an object reference through the remoting context, not inline. It
            // pairs with PutObject in Serialize.
            vobj.Ordering = (TrackQueryOrdering)_cx.GetObject( r, ref pos);
            // No bytes beyond what GetObject consumed are skipped here. The next loop pass reads
            // the following tag right after the reference.
            break;
          }
          case 3: //TextFilter
          {
            vobj.TextFilter = r.ReadString( ref pos);
            break;
          }
          case 4: //TextFilterIgnoresMainPerformer
          {
            // A boolean tag sets the property to whatever value the sender wrote, false included.
            // A peer that does send false therefore overrides a true that obj already holds.
            vobj.TextFilterIgnoresMainPerformer = r.ReadBoolean( ref pos);
            break;
          }
          case 5: //TrackTitleTextFilter
          {
            // The text filter cases 5 to 10 all read one string each in the same way. Only the
            // target property differs between them.
            vobj.TrackTitleTextFilter = r.ReadString( ref pos);
            break;
          }
          case 6: //AlbumTitleTextFilter
          {
            vobj.AlbumTitleTextFilter = r.ReadString( ref pos);
            break;
          }
          case 7: //AlbumPerformedByTextFilter
          {
            vobj.AlbumPerformedByTextFilter = r.ReadString( ref pos);
            break;
          }
          case 8: //TrackMainPerformerTextFilter
          {
            vobj.TrackMainPerformerTextFilter = r.ReadString( ref pos);
            break;
          }
          case 9: //TrackComposerTextFilter
          {
            vobj.TrackComposerTextFilter = r.ReadString( ref pos);
            break;
          }
          case 10: //PathTextFilter
          {
            vobj.PathTextFilter = r.ReadString( ref pos);
            break;
          }
          case 11: //RequiresMissingItems
          {
            // RequiresMissingItems is a plain boolean read with the same single-value pattern as
            // the other flags.
            vobj.RequiresMissingItems = r.ReadBoolean( ref pos);
            break;
          }
          // The mode cases 12, 15, 18, 21, 24, 31 and 34 each read one integer with ReadInteger.
          // This matches the (int) cast written by Serialize.
          case 12: //MainPerformersMode
          {
            // The enum is cast straight from the integer with no range check. An unknown value
            // from a newer peer is kept as an undefined CriteriaMode.
            vobj.MainPerformersMode = (CriteriaMode)r.ReadInteger(ref pos);
            break;
          }
          // Case 13 fills RequireMainPerformers, the first list field. Every list case reads three
          // things in a fixed order: the byte length, the element count, and then exactly that
          // many elements. Serialize produces the same three parts, in that order, between
          // BeginLengthPrefix and EndLengthPrefix.
          case 13:
          {
            // This discards the byte length written by BeginLengthPrefix. The element count
            // follows it, and the items are read one by one rather than by skipping that many
            // bytes. The same pattern is used in every list case below.
            r.ReadInteger(ref pos);
            // xlen is read after the length and becomes the loop bound. ListCapacity is called
            // with pos already past the count. Example: xlen 3 with 40 bytes left after pos gives
            // a capacity of 3, and then three GetObject calls.
            var xlen = r.ReadInteger( ref pos);
            // The list is always replaced, never appended to. A repeated tag keeps only the last
            // list. A count of zero or less leaves an empty, non-null list, which keeps "sent
            // empty" distinct from "not sent".
            vobj.RequireMainPerformers = new List<PerformerLite>( ListCapacity( xlen, r, pos));
            // The loop runs once per counted element, whatever the byte length said. The length
            // read just before is never compared with the bytes actually used.
            for (var i = 0; i < xlen; ++i){
              // Each element is resolved by the context and cast to PerformerLite. An element of
              // another type throws InvalidCastException and abandons the rest of the record. By
              // then the partly filled list is already assigned to vobj.
              var xitem = (PerformerLite)_cx.GetObject( r, ref pos);
              vobj.RequireMainPerformers.Add( xitem);
            }
            break;
          }
          // Cases 14, 16, 17, 19, 20, 22, 23, 25 and 26 repeat the case 13 pattern for the other
          // PerformerLite lists, and only the target property changes. A change to the list layout
          // must be made in each of them and in the matching blocks in Serialize.
          case 14:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            // As in case 13, the list is assigned before its elements are read, so a failure
            // partway leaves ExcludeMainPerformers holding only the elements read so far.
            vobj.ExcludeMainPerformers = new List<PerformerLite>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              var xitem = (PerformerLite)_cx.GetObject( r, ref pos);
              vobj.ExcludeMainPerformers.Add( xitem);
            }
            break;
          }
          case 15: //PerformersMode
          {
            // PerformersMode is read like MainPerformersMode. When its tag is absent, it keeps the
            // default from Create.
            vobj.PerformersMode = (CriteriaMode)r.ReadInteger(ref pos);
            break;
          }
          case 16:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            // RequirePerformers and ExcludePerformers follow the same replace-then-fill steps as
            // the main performer lists.
            vobj.RequirePerformers = new List<PerformerLite>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              var xitem = (PerformerLite)_cx.GetObject( r, ref pos);
              vobj.RequirePerformers.Add( xitem);
            }
            break;
          }
          case 17:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            vobj.ExcludePerformers = new List<PerformerLite>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              var xitem = (PerformerLite)_cx.GetObject( r, ref pos);
              vobj.ExcludePerformers.Add( xitem);
            }
            break;
          }
          case 18: //ProductionMode
          {
            vobj.ProductionMode = (CriteriaMode)r.ReadInteger(ref pos);
            break;
          }
          case 19:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            // RequireProduction also holds PerformerLite elements, so it shares the element cast
            // used by the performer and composer lists.
            vobj.RequireProduction = new List<PerformerLite>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              var xitem = (PerformerLite)_cx.GetObject( r, ref pos);
              vobj.RequireProduction.Add( xitem);
            }
            break;
          }
          case 20:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            vobj.ExcludeProduction = new List<PerformerLite>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              var xitem = (PerformerLite)_cx.GetObject( r, ref pos);
              vobj.ExcludeProduction.Add( xitem);
            }
            break;
          }
          case 21: //ComposersMode
          {
            vobj.ComposersMode = (CriteriaMode)r.ReadInteger(ref pos);
            break;
          }
          case 22:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            // The composer lists read PerformerLite elements through the context, the same as the
            // other performer-style lists.
            vobj.RequireComposers = new List<PerformerLite>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              var xitem = (PerformerLite)_cx.GetObject( r, ref pos);
              vobj.RequireComposers.Add( xitem);
            }
            break;
          }
          case 23:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            vobj.ExcludeComposers = new List<PerformerLite>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              var xitem = (PerformerLite)_cx.GetObject( r, ref pos);
              vobj.ExcludeComposers.Add( xitem);
            }
            break;
          }
          case 24: //ConductorsMode
          {
            vobj.ConductorsMode = (CriteriaMode)r.ReadInteger(ref pos);
            break;
          }
          case 25:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            // The conductor lists use the same PerformerLite element path as the cases before
            // them.
            vobj.RequireConductors = new List<PerformerLite>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              var xitem = (PerformerLite)_cx.GetObject( r, ref pos);
              vobj.RequireConductors.Add( xitem);
            }
            break;
          }
          case 26:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            vobj.ExcludeConductors = new List<PerformerLite>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              var xitem = (PerformerLite)_cx.GetObject( r, ref pos);
              vobj.ExcludeConductors.Add( xitem);
            }
            break;
          }
          case 27:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            // TagLite elements travel through the context's object table like the performers. The
            // element cast is the only difference.
            vobj.RequireTags = new List<TagLite>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              var xitem = (TagLite)_cx.GetObject( r, ref pos);
              vobj.RequireTags.Add( xitem);
            }
            break;
          }
          case 28:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            // ExcludeTags mirrors RequireTags exactly, under its own tag number 28.
            vobj.ExcludeTags = new List<TagLite>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              var xitem = (TagLite)_cx.GetObject( r, ref pos);
              vobj.ExcludeTags.Add( xitem);
            }
            break;
          }
          case 29:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            // Location elements are cast from the context result in the same way. This cast is
            // what ties tag 29 to the Location type on the receiving side.
            vobj.RequireLocations = new List<Location>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              var xitem = (Location)_cx.GetObject( r, ref pos);
              vobj.RequireLocations.Add( xitem);
            }
            break;
          }
          case 30:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            // ExcludeLocations shares the Location element path with case 29.
            vobj.ExcludeLocations = new List<Location>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              var xitem = (Location)_cx.GetObject( r, ref pos);
              vobj.ExcludeLocations.Add( xitem);
            }
            break;
          }
          case 31: //LabelsMode
          {
            vobj.LabelsMode = (CriteriaMode)r.ReadInteger(ref pos);
            break;
          }
          case 32:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            // String lists are read inline with ReadString and not through the object table. Their
            // layout has to match WriteString in Serialize.
            vobj.RequireLabels = new List<string>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              // Each string is read inline, so its bytes follow the previous element directly,
              // with no tag for each element.
              var xitem = r.ReadString( ref pos);
              vobj.RequireLabels.Add( xitem);
            }
            break;
          }
          case 33:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            vobj.ExcludeLabels = new List<string>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              // ExcludeLabels reads its strings the same way as RequireLabels.
              var xitem = r.ReadString( ref pos);
              vobj.ExcludeLabels.Add( xitem);
            }
            break;
          }
          case 34: //GenresMode
          {
            vobj.GenresMode = (CriteriaMode)r.ReadInteger(ref pos);
            break;
          }
          case 35:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            // RequireGenres holds plain strings, while cases 37 and 38 carry GenreLite objects.
            // The two encodings cannot be swapped, so the tag alone decides which reader runs.
            vobj.RequireGenres = new List<string>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              var xitem = r.ReadString( ref pos);
              vobj.RequireGenres.Add( xitem);
            }
            break;
          }
          case 36:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            vobj.ExcludeGenres = new List<string>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              var xitem = r.ReadString( ref pos);
              vobj.ExcludeGenres.Add( xitem);
            }
            break;
          }
          case 37:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            // Genre objects are resolved through the context and cast to GenreLite, unlike the
            // string genre lists in cases 35 and 36.
            vobj.RequireGenreObjects = new List<GenreLite>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              var xitem = (GenreLite)_cx.GetObject( r, ref pos);
              vobj.RequireGenreObjects.Add( xitem);
            }
            break;
          }
          case 38:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            vobj.ExcludeGenreObjects = new List<GenreLite>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              var xitem = (GenreLite)_cx.GetObject( r, ref pos);
              vobj.ExcludeGenreObjects.Add( xitem);
            }
            break;
          }
          case 39: //MinDate
          {
            // This skips the length prefix that Serialize writes around the NullDate custom value.
            // The value's reader then consumes its own bytes.
            r.ReadInteger(ref pos);
            // The NullDate reader consumes the bytes that WriteTo produced inside the prefix. If
            // the two disagree on length, pos ends up off and every later tag is misread.
            vobj.MinDate = CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.Read( r, ref pos);
            break;
          }
          case 40: //MaxDate
          {
            r.ReadInteger(ref pos);
            // MaxDate is decoded on its own, and nothing here compares it with MinDate.
            vobj.MaxDate = CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.Read( r, ref pos);
            break;
          }
          case 41: //InvertDateRange
          {
            // InvertDateRange is an independent boolean. Nothing here ties it to MinDate or
            // MaxDate, so any combination the sender writes is accepted.
            vobj.InvertDateRange = r.ReadBoolean( ref pos);
            break;
          }
          case 42: //MinImportDate
          {
            r.ReadInteger(ref pos);
            // The import date bounds use the same prefix-then-NullDate layout as MinDate and
            // MaxDate.
            vobj.MinImportDate = CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.Read( r, ref pos);
            break;
          }
          case 43: //MaxImportDate
          {
            r.ReadInteger(ref pos);
            vobj.MaxImportDate = CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.Read( r, ref pos);
            break;
          }
          case 44: //InvertImportDateRange
          {
            vobj.InvertImportDateRange = r.ReadBoolean( ref pos);
            break;
          }
          case 45: //RequirePlayedInLastNDays
          {
            // The optional readers mirror WriteOptionalInteger and WriteOptionalDouble. No length
            // prefix is used here, unlike the dates.
            vobj.RequirePlayedInLastNDays = RemotingUtils.ReadOptionalInteger( r, ref pos);
            // Serialize writes this tag only when HasValue is true, so the value that reaches this
            // reader from that writer always has a value.
            break;
          }
          case 46: //ExcludePlayedInLastNDays
          {
            vobj.ExcludePlayedInLastNDays = RemotingUtils.ReadOptionalInteger( r, ref pos);
            break;
          }
          case 47: //RequireImportedInLastNDays
          {
            // The imported-days bounds read optional integers exactly like the played-days bounds.
            vobj.RequireImportedInLastNDays = RemotingUtils.ReadOptionalInteger( r, ref pos);
            break;
          }
          case 48: //ExcludeImportedInLastNDays
          {
            vobj.ExcludeImportedInLastNDays = RemotingUtils.ReadOptionalInteger( r, ref pos);
            break;
          }
          case 49:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            vobj.RequireRatings = new List<int>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              // Integer list elements use ReadInteger, the same encoding as the count, and are
              // stored without any range check.
              var xitem = r.ReadInteger( ref pos);
              vobj.RequireRatings.Add( xitem);
            }
            break;
          }
          case 50:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            vobj.ExcludeRatings = new List<int>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              // ExcludeRatings is read with the same integer loop as RequireRatings.
              var xitem = r.ReadInteger( ref pos);
              vobj.ExcludeRatings.Add( xitem);
            }
            break;
          }
          case 51: //RequireIsFavorite
          {
            // The Require and Exclude boolean pairs from tag 51 onward are set on their own.
            // Nothing in Populate stops both members of a pair from being true.
            vobj.RequireIsFavorite = r.ReadBoolean( ref pos);
            break;
          }
          case 52: //ExcludeIsFavorite
          {
            vobj.ExcludeIsFavorite = r.ReadBoolean( ref pos);
            break;
          }
          case 53: //RequireIsBanned
          {
            vobj.RequireIsBanned = r.ReadBoolean( ref pos);
            break;
          }
          case 54: //ExcludeIsBanned
          {
            vobj.ExcludeIsBanned = r.ReadBoolean( ref pos);
            break;
          }
          case 55: //RequireIsBannedAlbum
          {
            vobj.RequireIsBannedAlbum = r.ReadBoolean( ref pos);
            break;
          }
          case 56: //ExcludeIsBannedAlbum
          {
            vobj.ExcludeIsBannedAlbum = r.ReadBoolean( ref pos);
            break;
          }
          case 57: //RequireIsPick
          {
            vobj.RequireIsPick = r.ReadBoolean( ref pos);
            break;
          }
          case 58: //ExcludeIsPick
          {
            vobj.ExcludeIsPick = r.ReadBoolean( ref pos);
            break;
          }
          case 59: //RequireHasLyrics
          {
            vobj.RequireHasLyrics = r.ReadBoolean( ref pos);
            break;
          }
          case 60: //ExcludeHasLyrics
          {
            vobj.ExcludeHasLyrics = r.ReadBoolean( ref pos);
            break;
          }
          case 61: //RequireInTheMostPlayedN
          {
            // RequireInTheMostPlayedN uses the same optional-integer reader as the day counts.
            vobj.RequireInTheMostPlayedN = RemotingUtils.ReadOptionalInteger( r, ref pos);
            break;
          }
          case 62: //ExcludeInTheMostPlayedN
          {
            vobj.ExcludeInTheMostPlayedN = RemotingUtils.ReadOptionalInteger( r, ref pos);
            break;
          }
          case 63: //IncludeHidden
          {
            // IncludeHidden and RequireHidden are separate booleans, and each is set only from its
            // own tag.
            vobj.IncludeHidden = r.ReadBoolean( ref pos);
            break;
          }
          case 64: //RequireHidden
          {
            vobj.RequireHidden = r.ReadBoolean( ref pos);
            break;
          }
          case 65: //RequireIsLive
          {
            vobj.RequireIsLive = r.ReadBoolean( ref pos);
            break;
          }
          case 66: //ExcludeIsLive
          {
            vobj.ExcludeIsLive = r.ReadBoolean( ref pos);
            break;
          }
          case 67: //RequireIsTidal
          {
            vobj.RequireIsTidal = r.ReadBoolean( ref pos);
            break;
          }
          case 68: //ExcludeIsTidal
          {
            vobj.ExcludeIsTidal = r.ReadBoolean( ref pos);
            break;
          }
          case 69: //RequireIsQobuz
          {
            vobj.RequireIsQobuz = r.ReadBoolean( ref pos);
            break;
          }
          case 70: //ExcludeIsQobuz
          {
            vobj.ExcludeIsQobuz = r.ReadBoolean( ref pos);
            break;
          }
          case 71: //RequireIsLossy
          {
            vobj.RequireIsLossy = r.ReadBoolean( ref pos);
            break;
          }
          case 72: //ExcludeIsLossy
          {
            vobj.ExcludeIsLossy = r.ReadBoolean( ref pos);
            break;
          }
          case 73: //RequireIsLossless
          {
            vobj.RequireIsLossless = r.ReadBoolean( ref pos);
            break;
          }
          case 74: //ExcludeIsLossless
          {
            vobj.ExcludeIsLossless = r.ReadBoolean( ref pos);
            break;
          }
          case 75: //RequireIsMQA
          {
            vobj.RequireIsMQA = r.ReadBoolean( ref pos);
            break;
          }
          case 76: //ExcludeIsMQA
          {
            vobj.ExcludeIsMQA = r.ReadBoolean( ref pos);
            break;
          }
          case 77: //RequireIsLocal
          {
            // RequireIsLocal and ExcludeIsLocal are read with the same single-boolean pattern as
            // the flags before them.
            vobj.RequireIsLocal = r.ReadBoolean( ref pos);
            break;
          }
          case 78: //ExcludeIsLocal
          {
            vobj.ExcludeIsLocal = r.ReadBoolean( ref pos);
            break;
          }
          case 79: //MinPlayCount
          {
            // MinPlayCount and MaxPlayCount are read independently, so nothing here stops the
            // minimum from exceeding the maximum.
            vobj.MinPlayCount = RemotingUtils.ReadOptionalInteger( r, ref pos);
            break;
          }
          case 80: //MaxPlayCount
          {
            vobj.MaxPlayCount = RemotingUtils.ReadOptionalInteger( r, ref pos);
            break;
          }
          case 81: //RequireIsExportSupported
          {
            vobj.RequireIsExportSupported = r.ReadBoolean( ref pos);
            break;
          }
          case 82: //ExcludeIsExportSupported
          {
            vobj.ExcludeIsExportSupported = r.ReadBoolean( ref pos);
            break;
          }
          case 83: //RequireIsAvailable
          {
            vobj.RequireIsAvailable = r.ReadBoolean( ref pos);
            break;
          }
          case 84: //ExcludeIsAvailable
          {
            vobj.ExcludeIsAvailable = r.ReadBoolean( ref pos);
            break;
          }
          case 85:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            // Sample rates are read as plain integers in wire order, in the same loop shape as the
            // ratings.
            vobj.RequireSampleRates = new List<int>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              var xitem = r.ReadInteger( ref pos);
              vobj.RequireSampleRates.Add( xitem);
            }
            break;
          }
          case 86:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            vobj.ExcludeSampleRates = new List<int>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              var xitem = r.ReadInteger( ref pos);
              vobj.ExcludeSampleRates.Add( xitem);
            }
            break;
          }
          case 87: //MinLossyBitRate
          {
            vobj.MinLossyBitRate = RemotingUtils.ReadOptionalInteger( r, ref pos);
            break;
          }
          case 88: //MaxLossyBitRate
          {
            // MaxLossyBitRate pairs with MinLossyBitRate only by name; each is read from its own
            // tag.
            vobj.MaxLossyBitRate = RemotingUtils.ReadOptionalInteger( r, ref pos);
            break;
          }
          case 89: //MinLoudnessRange
          {
            // The loudness bounds are the only double-valued fields. Their optional-double reader
            // must match WriteOptionalDouble in Serialize.
            vobj.MinLoudnessRange = RemotingUtils.ReadOptionalDouble( r, ref pos);
            break;
          }
          case 90: //MaxLoudnessRange
          {
            vobj.MaxLoudnessRange = RemotingUtils.ReadOptionalDouble( r, ref pos);
            break;
          }
          case 91:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            // Bits-per-sample values use the integer list loop, like sample rates.
            vobj.RequireBitsPerSample = new List<int>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              var xitem = r.ReadInteger( ref pos);
              vobj.RequireBitsPerSample.Add( xitem);
            }
            break;
          }
          case 92:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            vobj.ExcludeBitsPerSample = new List<int>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              var xitem = r.ReadInteger( ref pos);
              vobj.ExcludeBitsPerSample.Add( xitem);
            }
            break;
          }
          case 93:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            // Channel layouts are string lists read inline with ReadString, the same way as labels
            // and genres.
            vobj.RequireChannelLayout = new List<string>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              var xitem = r.ReadString( ref pos);
              vobj.RequireChannelLayout.Add( xitem);
            }
            break;
          }
          case 94:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            vobj.ExcludeChannelLayout = new List<string>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              var xitem = r.ReadString( ref pos);
              vobj.ExcludeChannelLayout.Add( xitem);
            }
            break;
          }
          case 95:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            // The capacity hint uses the same clamp as the other lists, even though each element
            // here is an integer cast to the enum.
            vobj.RequireFileFormats = new List<Zalsabex.Broker.Api.FileFormat>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              // File formats travel as plain integers and are cast back without validation. Both
              // ends must agree on the FileFormat numbering.
              var xitem = (Zalsabex.Broker.Api.FileFormat)r.ReadInteger(ref pos);
              // Values outside the defined FileFormat members are still added, so the list can
              // hold numbers the local enum does not name.
              vobj.RequireFileFormats.Add( xitem);
            }
            break;
          }
          case 96:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            vobj.ExcludeFileFormats = new List<Zalsabex.Broker.Api.FileFormat>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              var xitem = (Zalsabex.Broker.Api.FileFormat)r.ReadInteger(ref pos);
              vobj.ExcludeFileFormats.Add( xitem);
            }
            break;
          }
          case 97: //RequireInDirectory
          {
            // RequireInDirectory is a single string, not a list, and is read like the text
            // filters.
            vobj.RequireInDirectory = r.ReadString( ref pos);
            break;
          }
          case 98: //RequireIsIdentified
          {
            // The identified and corrupt flags from tag 98 onward are single booleans, like the
            // earlier pairs.
            vobj.RequireIsIdentified = r.ReadBoolean( ref pos);
            break;
          }
          case 99: //ExcludeIsIdentified
          {
            vobj.ExcludeIsIdentified = r.ReadBoolean( ref pos);
            break;
          }
          case 100: //RequireIsCorrupt
          {
            vobj.RequireIsCorrupt = r.ReadBoolean( ref pos);
            break;
          }
          case 101: //ExcludeIsCorrupt
          {
            vobj.ExcludeIsCorrupt = r.ReadBoolean( ref pos);
            break;
          }
          case 102:
          {
            r.ReadInteger(ref pos);
            var xlen = r.ReadInteger( ref pos);
            // LanguagePreferences is the last case. It keeps the wire order, because elements are
            // appended in the order they are read.
            vobj.LanguagePreferences = new List<string>( ListCapacity( xlen, r, pos));
            for (var i = 0; i < xlen; ++i){
              var xitem = r.ReadString( ref pos);
              vobj.LanguagePreferences.Add( xitem);
            }
            break;
          }
          // Example: if a sender writes a tag whose props entry has a LocalId with no case here,
          // pmap.Skip moves pos over that value, and the loop then reads the next tag.
          default:
          {
            // Ids with no local case are skipped using the mapping's own skip rule. This lets a
            // peer with extra fields still be read. Only the position advances, and the object is
            // not changed.
            pmap.Skip(r, ref pos);
            break;
          }
        }
      }
      
      // On return, pos points at the first byte after the zero tag, so the caller can keep reading
      // from the same buffer.
      return;
    }
    /// <summary>
    /// This writes only the fields that differ from their defaults. False booleans, zero modes,
    /// null references and nullables without a value are all omitted. The reader then leaves those
    /// at whatever Create produced. The tag numbers must match the LocalId cases in Populate.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
      // Fields are written straight to the stream in ascending tag order from 1 to 102. Populate
      // does not depend on that order, because it dispatches on each tag.
      Zalsabex.Broker.Api.TrackQueryCriteria vobj = (Zalsabex.Broker.Api.TrackQueryCriteria)obj;
      
      // For strings, only null counts as absent, so an empty string is still written with its tag.
      if (null != vobj.UiLanguage) {
        RemotingUtils.WriteFlexInt( 1, stream); //UiLanguage
        RemotingUtils.WriteString( vobj.UiLanguage, stream);
      }
      // Ordering is written only when set. A receiver that starts from Create then keeps its own
      // default for Ordering.
      if (null != vobj.Ordering) {
        RemotingUtils.WriteFlexInt( 2, stream); //Ordering
        // The Ordering object is handed to the context, which writes the form that GetObject reads
        // back in Populate case 2.
        _cx.PutObject( vobj.Ordering, stream, false);
      }
      if (null != vobj.TextFilter) {
        RemotingUtils.WriteFlexInt( 3, stream); //TextFilter
        RemotingUtils.WriteString( vobj.TextFilter, stream);
      }
      // A false boolean is never written, so the value that goes on the wire is always true. The
      // receiver cannot tell "false" from "not sent".
      if (vobj.TextFilterIgnoresMainPerformer) {
        RemotingUtils.WriteFlexInt( 4, stream); //TextFilterIgnoresMainPerformer
        RemotingUtils.WriteBoolean( vobj.TextFilterIgnoresMainPerformer, stream);
      }
      // Each text filter block writes its tag and then the string. This is the two-part layout
      // that Populate cases 5 to 10 expect.
      if (null != vobj.TrackTitleTextFilter) {
        RemotingUtils.WriteFlexInt( 5, stream); //TrackTitleTextFilter
        RemotingUtils.WriteString( vobj.TrackTitleTextFilter, stream);
      }
      if (null != vobj.AlbumTitleTextFilter) {
        RemotingUtils.WriteFlexInt( 6, stream); //AlbumTitleTextFilter
        RemotingUtils.WriteString( vobj.AlbumTitleTextFilter, stream);
      }
      if (null != vobj.AlbumPerformedByTextFilter) {
        RemotingUtils.WriteFlexInt( 7, stream); //AlbumPerformedByTextFilter
        RemotingUtils.WriteString( vobj.AlbumPerformedByTextFilter, stream);
      }
      if (null != vobj.TrackMainPerformerTextFilter) {
        RemotingUtils.WriteFlexInt( 8, stream); //TrackMainPerformerTextFilter
        RemotingUtils.WriteString( vobj.TrackMainPerformerTextFilter, stream);
      }
      if (null != vobj.TrackComposerTextFilter) {
        RemotingUtils.WriteFlexInt( 9, stream); //TrackComposerTextFilter
        RemotingUtils.WriteString( vobj.TrackComposerTextFilter, stream);
      }
      if (null != vobj.PathTextFilter) {
        RemotingUtils.WriteFlexInt( 10, stream); //PathTextFilter
        RemotingUtils.WriteString( vobj.PathTextFilter, stream);
      }
      if (vobj.RequiresMissingItems) {
        RemotingUtils.WriteFlexInt( 11, stream); //RequiresMissingItems
        RemotingUtils.WriteBoolean( vobj.RequiresMissingItems, stream);
      }
      // Mode zero counts as the default and is not sent. A receiver that starts from Create sees
      // it as zero in either case.
      if (0 != vobj.MainPerformersMode) {
        RemotingUtils.WriteFlexInt( 12, stream); //MainPerformersMode
        // The enum is written as its integer value, and Populate casts that integer back.
        // Renumbering CriteriaMode members therefore changes what values sent between peers mean.
        RemotingUtils.WriteInteger( (int)vobj.MainPerformersMode, stream);
      }
      // An empty but non-null list is still written, with count 0. This keeps it distinct from
      // null when it is read back.
      if (null != vobj.RequireMainPerformers) {
        // The tag is written before BeginLengthPrefix, so the prefixed byte length covers only the
        // count and the elements, not the tag.
        RemotingUtils.WriteFlexInt( 13, stream); //RequireMainPerformers
        // This reserves room for a byte length of the list body. EndLengthPrefix fills it in once
        // the items are written, so that a reader that does not know the field can skip it in one
        // step.
        var xoffs = stream.BeginLengthPrefix();
        // The count is written inside the prefixed region, and Populate uses it as its loop bound.
        RemotingUtils.WriteInteger( vobj.RequireMainPerformers.Count, stream);
        // Elements are written in list order, and Populate appends them back in that same order.
        foreach( var xitem in vobj.RequireMainPerformers){
          // Every element goes through the context's object table. Null items are passed on to
          // PutObject without a check.
          _cx.PutObject( xitem, stream, false);
        }
        // EndLengthPrefix must receive the offset that BeginLengthPrefix returned for this same
        // list. Each list block keeps its own xoffs for that pairing.
        stream.EndLengthPrefix( xoffs);
      }
      if (null != vobj.ExcludeMainPerformers) {
        RemotingUtils.WriteFlexInt( 14, stream); //ExcludeMainPerformers
        // Every list block repeats this Begin, count, elements, End sequence. A block that skipped
        // any step would break the three-part read in Populate.
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.ExcludeMainPerformers.Count, stream);
        foreach( var xitem in vobj.ExcludeMainPerformers){
          _cx.PutObject( xitem, stream, false);
        }
        stream.EndLengthPrefix( xoffs);
      }
      if (0 != vobj.PerformersMode) {
        RemotingUtils.WriteFlexInt( 15, stream); //PerformersMode
        RemotingUtils.WriteInteger( (int)vobj.PerformersMode, stream);
      }
      if (null != vobj.RequirePerformers) {
        RemotingUtils.WriteFlexInt( 16, stream); //RequirePerformers
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.RequirePerformers.Count, stream);
        foreach( var xitem in vobj.RequirePerformers){
          _cx.PutObject( xitem, stream, false);
        }
        stream.EndLengthPrefix( xoffs);
      }
      if (null != vobj.ExcludePerformers) {
        RemotingUtils.WriteFlexInt( 17, stream); //ExcludePerformers
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.ExcludePerformers.Count, stream);
        foreach( var xitem in vobj.ExcludePerformers){
          _cx.PutObject( xitem, stream, false);
        }
        stream.EndLengthPrefix( xoffs);
      }
      // ProductionMode, like the other modes, is written only when it is not zero.
      if (0 != vobj.ProductionMode) {
        RemotingUtils.WriteFlexInt( 18, stream); //ProductionMode
        RemotingUtils.WriteInteger( (int)vobj.ProductionMode, stream);
      }
      if (null != vobj.RequireProduction) {
        RemotingUtils.WriteFlexInt( 19, stream); //RequireProduction
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.RequireProduction.Count, stream);
        foreach( var xitem in vobj.RequireProduction){
          _cx.PutObject( xitem, stream, false);
        }
        stream.EndLengthPrefix( xoffs);
      }
      if (null != vobj.ExcludeProduction) {
        RemotingUtils.WriteFlexInt( 20, stream); //ExcludeProduction
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.ExcludeProduction.Count, stream);
        foreach( var xitem in vobj.ExcludeProduction){
          _cx.PutObject( xitem, stream, false);
        }
        stream.EndLengthPrefix( xoffs);
      }
      if (0 != vobj.ComposersMode) {
        RemotingUtils.WriteFlexInt( 21, stream); //ComposersMode
        RemotingUtils.WriteInteger( (int)vobj.ComposersMode, stream);
      }
      if (null != vobj.RequireComposers) {
        RemotingUtils.WriteFlexInt( 22, stream); //RequireComposers
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.RequireComposers.Count, stream);
        foreach( var xitem in vobj.RequireComposers){
          _cx.PutObject( xitem, stream, false);
        }
        stream.EndLengthPrefix( xoffs);
      }
      if (null != vobj.ExcludeComposers) {
        RemotingUtils.WriteFlexInt( 23, stream); //ExcludeComposers
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.ExcludeComposers.Count, stream);
        foreach( var xitem in vobj.ExcludeComposers){
          _cx.PutObject( xitem, stream, false);
        }
        stream.EndLengthPrefix( xoffs);
      }
      if (0 != vobj.ConductorsMode) {
        RemotingUtils.WriteFlexInt( 24, stream); //ConductorsMode
        RemotingUtils.WriteInteger( (int)vobj.ConductorsMode, stream);
      }
      if (null != vobj.RequireConductors) {
        RemotingUtils.WriteFlexInt( 25, stream); //RequireConductors
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.RequireConductors.Count, stream);
        foreach( var xitem in vobj.RequireConductors){
          _cx.PutObject( xitem, stream, false);
        }
        stream.EndLengthPrefix( xoffs);
      }
      if (null != vobj.ExcludeConductors) {
        RemotingUtils.WriteFlexInt( 26, stream); //ExcludeConductors
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.ExcludeConductors.Count, stream);
        foreach( var xitem in vobj.ExcludeConductors){
          _cx.PutObject( xitem, stream, false);
        }
        stream.EndLengthPrefix( xoffs);
      }
      // TagLite elements go through PutObject, matching the GetObject reads in cases 27 and 28.
      if (null != vobj.RequireTags) {
        RemotingUtils.WriteFlexInt( 27, stream); //RequireTags
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.RequireTags.Count, stream);
        foreach( var xitem in vobj.RequireTags){
          _cx.PutObject( xitem, stream, false);
        }
        stream.EndLengthPrefix( xoffs);
      }
      if (null != vobj.ExcludeTags) {
        RemotingUtils.WriteFlexInt( 28, stream); //ExcludeTags
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.ExcludeTags.Count, stream);
        foreach( var xitem in vobj.ExcludeTags){
          _cx.PutObject( xitem, stream, false);
        }
        stream.EndLengthPrefix( xoffs);
      }
      // Location lists use the same object-table path as the performer lists.
      if (null != vobj.RequireLocations) {
        RemotingUtils.WriteFlexInt( 29, stream); //RequireLocations
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.RequireLocations.Count, stream);
        foreach( var xitem in vobj.RequireLocations){
          _cx.PutObject( xitem, stream, false);
        }
        stream.EndLengthPrefix( xoffs);
      }
      if (null != vobj.ExcludeLocations) {
        RemotingUtils.WriteFlexInt( 30, stream); //ExcludeLocations
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.ExcludeLocations.Count, stream);
        foreach( var xitem in vobj.ExcludeLocations){
          _cx.PutObject( xitem, stream, false);
        }
        stream.EndLengthPrefix( xoffs);
      }
      if (0 != vobj.LabelsMode) {
        RemotingUtils.WriteFlexInt( 31, stream); //LabelsMode
        RemotingUtils.WriteInteger( (int)vobj.LabelsMode, stream);
      }
      if (null != vobj.RequireLabels) {
        RemotingUtils.WriteFlexInt( 32, stream); //RequireLabels
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.RequireLabels.Count, stream);
        foreach( var xitem in vobj.RequireLabels){
          // Each string element is written inline with WriteString, matching ReadString in
          // Populate cases 32 and 33.
          RemotingUtils.WriteString( xitem, stream);
        }
        stream.EndLengthPrefix( xoffs);
      }
      if (null != vobj.ExcludeLabels) {
        RemotingUtils.WriteFlexInt( 33, stream); //ExcludeLabels
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.ExcludeLabels.Count, stream);
        foreach( var xitem in vobj.ExcludeLabels){
          RemotingUtils.WriteString( xitem, stream);
        }
        stream.EndLengthPrefix( xoffs);
      }
      if (0 != vobj.GenresMode) {
        RemotingUtils.WriteFlexInt( 34, stream); //GenresMode
        RemotingUtils.WriteInteger( (int)vobj.GenresMode, stream);
      }
      // RequireGenres writes plain strings. It is kept apart from RequireGenreObjects, which
      // writes objects under tag 37.
      if (null != vobj.RequireGenres) {
        RemotingUtils.WriteFlexInt( 35, stream); //RequireGenres
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.RequireGenres.Count, stream);
        foreach( var xitem in vobj.RequireGenres){
          RemotingUtils.WriteString( xitem, stream);
        }
        stream.EndLengthPrefix( xoffs);
      }
      if (null != vobj.ExcludeGenres) {
        RemotingUtils.WriteFlexInt( 36, stream); //ExcludeGenres
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.ExcludeGenres.Count, stream);
        foreach( var xitem in vobj.ExcludeGenres){
          RemotingUtils.WriteString( xitem, stream);
        }
        stream.EndLengthPrefix( xoffs);
      }
      // GenreLite elements are written through the context, matching the GenreLite cast in
      // Populate case 37.
      if (null != vobj.RequireGenreObjects) {
        RemotingUtils.WriteFlexInt( 37, stream); //RequireGenreObjects
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.RequireGenreObjects.Count, stream);
        foreach( var xitem in vobj.RequireGenreObjects){
          _cx.PutObject( xitem, stream, false);
        }
        stream.EndLengthPrefix( xoffs);
      }
      if (null != vobj.ExcludeGenreObjects) {
        RemotingUtils.WriteFlexInt( 38, stream); //ExcludeGenreObjects
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.ExcludeGenreObjects.Count, stream);
        foreach( var xitem in vobj.ExcludeGenreObjects){
          _cx.PutObject( xitem, stream, false);
        }
        stream.EndLengthPrefix( xoffs);
      }
      // Dates are wrapped in a length prefix, unlike the other scalars. This lets Populate skip
      // the prefix and lets unknown-field skipping step over the custom encoding.
      if (vobj.MinDate != null) {
        RemotingUtils.WriteFlexInt( 39, stream); //MinDate
        var xoffs = stream.BeginLengthPrefix();
        // WriteTo produces the NullDate encoding that the custom value's Read consumes in
        // Populate.
        CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.WriteTo(vobj.MinDate, stream);
        stream.EndLengthPrefix( xoffs);
      }
      if (vobj.MaxDate != null) {
        RemotingUtils.WriteFlexInt( 40, stream); //MaxDate
        var xoffs = stream.BeginLengthPrefix();
        CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.WriteTo(vobj.MaxDate, stream);
        stream.EndLengthPrefix( xoffs);
      }
      if (vobj.InvertDateRange) {
        RemotingUtils.WriteFlexInt( 41, stream); //InvertDateRange
        RemotingUtils.WriteBoolean( vobj.InvertDateRange, stream);
      }
      // The import dates use the same prefixed NullDate layout as MinDate and MaxDate.
      if (vobj.MinImportDate != null) {
        RemotingUtils.WriteFlexInt( 42, stream); //MinImportDate
        var xoffs = stream.BeginLengthPrefix();
        CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.WriteTo(vobj.MinImportDate, stream);
        stream.EndLengthPrefix( xoffs);
      }
      if (vobj.MaxImportDate != null) {
        RemotingUtils.WriteFlexInt( 43, stream); //MaxImportDate
        var xoffs = stream.BeginLengthPrefix();
        CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.WriteTo(vobj.MaxImportDate, stream);
        stream.EndLengthPrefix( xoffs);
      }
      // InvertImportDateRange is written only when true, separately from the import date bounds.
      if (vobj.InvertImportDateRange) {
        RemotingUtils.WriteFlexInt( 44, stream); //InvertImportDateRange
        RemotingUtils.WriteBoolean( vobj.InvertImportDateRange, stream);
      }
      if (vobj.RequirePlayedInLastNDays.HasValue) {
        RemotingUtils.WriteFlexInt( 45, stream); //RequirePlayedInLastNDays
        // The HasValue check already excludes null, so the optional writer always receives a value
        // here.
        RemotingUtils.WriteOptionalInteger( vobj.RequirePlayedInLastNDays, stream);
      }
      // Each optional integer below is written only when HasValue is true, so an unset bound is
      // never sent.
      if (vobj.ExcludePlayedInLastNDays.HasValue) {
        RemotingUtils.WriteFlexInt( 46, stream); //ExcludePlayedInLastNDays
        RemotingUtils.WriteOptionalInteger( vobj.ExcludePlayedInLastNDays, stream);
      }
      if (vobj.RequireImportedInLastNDays.HasValue) {
        RemotingUtils.WriteFlexInt( 47, stream); //RequireImportedInLastNDays
        RemotingUtils.WriteOptionalInteger( vobj.RequireImportedInLastNDays, stream);
      }
      if (vobj.ExcludeImportedInLastNDays.HasValue) {
        RemotingUtils.WriteFlexInt( 48, stream); //ExcludeImportedInLastNDays
        RemotingUtils.WriteOptionalInteger( vobj.ExcludeImportedInLastNDays, stream);
      }
      if (null != vobj.RequireRatings) {
        RemotingUtils.WriteFlexInt( 49, stream); //RequireRatings
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.RequireRatings.Count, stream);
        foreach( var xitem in vobj.RequireRatings){
          // Rating values are written as they stand with WriteInteger, in list order, and read
          // back in that order by cases 49 and 50.
          RemotingUtils.WriteInteger( xitem, stream);
        }
        stream.EndLengthPrefix( xoffs);
      }
      if (null != vobj.ExcludeRatings) {
        RemotingUtils.WriteFlexInt( 50, stream); //ExcludeRatings
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.ExcludeRatings.Count, stream);
        foreach( var xitem in vobj.ExcludeRatings){
          RemotingUtils.WriteInteger( xitem, stream);
        }
        stream.EndLengthPrefix( xoffs);
      }
      // The Require and Exclude boolean pairs are written independently. If both are true, both
      // tags are sent.
      if (vobj.RequireIsFavorite) {
        RemotingUtils.WriteFlexInt( 51, stream); //RequireIsFavorite
        RemotingUtils.WriteBoolean( vobj.RequireIsFavorite, stream);
      }
      if (vobj.ExcludeIsFavorite) {
        RemotingUtils.WriteFlexInt( 52, stream); //ExcludeIsFavorite
        RemotingUtils.WriteBoolean( vobj.ExcludeIsFavorite, stream);
      }
      if (vobj.RequireIsBanned) {
        RemotingUtils.WriteFlexInt( 53, stream); //RequireIsBanned
        RemotingUtils.WriteBoolean( vobj.RequireIsBanned, stream);
      }
      if (vobj.ExcludeIsBanned) {
        RemotingUtils.WriteFlexInt( 54, stream); //ExcludeIsBanned
        RemotingUtils.WriteBoolean( vobj.ExcludeIsBanned, stream);
      }
      if (vobj.RequireIsBannedAlbum) {
        RemotingUtils.WriteFlexInt( 55, stream); //RequireIsBannedAlbum
        RemotingUtils.WriteBoolean( vobj.RequireIsBannedAlbum, stream);
      }
      if (vobj.ExcludeIsBannedAlbum) {
        RemotingUtils.WriteFlexInt( 56, stream); //ExcludeIsBannedAlbum
        RemotingUtils.WriteBoolean( vobj.ExcludeIsBannedAlbum, stream);
      }
      if (vobj.RequireIsPick) {
        RemotingUtils.WriteFlexInt( 57, stream); //RequireIsPick
        RemotingUtils.WriteBoolean( vobj.RequireIsPick, stream);
      }
      if (vobj.ExcludeIsPick) {
        RemotingUtils.WriteFlexInt( 58, stream); //ExcludeIsPick
        RemotingUtils.WriteBoolean( vobj.ExcludeIsPick, stream);
      }
      if (vobj.RequireHasLyrics) {
        RemotingUtils.WriteFlexInt( 59, stream); //RequireHasLyrics
        RemotingUtils.WriteBoolean( vobj.RequireHasLyrics, stream);
      }
      if (vobj.ExcludeHasLyrics) {
        RemotingUtils.WriteFlexInt( 60, stream); //ExcludeHasLyrics
        RemotingUtils.WriteBoolean( vobj.ExcludeHasLyrics, stream);
      }
      // The most-played bounds follow the same HasValue rule as the day counts.
      if (vobj.RequireInTheMostPlayedN.HasValue) {
        RemotingUtils.WriteFlexInt( 61, stream); //RequireInTheMostPlayedN
        RemotingUtils.WriteOptionalInteger( vobj.RequireInTheMostPlayedN, stream);
      }
      if (vobj.ExcludeInTheMostPlayedN.HasValue) {
        RemotingUtils.WriteFlexInt( 62, stream); //ExcludeInTheMostPlayedN
        RemotingUtils.WriteOptionalInteger( vobj.ExcludeInTheMostPlayedN, stream);
      }
      // IncludeHidden and RequireHidden are checked and written separately, so either or both can
      // be sent.
      if (vobj.IncludeHidden) {
        RemotingUtils.WriteFlexInt( 63, stream); //IncludeHidden
        RemotingUtils.WriteBoolean( vobj.IncludeHidden, stream);
      }
      if (vobj.RequireHidden) {
        RemotingUtils.WriteFlexInt( 64, stream); //RequireHidden
        RemotingUtils.WriteBoolean( vobj.RequireHidden, stream);
      }
      if (vobj.RequireIsLive) {
        RemotingUtils.WriteFlexInt( 65, stream); //RequireIsLive
        RemotingUtils.WriteBoolean( vobj.RequireIsLive, stream);
      }
      if (vobj.ExcludeIsLive) {
        RemotingUtils.WriteFlexInt( 66, stream); //ExcludeIsLive
        RemotingUtils.WriteBoolean( vobj.ExcludeIsLive, stream);
      }
      if (vobj.RequireIsTidal) {
        RemotingUtils.WriteFlexInt( 67, stream); //RequireIsTidal
        RemotingUtils.WriteBoolean( vobj.RequireIsTidal, stream);
      }
      if (vobj.ExcludeIsTidal) {
        RemotingUtils.WriteFlexInt( 68, stream); //ExcludeIsTidal
        RemotingUtils.WriteBoolean( vobj.ExcludeIsTidal, stream);
      }
      if (vobj.RequireIsQobuz) {
        RemotingUtils.WriteFlexInt( 69, stream); //RequireIsQobuz
        RemotingUtils.WriteBoolean( vobj.RequireIsQobuz, stream);
      }
      if (vobj.ExcludeIsQobuz) {
        RemotingUtils.WriteFlexInt( 70, stream); //ExcludeIsQobuz
        RemotingUtils.WriteBoolean( vobj.ExcludeIsQobuz, stream);
      }
      if (vobj.RequireIsLossy) {
        RemotingUtils.WriteFlexInt( 71, stream); //RequireIsLossy
        RemotingUtils.WriteBoolean( vobj.RequireIsLossy, stream);
      }
      if (vobj.ExcludeIsLossy) {
        RemotingUtils.WriteFlexInt( 72, stream); //ExcludeIsLossy
        RemotingUtils.WriteBoolean( vobj.ExcludeIsLossy, stream);
      }
      if (vobj.RequireIsLossless) {
        RemotingUtils.WriteFlexInt( 73, stream); //RequireIsLossless
        RemotingUtils.WriteBoolean( vobj.RequireIsLossless, stream);
      }
      if (vobj.ExcludeIsLossless) {
        RemotingUtils.WriteFlexInt( 74, stream); //ExcludeIsLossless
        RemotingUtils.WriteBoolean( vobj.ExcludeIsLossless, stream);
      }
      if (vobj.RequireIsMQA) {
        RemotingUtils.WriteFlexInt( 75, stream); //RequireIsMQA
        RemotingUtils.WriteBoolean( vobj.RequireIsMQA, stream);
      }
      if (vobj.ExcludeIsMQA) {
        RemotingUtils.WriteFlexInt( 76, stream); //ExcludeIsMQA
        RemotingUtils.WriteBoolean( vobj.ExcludeIsMQA, stream);
      }
      if (vobj.RequireIsLocal) {
        RemotingUtils.WriteFlexInt( 77, stream); //RequireIsLocal
        RemotingUtils.WriteBoolean( vobj.RequireIsLocal, stream);
      }
      if (vobj.ExcludeIsLocal) {
        RemotingUtils.WriteFlexInt( 78, stream); //ExcludeIsLocal
        RemotingUtils.WriteBoolean( vobj.ExcludeIsLocal, stream);
      }
      // Play count bounds are sent only when set, and Populate reads them with
      // ReadOptionalInteger.
      if (vobj.MinPlayCount.HasValue) {
        RemotingUtils.WriteFlexInt( 79, stream); //MinPlayCount
        RemotingUtils.WriteOptionalInteger( vobj.MinPlayCount, stream);
      }
      if (vobj.MaxPlayCount.HasValue) {
        RemotingUtils.WriteFlexInt( 80, stream); //MaxPlayCount
        RemotingUtils.WriteOptionalInteger( vobj.MaxPlayCount, stream);
      }
      if (vobj.RequireIsExportSupported) {
        RemotingUtils.WriteFlexInt( 81, stream); //RequireIsExportSupported
        RemotingUtils.WriteBoolean( vobj.RequireIsExportSupported, stream);
      }
      if (vobj.ExcludeIsExportSupported) {
        RemotingUtils.WriteFlexInt( 82, stream); //ExcludeIsExportSupported
        RemotingUtils.WriteBoolean( vobj.ExcludeIsExportSupported, stream);
      }
      if (vobj.RequireIsAvailable) {
        RemotingUtils.WriteFlexInt( 83, stream); //RequireIsAvailable
        RemotingUtils.WriteBoolean( vobj.RequireIsAvailable, stream);
      }
      if (vobj.ExcludeIsAvailable) {
        RemotingUtils.WriteFlexInt( 84, stream); //ExcludeIsAvailable
        RemotingUtils.WriteBoolean( vobj.ExcludeIsAvailable, stream);
      }
      // Sample rate lists use the integer list layout, with the count first and then one integer
      // per element.
      if (null != vobj.RequireSampleRates) {
        RemotingUtils.WriteFlexInt( 85, stream); //RequireSampleRates
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.RequireSampleRates.Count, stream);
        foreach( var xitem in vobj.RequireSampleRates){
          RemotingUtils.WriteInteger( xitem, stream);
        }
        stream.EndLengthPrefix( xoffs);
      }
      if (null != vobj.ExcludeSampleRates) {
        RemotingUtils.WriteFlexInt( 86, stream); //ExcludeSampleRates
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.ExcludeSampleRates.Count, stream);
        foreach( var xitem in vobj.ExcludeSampleRates){
          RemotingUtils.WriteInteger( xitem, stream);
        }
        stream.EndLengthPrefix( xoffs);
      }
      // The lossy bit rate bounds follow the same HasValue rule as the other optional integers.
      if (vobj.MinLossyBitRate.HasValue) {
        RemotingUtils.WriteFlexInt( 87, stream); //MinLossyBitRate
        RemotingUtils.WriteOptionalInteger( vobj.MinLossyBitRate, stream);
      }
      if (vobj.MaxLossyBitRate.HasValue) {
        RemotingUtils.WriteFlexInt( 88, stream); //MaxLossyBitRate
        RemotingUtils.WriteOptionalInteger( vobj.MaxLossyBitRate, stream);
      }
      if (vobj.MinLoudnessRange.HasValue) {
        RemotingUtils.WriteFlexInt( 89, stream); //MinLoudnessRange
        // Optional doubles use WriteOptionalDouble, which Populate pairs with ReadOptionalDouble
        // in cases 89 and 90.
        RemotingUtils.WriteOptionalDouble( vobj.MinLoudnessRange, stream);
      }
      if (vobj.MaxLoudnessRange.HasValue) {
        RemotingUtils.WriteFlexInt( 90, stream); //MaxLoudnessRange
        RemotingUtils.WriteOptionalDouble( vobj.MaxLoudnessRange, stream);
      }
      if (null != vobj.RequireBitsPerSample) {
        RemotingUtils.WriteFlexInt( 91, stream); //RequireBitsPerSample
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.RequireBitsPerSample.Count, stream);
        foreach( var xitem in vobj.RequireBitsPerSample){
          RemotingUtils.WriteInteger( xitem, stream);
        }
        stream.EndLengthPrefix( xoffs);
      }
      if (null != vobj.ExcludeBitsPerSample) {
        RemotingUtils.WriteFlexInt( 92, stream); //ExcludeBitsPerSample
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.ExcludeBitsPerSample.Count, stream);
        foreach( var xitem in vobj.ExcludeBitsPerSample){
          RemotingUtils.WriteInteger( xitem, stream);
        }
        stream.EndLengthPrefix( xoffs);
      }
      // Channel layout lists are string lists written inline, like labels and genres.
      if (null != vobj.RequireChannelLayout) {
        RemotingUtils.WriteFlexInt( 93, stream); //RequireChannelLayout
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.RequireChannelLayout.Count, stream);
        foreach( var xitem in vobj.RequireChannelLayout){
          RemotingUtils.WriteString( xitem, stream);
        }
        stream.EndLengthPrefix( xoffs);
      }
      if (null != vobj.ExcludeChannelLayout) {
        RemotingUtils.WriteFlexInt( 94, stream); //ExcludeChannelLayout
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.ExcludeChannelLayout.Count, stream);
        foreach( var xitem in vobj.ExcludeChannelLayout){
          RemotingUtils.WriteString( xitem, stream);
        }
        stream.EndLengthPrefix( xoffs);
      }
      // The file format list is written as integers inside the usual length prefix.
      if (null != vobj.RequireFileFormats) {
        RemotingUtils.WriteFlexInt( 95, stream); //RequireFileFormats
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.RequireFileFormats.Count, stream);
        foreach( var xitem in vobj.RequireFileFormats){
          // Each FileFormat is written as its integer value, the same number that Populate casts
          // back in cases 95 and 96.
          RemotingUtils.WriteInteger( (int)xitem, stream);
        }
        stream.EndLengthPrefix( xoffs);
      }
      if (null != vobj.ExcludeFileFormats) {
        RemotingUtils.WriteFlexInt( 96, stream); //ExcludeFileFormats
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.ExcludeFileFormats.Count, stream);
        foreach( var xitem in vobj.ExcludeFileFormats){
          RemotingUtils.WriteInteger( (int)xitem, stream);
        }
        stream.EndLengthPrefix( xoffs);
      }
      // The directory string is sent only when it is not null, like every other single string
      // field.
      if (null != vobj.RequireInDirectory) {
        RemotingUtils.WriteFlexInt( 97, stream); //RequireInDirectory
        RemotingUtils.WriteString( vobj.RequireInDirectory, stream);
      }
      // The identified and corrupt flags are written only when true, in tag order 98 to 101.
      if (vobj.RequireIsIdentified) {
        RemotingUtils.WriteFlexInt( 98, stream); //RequireIsIdentified
        RemotingUtils.WriteBoolean( vobj.RequireIsIdentified, stream);
      }
      if (vobj.ExcludeIsIdentified) {
        RemotingUtils.WriteFlexInt( 99, stream); //ExcludeIsIdentified
        RemotingUtils.WriteBoolean( vobj.ExcludeIsIdentified, stream);
      }
      if (vobj.RequireIsCorrupt) {
        RemotingUtils.WriteFlexInt( 100, stream); //RequireIsCorrupt
        RemotingUtils.WriteBoolean( vobj.RequireIsCorrupt, stream);
      }
      if (vobj.ExcludeIsCorrupt) {
        RemotingUtils.WriteFlexInt( 101, stream); //ExcludeIsCorrupt
        RemotingUtils.WriteBoolean( vobj.ExcludeIsCorrupt, stream);
      }
      // LanguagePreferences is the last field before the terminator, and its string list keeps its
      // order on the wire.
      if (null != vobj.LanguagePreferences) {
        RemotingUtils.WriteFlexInt( 102, stream); //LanguagePreferences
        var xoffs = stream.BeginLengthPrefix();
        RemotingUtils.WriteInteger( vobj.LanguagePreferences.Count, stream);
        foreach( var xitem in vobj.LanguagePreferences){
          RemotingUtils.WriteString( xitem, stream);
        }
        // Closes the last length-prefixed list before the zero tag is written.
        stream.EndLengthPrefix( xoffs);
      }
      
      // This is the zero terminator that ends the loop in Populate. Without it, the reader would
      // run on into whatever bytes come next.
      RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Bind has no effect because the criteria object holds no live binding state.
    /// </summary>
    public void Bind(object obj)
    {
    }

    /// <summary>
    /// Unbind also does nothing, so obj is left unchanged.
    /// </summary>
    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// Criteria are plain data. Every remote method call is answered with NotSupported, whatever
    /// the methodid or arguments, and args and pos are left untouched.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
      // The callback is invoked before Call returns, with Status.NotSupported as its argument.
      cb_result(Status.NotSupported);
    }
}
