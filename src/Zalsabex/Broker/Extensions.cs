/*
 * Converts broker entities between the public API model, the metadata message model and the music
 * database model, and adds small helpers for comparers, collections, HTTP request bodies and IP
 * addresses. Most enum converters are total switches that throw InvalidOperationException on any
 * value they do not list, so every enum member added on one side has to be added to both
 * directions. The object converters copy fields one by one and pass null through. The entity
 * accessors test the runtime type of a Lite object against the Library and Metadata subclasses in
 * turn, and either return null or throw when none matches. The two body readers buffer a streamed
 * request into memory and complete a Task once the last buffer arrives.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Timers;
using System.Text;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Metadata;
using Zalsabex.Broker.Music;
using Zalsabex.Kv;
using Zalsabex.Http;
using Zalsabex;
using METAMSG = Eldelin.Msg.Metadata;
using Base;

namespace Zalsabex.Broker
{
    public static class Extensions
    {
        /// <summary>
        /// Type tag stamped into every profile Sooid. ToProfileSooid writes it and ToProfileGuid
        /// checks it, so both must keep using the same constant for a round trip to work.
        /// </summary>
        private const byte PROFILE_SOOID_TYPE = 63;

        /// <summary>
        /// Wraps the Guid with the profile type tag. ToProfileGuid on the result gives back the
        /// same Guid.
        /// </summary>
        public static System.Sooid ToProfileSooid( this System.Guid g )
        {
            return new System.Sooid( PROFILE_SOOID_TYPE, g );
        }
        public static System.Guid ToProfileGuid( this System.Sooid s )
        {
            // Only Sooids carrying the profile tag are unwrapped. A Sooid of any other type yields
            // Guid.Empty instead of throwing, so callers have to treat Guid.Empty as "not a
            // profile".
            if( s.Type == PROFILE_SOOID_TYPE )
            {
                return s.GuidData;
            }
            else
            {
                return Guid.Empty;
            }
        }
        /// <summary>
        /// Returns the sequence wrapped in an ImmutableQuery, typed as the Query base.
        /// </summary>
        public static Query<ELEMENT> ToQuery<ELEMENT>( this IEnumerable<ELEMENT> elements )
        {
            return new ImmutableQuery<ELEMENT>( elements );
        }
        /// <summary>
        /// Walks up the Parent chain one level per call and stops at the first genre whose Name is
        /// exactly "Classical" (the comparison is ordinal and case-sensitive). A genre whose parent
        /// is "Classical" gives true. A root genre with any other name gives false. The recursion
        /// is as deep as the genre tree.
        /// </summary>
        public static bool IsClassical( this GenreLite g )
        {
            if( g.Name == "Classical" ) return true;
            else if( g.Parent == null ) return false;
            else return g.Parent.IsClassical();
        }
        /// <summary>
        /// Comparer that inverts another comparer's order. Reverse creates it and also unwraps it,
        /// so wrappers never nest.
        /// </summary>
        private class _ReverseComparer<T> : IComparer<T>
        {
            internal IComparer<T> _comp;
            public _ReverseComparer( IComparer<T> comp )
            {
                _comp = comp;
            }
            /// <summary>
            /// Negates the inner result. If the inner comparer says x &lt; y (negative), this one
            /// says x &gt; y, which flips the order of any sort that uses it.
            /// </summary>
            public int Compare( T x, T y )
            {
                return -_comp.Compare( x, y );
            }
            /// <summary>
            /// Two wrappers are equal when their inner comparers are equal, so reversing the same
            /// comparer twice in separate places gives equal comparers. Any object that is not a
            /// _ReverseComparer&lt;T&gt; compares unequal.
            /// </summary>
            public override bool Equals( object o )
            {
                _ReverseComparer<T> r = o as _ReverseComparer<T>;
                if( null == r ) return false;
                else return r._comp.Equals( _comp );
            }
            /// <summary>
            /// Mixes the inner comparer's hash with a fixed string hash, so equal wrappers hash
            /// alike but a wrapper does not hash like its inner comparer.
            /// </summary>
            public override int GetHashCode()
            {
                return "ReverseComparer".GetHashCode() ^ _comp.GetHashCode();
            }
        }
        public static IComparer<T> Reverse<T>( this IComparer<T> comparer )
        {
            // Reversing a reversed comparer returns the original inner instance rather than a
            // wrapper of a wrapper. comparer.Reverse().Reverse() therefore gives back the same
            // object.
            if( comparer is _ReverseComparer<T> )
            {
                return ((_ReverseComparer<T>)comparer)._comp;
            }
            else
            {
                return new _ReverseComparer<T>( comparer );
            }
        }
        /// <summary>
        /// Chosen by overload resolution for any value statically typed as an ICollection&lt;T&gt;
        /// (lists, arrays and so on). The IEnumerable overload below only serves sequences known
        /// only as IEnumerable.
        /// </summary>
        public static DataList<T> ToDataList<T>( this ICollection<T> e )
        {
            // An empty collection maps to the shared EmptyDataList instance, so no new list is
            // allocated. Callers must not rely on getting a distinct object for each empty input.
            if( e.Count == 0 )
            {
                return EmptyDataList<T>.Instance;
            }
            else
            {
                return new ImmutableDataList<T>( e );
            }
        }
        /// <summary>
        /// Unlike the ICollection overload, this one builds a new ImmutableDataList even when the
        /// sequence is empty, because the count is not known without enumerating.
        /// </summary>
        public static DataList<T> ToDataList<T>( this IEnumerable<T> e )
        {
            return new ImmutableDataList<T>( e );
        }
        /// <summary>
        /// The three ToShortList overloads and the three ToCheapSet overloads each pass the input
        /// to the matching constructor. Which one runs depends on the static type of the argument:
        /// an array binds to the T[] overload, an IList&lt;T&gt; to the IList overload, and
        /// anything else to the IEnumerable overload.
        /// </summary>
        public static ShortList<T> ToShortList<T>( this IList<T> e )
        {
            return new ShortList<T>( e );
        }
        public static ShortList<T> ToShortList<T>( this T[] e )
        {
            return new ShortList<T>( e );
        }
        public static ShortList<T> ToShortList<T>( this IEnumerable<T> e )
        {
            return new ShortList<T>( e );
        }
        /// <summary>
        /// CheapSet is limited to reference types by the class constraint, and all three overloads
        /// keep it.
        /// </summary>
        public static CheapSet<T> ToCheapSet<T>( this IList<T> e ) where T : class
        {
            return new CheapSet<T>( e );
        }
        public static CheapSet<T> ToCheapSet<T>( this T[] e ) where T : class
        {
            return new CheapSet<T>( e );
        }
        public static CheapSet<T> ToCheapSet<T>( this IEnumerable<T> e ) where T : class
        {
            return new CheapSet<T>( e );
        }
        /// <summary>
        /// Maps the nullable document properties struct to the API class. No value gives null,
        /// otherwise only Format is carried over.
        /// </summary>
        public static Api.AuxFileDocumentProperties ToApi( this Music.AuxFileDocumentProperties? props )
        {
            if( ! props.HasValue ) return null;
            else return new Api.AuxFileDocumentProperties
            {
                Format = props.Value.Format,
            };
        }
        public static Api.AuxFileImageProperties ToApi( this Music.AuxFileImageProperties? props )
        {
            // A missing value gives null. Otherwise the dimensions and Bpp are copied, and the
            // image Type enum becomes its member name lowercased with the invariant culture, so
            // the API exposes a string rather than the enum.
            if( ! props.HasValue ) return null;
            else return new Api.AuxFileImageProperties
            {
                Format = props.Value.Format,
                Width = props.Value.Width,
                Height = props.Value.Height,
                Bpp = props.Value.Bpp,
                Type = props.Value.Type.ToString().ToLowerInvariant()
            };
        }
        /// <summary>
        /// One-to-one mapping by member name from the message enum to the API enum. ToMETAMSG below
        /// is its exact inverse, so the two switches have to be kept in step.
        /// </summary>
        public static PerformerRelationshipType ToApi( this METAMSG.PerformerRelationshipType type )
        {
            switch( type )
            {
                case METAMSG.PerformerRelationshipType.ArtistSimilarTo: return PerformerRelationshipType.ArtistSimilarTo;
                case METAMSG.PerformerRelationshipType.ComposerSimiliarTo: return PerformerRelationshipType.ComposerSimiliarTo;
                case METAMSG.PerformerRelationshipType.SoundsSimilar: return PerformerRelationshipType.SoundsSimilar;
                case METAMSG.PerformerRelationshipType.MemberOf: return PerformerRelationshipType.MemberOf;
                case METAMSG.PerformerRelationshipType.Founder: return PerformerRelationshipType.Founder;
                case METAMSG.PerformerRelationshipType.Influenced: return PerformerRelationshipType.Influenced;
                case METAMSG.PerformerRelationshipType.Followed: return PerformerRelationshipType.Followed;
                case METAMSG.PerformerRelationshipType.CollaboratorWith: return PerformerRelationshipType.CollaboratorWith;
                case METAMSG.PerformerRelationshipType.IsAssociatedWith: return PerformerRelationshipType.IsAssociatedWith;
                case METAMSG.PerformerRelationshipType.Conducted: return PerformerRelationshipType.Conducted;
                case METAMSG.PerformerRelationshipType.StudiedWith: return PerformerRelationshipType.StudiedWith;
                case METAMSG.PerformerRelationshipType.ArtistPerformedWorksBy: return PerformerRelationshipType.ArtistPerformedWorksBy;
                case METAMSG.PerformerRelationshipType.ArtistHasPerformedSongsBy: return PerformerRelationshipType.ArtistHasPerformedSongsBy;
                case METAMSG.PerformerRelationshipType.ArtistWorksPerformedBy: return PerformerRelationshipType.ArtistWorksPerformedBy;
                case METAMSG.PerformerRelationshipType.AlsoPerformedAs: return PerformerRelationshipType.AlsoPerformedAs;
                case METAMSG.PerformerRelationshipType.RelativeOf: return PerformerRelationshipType.RelativeOf;
                case METAMSG.PerformerRelationshipType.SiblingOf: return PerformerRelationshipType.SiblingOf;
                case METAMSG.PerformerRelationshipType.ChildOf: return PerformerRelationshipType.ChildOf;
                case METAMSG.PerformerRelationshipType.ParentOf: return PerformerRelationshipType.ParentOf;
                case METAMSG.PerformerRelationshipType.GrandchildOf: return PerformerRelationshipType.GrandchildOf;
                case METAMSG.PerformerRelationshipType.GrandparentOf: return PerformerRelationshipType.GrandparentOf;
                case METAMSG.PerformerRelationshipType.MarriedTo: return PerformerRelationshipType.MarriedTo;
                default:
                    // Any message value not listed, such as a member added later, throws instead
                    // of mapping to a default.
                    throw new System.InvalidOperationException( "unknown performerrelationshiptype: " + type.ToString() );
            }
        }
        /// <summary>
        /// True for exactly the seven members that ToApi(AlbumRelationshipType) maps. A true result
        /// therefore guarantees that converting the same value with ToApi will not throw, and every
        /// other member gives false.
        /// </summary>
        public static bool IsCuratedAlbumRelationship( this METAMSG.AlbumRelationshipType type )
        {
            switch( type )
            {
                case METAMSG.AlbumRelationshipType.SeeAlso:
                case METAMSG.AlbumRelationshipType.SimilarAlbum:
                case METAMSG.AlbumRelationshipType.WasInfluencedby:
                case METAMSG.AlbumRelationshipType.SoundsSimilar:
                case METAMSG.AlbumRelationshipType.WasInspiredBy:
                case METAMSG.AlbumRelationshipType.IsSequelTo:
                case METAMSG.AlbumRelationshipType.IsParodyOf:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Maps the database disc-link source to the API value. The names differ for one member:
        /// User becomes UserIdentified.
        /// </summary>
        public static DiscLinkSource ToApi( this MusicDb.DiscLinkSource source )
        {
            switch( source )
            {
                case MusicDb.DiscLinkSource.None:
                    return DiscLinkSource.None;
                case MusicDb.DiscLinkSource.User:
                    return DiscLinkSource.UserIdentified;
                case MusicDb.DiscLinkSource.Searched:
                    return DiscLinkSource.Searched;
                default:
                    throw new System.InvalidOperationException( "unknown disclinksource: " + source.ToString() );
            }
        }
        /// <summary>
        /// Same seven members as IsCuratedAlbumRelationship. Any other relationship type throws, so
        /// callers filter with that check first when the input may contain other types.
        /// </summary>
        public static AlbumRelationshipType ToApi( this METAMSG.AlbumRelationshipType type )
        {
            switch( type )
            {
                case METAMSG.AlbumRelationshipType.SeeAlso: return AlbumRelationshipType.SeeAlso;
                case METAMSG.AlbumRelationshipType.SimilarAlbum: return AlbumRelationshipType.SimilarAlbum;
                case METAMSG.AlbumRelationshipType.WasInfluencedby: return AlbumRelationshipType.WasInfluencedby;
                case METAMSG.AlbumRelationshipType.SoundsSimilar: return AlbumRelationshipType.SoundsSimilar;
                case METAMSG.AlbumRelationshipType.WasInspiredBy: return AlbumRelationshipType.WasInspiredBy;
                case METAMSG.AlbumRelationshipType.IsSequelTo: return AlbumRelationshipType.IsSequelTo;
                case METAMSG.AlbumRelationshipType.IsParodyOf: return AlbumRelationshipType.IsParodyOf;
                default:
                    throw new System.InvalidOperationException( "unknown albumrelationshiptype: " + type.ToString() );
            }
        }
        /// <summary>
        /// Lifts the non-nullable converter: null stays null, and a value is converted and may
        /// throw for an unknown member.
        /// </summary>
        public static PerformerType? ToApi( this METAMSG.PerformerType? type )
        {
            if( ! type.HasValue ) return null;
            else return type.Value.ToApi();
        }
        public static PerformerType ToApi( this METAMSG.PerformerType type )
        {
            switch( type )
            {
                case METAMSG.PerformerType.Individual: return PerformerType.Individual;
                case METAMSG.PerformerType.Group: return PerformerType.Group;
                default:
                    throw new System.InvalidOperationException( "unknown performertype: " + type.ToString() );
            }
        }
        public static AlbumType? ToApi( this METAMSG.AlbumType? type )
        {
            if( ! type.HasValue ) return null;
            else return type.Value.ToApi();
        }
        /// <summary>
        /// Studio on the message side becomes Main on the API side. ToMETAMSG maps Main back to
        /// Studio, so the names do not match across the two enums but the values still round-trip.
        /// </summary>
        public static AlbumType ToApi( this METAMSG.AlbumType type )
        {
            switch( type )
            {
                case METAMSG.AlbumType.Studio: return AlbumType.Main;
                case METAMSG.AlbumType.Live: return AlbumType.Live;
                case METAMSG.AlbumType.Soundtrack: return AlbumType.Soundtrack;
                case METAMSG.AlbumType.Compilation: return AlbumType.Compilation;
                case METAMSG.AlbumType.Bootleg: return AlbumType.Bootleg;
                default:
                    throw new System.InvalidOperationException( "unknown albumtype: " + type.ToString() );
            }
        }
        /// <summary>
        /// Review, Biography and Description convert the same way: null in gives null out,
        /// otherwise only Text and Author are copied into a new API object. The ToMETAMSG versions
        /// below do the reverse.
        /// </summary>
        public static Api.Review ToApi( this METAMSG.Review review )
        {
            if( review == null ) return null;
            return new Api.Review
            {
                Text = review.Text,
                Author = review.Author
            };
        }
        public static Api.Biography ToApi( this METAMSG.Biography biography )
        {
            if( biography == null ) return null;
            return new Api.Biography
            {
                Text = biography.Text,
                Author = biography.Author
            };
        }
        public static Api.Description ToApi( this METAMSG.Description description )
        {
            if( description == null ) return null;
            return new Api.Description
            {
                Text = description.Text,
                Author = description.Author
            };
        }
        /// <summary>
        /// Each known database format maps to the API member of the same name. There is no default
        /// case, so an unknown value falls out of the switch to the throw at the end.
        /// </summary>
        public static FileFormat ToApi( this MusicDb.FileFormat format )
        {
            switch( format )
            {
                case MusicDb.FileFormat.Mp3:
                    return FileFormat.Mp3;
                case MusicDb.FileFormat.Ogg:
                    return FileFormat.Ogg;
                case MusicDb.FileFormat.Aac:
                    return FileFormat.Aac;
                case MusicDb.FileFormat.Mp4:
                    return FileFormat.Mp4;
                case MusicDb.FileFormat.Aiff:
                    return FileFormat.Aiff;
                case MusicDb.FileFormat.Wav:
                    return FileFormat.Wav;
                case MusicDb.FileFormat.Flac:
                    return FileFormat.Flac;
                case MusicDb.FileFormat.Alac:
                    return FileFormat.Alac;
                case MusicDb.FileFormat.Wma:
                    return FileFormat.Wma;
                case MusicDb.FileFormat.AdaptiveMp4:
                    return FileFormat.AdaptiveMp4;
                case MusicDb.FileFormat.Dsf:
                    return FileFormat.Dsf;
                case MusicDb.FileFormat.Dff:
                    return FileFormat.Dff;
            }
            throw new System.InvalidOperationException( "unknown fileformat: " + format.ToString() );
        }
        public static FileFormat? ToApi( this MusicDb.FileFormat? format )
        {
            if( ! format.HasValue ) return null;
            else return format.Value.ToApi();
        }
        /// <summary>
        /// Converts each API instrumentation element to the metadata form and hands the list to
        /// InstrumentationMunge for formatting. Any element with an unknown Type makes the whole
        /// call throw.
        /// </summary>
        public static string ToDisplayString( this IEnumerable<Api.InstrumentationElement> elts )
        {
            return Zalsabex.Metadata.InstrumentationMunge.ToDisplayString( elts.Select( x => ToMetadataElement(x) ).ToList() );
        }
        /// <summary>
        /// Only Instrument and Ensemble are mapped. Any other value throws an
        /// InvalidOperationException that carries no message.
        /// </summary>
        internal static Zalsabex.Metadata.InstrumentationElementType ToMetadataElementType( Api.InstrumentationElementType t )
        {
            switch( t )
            {
                case Api.InstrumentationElementType.Instrument:
                    return Zalsabex.Metadata.InstrumentationElementType.Instrument;
                case Api.InstrumentationElementType.Ensemble:
                    return Zalsabex.Metadata.InstrumentationElementType.Ensemble;
            }
            throw new System.InvalidOperationException();
        }
        /// <summary>
        /// Copies Name and Count and converts Type through ToMetadataElementType, so an element of
        /// unknown type throws here.
        /// </summary>
        internal static Zalsabex.Metadata.InstrumentationElement ToMetadataElement( Api.InstrumentationElement e )
        {
            return new Zalsabex.Metadata.InstrumentationElement
            {
                Name = e.Name,
                Count = e.Count,
                Type = ToMetadataElementType( e.Type )
            };
        }
        public static MusicDb.GenreMapping ToMusicDb( this Api.GenreMapping self )
        {
            // A null, empty or whitespace-only API Genre is stored as null. ToApi copies Genre
            // back unchanged, so an API value of "  " comes back as null after a round trip
            // through the database form.
            return new MusicDb.GenreMapping
            {
                LocalGenre = self.LocalGenre,
                Genre = string.IsNullOrWhiteSpace( self.Genre ) ? null : self.Genre
            };
        }
        public static Api.GenreMapping ToApi( this MusicDb.GenreMapping self )
        {
            return new Api.GenreMapping
            {
                LocalGenre = self.LocalGenre,
                Genre = self.Genre
            };
        }
        /// <summary>
        /// Returns the same API enum value it receives, for the two members it knows. It validates
        /// rather than converts: any other value throws.
        /// </summary>
        public static Api.InstrumentationElementType ToMusicDb( this Api.InstrumentationElementType type )
        {
            switch( type )
            {
                case Api.InstrumentationElementType.Instrument:
                    return Api.InstrumentationElementType.Instrument;
                case Api.InstrumentationElementType.Ensemble:
                    return Api.InstrumentationElementType.Ensemble;
                default:
                    throw new System.InvalidOperationException( "unknown instrumentationelementtype: " + type.ToString() );
            }
        }
        public static MusicDb.InstrumentationElement ToMusicDb( this Api.InstrumentationElement element )
        {
            // IsCustom true is stored as true and false is stored as null, so the database element
            // never holds false. Reading it back has to treat null as not custom.
            return new MusicDb.InstrumentationElement
            {
                Type = ToMusicDb( element.Type ),
                Name = element.Name,
                IsCustom = element.IsCustom ? (bool?)true : null,
                Count = element.Count
            };
        }
        /// <summary>
        /// A null instrumentation gives null. A non-null one needs both Summary and Details set,
        /// because Select on a null list throws ArgumentNullException. Each element goes through
        /// ToMusicDb and may throw for an unknown type.
        /// </summary>
        public static MusicDb.Instrumentation ToMusicDb( this Api.Instrumentation instrumentation )
        {
            if( instrumentation == null ) return null;
            return new MusicDb.Instrumentation
            {
                Summary = instrumentation.Summary.Select( x => ToMusicDb( x ) ).ToList(),
                Details = instrumentation.Details.Select( x => ToMusicDb( x ) ).ToList()
            };
        }
        /// <summary>
        /// Null passes through, and a value is converted by the non-nullable overload below. The
        /// same shape is used for the AlbumRelationshipType, PerformerType and AlbumType nullable
        /// overloads.
        /// </summary>
        public static METAMSG.PerformerRelationshipType? ToMETAMSG( this Api.PerformerRelationshipType? type )
        {
            if( ! type.HasValue ) return null;
            else return type.Value.ToMETAMSG();
        }
        /// <summary>
        /// Exact inverse of ToApi(PerformerRelationshipType). An API value with no entry here
        /// throws rather than being dropped.
        /// </summary>
        public static METAMSG.PerformerRelationshipType ToMETAMSG( this Api.PerformerRelationshipType type )
        {
            switch( type )
            {
                case Api.PerformerRelationshipType.ArtistSimilarTo: return METAMSG.PerformerRelationshipType.ArtistSimilarTo;
                case Api.PerformerRelationshipType.ComposerSimiliarTo: return METAMSG.PerformerRelationshipType.ComposerSimiliarTo;
                case Api.PerformerRelationshipType.SoundsSimilar: return METAMSG.PerformerRelationshipType.SoundsSimilar;
                case Api.PerformerRelationshipType.MemberOf: return METAMSG.PerformerRelationshipType.MemberOf;
                case Api.PerformerRelationshipType.Founder: return METAMSG.PerformerRelationshipType.Founder;
                case Api.PerformerRelationshipType.Influenced: return METAMSG.PerformerRelationshipType.Influenced;
                case Api.PerformerRelationshipType.Followed: return METAMSG.PerformerRelationshipType.Followed;
                case Api.PerformerRelationshipType.CollaboratorWith: return METAMSG.PerformerRelationshipType.CollaboratorWith;
                case Api.PerformerRelationshipType.IsAssociatedWith: return METAMSG.PerformerRelationshipType.IsAssociatedWith;
                case Api.PerformerRelationshipType.Conducted: return METAMSG.PerformerRelationshipType.Conducted;
                case Api.PerformerRelationshipType.StudiedWith: return METAMSG.PerformerRelationshipType.StudiedWith;
                case Api.PerformerRelationshipType.ArtistPerformedWorksBy: return METAMSG.PerformerRelationshipType.ArtistPerformedWorksBy;
                case Api.PerformerRelationshipType.ArtistHasPerformedSongsBy: return METAMSG.PerformerRelationshipType.ArtistHasPerformedSongsBy;
                case Api.PerformerRelationshipType.ArtistWorksPerformedBy: return METAMSG.PerformerRelationshipType.ArtistWorksPerformedBy;
                case Api.PerformerRelationshipType.AlsoPerformedAs: return METAMSG.PerformerRelationshipType.AlsoPerformedAs;
                case Api.PerformerRelationshipType.RelativeOf: return METAMSG.PerformerRelationshipType.RelativeOf;
                case Api.PerformerRelationshipType.SiblingOf: return METAMSG.PerformerRelationshipType.SiblingOf;
                case Api.PerformerRelationshipType.ChildOf: return METAMSG.PerformerRelationshipType.ChildOf;
                case Api.PerformerRelationshipType.ParentOf: return METAMSG.PerformerRelationshipType.ParentOf;
                case Api.PerformerRelationshipType.GrandchildOf: return METAMSG.PerformerRelationshipType.GrandchildOf;
                case Api.PerformerRelationshipType.GrandparentOf: return METAMSG.PerformerRelationshipType.GrandparentOf;
                case Api.PerformerRelationshipType.MarriedTo: return METAMSG.PerformerRelationshipType.MarriedTo;
                default:
                    throw new System.InvalidOperationException( "unknown performerrelationshiptype: " + type.ToString() );
            }
        }
        /// <summary>
        /// Unlike the other message-to-API switches, an unknown URL type does not throw but maps to
        /// RelatedUrlType.Unknown. That keeps reading related links working when the message side
        /// has types the API lacks.
        /// </summary>
        public static RelatedUrlType ToApi( this METAMSG.UrlType type )
        {
            switch( type )
            {
                case METAMSG.UrlType.AllMusic: return RelatedUrlType.AllMusic;
                case METAMSG.UrlType.Bandcamp: return RelatedUrlType.Bandcamp;
                case METAMSG.UrlType.BBCMusic: return RelatedUrlType.BBCMusic;
                case METAMSG.UrlType.Deezer: return RelatedUrlType.Deezer;
                case METAMSG.UrlType.Discogs: return RelatedUrlType.Discogs;
                case METAMSG.UrlType.Facebook: return RelatedUrlType.Facebook;
                case METAMSG.UrlType.Flickr: return RelatedUrlType.Flickr;
                case METAMSG.UrlType.Google: return RelatedUrlType.Google;
                case METAMSG.UrlType.Grooveshark: return RelatedUrlType.Grooveshark;
                case METAMSG.UrlType.IMDb: return RelatedUrlType.IMDb;
                case METAMSG.UrlType.Instagram: return RelatedUrlType.Instagram;
                case METAMSG.UrlType.LastFm: return RelatedUrlType.LastFm;
                case METAMSG.UrlType.Myspace: return RelatedUrlType.Myspace;
                case METAMSG.UrlType.OfficialWebsite: return RelatedUrlType.OfficialWebsite;
                case METAMSG.UrlType.Orkut: return RelatedUrlType.Orkut;
                case METAMSG.UrlType.Qobuz: return RelatedUrlType.Qobuz;
                case METAMSG.UrlType.Songkick: return RelatedUrlType.Songkick;
                case METAMSG.UrlType.SoundCloud: return RelatedUrlType.SoundCloud;
                case METAMSG.UrlType.Tidal: return RelatedUrlType.Tidal;
                case METAMSG.UrlType.Twitter: return RelatedUrlType.Twitter;
                case METAMSG.UrlType.Vimeo: return RelatedUrlType.Vimeo;
                case METAMSG.UrlType.Wikipedia: return RelatedUrlType.Wikipedia;
                case METAMSG.UrlType.YouTube: return RelatedUrlType.YouTube;
                default: return RelatedUrlType.Unknown;
            }
        }
        /// <summary>
        /// The reverse direction has no case for Unknown, so an API Unknown throws here. A link
        /// that came in as Unknown cannot be converted back to the message form.
        /// </summary>
        public static METAMSG.UrlType ToMETAMSG( this Api.RelatedUrlType type )
        {
            switch( type )
            {
                case RelatedUrlType.AllMusic: return METAMSG.UrlType.AllMusic;
                case RelatedUrlType.Bandcamp: return METAMSG.UrlType.Bandcamp;
                case RelatedUrlType.BBCMusic: return METAMSG.UrlType.BBCMusic;
                case RelatedUrlType.Deezer: return METAMSG.UrlType.Deezer;
                case RelatedUrlType.Discogs: return METAMSG.UrlType.Discogs;
                case RelatedUrlType.Facebook: return METAMSG.UrlType.Facebook;
                case RelatedUrlType.Flickr: return METAMSG.UrlType.Flickr;
                case RelatedUrlType.Google: return METAMSG.UrlType.Google;
                case RelatedUrlType.Grooveshark: return METAMSG.UrlType.Grooveshark;
                case RelatedUrlType.IMDb: return METAMSG.UrlType.IMDb;
                case RelatedUrlType.Instagram: return METAMSG.UrlType.Instagram;
                case RelatedUrlType.LastFm: return METAMSG.UrlType.LastFm;
                case RelatedUrlType.Myspace: return METAMSG.UrlType.Myspace;
                case RelatedUrlType.OfficialWebsite: return METAMSG.UrlType.OfficialWebsite;
                case RelatedUrlType.Orkut: return METAMSG.UrlType.Orkut;
                case RelatedUrlType.Qobuz: return METAMSG.UrlType.Qobuz;
                case RelatedUrlType.Songkick: return METAMSG.UrlType.Songkick;
                case RelatedUrlType.SoundCloud: return METAMSG.UrlType.SoundCloud;
                case RelatedUrlType.Tidal: return METAMSG.UrlType.Tidal;
                case RelatedUrlType.Twitter: return METAMSG.UrlType.Twitter;
                case RelatedUrlType.Vimeo: return METAMSG.UrlType.Vimeo;
                case RelatedUrlType.Wikipedia: return METAMSG.UrlType.Wikipedia;
                case RelatedUrlType.YouTube: return METAMSG.UrlType.YouTube;
                default:
                    throw new System.InvalidOperationException( "unknown urltype: " + type.ToString() );
            }
        }
        /// <summary>
        /// Delegates to the switch below, which throws for any relationship type outside the same
        /// seven members.
        /// </summary>
        public static METAMSG.AlbumRelationshipType? ToMETAMSG( this Api.AlbumRelationshipType? type )
        {
            if( ! type.HasValue ) return null;
            else return type.Value.ToMETAMSG();
        }
        public static METAMSG.AlbumRelationshipType ToMETAMSG( this Api.AlbumRelationshipType type )
        {
            switch( type )
            {
                case Api.AlbumRelationshipType.SeeAlso: return METAMSG.AlbumRelationshipType.SeeAlso;
                case Api.AlbumRelationshipType.SimilarAlbum: return METAMSG.AlbumRelationshipType.SimilarAlbum;
                case Api.AlbumRelationshipType.WasInfluencedby: return METAMSG.AlbumRelationshipType.WasInfluencedby;
                case Api.AlbumRelationshipType.SoundsSimilar: return METAMSG.AlbumRelationshipType.SoundsSimilar;
                case Api.AlbumRelationshipType.WasInspiredBy: return METAMSG.AlbumRelationshipType.WasInspiredBy;
                case Api.AlbumRelationshipType.IsSequelTo: return METAMSG.AlbumRelationshipType.IsSequelTo;
                case Api.AlbumRelationshipType.IsParodyOf: return METAMSG.AlbumRelationshipType.IsParodyOf;
                default:
                    throw new System.InvalidOperationException( "unknown albumrelationshiptype: " + type.ToString() );
            }
        }
        public static METAMSG.PerformerType? ToMETAMSG( this Api.PerformerType? type )
        {
            if( ! type.HasValue ) return null;
            else return type.Value.ToMETAMSG();
        }
        public static METAMSG.PerformerType ToMETAMSG( this Api.PerformerType type )
        {
            switch( type )
            {
                case Api.PerformerType.Individual: return METAMSG.PerformerType.Individual;
                case Api.PerformerType.Group: return METAMSG.PerformerType.Group;
                default:
                    throw new System.InvalidOperationException( "unknown performertype: " + type.ToString() );
            }
        }
        public static METAMSG.AlbumType? ToMETAMSG( this Api.AlbumType? type )
        {
            if( ! type.HasValue ) return null;
            else return type.Value.ToMETAMSG();
        }
        /// <summary>
        /// Main maps back to Studio, the inverse of the rename in ToApi(AlbumType).
        /// </summary>
        public static METAMSG.AlbumType ToMETAMSG( this Api.AlbumType type )
        {
            switch( type )
            {
                case Api.AlbumType.Main: return METAMSG.AlbumType.Studio;
                case Api.AlbumType.Live: return METAMSG.AlbumType.Live;
                case Api.AlbumType.Soundtrack: return METAMSG.AlbumType.Soundtrack;
                case Api.AlbumType.Compilation: return METAMSG.AlbumType.Compilation;
                case Api.AlbumType.Bootleg: return METAMSG.AlbumType.Bootleg;
                default:
                    throw new System.InvalidOperationException( "unknown albumtype: " + type.ToString() );
            }
        }
        /// <summary>
        /// Review, Biography and Description are mapped back to the message types field by field,
        /// and a null object stays null.
        /// </summary>
        public static METAMSG.Review ToMETAMSG( this Api.Review review )
        {
            if( review == null ) return null;
            return new METAMSG.Review
            {
                Text = review.Text,
                Author = review.Author
            };
        }
        public static METAMSG.Biography ToMETAMSG( this Api.Biography biography )
        {
            if( biography == null ) return null;
            return new METAMSG.Biography
            {
                Text = biography.Text,
                Author = biography.Author
            };
        }
        public static METAMSG.Description ToMETAMSG( this Api.Description description )
        {
            if( description == null ) return null;
            return new METAMSG.Description
            {
                Text = description.Text,
                Author = description.Author
            };
        }
        /// <summary>
        /// Tests the runtime type against the four Library and Metadata album classes in order and
        /// reads that class's ZalsabexAlbumId. Any other AlbumLite subclass gives null instead of
        /// throwing.
        /// </summary>
        public static long? TryGetZalsabexAlbumId( this AlbumLite album )
        {
            if( album is LibraryAlbum ) return ((LibraryAlbum)album).ZalsabexAlbumId;
            else if( album is LibraryAlbumDetails ) return ((LibraryAlbumDetails)album).ZalsabexAlbumId;
            else if( album is MetadataAlbumLite ) return ((MetadataAlbumLite)album).ZalsabexAlbumId;
            else if( album is MetadataAlbumDetails ) return ((MetadataAlbumDetails)album).ZalsabexAlbumId;
            else return null;
        }
        /// <summary>
        /// Throws when TryGetZalsabexAlbumId has no value. When it returns, the nullable result
        /// always holds a value.
        /// </summary>
        public static long? GetZalsabexAlbumId( this AlbumLite album )
        {
            var v = album.TryGetZalsabexAlbumId();
            if( ! v.HasValue ) throw new System.InvalidOperationException( "album does not have a ZalsabexAlbumId: " + album );
            return v;
        }

        /// <summary>
        /// Same type dispatch as TryGetZalsabexAlbumId, applied to the four track classes. Unknown
        /// track types give null.
        /// </summary>
        public static long? TryGetZalsabexTrackId( this TrackLite track )
        {
            if( track is LibraryTrack ) return ((LibraryTrack)track).ZalsabexTrackId;
            else if( track is LibraryTrackDetails ) return ((LibraryTrackDetails)track).ZalsabexTrackId;
            else if( track is MetadataTrackLite ) return ((MetadataTrackLite)track).ZalsabexTrackId;
            else if( track is MetadataTrackDetails ) return ((MetadataTrackDetails)track).ZalsabexTrackId;
            else return null;
        }
        /// <summary>
        /// Throws when the track has no id. The album and track object's ToString is put into the
        /// message to identify it.
        /// </summary>
        public static long? GetZalsabexTrackId( this TrackLite track )
        {
            var v = track.TryGetZalsabexTrackId();
            if( ! v.HasValue ) throw new System.InvalidOperationException( "track does not have a ZalsabexTrackId: " + track );
            return v;
        }
        /// <summary>
        /// Unlike the TryGet accessors, an unrecognised track class throws, because there is no
        /// neutral answer to whether a track is banned.
        /// </summary>
        public static bool GetIsBanned( this TrackLite track, Guid profileId )
        {

            if( track is LibraryTrack ) return ((LibraryTrack)track).GetIsBanned( profileId );
            else if( track is LibraryTrackDetails ) return ((LibraryTrackDetails)track).GetIsBanned( profileId );
            else if( track is MetadataTrackLite ) return ((MetadataTrackLite)track).GetIsBanned( profileId );
            else if( track is MetadataTrackDetails ) return ((MetadataTrackDetails)track).GetIsBanned( profileId );
            else throw new System.InvalidOperationException( "unknown track type: " + track.GetType() );
        }
        public static DateTime? TryGetLastPlayed( this TrackLite track, Guid profileId )
        {
            // Three of the classes report the aggregated last play, while MetadataTrackLite uses
            // GetLastPlay. Unknown track classes give null rather than throwing.
            if( track is LibraryTrack ) return ((LibraryTrack)track).GetLastPlayAggregated( profileId );
            else if( track is LibraryTrackDetails ) return ((LibraryTrackDetails)track).GetLastPlayAggregated( profileId );
            else if( track is MetadataTrackLite ) return ((MetadataTrackLite)track).GetLastPlay( profileId );
            else if( track is MetadataTrackDetails ) return ((MetadataTrackDetails)track).GetLastPlayAggregated( profileId );
            else return null;
        }
        /// <summary>
        /// The Library list class exposes SourceIds while the other classes use SourceTrackIds. Any
        /// other track class throws.
        /// </summary>
        public static IEnumerable<long> GetSourceIds( this TrackLite track )
        {
            if( track is LibraryTrack ) return ((LibraryTrack)track).SourceIds;
            else if( track is LibraryTrackDetails ) return ((LibraryTrackDetails)track).SourceTrackIds;
            else if( track is MetadataTrackLite ) return ((MetadataTrackLite)track).SourceTrackIds;
            else if( track is MetadataTrackDetails ) return ((MetadataTrackDetails)track).SourceTrackIds;
            else throw new System.InvalidOperationException( "unknown track type: " + track.GetType() );
        }
        /// <summary>
        /// The album, performer and work GetSourceIds overloads follow the same pattern: four known
        /// classes, each reading its own source-id property, and an exception for any other runtime
        /// type.
        /// </summary>
        public static IEnumerable<long> GetSourceIds( this AlbumLite album )
        {
            if( album is LibraryAlbum ) return ((LibraryAlbum)album).SourceIds;
            else if( album is LibraryAlbumDetails ) return ((LibraryAlbumDetails)album).SourceAlbumIds;
            else if( album is MetadataAlbumLite ) return ((MetadataAlbumLite)album).SourceAlbumIds;
            else if( album is MetadataAlbumDetails ) return ((MetadataAlbumDetails)album).SourceAlbumIds;
            else throw new System.InvalidOperationException( "unknown album type: " + album.GetType() );
        }
        public static IEnumerable<long> GetSourceIds( this PerformerLite performer )
        {
            if( performer is LibraryPerformer ) return ((LibraryPerformer)performer).SourceIds;
            else if( performer is LibraryPerformerDetails ) return ((LibraryPerformerDetails)performer).SourcePerformerIds;
            else if( performer is MetadataPerformerLite ) return ((MetadataPerformerLite)performer).SourcePerformerIds;
            else if( performer is MetadataPerformerDetails ) return ((MetadataPerformerDetails)performer).SourcePerformerIds;
            else throw new System.InvalidOperationException( "unknown performer type: " + performer.GetType() );
        }
        public static IEnumerable<long> GetSourceIds( this WorkLite work )
        {
            if( work is LibraryWork ) return ((LibraryWork)work).SourceIds;
            else if( work is LibraryWorkDetails ) return ((LibraryWorkDetails)work).SourceWorkIds;
            else if( work is MetadataWorkDetails ) return ((MetadataWorkDetails)work).SourceWorkIds;
            else if( work is MetadataWorkLite ) return ((MetadataWorkLite)work).SourceWorkIds;
            else throw new System.InvalidOperationException( "unknown work type: " + work.GetType() );
        }

        /// <summary>
        /// Only LibraryPerformer and MetadataPerformerLite carry also-known-as sort keys. The
        /// Details classes and any other type throw.
        /// </summary>
        public static IEnumerable<string> GetAlsoKnownAsSortKeys( this PerformerLite performer )
        {
            if( performer is LibraryPerformer ) return ((LibraryPerformer)performer).AlsoKnownAsSortKeys;
            else if( performer is MetadataPerformerLite ) return ((MetadataPerformerLite)performer).AlsoKnownAsSortKeys;
            else throw new System.InvalidOperationException( "unknown performer type: " + performer.GetType() );
        }

        /// <summary>
        /// Returns the first source id, converted by TinySooid.Get, for LibraryTrack and
        /// MetadataTrackLite only. An empty id list, a Details class or any other type gives null.
        /// </summary>
        public static Sooid? GetSourceId( this TrackLite tl )
        {
            if( tl is LibraryTrack )
            {
                var lt = (LibraryTrack)tl;
                if( lt.SourceIds.Count > 0 ) return TinySooid.Get( lt.SourceIds.First() );
                else return null;
            }
            else if( tl is MetadataTrackLite )
            {
                var mt = (MetadataTrackLite)tl;
                if( mt.SourceTrackIds.Count > 0 ) return TinySooid.Get( mt.SourceTrackIds.First() );
                else return null;
            }
            else return null;
        }
        /// <summary>
        /// The Library classes hold their ids in a collection checked with Count, while the
        /// Metadata classes hold an array checked with Length. Either way, an empty set of ids
        /// gives null, and only the first id is used.
        /// </summary>
        public static Sooid? GetSourceId( this AlbumLite al )
        {
            if( al is LibraryAlbum )
            {
                var lt = (LibraryAlbum)al;
                if( lt.SourceIds.Count > 0 ) return TinySooid.Get( lt.SourceIds.First() );
                else return null;
            }
            else if( al is MetadataAlbumLite )
            {
                var mt = (MetadataAlbumLite)al;
                if( mt.SourceAlbumIds.Length > 0 ) return TinySooid.Get( mt.SourceAlbumIds.First() );
                else return null;
            }
            else return null;
        }
        public static Sooid? GetSourceId( this PerformerLite pl )
        {
            if( pl is LibraryPerformer )
            {
                var lt = (LibraryPerformer)pl;
                if( lt.SourceIds.Count > 0 ) return TinySooid.Get( lt.SourceIds.First() );
                else return null;
            }
            else if( pl is MetadataPerformerLite )
            {
                var mt = (MetadataPerformerLite)pl;
                if( mt.SourcePerformerIds.Length > 0 ) return TinySooid.Get( mt.SourcePerformerIds.First() );
                else return null;
            }
            else return null;
        }
        public static Sooid? GetSourceId( this WorkLite wl )
        {
            if( wl is LibraryWork )
            {
                var lt = (LibraryWork)wl;
                if( lt.SourceIds.Count > 0 ) return TinySooid.Get( lt.SourceIds.First() );
                else return null;
            }
            else if( wl is MetadataWorkLite )
            {
                var mt = (MetadataWorkLite)wl;
                if( mt.SourceWorkIds.Length > 0 ) return TinySooid.Get( mt.SourceWorkIds.First() );
                else return null;
            }
            else return null;
        }

        /// <summary>
        /// Reads the whole request body and parses it as a UTF-8 JSON object. The Task completes
        /// with the dictionary, completes with null when there is no body, and faults on a short
        /// read, a parse error or a top-level value that is not an object, since the cast then
        /// throws.
        /// </summary>
        public static Task<JDictionary> GetJSONBody( this HttpTransaction t )
        {
            var tcs = new TaskCompletionSource<JDictionary>();
            var req = t.Request;
            long len;
            // A missing or zero Content-Length means no body. In that case no streaming starts and
            // the Task completes with null at once.
            if( req.Headers.ContentLength.HasValue && (len = req.Headers.ContentLength.Value) != 0 )
            {
                var ms = new MemoryStream();
                // Set once the final buffer is handled or an error happens. A later callback that
                // also reports IsLastBuffer will not try to set the result a second time.
                var done = false;
                req.BeginStreamingRequestBody( x =>
                {
                    try
                    {
                        // Each chunk is appended as it arrives, so ms.Position is the total byte
                        // count received so far.
                        ms.Write( x.Buffer, x.Offset, x.Count );
                        if( x.IsLastBuffer && !done )
                        {
                            done = true;
                            x.Complete();
                            // A body shorter than Content-Length faults the Task. With
                            // Content-Length 10 and 8 bytes received, the exception reads "short
                            // read: 8 < 10". The catch below logs it and passes it on.
                            if( ms.Position < len ) throw new System.Exception( $"short read: {ms.Position} < {len}" );
                            // Decoding happens only once the whole body is buffered. JsonDecode
                            // gives an object, and the cast to JDictionary throws for a top-level
                            // array or scalar, which the catch turns into a faulted Task.
                            tcs.SetResult( (JDictionary)JSON.JsonDecode( System.Text.Encoding.UTF8.GetString( ms.ToArray() ) ) );
                        }
                        else
                        {
                            x.Complete();
                        }
                    }
                    catch( System.Exception e )
                    {
                        Log.WriteWarning( "error while reading HTTP request body: " + e );
                        if( !done ) done = true;
                        // TrySetException rather than SetException, so an error after the result
                        // was already set does not throw a second time from inside the handler.
                        tcs.TrySetException( e );
                    }
                } );
            }
            else
            {
                // Callers get a completed Task with null. They have to check for null rather than
                // expect an empty object.
                tcs.SetResult( null );
            }
            return tcs.Task;
        }
        /// <summary>
        /// Same streaming, length check and error handling as GetJSONBody, but the Task completes
        /// with the raw buffered bytes, or null when there is no Content-Length or it is zero.
        /// </summary>
        public static Task<byte[]> GetBytesBody( this HttpTransaction t )
        {
            var tcs = new TaskCompletionSource<byte[]>();
            var req = t.Request;
            long len;
            if( req.Headers.ContentLength.HasValue && (len = req.Headers.ContentLength.Value) != 0 )
            {
                var ms = new MemoryStream();
                var done = false;
                req.BeginStreamingRequestBody( x =>
                {
                    try
                    {
                        ms.Write( x.Buffer, x.Offset, x.Count );
                        if( x.IsLastBuffer && !done )
                        {
                            done = true;
                            x.Complete();
                            // A body shorter than the declared Content-Length faults the Task
                            // instead of returning partial bytes.
                            if( ms.Position < len ) throw new System.Exception( $"short read: {ms.Position} < {len}" );
                            tcs.SetResult( ms.ToArray() );
                        }
                        else
                        {
                            x.Complete();
                        }
                    }
                    catch( System.Exception e )
                    {
                        Log.WriteWarning( "error while reading HTTP request body: " + e );
                        if( !done ) done = true;
                        tcs.TrySetException( e );
                    }
                } );
            }
            else
            {
                tcs.SetResult( null );
            }
            return tcs.Task;
        }
        public static bool IsInternal( this IPAddress addr )
        {
            // The IPv6 and loopback checks run before looking at raw bytes, because the switch
            // below reads the address as IPv4 octets.
            if( addr.IsIPv6SiteLocal ) return true;
            if( IPAddress.IsLoopback( addr ) ) return true;
            if( addr.ToString() == "::1" ) return false;
            var b = addr.GetAddressBytes();
            // Decides by the first octet and, for two of the ranges, the second: 10.x is always
            // internal, 172.x only when the second octet is between 16 and 31, and 192.x only when
            // it is 168.
            switch( b[0] )
            {
                case 10: return true;
                case 172: return b[1] >= 16 && b[1] < 32;
                case 192: return b[1] == 168;
            }

            return false;
        }
        /// <summary>
        /// Upper-cases only the first character with the current culture and leaves the rest as it
        /// is: "albumId" becomes "AlbumId". Null and empty strings are returned unchanged.
        /// </summary>
        public static string CamelToPascalCase( this string s )
        {
            if( !string.IsNullOrEmpty( s ) )
                return char.ToUpper( s[0] ) + s[1..];
            return s;
        }
        /// <summary>
        /// The mirror of CamelToPascalCase: "AlbumId" becomes "albumId". Only the first character
        /// changes, and null or empty input is returned as given.
        /// </summary>
        public static string PascalToCamelCase( this string s )
        {
            if( !string.IsNullOrEmpty( s ) )
                return char.ToLower( s[0] ) + s[1..];
            return s;
        }
        /// <summary>
        /// With neither Avatar nor Photo set the answer is false, whatever the counts say.
        /// </summary>
        public static bool HasImagesFalseNegativesOk( this Api.PerformerLite performer )
        {
            if( performer.Avatar == null && performer.Photo == null ) return false;
            // AvatarCount is used when it has a value, otherwise PhotoCount, otherwise 0. Counts
            // null and 3 give true. AvatarCount 0 is a value, so it is used even when PhotoCount
            // is 5, and the result is then false unless HasLegacyImage is set.
            return ( performer.AvatarCount ?? performer.PhotoCount ?? 0 ) > 0 || performer.HasLegacyImage;
        }
        /// <summary>
        /// Requires a Photo and a positive PhotoCount. A Photo with a null count gives false.
        /// </summary>
        public static bool HasPhotosFalseNegativesOk( this Api.PerformerLite performer )
        {
            if( performer.Photo == null ) return false;
            return ( performer.PhotoCount ?? 0 ) > 0;
        }
        /// <summary>
        /// Requires an Avatar and a positive AvatarCount. A null count counts as 0, which gives
        /// false.
        /// </summary>
        public static bool HasAvatarsFalseNegativesOk( this Api.PerformerLite performer )
        {
            if( performer.Avatar == null ) return false;
            return ( performer.AvatarCount ?? 0 ) > 0;
        }
    }
}
