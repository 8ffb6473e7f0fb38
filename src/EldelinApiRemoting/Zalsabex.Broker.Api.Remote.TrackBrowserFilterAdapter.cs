/*
 * Converts a track browser filter to and from a tagged binary form for the remoting layer, and
 * serves as its type adapter. Serialize walks the filter's properties in a fixed order. It writes
 * each non-default property as a flex-int key followed by its value, then ends with a zero key.
 * Populate reads keys until that zero, maps each one through the props table to a local id, and
 * assigns the matching property. Lists are written as a count inside a length-prefixed block and
 * read back into fresh lists whose starting capacity is capped by the bytes left. Nested genre,
 * work and performer objects pass through the shared remoting context in both directions, while
 * remote method calls are refused.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

/// <summary>
/// The only state an instance holds is the remoting context, so one adapter can serve any number of
/// reads and writes of different filters.
/// </summary>
public class Eldelin_Broker_Api_TrackBrowserFilter_Adapter : ITypeAdapter
{
    /// <summary>
    /// Remoting context used to read and write the nested genre, work and performer elements inside
    /// list properties. Strings, booleans, enums and media sources never touch it.
    /// </summary>
    private readonly IRemotingContext _cx;
    /// <summary>
    /// Stores the context as given, with no null check. A null context therefore only fails later,
    /// the first time a non-empty list of nested objects is read or written.
    /// </summary>
    public Eldelin_Broker_Api_TrackBrowserFilter_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// Returns a newly constructed filter without consulting the oid, so every call yields a
    /// distinct instance for Populate to fill.
    /// </summary>
    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.TrackBrowserFilter();
    }

    /// <summary>
    /// Reads tagged properties from r starting at pos and assigns them to obj, advancing pos past
    /// the terminating zero key. Only properties present in the data are touched; all others keep
    /// the values obj already had. props is indexed by the wire key, so it must hold an entry for
    /// every key the data contains. The LocalId of that entry decides which property receives the
    /// value.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj,
            bool initial, byte[] r, ref int pos)
    {
        // Throws InvalidCastException if obj is some other type. A null obj passes the cast and
        // fails at the first assignment, if the data has any keys.
        TrackBrowserFilter filter = (TrackBrowserFilter)obj;
        int k;
        // Each iteration consumes one key and then exactly the bytes of its value. A key of 0 ends
        // the object, matching the 0 that Serialize writes last. Data holding only the terminator
        // leaves obj untouched and moves pos past that one key.
        while( (k = RemotingUtils.ReadFlexInt( r, ref pos )) != 0 )
        {
            // The wire key is a position in props, not the property id itself. A key outside the
            // bounds of props throws IndexOutOfRangeException before anything is read for its
            // value.
            var p = props[k];
            // The switch uses LocalId, so the meaning of a key is decided by props. Serialize on
            // this side writes the local ids 1 to 52 themselves as keys.
            switch( p.LocalId )
            {
            case 1:
                // A later occurrence of the same key overwrites the earlier value, so duplicate
                // keys resolve to the last one read. The same holds for every case below,
                // including lists, which are replaced rather than appended to.
                filter.TextFilter = RemotingUtils.ReadString( r, ref pos );
                break;
            case 2:
                // The boolean flags come in require and exclude pairs. Each is assigned on its
                // own, and nothing in this method relates the two values of a pair.
                filter.RequireInLibrary = RemotingUtils.ReadBoolean( r, ref pos );
                break;
            case 3:
                filter.ExcludeInLibrary = RemotingUtils.ReadBoolean( r, ref pos );
                break;
            case 4:
                filter.RequireIsCompletePerformance = RemotingUtils.ReadBoolean( r, ref pos );
                break;
            case 5:
                filter.ExcludeIsCompletePerformance = RemotingUtils.ReadBoolean( r, ref pos );
                break;
            case 6:
                filter.RequireIsFavorite = RemotingUtils.ReadBoolean( r, ref pos );
                break;
            case 7:
                filter.ExcludeIsFavorite = RemotingUtils.ReadBoolean( r, ref pos );
                break;
            case 8:
                filter.RequireIsPlayed = RemotingUtils.ReadBoolean( r, ref pos );
                break;
            case 9:
                filter.ExcludeIsPlayed = RemotingUtils.ReadBoolean( r, ref pos );
                break;
            case 10:
                filter.RequireIsLive = RemotingUtils.ReadBoolean( r, ref pos );
                break;
            case 11:
                filter.ExcludeIsLive = RemotingUtils.ReadBoolean( r, ref pos );
                break;
            // Qualities are the only require and exclude lists without a mode key of their own.
            // Every later list pair follows a mode key.
            case 12:
                // This integer is read and dropped. It occupies the slot that Serialize fills
                // through BeginLengthPrefix and EndLengthPrefix, and the element count that
                // follows is what drives the loop.
                RemotingUtils.ReadInteger( r, ref pos );
                // A count of 0 or less gives an empty list rather than null, because the loop body
                // never runs. An empty list written by Serialize therefore comes back empty, while
                // a null list is never written and stays as it was.
                int n1 = RemotingUtils.ReadInteger( r, ref pos );
                // Capacity is only a starting size: with n1 = 1000 and 40 bytes left after pos,
                // ListCapacity returns 40, and the list still grows if more elements are added.
                // pos is passed by value here, so this call does not move the read position.
                filter.RequireQualities = new List< string >( ListCapacity( n1, r, pos ) );
                for( int i1 = 0; i1 < n1; i1++ )
                {
                    // Elements are read and added in the order Serialize wrote them, so list order
                    // survives the round trip.
                    string e1 = RemotingUtils.ReadString( r, ref pos );
                    filter.RequireQualities.Add( e1 );
                }
                break;
            case 13:
                RemotingUtils.ReadInteger( r, ref pos );
                int n2 = RemotingUtils.ReadInteger( r, ref pos );
                filter.ExcludeQualities = new List< string >( ListCapacity( n2, r, pos ) );
                for( int i2 = 0; i2 < n2; i2++ )
                {
                    string e2 = RemotingUtils.ReadString( r, ref pos );
                    filter.ExcludeQualities.Add( e2 );
                }
                break;
            // From key 14 onward the keys come in groups of three: a mode, then its require list
            // and its exclude list. Sources use 14 to 16, genres 17 to 19, and so on up to
            // instrumentations at 50 to 52.
            case 14:
                // The integer is cast straight to CriteriaMode. C# enum casts do not check that
                // the value is a defined member, so any integer the sender wrote is stored as is.
                filter.SourcesMode = (CriteriaMode)RemotingUtils.ReadInteger( r, ref pos );
                break;
            case 15:
                RemotingUtils.ReadInteger( r, ref pos );
                int n3 = RemotingUtils.ReadInteger( r, ref pos );
                filter.RequireSources = new List< MediaSource >( ListCapacity( n3, r, pos ) );
                for( int i3 = 0; i3 < n3; i3++ )
                {
                    // Sources travel as their integer values, one ReadInteger per element, with
                    // the same unchecked enum cast as the mode fields.
                    MediaSource e3 = (MediaSource)RemotingUtils.ReadInteger( r, ref pos );
                    filter.RequireSources.Add( e3 );
                }
                break;
            case 16:
                RemotingUtils.ReadInteger( r, ref pos );
                int n4 = RemotingUtils.ReadInteger( r, ref pos );
                filter.ExcludeSources = new List< MediaSource >( ListCapacity( n4, r, pos ) );
                for( int i4 = 0; i4 < n4; i4++ )
                {
                    MediaSource e4 = (MediaSource)RemotingUtils.ReadInteger( r, ref pos );
                    filter.ExcludeSources.Add( e4 );
                }
                break;
            case 17:
                filter.GenresMode = (CriteriaMode)RemotingUtils.ReadInteger( r, ref pos );
                break;
            case 18:
                RemotingUtils.ReadInteger( r, ref pos );
                int n5 = RemotingUtils.ReadInteger( r, ref pos );
                filter.RequireGenres = new List< GenreLite >( ListCapacity( n5, r, pos ) );
                for( int i5 = 0; i5 < n5; i5++ )
                {
                    // Nested genres are read through the remoting context, which consumes their
                    // encoding from r and advances pos. The cast throws InvalidCastException if
                    // the context returns an object of another type.
                    GenreLite e5 = (GenreLite)_cx.GetObject( r, ref pos );
                    filter.RequireGenres.Add( e5 );
                }
                break;
            case 19:
                RemotingUtils.ReadInteger( r, ref pos );
                int n6 = RemotingUtils.ReadInteger( r, ref pos );
                filter.ExcludeGenres = new List< GenreLite >( ListCapacity( n6, r, pos ) );
                for( int i6 = 0; i6 < n6; i6++ )
                {
                    GenreLite e6 = (GenreLite)_cx.GetObject( r, ref pos );
                    filter.ExcludeGenres.Add( e6 );
                }
                break;
            case 20:
                filter.RolesMode = (CriteriaMode)RemotingUtils.ReadInteger( r, ref pos );
                break;
            case 21:
                RemotingUtils.ReadInteger( r, ref pos );
                int n7 = RemotingUtils.ReadInteger( r, ref pos );
                filter.RequireRoles = new List< string >( ListCapacity( n7, r, pos ) );
                for( int i7 = 0; i7 < n7; i7++ )
                {
                    string e7 = RemotingUtils.ReadString( r, ref pos );
                    filter.RequireRoles.Add( e7 );
                }
                break;
            case 22:
                RemotingUtils.ReadInteger( r, ref pos );
                int n8 = RemotingUtils.ReadInteger( r, ref pos );
                filter.ExcludeRoles = new List< string >( ListCapacity( n8, r, pos ) );
                for( int i8 = 0; i8 < n8; i8++ )
                {
                    string e8 = RemotingUtils.ReadString( r, ref pos );
                    filter.ExcludeRoles.Add( e8 );
                }
                break;
            case 23:
                filter.WorksMode = (CriteriaMode)RemotingUtils.ReadInteger( r, ref pos );
                break;
            case 24:
                RemotingUtils.ReadInteger( r, ref pos );
                int n9 = RemotingUtils.ReadInteger( r, ref pos );
                filter.RequireWorks = new List< WorkLite >( ListCapacity( n9, r, pos ) );
                for( int i9 = 0; i9 < n9; i9++ )
                {
                    // Works use the same shape as genres: a dropped length, a count, then one
                    // context-read object per element.
                    WorkLite e9 = (WorkLite)_cx.GetObject( r, ref pos );
                    filter.RequireWorks.Add( e9 );
                }
                break;
            case 25:
                RemotingUtils.ReadInteger( r, ref pos );
                int n10 = RemotingUtils.ReadInteger( r, ref pos );
                filter.ExcludeWorks = new List< WorkLite >( ListCapacity( n10, r, pos ) );
                for( int i10 = 0; i10 < n10; i10++ )
                {
                    WorkLite e10 = (WorkLite)_cx.GetObject( r, ref pos );
                    filter.ExcludeWorks.Add( e10 );
                }
                break;
            case 26:
                filter.ComposersMode = (CriteriaMode)RemotingUtils.ReadInteger( r, ref pos );
                break;
            case 27:
                RemotingUtils.ReadInteger( r, ref pos );
                int n11 = RemotingUtils.ReadInteger( r, ref pos );
                // Composers, conductors, producers, ensembles and performers all use the
                // PerformerLite type. Only the key decides which list an element lands in, so a
                // wrong mapping in props would silently move people between roles.
                filter.RequireComposers = new List< PerformerLite >( ListCapacity( n11, r, pos ) );
                for( int i11 = 0; i11 < n11; i11++ )
                {
                    PerformerLite e11 = (PerformerLite)_cx.GetObject( r, ref pos );
                    filter.RequireComposers.Add( e11 );
                }
                break;
            case 28:
                RemotingUtils.ReadInteger( r, ref pos );
                int n12 = RemotingUtils.ReadInteger( r, ref pos );
                filter.ExcludeComposers = new List< PerformerLite >( ListCapacity( n12, r, pos ) );
                for( int i12 = 0; i12 < n12; i12++ )
                {
                    PerformerLite e12 = (PerformerLite)_cx.GetObject( r, ref pos );
                    filter.ExcludeComposers.Add( e12 );
                }
                break;
            case 29:
                filter.ConductorsMode = (CriteriaMode)RemotingUtils.ReadInteger( r, ref pos );
                break;
            case 30:
                RemotingUtils.ReadInteger( r, ref pos );
                int n13 = RemotingUtils.ReadInteger( r, ref pos );
                filter.RequireConductors = new List< PerformerLite >( ListCapacity( n13, r, pos ) );
                for( int i13 = 0; i13 < n13; i13++ )
                {
                    PerformerLite e13 = (PerformerLite)_cx.GetObject( r, ref pos );
                    filter.RequireConductors.Add( e13 );
                }
                break;
            case 31:
                RemotingUtils.ReadInteger( r, ref pos );
                int n14 = RemotingUtils.ReadInteger( r, ref pos );
                filter.ExcludeConductors = new List< PerformerLite >( ListCapacity( n14, r, pos ) );
                for( int i14 = 0; i14 < n14; i14++ )
                {
                    PerformerLite e14 = (PerformerLite)_cx.GetObject( r, ref pos );
                    filter.ExcludeConductors.Add( e14 );
                }
                break;
            case 32:
                filter.ProducersMode = (CriteriaMode)RemotingUtils.ReadInteger( r, ref pos );
                break;
            case 33:
                RemotingUtils.ReadInteger( r, ref pos );
                int n15 = RemotingUtils.ReadInteger( r, ref pos );
                filter.RequireProducers = new List< PerformerLite >( ListCapacity( n15, r, pos ) );
                for( int i15 = 0; i15 < n15; i15++ )
                {
                    PerformerLite e15 = (PerformerLite)_cx.GetObject( r, ref pos );
                    filter.RequireProducers.Add( e15 );
                }
                break;
            case 34:
                RemotingUtils.ReadInteger( r, ref pos );
                int n16 = RemotingUtils.ReadInteger( r, ref pos );
                filter.ExcludeProducers = new List< PerformerLite >( ListCapacity( n16, r, pos ) );
                for( int i16 = 0; i16 < n16; i16++ )
                {
                    PerformerLite e16 = (PerformerLite)_cx.GetObject( r, ref pos );
                    filter.ExcludeProducers.Add( e16 );
                }
                break;
            case 35:
                filter.EnsemblesMode = (CriteriaMode)RemotingUtils.ReadInteger( r, ref pos );
                break;
            case 36:
                RemotingUtils.ReadInteger( r, ref pos );
                int n17 = RemotingUtils.ReadInteger( r, ref pos );
                filter.RequireEnsembles = new List< PerformerLite >( ListCapacity( n17, r, pos ) );
                for( int i17 = 0; i17 < n17; i17++ )
                {
                    PerformerLite e17 = (PerformerLite)_cx.GetObject( r, ref pos );
                    filter.RequireEnsembles.Add( e17 );
                }
                break;
            case 37:
                RemotingUtils.ReadInteger( r, ref pos );
                int n18 = RemotingUtils.ReadInteger( r, ref pos );
                filter.ExcludeEnsembles = new List< PerformerLite >( ListCapacity( n18, r, pos ) );
                for( int i18 = 0; i18 < n18; i18++ )
                {
                    PerformerLite e18 = (PerformerLite)_cx.GetObject( r, ref pos );
                    filter.ExcludeEnsembles.Add( e18 );
                }
                break;
            case 38:
                filter.PerformersMode = (CriteriaMode)RemotingUtils.ReadInteger( r, ref pos );
                break;
            case 39:
                RemotingUtils.ReadInteger( r, ref pos );
                int n19 = RemotingUtils.ReadInteger( r, ref pos );
                filter.RequirePerformers = new List< PerformerLite >( ListCapacity( n19, r, pos ) );
                for( int i19 = 0; i19 < n19; i19++ )
                {
                    PerformerLite e19 = (PerformerLite)_cx.GetObject( r, ref pos );
                    filter.RequirePerformers.Add( e19 );
                }
                break;
            case 40:
                RemotingUtils.ReadInteger( r, ref pos );
                int n20 = RemotingUtils.ReadInteger( r, ref pos );
                filter.ExcludePerformers = new List< PerformerLite >( ListCapacity( n20, r, pos ) );
                for( int i20 = 0; i20 < n20; i20++ )
                {
                    PerformerLite e20 = (PerformerLite)_cx.GetObject( r, ref pos );
                    filter.ExcludePerformers.Add( e20 );
                }
                break;
            case 41:
                filter.LabelsMode = (CriteriaMode)RemotingUtils.ReadInteger( r, ref pos );
                break;
            case 42:
                RemotingUtils.ReadInteger( r, ref pos );
                int n21 = RemotingUtils.ReadInteger( r, ref pos );
                // Labels, periods, forms and instrumentations carry plain strings again, read the
                // same way as qualities and roles.
                filter.RequireLabels = new List< string >( ListCapacity( n21, r, pos ) );
                for( int i21 = 0; i21 < n21; i21++ )
                {
                    string e21 = RemotingUtils.ReadString( r, ref pos );
                    filter.RequireLabels.Add( e21 );
                }
                break;
            case 43:
                RemotingUtils.ReadInteger( r, ref pos );
                int n22 = RemotingUtils.ReadInteger( r, ref pos );
                filter.ExcludeLabels = new List< string >( ListCapacity( n22, r, pos ) );
                for( int i22 = 0; i22 < n22; i22++ )
                {
                    string e22 = RemotingUtils.ReadString( r, ref pos );
                    filter.ExcludeLabels.Add( e22 );
                }
                break;
            case 44:
                filter.PeriodsMode = (CriteriaMode)RemotingUtils.ReadInteger( r, ref pos );
                break;
            case 45:
                RemotingUtils.ReadInteger( r, ref pos );
                int n23 = RemotingUtils.ReadInteger( r, ref pos );
                filter.RequirePeriods = new List< string >( ListCapacity( n23, r, pos ) );
                for( int i23 = 0; i23 < n23; i23++ )
                {
                    string e23 = RemotingUtils.ReadString( r, ref pos );
                    filter.RequirePeriods.Add( e23 );
                }
                break;
            case 46:
                RemotingUtils.ReadInteger( r, ref pos );
                int n24 = RemotingUtils.ReadInteger( r, ref pos );
                filter.ExcludePeriods = new List< string >( ListCapacity( n24, r, pos ) );
                for( int i24 = 0; i24 < n24; i24++ )
                {
                    string e24 = RemotingUtils.ReadString( r, ref pos );
                    filter.ExcludePeriods.Add( e24 );
                }
                break;
            case 47:
                filter.FormsMode = (CriteriaMode)RemotingUtils.ReadInteger( r, ref pos );
                break;
            case 48:
                RemotingUtils.ReadInteger( r, ref pos );
                int n25 = RemotingUtils.ReadInteger( r, ref pos );
                filter.RequireForms = new List< string >( ListCapacity( n25, r, pos ) );
                for( int i25 = 0; i25 < n25; i25++ )
                {
                    string e25 = RemotingUtils.ReadString( r, ref pos );
                    filter.RequireForms.Add( e25 );
                }
                break;
            case 49:
                RemotingUtils.ReadInteger( r, ref pos );
                int n26 = RemotingUtils.ReadInteger( r, ref pos );
                filter.ExcludeForms = new List< string >( ListCapacity( n26, r, pos ) );
                for( int i26 = 0; i26 < n26; i26++ )
                {
                    string e26 = RemotingUtils.ReadString( r, ref pos );
                    filter.ExcludeForms.Add( e26 );
                }
                break;
            case 50:
                filter.InstrumentationsMode = (CriteriaMode)RemotingUtils.ReadInteger( r, ref pos );
                break;
            case 51:
                RemotingUtils.ReadInteger( r, ref pos );
                int n27 = RemotingUtils.ReadInteger( r, ref pos );
                filter.RequireInstrumentations = new List< string >( ListCapacity( n27, r, pos ) );
                for( int i27 = 0; i27 < n27; i27++ )
                {
                    string e27 = RemotingUtils.ReadString( r, ref pos );
                    filter.RequireInstrumentations.Add( e27 );
                }
                break;
            case 52:
                RemotingUtils.ReadInteger( r, ref pos );
                int n28 = RemotingUtils.ReadInteger( r, ref pos );
                filter.ExcludeInstrumentations = new List< string >( ListCapacity( n28, r, pos ) );
                for( int i28 = 0; i28 < n28; i28++ )
                {
                    string e28 = RemotingUtils.ReadString( r, ref pos );
                    filter.ExcludeInstrumentations.Add( e28 );
                }
                break;
            default:
                // Any LocalId that matches no case is skipped through its mapping.
                // PropertyMapping.Skip receives the buffer and position so it can advance pos past
                // the value, and the loop relies on that to find the next key.
                p.Skip( r, ref pos );
                break;
            }
        }
    }

    /// <summary>
    /// Bounds an initial list capacity by the unread bytes in r, so a large count in the data does
    /// not size a large backing array up front. Returns 0 when the count is zero or negative or
    /// nothing remains; otherwise returns the smaller of count and remaining. For count 5 with 100
    /// bytes left it returns 5; for count 1,000,000 with 100 bytes left it returns 100.
    /// </summary>
    private static int ListCapacity(int count, byte[] r, int pos)
    {
        // pos can equal or exceed r.Length once the last value has been read, which makes
        // remaining zero or negative.
        int remaining = r.Length - pos;
        // A negative count must not reach the List constructor, which throws
        // ArgumentOutOfRangeException for a negative capacity. Returning 0 also covers an
        // exhausted buffer.
        if( count <= 0 || remaining <= 0 )
            return 0;
        return Math.Min( count, remaining );
    }

    /// <summary>
    /// Writes obj as key-value pairs in ascending local id order, leaving out every property at its
    /// default: a null reference, false, or a zero enum value. It then writes a 0 key. Because
    /// omitted properties are absent from the output, reading it into an existing filter leaves the
    /// corresponding properties there unchanged.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        // Throws InvalidCastException for any other type of obj. Nothing has been written to the
        // stream at that point.
        TrackBrowserFilter filter = (TrackBrowserFilter)obj;
        // Only null is tested, so an empty text filter is still written and read back as an empty
        // string.
        if( filter.TextFilter != null )
        {
            RemotingUtils.WriteFlexInt( 1, stream );
            RemotingUtils.WriteString( filter.TextFilter, stream );
        }
        // Booleans are written only when true, so a false flag costs no bytes and a reader never
        // receives an explicit false.
        if( filter.RequireInLibrary != false )
        {
            RemotingUtils.WriteFlexInt( 2, stream );
            RemotingUtils.WriteBoolean( filter.RequireInLibrary, stream );
        }
        if( filter.ExcludeInLibrary != false )
        {
            RemotingUtils.WriteFlexInt( 3, stream );
            RemotingUtils.WriteBoolean( filter.ExcludeInLibrary, stream );
        }
        if( filter.RequireIsCompletePerformance != false )
        {
            RemotingUtils.WriteFlexInt( 4, stream );
            RemotingUtils.WriteBoolean( filter.RequireIsCompletePerformance, stream );
        }
        if( filter.ExcludeIsCompletePerformance != false )
        {
            RemotingUtils.WriteFlexInt( 5, stream );
            RemotingUtils.WriteBoolean( filter.ExcludeIsCompletePerformance, stream );
        }
        if( filter.RequireIsFavorite != false )
        {
            RemotingUtils.WriteFlexInt( 6, stream );
            RemotingUtils.WriteBoolean( filter.RequireIsFavorite, stream );
        }
        if( filter.ExcludeIsFavorite != false )
        {
            RemotingUtils.WriteFlexInt( 7, stream );
            RemotingUtils.WriteBoolean( filter.ExcludeIsFavorite, stream );
        }
        if( filter.RequireIsPlayed != false )
        {
            RemotingUtils.WriteFlexInt( 8, stream );
            RemotingUtils.WriteBoolean( filter.RequireIsPlayed, stream );
        }
        if( filter.ExcludeIsPlayed != false )
        {
            RemotingUtils.WriteFlexInt( 9, stream );
            RemotingUtils.WriteBoolean( filter.ExcludeIsPlayed, stream );
        }
        if( filter.RequireIsLive != false )
        {
            RemotingUtils.WriteFlexInt( 10, stream );
            RemotingUtils.WriteBoolean( filter.RequireIsLive, stream );
        }
        if( filter.ExcludeIsLive != false )
        {
            RemotingUtils.WriteFlexInt( 11, stream );
            RemotingUtils.WriteBoolean( filter.ExcludeIsLive, stream );
        }
        // A list is written whenever it is non-null, even when empty, which lets the reader tell
        // an empty list apart from an absent one.
        if( filter.RequireQualities != null )
        {
            RemotingUtils.WriteFlexInt( 12, stream );
            // BeginLengthPrefix returns a value that must be handed back to EndLengthPrefix once
            // the block is complete. The count and every element must go between the two calls,
            // matching the integer Populate reads and discards before the count.
            int n1 = RemotingUtils.BeginLengthPrefix( stream );
            // The count is taken before iterating, and the foreach then writes that many elements.
            // A List changed during enumeration throws InvalidOperationException rather than
            // writing a different number.
            RemotingUtils.WriteInteger( filter.RequireQualities.Count, stream );
            foreach( string v in filter.RequireQualities )
            {
                RemotingUtils.WriteString( v, stream );
            }
            RemotingUtils.EndLengthPrefix( stream, n1 );
        }
        if( filter.ExcludeQualities != null )
        {
            RemotingUtils.WriteFlexInt( 13, stream );
            int n2 = RemotingUtils.BeginLengthPrefix( stream );
            RemotingUtils.WriteInteger( filter.ExcludeQualities.Count, stream );
            foreach( string v in filter.ExcludeQualities )
            {
                RemotingUtils.WriteString( v, stream );
            }
            RemotingUtils.EndLengthPrefix( stream, n2 );
        }
        // Mode enums are compared with 0, so a mode whose underlying value is 0 is never sent, and
        // the receiver keeps whatever mode it already had.
        if( filter.SourcesMode != 0 )
        {
            RemotingUtils.WriteFlexInt( 14, stream );
            RemotingUtils.WriteInteger( (int)filter.SourcesMode, stream );
        }
        // Source entries are written with WriteInteger rather than the flex form used for keys,
        // mirroring the ReadInteger calls in Populate.
        if( filter.RequireSources != null )
        {
            RemotingUtils.WriteFlexInt( 15, stream );
            int n3 = RemotingUtils.BeginLengthPrefix( stream );
            RemotingUtils.WriteInteger( filter.RequireSources.Count, stream );
            foreach( MediaSource v in filter.RequireSources )
            {
                RemotingUtils.WriteInteger( (int)v, stream );
            }
            RemotingUtils.EndLengthPrefix( stream, n3 );
        }
        if( filter.ExcludeSources != null )
        {
            RemotingUtils.WriteFlexInt( 16, stream );
            int n4 = RemotingUtils.BeginLengthPrefix( stream );
            RemotingUtils.WriteInteger( filter.ExcludeSources.Count, stream );
            foreach( MediaSource v in filter.ExcludeSources )
            {
                RemotingUtils.WriteInteger( (int)v, stream );
            }
            RemotingUtils.EndLengthPrefix( stream, n4 );
        }
        if( filter.GenresMode != 0 )
        {
            RemotingUtils.WriteFlexInt( 17, stream );
            RemotingUtils.WriteInteger( (int)filter.GenresMode, stream );
        }
        if( filter.RequireGenres != null )
        {
            RemotingUtils.WriteFlexInt( 18, stream );
            int n5 = RemotingUtils.BeginLengthPrefix( stream );
            RemotingUtils.WriteInteger( filter.RequireGenres.Count, stream );
            foreach( GenreLite v in filter.RequireGenres )
            {
                // Each genre goes through the remoting context, which writes its own encoding into
                // the stream. The third argument is false for every nested object written by this
                // adapter.
                _cx.PutObject( v, stream, false );
            }
            RemotingUtils.EndLengthPrefix( stream, n5 );
        }
        if( filter.ExcludeGenres != null )
        {
            RemotingUtils.WriteFlexInt( 19, stream );
            int n6 = RemotingUtils.BeginLengthPrefix( stream );
            RemotingUtils.WriteInteger( filter.ExcludeGenres.Count, stream );
            foreach( GenreLite v in filter.ExcludeGenres )
            {
                _cx.PutObject( v, stream, false );
            }
            RemotingUtils.EndLengthPrefix( stream, n6 );
        }
        if( filter.RolesMode != 0 )
        {
            RemotingUtils.WriteFlexInt( 20, stream );
            RemotingUtils.WriteInteger( (int)filter.RolesMode, stream );
        }
        if( filter.RequireRoles != null )
        {
            RemotingUtils.WriteFlexInt( 21, stream );
            int n7 = RemotingUtils.BeginLengthPrefix( stream );
            RemotingUtils.WriteInteger( filter.RequireRoles.Count, stream );
            foreach( string v in filter.RequireRoles )
            {
                RemotingUtils.WriteString( v, stream );
            }
            RemotingUtils.EndLengthPrefix( stream, n7 );
        }
        if( filter.ExcludeRoles != null )
        {
            RemotingUtils.WriteFlexInt( 22, stream );
            int n8 = RemotingUtils.BeginLengthPrefix( stream );
            RemotingUtils.WriteInteger( filter.ExcludeRoles.Count, stream );
            foreach( string v in filter.ExcludeRoles )
            {
                RemotingUtils.WriteString( v, stream );
            }
            RemotingUtils.EndLengthPrefix( stream, n8 );
        }
        if( filter.WorksMode != 0 )
        {
            RemotingUtils.WriteFlexInt( 23, stream );
            RemotingUtils.WriteInteger( (int)filter.WorksMode, stream );
        }
        if( filter.RequireWorks != null )
        {
            RemotingUtils.WriteFlexInt( 24, stream );
            int n9 = RemotingUtils.BeginLengthPrefix( stream );
            RemotingUtils.WriteInteger( filter.RequireWorks.Count, stream );
            foreach( WorkLite v in filter.RequireWorks )
            {
                _cx.PutObject( v, stream, false );
            }
            RemotingUtils.EndLengthPrefix( stream, n9 );
        }
        if( filter.ExcludeWorks != null )
        {
            RemotingUtils.WriteFlexInt( 25, stream );
            int n10 = RemotingUtils.BeginLengthPrefix( stream );
            RemotingUtils.WriteInteger( filter.ExcludeWorks.Count, stream );
            foreach( WorkLite v in filter.ExcludeWorks )
            {
                _cx.PutObject( v, stream, false );
            }
            RemotingUtils.EndLengthPrefix( stream, n10 );
        }
        if( filter.ComposersMode != 0 )
        {
            RemotingUtils.WriteFlexInt( 26, stream );
            RemotingUtils.WriteInteger( (int)filter.ComposersMode, stream );
        }
        if( filter.RequireComposers != null )
        {
            RemotingUtils.WriteFlexInt( 27, stream );
            int n11 = RemotingUtils.BeginLengthPrefix( stream );
            RemotingUtils.WriteInteger( filter.RequireComposers.Count, stream );
            foreach( PerformerLite v in filter.RequireComposers )
            {
                _cx.PutObject( v, stream, false );
            }
            RemotingUtils.EndLengthPrefix( stream, n11 );
        }
        if( filter.ExcludeComposers != null )
        {
            RemotingUtils.WriteFlexInt( 28, stream );
            int n12 = RemotingUtils.BeginLengthPrefix( stream );
            RemotingUtils.WriteInteger( filter.ExcludeComposers.Count, stream );
            foreach( PerformerLite v in filter.ExcludeComposers )
            {
                _cx.PutObject( v, stream, false );
            }
            RemotingUtils.EndLengthPrefix( stream, n12 );
        }
        if( filter.ConductorsMode != 0 )
        {
            RemotingUtils.WriteFlexInt( 29, stream );
            RemotingUtils.WriteInteger( (int)filter.ConductorsMode, stream );
        }
        if( filter.RequireConductors != null )
        {
            RemotingUtils.WriteFlexInt( 30, stream );
            int n13 = RemotingUtils.BeginLengthPrefix( stream );
            RemotingUtils.WriteInteger( filter.RequireConductors.Count, stream );
            foreach( PerformerLite v in filter.RequireConductors )
            {
                _cx.PutObject( v, stream, false );
            }
            RemotingUtils.EndLengthPrefix( stream, n13 );
        }
        if( filter.ExcludeConductors != null )
        {
            RemotingUtils.WriteFlexInt( 31, stream );
            int n14 = RemotingUtils.BeginLengthPrefix( stream );
            RemotingUtils.WriteInteger( filter.ExcludeConductors.Count, stream );
            foreach( PerformerLite v in filter.ExcludeConductors )
            {
                _cx.PutObject( v, stream, false );
            }
            RemotingUtils.EndLengthPrefix( stream, n14 );
        }
        if( filter.ProducersMode != 0 )
        {
            RemotingUtils.WriteFlexInt( 32, stream );
            RemotingUtils.WriteInteger( (int)filter.ProducersMode, stream );
        }
        if( filter.RequireProducers != null )
        {
            RemotingUtils.WriteFlexInt( 33, stream );
            int n15 = RemotingUtils.BeginLengthPrefix( stream );
            RemotingUtils.WriteInteger( filter.RequireProducers.Count, stream );
            foreach( PerformerLite v in filter.RequireProducers )
            {
                _cx.PutObject( v, stream, false );
            }
            RemotingUtils.EndLengthPrefix( stream, n15 );
        }
        if( filter.ExcludeProducers != null )
        {
            RemotingUtils.WriteFlexInt( 34, stream );
            int n16 = RemotingUtils.BeginLengthPrefix( stream );
            RemotingUtils.WriteInteger( filter.ExcludeProducers.Count, stream );
            foreach( PerformerLite v in filter.ExcludeProducers )
            {
                _cx.PutObject( v, stream, false );
            }
            RemotingUtils.EndLengthPrefix( stream, n16 );
        }
        if( filter.EnsemblesMode != 0 )
        {
            RemotingUtils.WriteFlexInt( 35, stream );
            RemotingUtils.WriteInteger( (int)filter.EnsemblesMode, stream );
        }
        if( filter.RequireEnsembles != null )
        {
            RemotingUtils.WriteFlexInt( 36, stream );
            int n17 = RemotingUtils.BeginLengthPrefix( stream );
            RemotingUtils.WriteInteger( filter.RequireEnsembles.Count, stream );
            foreach( PerformerLite v in filter.RequireEnsembles )
            {
                _cx.PutObject( v, stream, false );
            }
            RemotingUtils.EndLengthPrefix( stream, n17 );
        }
        if( filter.ExcludeEnsembles != null )
        {
            RemotingUtils.WriteFlexInt( 37, stream );
            int n18 = RemotingUtils.BeginLengthPrefix( stream );
            RemotingUtils.WriteInteger( filter.ExcludeEnsembles.Count, stream );
            foreach( PerformerLite v in filter.ExcludeEnsembles )
            {
                _cx.PutObject( v, stream, false );
            }
            RemotingUtils.EndLengthPrefix( stream, n18 );
        }
        if( filter.PerformersMode != 0 )
        {
            RemotingUtils.WriteFlexInt( 38, stream );
            RemotingUtils.WriteInteger( (int)filter.PerformersMode, stream );
        }
        if( filter.RequirePerformers != null )
        {
            RemotingUtils.WriteFlexInt( 39, stream );
            int n19 = RemotingUtils.BeginLengthPrefix( stream );
            RemotingUtils.WriteInteger( filter.RequirePerformers.Count, stream );
            foreach( PerformerLite v in filter.RequirePerformers )
            {
                _cx.PutObject( v, stream, false );
            }
            RemotingUtils.EndLengthPrefix( stream, n19 );
        }
        if( filter.ExcludePerformers != null )
        {
            RemotingUtils.WriteFlexInt( 40, stream );
            int n20 = RemotingUtils.BeginLengthPrefix( stream );
            RemotingUtils.WriteInteger( filter.ExcludePerformers.Count, stream );
            foreach( PerformerLite v in filter.ExcludePerformers )
            {
                _cx.PutObject( v, stream, false );
            }
            RemotingUtils.EndLengthPrefix( stream, n20 );
        }
        if( filter.LabelsMode != 0 )
        {
            RemotingUtils.WriteFlexInt( 41, stream );
            RemotingUtils.WriteInteger( (int)filter.LabelsMode, stream );
        }
        if( filter.RequireLabels != null )
        {
            RemotingUtils.WriteFlexInt( 42, stream );
            int n21 = RemotingUtils.BeginLengthPrefix( stream );
            RemotingUtils.WriteInteger( filter.RequireLabels.Count, stream );
            foreach( string v in filter.RequireLabels )
            {
                RemotingUtils.WriteString( v, stream );
            }
            RemotingUtils.EndLengthPrefix( stream, n21 );
        }
        if( filter.ExcludeLabels != null )
        {
            RemotingUtils.WriteFlexInt( 43, stream );
            int n22 = RemotingUtils.BeginLengthPrefix( stream );
            RemotingUtils.WriteInteger( filter.ExcludeLabels.Count, stream );
            foreach( string v in filter.ExcludeLabels )
            {
                RemotingUtils.WriteString( v, stream );
            }
            RemotingUtils.EndLengthPrefix( stream, n22 );
        }
        if( filter.PeriodsMode != 0 )
        {
            RemotingUtils.WriteFlexInt( 44, stream );
            RemotingUtils.WriteInteger( (int)filter.PeriodsMode, stream );
        }
        if( filter.RequirePeriods != null )
        {
            RemotingUtils.WriteFlexInt( 45, stream );
            int n23 = RemotingUtils.BeginLengthPrefix( stream );
            RemotingUtils.WriteInteger( filter.RequirePeriods.Count, stream );
            foreach( string v in filter.RequirePeriods )
            {
                RemotingUtils.WriteString( v, stream );
            }
            RemotingUtils.EndLengthPrefix( stream, n23 );
        }
        if( filter.ExcludePeriods != null )
        {
            RemotingUtils.WriteFlexInt( 46, stream );
            int n24 = RemotingUtils.BeginLengthPrefix( stream );
            RemotingUtils.WriteInteger( filter.ExcludePeriods.Count, stream );
            foreach( string v in filter.ExcludePeriods )
            {
                RemotingUtils.WriteString( v, stream );
            }
            RemotingUtils.EndLengthPrefix( stream, n24 );
        }
        if( filter.FormsMode != 0 )
        {
            RemotingUtils.WriteFlexInt( 47, stream );
            RemotingUtils.WriteInteger( (int)filter.FormsMode, stream );
        }
        if( filter.RequireForms != null )
        {
            RemotingUtils.WriteFlexInt( 48, stream );
            int n25 = RemotingUtils.BeginLengthPrefix( stream );
            RemotingUtils.WriteInteger( filter.RequireForms.Count, stream );
            foreach( string v in filter.RequireForms )
            {
                RemotingUtils.WriteString( v, stream );
            }
            RemotingUtils.EndLengthPrefix( stream, n25 );
        }
        if( filter.ExcludeForms != null )
        {
            RemotingUtils.WriteFlexInt( 49, stream );
            int n26 = RemotingUtils.BeginLengthPrefix( stream );
            RemotingUtils.WriteInteger( filter.ExcludeForms.Count, stream );
            foreach( string v in filter.ExcludeForms )
            {
                RemotingUtils.WriteString( v, stream );
            }
            RemotingUtils.EndLengthPrefix( stream, n26 );
        }
        if( filter.InstrumentationsMode != 0 )
        {
            RemotingUtils.WriteFlexInt( 50, stream );
            RemotingUtils.WriteInteger( (int)filter.InstrumentationsMode, stream );
        }
        // The instrumentation lists are the last properties written, so keys 51 and 52 come just
        // before the terminator.
        if( filter.RequireInstrumentations != null )
        {
            RemotingUtils.WriteFlexInt( 51, stream );
            int n27 = RemotingUtils.BeginLengthPrefix( stream );
            RemotingUtils.WriteInteger( filter.RequireInstrumentations.Count, stream );
            foreach( string v in filter.RequireInstrumentations )
            {
                RemotingUtils.WriteString( v, stream );
            }
            RemotingUtils.EndLengthPrefix( stream, n27 );
        }
        if( filter.ExcludeInstrumentations != null )
        {
            RemotingUtils.WriteFlexInt( 52, stream );
            int n28 = RemotingUtils.BeginLengthPrefix( stream );
            RemotingUtils.WriteInteger( filter.ExcludeInstrumentations.Count, stream );
            foreach( string v in filter.ExcludeInstrumentations )
            {
                RemotingUtils.WriteString( v, stream );
            }
            RemotingUtils.EndLengthPrefix( stream, n28 );
        }
        // The terminating 0 key is what stops the Populate loop. Without it, the reader would take
        // whatever bytes follow as another key.
        RemotingUtils.WriteFlexInt( 0, stream );
    }

    /// <summary>
    /// Nothing to attach: the adapter's only state is the remoting context, so binding leaves both
    /// the adapter and the filter unchanged.
    /// </summary>
    public void Bind(object obj)
    {
    }

    /// <summary>
    /// Also does nothing, so Unbind has no pairing requirement with Bind.
    /// </summary>
    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// Rejects every method call on a filter. The method id and arguments are ignored, and pos is
    /// not advanced.
    /// </summary>
    public void Call(object obj, int methodid,
            byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        // The callback runs synchronously, before Call returns, with NotSupported as its result.
        cb_result( Status.NotSupported );
    }
}
