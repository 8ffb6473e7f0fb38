/*
 * Converts AlbumQueryCriteria objects to and from a tagged binary form for the broker's remoting
 * layer. Serialize visits the properties in a fixed order. For each one not at its default (null,
 * false or a zero enum), it writes a numeric property id followed by the value, and it closes the
 * record with id 0. Populate reads ids back until that 0, maps each through the supplied
 * PropertyMapping table and switches on the local id to decode the matching value into the target;
 * ids without a case go to the mapping's Skip. Nested objects such as performers, tags and
 * locations pass through the shared remoting context in both directions, and list and date values
 * carry a byte length ahead of their content.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.IO;
using Eldelin.Broker;
using Eldelin.Broker.Remoting;

namespace Eldelin.Broker.Api {
/// <summary>
/// Type adapter for AlbumQueryCriteria whose only state is the context in _cx, set once in the
/// constructor and never reassigned, so Create, Populate and Serialize all work from their
/// arguments plus that context.
/// </summary>
public class Eldelin_Broker_Api_AlbumQueryCriteria_Adapter : ITypeAdapter {
/// <summary>
/// Remoting context used for every nested object: GetObject in Populate and PutObject in Serialize.
/// The Ordering, location, tag, genre, performer and album values are all encoded by it rather than
/// by this adapter.
/// </summary>
private readonly IRemotingContext _cx;
/// <summary>
/// The context is stored as given; it is first used when a nested object is read or written.
/// </summary>
public Eldelin_Broker_Api_AlbumQueryCriteria_Adapter( IRemotingContext cx ) { _cx = cx; }
/// <summary>
/// Returns a new, unpopulated AlbumQueryCriteria for Populate to fill. Any property absent from the
/// data keeps the value this new instance starts with.
/// </summary>
public Object Create(long oid) { return new Eldelin.Broker.Api.AlbumQueryCriteria(); }
/// <summary>
/// Initial capacity for a decoded list: the declared count clamped to between zero and the bytes
/// left after pos. With count 1000, r.Length 60 and pos 20 it gives Min(1000, 40) = 40. With a
/// negative count, or with pos past the end, it gives 0, which keeps the List constructor from
/// throwing on a negative capacity. It only sizes the starting buffer; the read loop still runs
/// count times and the list grows as needed.
/// </summary>
private static Int32 ListCapacity( Int32 count, byte[] r, int pos ) { return Math.Max( 0, Math.Min( count, r.Length - pos ) ); }
/// <summary>
/// Decodes a property stream from r, starting at pos, into obj; obj must be an AlbumQueryCriteria
/// or the cast below throws InvalidCastException. Properties are applied in stream order, so a
/// repeated id overwrites the earlier value, and a list property is replaced by a new list rather
/// than appended to. On return, pos is wherever the read of the terminating 0 left it.
/// </summary>
public void Populate(PropertyMapping[] props, Object obj, bool initial, byte[] r, ref int pos) {
Eldelin.Broker.Api.AlbumQueryCriteria v = (Eldelin.Broker.Api.AlbumQueryCriteria)obj;
Int32 propId;
// The only exit is a property id of 0, the marker Serialize writes last, so every stream handed to
// this method must end with it.
while ( (propId = RemotingUtils.ReadFlexInt( r, ref pos )) != 0 ) {
// Wire ids index into props, so each one must lie within the array or the indexing throws
// IndexOutOfRangeException. The mapping, not the raw id, decides which case below handles the
// value.
PropertyMapping map = props[propId];
// The case numbers are the same numbers Serialize writes as property ids. Renumbering one side
// needs the other side, and the props table the caller supplies, changed to match.
switch ( map.LocalId ) {
// Ordering is a nested object, so the context decodes it and the result is cast; a value of
// another type makes the cast throw.
case 1: v.Ordering = (Eldelin.Broker.Api.AlbumQueryOrdering)_cx.GetObject( r, ref pos ); break;
// Strings are read with the same reader whether they arrive as a single property, as here, or as
// list elements further down.
case 2: v.UiLanguage = RemotingUtils.ReadString( r, ref pos ); break;
// List layout, shared by every list case: first the total byte length recorded by Serialize's
// length prefix, consumed here only to move pos past it, then the element count, then that many
// elements. For count 3 the loop reads three strings, and the list holds them in stream order. For
// count 0 the result is an empty list rather than null, so an empty list comes back empty after a
// round trip.
case 3: { Int32 fullByteSize_77 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_77 = RemotingUtils.ReadInteger( r, ref pos ); v.LanguagePreferences = new System.Collections.Generic.List<System.String>( ListCapacity( ls_77, r, pos ) ); for ( Int32 q = 0; q < ls_77; q++ ) { System.String val_77 = RemotingUtils.ReadString( r, ref pos ); v.LanguagePreferences.Add( val_77 ); } } break;
// Booleans arrive only when true, because Serialize skips false values; the case still assigns
// whatever value the stream holds.
case 4: v.RequiresMissingItems = RemotingUtils.ReadBoolean( r, ref pos ); break;
// Enum elements travel as their integer values. The cast back to AlbumType does not check the
// number against the defined members, so an unknown value is stored as is.
case 5: { Int32 fullByteSize_83 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_83 = RemotingUtils.ReadInteger( r, ref pos ); v.RequireTypes = new System.Collections.Generic.List<Eldelin.Broker.Api.AlbumType>( ListCapacity( ls_83, r, pos ) ); for ( Int32 q = 0; q < ls_83; q++ ) { Eldelin.Broker.Api.AlbumType val_83 = (Eldelin.Broker.Api.AlbumType)RemotingUtils.ReadInteger( r, ref pos ); v.RequireTypes.Add( val_83 ); } } break;
case 6: { Int32 fullByteSize_84 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_84 = RemotingUtils.ReadInteger( r, ref pos ); v.ExcludeTypes = new System.Collections.Generic.List<Eldelin.Broker.Api.AlbumType>( ListCapacity( ls_84, r, pos ) ); for ( Int32 q = 0; q < ls_84; q++ ) { Eldelin.Broker.Api.AlbumType val_84 = (Eldelin.Broker.Api.AlbumType)RemotingUtils.ReadInteger( r, ref pos ); v.ExcludeTypes.Add( val_84 ); } } break;
case 7: { Int32 fullByteSize_85 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_85 = RemotingUtils.ReadInteger( r, ref pos ); v.RequireMainImageSizes = new System.Collections.Generic.List<Eldelin.Broker.Api.ImageSize>( ListCapacity( ls_85, r, pos ) ); for ( Int32 q = 0; q < ls_85; q++ ) { Eldelin.Broker.Api.ImageSize val_85 = (Eldelin.Broker.Api.ImageSize)RemotingUtils.ReadInteger( r, ref pos ); v.RequireMainImageSizes.Add( val_85 ); } } break;
case 8: { Int32 fullByteSize_86 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_86 = RemotingUtils.ReadInteger( r, ref pos ); v.ExcludeMainImageSizes = new System.Collections.Generic.List<Eldelin.Broker.Api.ImageSize>( ListCapacity( ls_86, r, pos ) ); for ( Int32 q = 0; q < ls_86; q++ ) { Eldelin.Broker.Api.ImageSize val_86 = (Eldelin.Broker.Api.ImageSize)RemotingUtils.ReadInteger( r, ref pos ); v.ExcludeMainImageSizes.Add( val_86 ); } } break;
// Location elements are nested objects, each decoded by the context in turn, so their list order
// matches the order Serialize wrote them in.
case 9: { Int32 fullByteSize_87 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_87 = RemotingUtils.ReadInteger( r, ref pos ); v.RequireLocations = new System.Collections.Generic.List<Eldelin.Broker.Api.Location>( ListCapacity( ls_87, r, pos ) ); for ( Int32 q = 0; q < ls_87; q++ ) { Eldelin.Broker.Api.Location val_87 = (Eldelin.Broker.Api.Location)_cx.GetObject( r, ref pos ); v.RequireLocations.Add( val_87 ); } } break;
case 10: { Int32 fullByteSize_88 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_88 = RemotingUtils.ReadInteger( r, ref pos ); v.ExcludeLocations = new System.Collections.Generic.List<Eldelin.Broker.Api.Location>( ListCapacity( ls_88, r, pos ) ); for ( Int32 q = 0; q < ls_88; q++ ) { Eldelin.Broker.Api.Location val_88 = (Eldelin.Broker.Api.Location)_cx.GetObject( r, ref pos ); v.ExcludeLocations.Add( val_88 ); } } break;
// TextFilter is a single string; when absent from the stream it keeps the value the target already
// had.
case 11: v.TextFilter = RemotingUtils.ReadString( r, ref pos ); break;
case 12: { Int32 fullByteSize_90 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_90 = RemotingUtils.ReadInteger( r, ref pos ); v.RequireTags = new System.Collections.Generic.List<Eldelin.Broker.Api.TagLite>( ListCapacity( ls_90, r, pos ) ); for ( Int32 q = 0; q < ls_90; q++ ) { Eldelin.Broker.Api.TagLite val_90 = (Eldelin.Broker.Api.TagLite)_cx.GetObject( r, ref pos ); v.RequireTags.Add( val_90 ); } } break;
case 13: { Int32 fullByteSize_91 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_91 = RemotingUtils.ReadInteger( r, ref pos ); v.ExcludeTags = new System.Collections.Generic.List<Eldelin.Broker.Api.TagLite>( ListCapacity( ls_91, r, pos ) ); for ( Int32 q = 0; q < ls_91; q++ ) { Eldelin.Broker.Api.TagLite val_91 = (Eldelin.Broker.Api.TagLite)_cx.GetObject( r, ref pos ); v.ExcludeTags.Add( val_91 ); } } break;
// Mode values are plain integers cast to CriteriaMode. Serialize omits a mode whose integer value
// is 0, so a missing mode leaves the target's own value in place.
case 14: v.LabelsMode = (Eldelin.Broker.Api.CriteriaMode)RemotingUtils.ReadInteger( r, ref pos ); break;
case 15: { Int32 fullByteSize_93 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_93 = RemotingUtils.ReadInteger( r, ref pos ); v.RequireLabels = new System.Collections.Generic.List<System.String>( ListCapacity( ls_93, r, pos ) ); for ( Int32 q = 0; q < ls_93; q++ ) { System.String val_93 = RemotingUtils.ReadString( r, ref pos ); v.RequireLabels.Add( val_93 ); } } break;
case 16: { Int32 fullByteSize_94 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_94 = RemotingUtils.ReadInteger( r, ref pos ); v.ExcludeLabels = new System.Collections.Generic.List<System.String>( ListCapacity( ls_94, r, pos ) ); for ( Int32 q = 0; q < ls_94; q++ ) { System.String val_94 = RemotingUtils.ReadString( r, ref pos ); v.ExcludeLabels.Add( val_94 ); } } break;
case 17: v.GenresMode = (Eldelin.Broker.Api.CriteriaMode)RemotingUtils.ReadInteger( r, ref pos ); break;
case 18: { Int32 fullByteSize_96 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_96 = RemotingUtils.ReadInteger( r, ref pos ); v.RequireGenres = new System.Collections.Generic.List<System.String>( ListCapacity( ls_96, r, pos ) ); for ( Int32 q = 0; q < ls_96; q++ ) { System.String val_96 = RemotingUtils.ReadString( r, ref pos ); v.RequireGenres.Add( val_96 ); } } break;
case 19: { Int32 fullByteSize_97 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_97 = RemotingUtils.ReadInteger( r, ref pos ); v.ExcludeGenres = new System.Collections.Generic.List<System.String>( ListCapacity( ls_97, r, pos ) ); for ( Int32 q = 0; q < ls_97; q++ ) { System.String val_97 = RemotingUtils.ReadString( r, ref pos ); v.ExcludeGenres.Add( val_97 ); } } break;
// The genre object lists are decoded through the context, whereas cases 18 and 19 hold genres as
// plain strings; each pair keeps its own id and its own property.
case 20: { Int32 fullByteSize_98 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_98 = RemotingUtils.ReadInteger( r, ref pos ); v.RequireGenreObjects = new System.Collections.Generic.List<Eldelin.Broker.Api.GenreLite>( ListCapacity( ls_98, r, pos ) ); for ( Int32 q = 0; q < ls_98; q++ ) { Eldelin.Broker.Api.GenreLite val_98 = (Eldelin.Broker.Api.GenreLite)_cx.GetObject( r, ref pos ); v.RequireGenreObjects.Add( val_98 ); } } break;
case 21: { Int32 fullByteSize_99 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_99 = RemotingUtils.ReadInteger( r, ref pos ); v.ExcludeGenreObjects = new System.Collections.Generic.List<Eldelin.Broker.Api.GenreLite>( ListCapacity( ls_99, r, pos ) ); for ( Int32 q = 0; q < ls_99; q++ ) { Eldelin.Broker.Api.GenreLite val_99 = (Eldelin.Broker.Api.GenreLite)_cx.GetObject( r, ref pos ); v.ExcludeGenreObjects.Add( val_99 ); } } break;
case 22: v.MainPerformersMode = (Eldelin.Broker.Api.CriteriaMode)RemotingUtils.ReadInteger( r, ref pos ); break;
// The performer-related lists in cases 23 to 36 all hold PerformerLite objects. Only the case
// number decides which property receives the list, so swapping two numbers would move data between
// properties without any error.
case 23: { Int32 fullByteSize_101 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_101 = RemotingUtils.ReadInteger( r, ref pos ); v.RequireMainPerformers = new System.Collections.Generic.List<Eldelin.Broker.Api.PerformerLite>( ListCapacity( ls_101, r, pos ) ); for ( Int32 q = 0; q < ls_101; q++ ) { Eldelin.Broker.Api.PerformerLite val_101 = (Eldelin.Broker.Api.PerformerLite)_cx.GetObject( r, ref pos ); v.RequireMainPerformers.Add( val_101 ); } } break;
case 24: { Int32 fullByteSize_102 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_102 = RemotingUtils.ReadInteger( r, ref pos ); v.ExcludeMainPerformers = new System.Collections.Generic.List<Eldelin.Broker.Api.PerformerLite>( ListCapacity( ls_102, r, pos ) ); for ( Int32 q = 0; q < ls_102; q++ ) { Eldelin.Broker.Api.PerformerLite val_102 = (Eldelin.Broker.Api.PerformerLite)_cx.GetObject( r, ref pos ); v.ExcludeMainPerformers.Add( val_102 ); } } break;
case 25: v.PerformersMode = (Eldelin.Broker.Api.CriteriaMode)RemotingUtils.ReadInteger( r, ref pos ); break;
case 26: { Int32 fullByteSize_104 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_104 = RemotingUtils.ReadInteger( r, ref pos ); v.RequirePerformers = new System.Collections.Generic.List<Eldelin.Broker.Api.PerformerLite>( ListCapacity( ls_104, r, pos ) ); for ( Int32 q = 0; q < ls_104; q++ ) { Eldelin.Broker.Api.PerformerLite val_104 = (Eldelin.Broker.Api.PerformerLite)_cx.GetObject( r, ref pos ); v.RequirePerformers.Add( val_104 ); } } break;
case 27: { Int32 fullByteSize_105 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_105 = RemotingUtils.ReadInteger( r, ref pos ); v.ExcludePerformers = new System.Collections.Generic.List<Eldelin.Broker.Api.PerformerLite>( ListCapacity( ls_105, r, pos ) ); for ( Int32 q = 0; q < ls_105; q++ ) { Eldelin.Broker.Api.PerformerLite val_105 = (Eldelin.Broker.Api.PerformerLite)_cx.GetObject( r, ref pos ); v.ExcludePerformers.Add( val_105 ); } } break;
case 28: v.ProductionMode = (Eldelin.Broker.Api.CriteriaMode)RemotingUtils.ReadInteger( r, ref pos ); break;
case 29: { Int32 fullByteSize_107 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_107 = RemotingUtils.ReadInteger( r, ref pos ); v.RequireProduction = new System.Collections.Generic.List<Eldelin.Broker.Api.PerformerLite>( ListCapacity( ls_107, r, pos ) ); for ( Int32 q = 0; q < ls_107; q++ ) { Eldelin.Broker.Api.PerformerLite val_107 = (Eldelin.Broker.Api.PerformerLite)_cx.GetObject( r, ref pos ); v.RequireProduction.Add( val_107 ); } } break;
case 30: { Int32 fullByteSize_108 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_108 = RemotingUtils.ReadInteger( r, ref pos ); v.ExcludeProduction = new System.Collections.Generic.List<Eldelin.Broker.Api.PerformerLite>( ListCapacity( ls_108, r, pos ) ); for ( Int32 q = 0; q < ls_108; q++ ) { Eldelin.Broker.Api.PerformerLite val_108 = (Eldelin.Broker.Api.PerformerLite)_cx.GetObject( r, ref pos ); v.ExcludeProduction.Add( val_108 ); } } break;
case 31: v.ComposersMode = (Eldelin.Broker.Api.CriteriaMode)RemotingUtils.ReadInteger( r, ref pos ); break;
case 32: { Int32 fullByteSize_110 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_110 = RemotingUtils.ReadInteger( r, ref pos ); v.RequireComposers = new System.Collections.Generic.List<Eldelin.Broker.Api.PerformerLite>( ListCapacity( ls_110, r, pos ) ); for ( Int32 q = 0; q < ls_110; q++ ) { Eldelin.Broker.Api.PerformerLite val_110 = (Eldelin.Broker.Api.PerformerLite)_cx.GetObject( r, ref pos ); v.RequireComposers.Add( val_110 ); } } break;
case 33: { Int32 fullByteSize_111 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_111 = RemotingUtils.ReadInteger( r, ref pos ); v.ExcludeComposers = new System.Collections.Generic.List<Eldelin.Broker.Api.PerformerLite>( ListCapacity( ls_111, r, pos ) ); for ( Int32 q = 0; q < ls_111; q++ ) { Eldelin.Broker.Api.PerformerLite val_111 = (Eldelin.Broker.Api.PerformerLite)_cx.GetObject( r, ref pos ); v.ExcludeComposers.Add( val_111 ); } } break;
case 34: v.ConductorsMode = (Eldelin.Broker.Api.CriteriaMode)RemotingUtils.ReadInteger( r, ref pos ); break;
case 35: { Int32 fullByteSize_113 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_113 = RemotingUtils.ReadInteger( r, ref pos ); v.RequireConductors = new System.Collections.Generic.List<Eldelin.Broker.Api.PerformerLite>( ListCapacity( ls_113, r, pos ) ); for ( Int32 q = 0; q < ls_113; q++ ) { Eldelin.Broker.Api.PerformerLite val_113 = (Eldelin.Broker.Api.PerformerLite)_cx.GetObject( r, ref pos ); v.RequireConductors.Add( val_113 ); } } break;
case 36: { Int32 fullByteSize_114 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_114 = RemotingUtils.ReadInteger( r, ref pos ); v.ExcludeConductors = new System.Collections.Generic.List<Eldelin.Broker.Api.PerformerLite>( ListCapacity( ls_114, r, pos ) ); for ( Int32 q = 0; q < ls_114; q++ ) { Eldelin.Broker.Api.PerformerLite val_114 = (Eldelin.Broker.Api.PerformerLite)_cx.GetObject( r, ref pos ); v.ExcludeConductors.Add( val_114 ); } } break;
// Sample rates are raw Int32 values with no enum cast; bits per sample and ratings further down
// use the same layout.
case 37: { Int32 fullByteSize_115 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_115 = RemotingUtils.ReadInteger( r, ref pos ); v.RequireSampleRates = new System.Collections.Generic.List<System.Int32>( ListCapacity( ls_115, r, pos ) ); for ( Int32 q = 0; q < ls_115; q++ ) { System.Int32 val_115 = RemotingUtils.ReadInteger( r, ref pos ); v.RequireSampleRates.Add( val_115 ); } } break;
case 38: { Int32 fullByteSize_116 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_116 = RemotingUtils.ReadInteger( r, ref pos ); v.ExcludeSampleRates = new System.Collections.Generic.List<System.Int32>( ListCapacity( ls_116, r, pos ) ); for ( Int32 q = 0; q < ls_116; q++ ) { System.Int32 val_116 = RemotingUtils.ReadInteger( r, ref pos ); v.ExcludeSampleRates.Add( val_116 ); } } break;
// Optional integers are written only when they have a value, so this case runs only for bounds
// that were set. A bound missing from the stream stays as the target had it.
case 39: v.MinLossyBitRate = RemotingUtils.ReadOptionalInteger( r, ref pos ); break;
case 40: v.MaxLossyBitRate = RemotingUtils.ReadOptionalInteger( r, ref pos ); break;
// Loudness bounds use the optional double reader, which pairs with WriteOptionalDouble in
// Serialize; these are the only floating-point values in this record.
case 41: v.MinLoudnessRange = RemotingUtils.ReadOptionalDouble( r, ref pos ); break;
case 42: v.MaxLoudnessRange = RemotingUtils.ReadOptionalDouble( r, ref pos ); break;
case 43: { Int32 fullByteSize_125 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_125 = RemotingUtils.ReadInteger( r, ref pos ); v.RequireBitsPerSample = new System.Collections.Generic.List<System.Int32>( ListCapacity( ls_125, r, pos ) ); for ( Int32 q = 0; q < ls_125; q++ ) { System.Int32 val_125 = RemotingUtils.ReadInteger( r, ref pos ); v.RequireBitsPerSample.Add( val_125 ); } } break;
case 44: { Int32 fullByteSize_126 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_126 = RemotingUtils.ReadInteger( r, ref pos ); v.ExcludeBitsPerSample = new System.Collections.Generic.List<System.Int32>( ListCapacity( ls_126, r, pos ) ); for ( Int32 q = 0; q < ls_126; q++ ) { System.Int32 val_126 = RemotingUtils.ReadInteger( r, ref pos ); v.ExcludeBitsPerSample.Add( val_126 ); } } break;
// Channel layouts are lists of strings, read with the same prefix and count handling as the label
// and genre strings.
case 45: { Int32 fullByteSize_127 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_127 = RemotingUtils.ReadInteger( r, ref pos ); v.RequireChannelLayout = new System.Collections.Generic.List<System.String>( ListCapacity( ls_127, r, pos ) ); for ( Int32 q = 0; q < ls_127; q++ ) { System.String val_127 = RemotingUtils.ReadString( r, ref pos ); v.RequireChannelLayout.Add( val_127 ); } } break;
case 46: { Int32 fullByteSize_128 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_128 = RemotingUtils.ReadInteger( r, ref pos ); v.ExcludeChannelLayout = new System.Collections.Generic.List<System.String>( ListCapacity( ls_128, r, pos ) ); for ( Int32 q = 0; q < ls_128; q++ ) { System.String val_128 = RemotingUtils.ReadString( r, ref pos ); v.ExcludeChannelLayout.Add( val_128 ); } } break;
// File formats travel as integers cast to FileFormat, with the same lack of range checking as the
// other enum lists.
case 47: { Int32 fullByteSize_129 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_129 = RemotingUtils.ReadInteger( r, ref pos ); v.RequireFileFormats = new System.Collections.Generic.List<Eldelin.Broker.Api.FileFormat>( ListCapacity( ls_129, r, pos ) ); for ( Int32 q = 0; q < ls_129; q++ ) { Eldelin.Broker.Api.FileFormat val_129 = (Eldelin.Broker.Api.FileFormat)RemotingUtils.ReadInteger( r, ref pos ); v.RequireFileFormats.Add( val_129 ); } } break;
case 48: { Int32 fullByteSize_130 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_130 = RemotingUtils.ReadInteger( r, ref pos ); v.ExcludeFileFormats = new System.Collections.Generic.List<Eldelin.Broker.Api.FileFormat>( ListCapacity( ls_130, r, pos ) ); for ( Int32 q = 0; q < ls_130; q++ ) { Eldelin.Broker.Api.FileFormat val_130 = (Eldelin.Broker.Api.FileFormat)RemotingUtils.ReadInteger( r, ref pos ); v.ExcludeFileFormats.Add( val_130 ); } } break;
case 49: v.RequireMultipleFileFormats = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 50: v.ExcludeMultipleFileFormats = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 51: v.RequireIsFavorite = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 52: v.ExcludeIsFavorite = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 53: v.RequireIsBanned = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 54: v.ExcludeIsBanned = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 55: v.RequireIsBannedTrack = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 56: v.ExcludeIsBannedTrack = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 57: v.RequireIsAvailableTrack = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 58: v.ExcludeIsAvailableTrack = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 59: v.RequireIsPick = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 60: v.ExcludeIsPick = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 61: { Int32 fullByteSize_147 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_147 = RemotingUtils.ReadInteger( r, ref pos ); v.RequireRatings = new System.Collections.Generic.List<System.Int32>( ListCapacity( ls_147, r, pos ) ); for ( Int32 q = 0; q < ls_147; q++ ) { System.Int32 val_147 = RemotingUtils.ReadInteger( r, ref pos ); v.RequireRatings.Add( val_147 ); } } break;
case 62: { Int32 fullByteSize_148 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_148 = RemotingUtils.ReadInteger( r, ref pos ); v.ExcludeRatings = new System.Collections.Generic.List<System.Int32>( ListCapacity( ls_148, r, pos ) ); for ( Int32 q = 0; q < ls_148; q++ ) { System.Int32 val_148 = RemotingUtils.ReadInteger( r, ref pos ); v.ExcludeRatings.Add( val_148 ); } } break;
case 63: v.RequireIsExportSupported = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 64: v.ExcludeIsExportSupported = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 65: v.RequireIsDownloadSupported = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 66: v.ExcludeIsDownloadSupported = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 67: v.RequireIsMQA = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 68: v.ExcludeIsMQA = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 69: v.RequireHasMainImage = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 70: v.ExcludeHasMainImage = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 71: v.RequireIsIdentified = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 72: v.ExcludeIsIdentified = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 73: v.RequireHasCorruptTracks = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 74: v.ExcludeHasCorruptTracks = RemotingUtils.ReadBoolean( r, ref pos ); break;
// The count bounds from case 75 to 86 are all optional integers. Each one is independent of the
// others, so a minimum may arrive without its maximum.
case 75: v.MinImageCount = RemotingUtils.ReadOptionalInteger( r, ref pos ); break;
case 76: v.MaxImageCount = RemotingUtils.ReadOptionalInteger( r, ref pos ); break;
case 77: v.MinTrackCount = RemotingUtils.ReadOptionalInteger( r, ref pos ); break;
case 78: v.MaxTrackCount = RemotingUtils.ReadOptionalInteger( r, ref pos ); break;
case 79: v.MinMediaCount = RemotingUtils.ReadOptionalInteger( r, ref pos ); break;
case 80: v.MaxMediaCount = RemotingUtils.ReadOptionalInteger( r, ref pos ); break;
case 81: v.RequirePlayedInLastNDays = RemotingUtils.ReadOptionalInteger( r, ref pos ); break;
case 82: v.ExcludePlayedInLastNDays = RemotingUtils.ReadOptionalInteger( r, ref pos ); break;
case 83: v.RequireImportedInLastNDays = RemotingUtils.ReadOptionalInteger( r, ref pos ); break;
case 84: v.ExcludeImportedInLastNDays = RemotingUtils.ReadOptionalInteger( r, ref pos ); break;
case 85: v.RequireInTheMostPlayedN = RemotingUtils.ReadOptionalInteger( r, ref pos ); break;
case 86: v.ExcludeInTheMostPlayedN = RemotingUtils.ReadOptionalInteger( r, ref pos ); break;
case 87: v.RequireIsLive = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 88: v.ExcludeIsLive = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 89: v.RequireIsCompilation = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 90: v.ExcludeIsCompilation = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 91: v.RequireIsBootleg = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 92: v.ExcludeIsBootleg = RemotingUtils.ReadBoolean( r, ref pos ); break;
// Dates carry their own byte length like lists, but no count. The length is consumed, and the
// NullDate custom value then reads the date itself from the bytes that follow.
case 93: { Int32 fullByteSize_174 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; v.MinDate = ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read( r, ref pos ); } break;
case 94: { Int32 fullByteSize_175 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; v.MaxDate = ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read( r, ref pos ); } break;
// InvertDateRange is a separate flag and may arrive with or without either date bound.
case 95: v.InvertDateRange = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 96: v.RequireHasDate = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 97: v.ExcludeHasDate = RemotingUtils.ReadBoolean( r, ref pos ); break;
// Import dates use the same length-prefixed NullDate layout as cases 93 and 94.
case 98: { Int32 fullByteSize_179 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; v.MinImportDate = ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read( r, ref pos ); } break;
case 99: { Int32 fullByteSize_180 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; v.MaxImportDate = ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read( r, ref pos ); } break;
case 100: v.InvertImportDateRange = RemotingUtils.ReadBoolean( r, ref pos ); break;
// IncludeHidden and RequireHidden are separate properties with ids 101 and 102, each decoded on
// its own.
case 101: v.IncludeHidden = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 102: v.RequireHidden = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 103: v.RequireDuplicates = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 104: v.RequireHasGenres = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 105: v.ExcludeHasGenres = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 106: v.RequireContiguousTracks = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 107: v.ExcludeContiguousTracks = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 108: v.RequireHasBackCover = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 109: v.ExcludeHasBackCover = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 110: v.RequireHasAdditionalImages = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 111: v.ExcludeHasAdditionalImages = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 112: v.RequireHasLinerNotes = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 113: v.ExcludeHasLinerNotes = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 114: v.RequireHasPdf = RemotingUtils.ReadBoolean( r, ref pos ); break;
case 115: v.ExcludeHasPdf = RemotingUtils.ReadBoolean( r, ref pos ); break;
// Downloaded album ids are 64-bit values read with ReadLong, matching WriteLong in Serialize. The
// element reader must match the writer, or every later read starts at the wrong position.
case 116: { Int32 fullByteSize_193 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_193 = RemotingUtils.ReadInteger( r, ref pos ); v.RequireDownloadedAlbumIds = new System.Collections.Generic.List<System.Int64>( ListCapacity( ls_193, r, pos ) ); for ( Int32 q = 0; q < ls_193; q++ ) { System.Int64 val_193 = RemotingUtils.ReadLong( r, ref pos ); v.RequireDownloadedAlbumIds.Add( val_193 ); } } break;
case 117: { Int32 fullByteSize_194 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_194 = RemotingUtils.ReadInteger( r, ref pos ); v.ExcludeDownloadedAlbumIds = new System.Collections.Generic.List<System.Int64>( ListCapacity( ls_194, r, pos ) ); for ( Int32 q = 0; q < ls_194; q++ ) { System.Int64 val_194 = RemotingUtils.ReadLong( r, ref pos ); v.ExcludeDownloadedAlbumIds.Add( val_194 ); } } break;
// SimilarToAlbums is the last property in both methods; like the other object lists, each
// AlbumLite comes from the context.
case 118: { Int32 fullByteSize_195 = RemotingUtils.ReadInteger( r, ref pos ) /* full length of all packed bytes */; Int32 ls_195 = RemotingUtils.ReadInteger( r, ref pos ); v.SimilarToAlbums = new System.Collections.Generic.List<Eldelin.Broker.Api.AlbumLite>( ListCapacity( ls_195, r, pos ) ); for ( Int32 q = 0; q < ls_195; q++ ) { Eldelin.Broker.Api.AlbumLite val_195 = (Eldelin.Broker.Api.AlbumLite)_cx.GetObject( r, ref pos ); v.SimilarToAlbums.Add( val_195 ); } } break;
// Any local id without a case goes to the mapping's Skip, which receives pos by ref so that
// decoding can carry on with the next property id.
default: map.Skip( r, ref pos ); break;
} }
}
/// <summary>
/// Encodes obj, which must be an AlbumQueryCriteria, as property-id and value pairs ending with id
/// 0. Ids are emitted in ascending order from 1 to 118, but only for properties that differ from
/// their default: null references, null optionals, false booleans and modes whose integer value is
/// 0 are skipped entirely. A fully default object therefore writes only the closing 0. An object
/// with only UiLanguage set and RequireIsFavorite true writes id 2 and the string, then id 51 and
/// true, then 0.
/// </summary>
public void Serialize(Object obj, Stream stream) {
Eldelin.Broker.Api.AlbumQueryCriteria v = (Eldelin.Broker.Api.AlbumQueryCriteria)obj;
// The id goes out before the value so that Populate can choose the case; the context encodes
// Ordering itself.
if ( v.Ordering != null ) {
RemotingUtils.WriteFlexInt( 1, stream );
_cx.PutObject( v.Ordering, stream, false );
}
if ( v.UiLanguage != null ) {
RemotingUtils.WriteFlexInt( 2, stream );
RemotingUtils.WriteString( v.UiLanguage, stream );
}
// An empty list still passes this test and is written with count 0, whereas null writes nothing at
// all.
if ( v.LanguagePreferences != null ) {
RemotingUtils.WriteFlexInt( 3, stream );
// The mark returned by BeginLengthPrefix must be handed to EndLengthPrefix once the count and
// every element are written. The integer that Populate reads as fullByteSize comes from this pair.
var mark_77 = RemotingUtils.BeginLengthPrefix( stream );
// The count precedes the elements because Populate's loop needs it to know how many to read. Count
// is taken before iterating, so the list must stay unchanged until this block ends.
RemotingUtils.WriteInteger( v.LanguagePreferences.Count, stream );
foreach ( var item_77 in v.LanguagePreferences ) {
RemotingUtils.WriteString( item_77, stream );
}
// Closing the prefix after the last element lets the recorded length cover the count and all
// elements.
RemotingUtils.EndLengthPrefix( stream, mark_77 );
}
// Booleans are compared with false and written only when true, so the value that reaches the
// stream is always true.
if ( v.RequiresMissingItems != false ) {
RemotingUtils.WriteFlexInt( 4, stream );
RemotingUtils.WriteBoolean( v.RequiresMissingItems, stream );
}
// Each list property gets its own id and its own length mark; marks from different blocks must not
// be mixed.
if ( v.RequireTypes != null ) {
RemotingUtils.WriteFlexInt( 5, stream );
var mark_83 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.RequireTypes.Count, stream );
foreach ( var item_83 in v.RequireTypes ) {
// Enum items are written as their int values, the form that the AlbumType cast in Populate
// expects.
RemotingUtils.WriteInteger( (int)item_83, stream );
}
RemotingUtils.EndLengthPrefix( stream, mark_83 );
}
if ( v.ExcludeTypes != null ) {
RemotingUtils.WriteFlexInt( 6, stream );
var mark_84 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.ExcludeTypes.Count, stream );
foreach ( var item_84 in v.ExcludeTypes ) {
RemotingUtils.WriteInteger( (int)item_84, stream );
}
RemotingUtils.EndLengthPrefix( stream, mark_84 );
}
if ( v.RequireMainImageSizes != null ) {
RemotingUtils.WriteFlexInt( 7, stream );
var mark_85 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.RequireMainImageSizes.Count, stream );
foreach ( var item_85 in v.RequireMainImageSizes ) {
RemotingUtils.WriteInteger( (int)item_85, stream );
}
RemotingUtils.EndLengthPrefix( stream, mark_85 );
}
if ( v.ExcludeMainImageSizes != null ) {
RemotingUtils.WriteFlexInt( 8, stream );
var mark_86 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.ExcludeMainImageSizes.Count, stream );
foreach ( var item_86 in v.ExcludeMainImageSizes ) {
RemotingUtils.WriteInteger( (int)item_86, stream );
}
RemotingUtils.EndLengthPrefix( stream, mark_86 );
}
// Location lists follow the same prefix and count layout as value lists, but their elements are
// nested objects.
if ( v.RequireLocations != null ) {
RemotingUtils.WriteFlexInt( 9, stream );
var mark_87 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.RequireLocations.Count, stream );
foreach ( var item_87 in v.RequireLocations ) {
// Each location goes through PutObject, the counterpart of GetObject in Populate's case 9.
_cx.PutObject( item_87, stream, false );
}
RemotingUtils.EndLengthPrefix( stream, mark_87 );
}
if ( v.ExcludeLocations != null ) {
RemotingUtils.WriteFlexInt( 10, stream );
var mark_88 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.ExcludeLocations.Count, stream );
foreach ( var item_88 in v.ExcludeLocations ) {
_cx.PutObject( item_88, stream, false );
}
RemotingUtils.EndLengthPrefix( stream, mark_88 );
}
if ( v.TextFilter != null ) {
RemotingUtils.WriteFlexInt( 11, stream );
RemotingUtils.WriteString( v.TextFilter, stream );
}
// Tag lists are object lists like locations; the context encodes each TagLite.
if ( v.RequireTags != null ) {
RemotingUtils.WriteFlexInt( 12, stream );
var mark_90 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.RequireTags.Count, stream );
foreach ( var item_90 in v.RequireTags ) {
_cx.PutObject( item_90, stream, false );
}
RemotingUtils.EndLengthPrefix( stream, mark_90 );
}
if ( v.ExcludeTags != null ) {
RemotingUtils.WriteFlexInt( 13, stream );
var mark_91 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.ExcludeTags.Count, stream );
foreach ( var item_91 in v.ExcludeTags ) {
_cx.PutObject( item_91, stream, false );
}
RemotingUtils.EndLengthPrefix( stream, mark_91 );
}
// Modes are compared as integers, so the member whose value is 0 counts as the default and is
// never sent.
if ( (int)v.LabelsMode != 0 ) {
RemotingUtils.WriteFlexInt( 14, stream );
RemotingUtils.WriteInteger( (int)v.LabelsMode, stream );
}
if ( v.RequireLabels != null ) {
RemotingUtils.WriteFlexInt( 15, stream );
var mark_93 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.RequireLabels.Count, stream );
foreach ( var item_93 in v.RequireLabels ) {
RemotingUtils.WriteString( item_93, stream );
}
RemotingUtils.EndLengthPrefix( stream, mark_93 );
}
if ( v.ExcludeLabels != null ) {
RemotingUtils.WriteFlexInt( 16, stream );
var mark_94 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.ExcludeLabels.Count, stream );
foreach ( var item_94 in v.ExcludeLabels ) {
RemotingUtils.WriteString( item_94, stream );
}
RemotingUtils.EndLengthPrefix( stream, mark_94 );
}
// The genres mode follows the same zero-means-absent rule and is written before the genre lists
// that follow it, although Populate does not depend on that order.
if ( (int)v.GenresMode != 0 ) {
RemotingUtils.WriteFlexInt( 17, stream );
RemotingUtils.WriteInteger( (int)v.GenresMode, stream );
}
if ( v.RequireGenres != null ) {
RemotingUtils.WriteFlexInt( 18, stream );
var mark_96 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.RequireGenres.Count, stream );
foreach ( var item_96 in v.RequireGenres ) {
RemotingUtils.WriteString( item_96, stream );
}
RemotingUtils.EndLengthPrefix( stream, mark_96 );
}
if ( v.ExcludeGenres != null ) {
RemotingUtils.WriteFlexInt( 19, stream );
var mark_97 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.ExcludeGenres.Count, stream );
foreach ( var item_97 in v.ExcludeGenres ) {
RemotingUtils.WriteString( item_97, stream );
}
RemotingUtils.EndLengthPrefix( stream, mark_97 );
}
// Genre objects are written separately from the genre strings in ids 18 and 19.
if ( v.RequireGenreObjects != null ) {
RemotingUtils.WriteFlexInt( 20, stream );
var mark_98 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.RequireGenreObjects.Count, stream );
foreach ( var item_98 in v.RequireGenreObjects ) {
_cx.PutObject( item_98, stream, false );
}
RemotingUtils.EndLengthPrefix( stream, mark_98 );
}
if ( v.ExcludeGenreObjects != null ) {
RemotingUtils.WriteFlexInt( 21, stream );
var mark_99 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.ExcludeGenreObjects.Count, stream );
foreach ( var item_99 in v.ExcludeGenreObjects ) {
_cx.PutObject( item_99, stream, false );
}
RemotingUtils.EndLengthPrefix( stream, mark_99 );
}
// Each performer group has a mode id followed by its require and exclude lists: 22 to 24 here,
// then 25 to 27, 28 to 30, 31 to 33 and 34 to 36.
if ( (int)v.MainPerformersMode != 0 ) {
RemotingUtils.WriteFlexInt( 22, stream );
RemotingUtils.WriteInteger( (int)v.MainPerformersMode, stream );
}
if ( v.RequireMainPerformers != null ) {
RemotingUtils.WriteFlexInt( 23, stream );
var mark_101 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.RequireMainPerformers.Count, stream );
foreach ( var item_101 in v.RequireMainPerformers ) {
_cx.PutObject( item_101, stream, false );
}
RemotingUtils.EndLengthPrefix( stream, mark_101 );
}
if ( v.ExcludeMainPerformers != null ) {
RemotingUtils.WriteFlexInt( 24, stream );
var mark_102 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.ExcludeMainPerformers.Count, stream );
foreach ( var item_102 in v.ExcludeMainPerformers ) {
_cx.PutObject( item_102, stream, false );
}
RemotingUtils.EndLengthPrefix( stream, mark_102 );
}
if ( (int)v.PerformersMode != 0 ) {
RemotingUtils.WriteFlexInt( 25, stream );
RemotingUtils.WriteInteger( (int)v.PerformersMode, stream );
}
// Performers, production, composers and conductors all hold PerformerLite items; only the id
// written here tells them apart on the reading side.
if ( v.RequirePerformers != null ) {
RemotingUtils.WriteFlexInt( 26, stream );
var mark_104 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.RequirePerformers.Count, stream );
foreach ( var item_104 in v.RequirePerformers ) {
_cx.PutObject( item_104, stream, false );
}
RemotingUtils.EndLengthPrefix( stream, mark_104 );
}
if ( v.ExcludePerformers != null ) {
RemotingUtils.WriteFlexInt( 27, stream );
var mark_105 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.ExcludePerformers.Count, stream );
foreach ( var item_105 in v.ExcludePerformers ) {
_cx.PutObject( item_105, stream, false );
}
RemotingUtils.EndLengthPrefix( stream, mark_105 );
}
if ( (int)v.ProductionMode != 0 ) {
RemotingUtils.WriteFlexInt( 28, stream );
RemotingUtils.WriteInteger( (int)v.ProductionMode, stream );
}
if ( v.RequireProduction != null ) {
RemotingUtils.WriteFlexInt( 29, stream );
var mark_107 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.RequireProduction.Count, stream );
foreach ( var item_107 in v.RequireProduction ) {
_cx.PutObject( item_107, stream, false );
}
RemotingUtils.EndLengthPrefix( stream, mark_107 );
}
if ( v.ExcludeProduction != null ) {
RemotingUtils.WriteFlexInt( 30, stream );
var mark_108 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.ExcludeProduction.Count, stream );
foreach ( var item_108 in v.ExcludeProduction ) {
_cx.PutObject( item_108, stream, false );
}
RemotingUtils.EndLengthPrefix( stream, mark_108 );
}
if ( (int)v.ComposersMode != 0 ) {
RemotingUtils.WriteFlexInt( 31, stream );
RemotingUtils.WriteInteger( (int)v.ComposersMode, stream );
}
if ( v.RequireComposers != null ) {
RemotingUtils.WriteFlexInt( 32, stream );
var mark_110 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.RequireComposers.Count, stream );
foreach ( var item_110 in v.RequireComposers ) {
_cx.PutObject( item_110, stream, false );
}
RemotingUtils.EndLengthPrefix( stream, mark_110 );
}
if ( v.ExcludeComposers != null ) {
RemotingUtils.WriteFlexInt( 33, stream );
var mark_111 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.ExcludeComposers.Count, stream );
foreach ( var item_111 in v.ExcludeComposers ) {
_cx.PutObject( item_111, stream, false );
}
RemotingUtils.EndLengthPrefix( stream, mark_111 );
}
if ( (int)v.ConductorsMode != 0 ) {
RemotingUtils.WriteFlexInt( 34, stream );
RemotingUtils.WriteInteger( (int)v.ConductorsMode, stream );
}
if ( v.RequireConductors != null ) {
RemotingUtils.WriteFlexInt( 35, stream );
var mark_113 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.RequireConductors.Count, stream );
foreach ( var item_113 in v.RequireConductors ) {
_cx.PutObject( item_113, stream, false );
}
RemotingUtils.EndLengthPrefix( stream, mark_113 );
}
if ( v.ExcludeConductors != null ) {
RemotingUtils.WriteFlexInt( 36, stream );
var mark_114 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.ExcludeConductors.Count, stream );
foreach ( var item_114 in v.ExcludeConductors ) {
_cx.PutObject( item_114, stream, false );
}
RemotingUtils.EndLengthPrefix( stream, mark_114 );
}
// Sample rates are written as raw integers with no cast, matching the plain ReadInteger in case
// 37.
if ( v.RequireSampleRates != null ) {
RemotingUtils.WriteFlexInt( 37, stream );
var mark_115 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.RequireSampleRates.Count, stream );
foreach ( var item_115 in v.RequireSampleRates ) {
RemotingUtils.WriteInteger( item_115, stream );
}
RemotingUtils.EndLengthPrefix( stream, mark_115 );
}
if ( v.ExcludeSampleRates != null ) {
RemotingUtils.WriteFlexInt( 38, stream );
var mark_116 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.ExcludeSampleRates.Count, stream );
foreach ( var item_116 in v.ExcludeSampleRates ) {
RemotingUtils.WriteInteger( item_116, stream );
}
RemotingUtils.EndLengthPrefix( stream, mark_116 );
}
// The null test is on the nullable itself, so WriteOptionalInteger is only called with a value
// present; it pairs with ReadOptionalInteger in case 39.
if ( v.MinLossyBitRate != null ) {
RemotingUtils.WriteFlexInt( 39, stream );
RemotingUtils.WriteOptionalInteger( v.MinLossyBitRate, stream );
}
if ( v.MaxLossyBitRate != null ) {
RemotingUtils.WriteFlexInt( 40, stream );
RemotingUtils.WriteOptionalInteger( v.MaxLossyBitRate, stream );
}
// The double bounds follow the same rule as the integer ones and are written with
// WriteOptionalDouble to match case 41's reader.
if ( v.MinLoudnessRange != null ) {
RemotingUtils.WriteFlexInt( 41, stream );
RemotingUtils.WriteOptionalDouble( v.MinLoudnessRange, stream );
}
if ( v.MaxLoudnessRange != null ) {
RemotingUtils.WriteFlexInt( 42, stream );
RemotingUtils.WriteOptionalDouble( v.MaxLoudnessRange, stream );
}
// Bits per sample uses the plain integer list layout, as sample rates do.
if ( v.RequireBitsPerSample != null ) {
RemotingUtils.WriteFlexInt( 43, stream );
var mark_125 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.RequireBitsPerSample.Count, stream );
foreach ( var item_125 in v.RequireBitsPerSample ) {
RemotingUtils.WriteInteger( item_125, stream );
}
RemotingUtils.EndLengthPrefix( stream, mark_125 );
}
if ( v.ExcludeBitsPerSample != null ) {
RemotingUtils.WriteFlexInt( 44, stream );
var mark_126 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.ExcludeBitsPerSample.Count, stream );
foreach ( var item_126 in v.ExcludeBitsPerSample ) {
RemotingUtils.WriteInteger( item_126, stream );
}
RemotingUtils.EndLengthPrefix( stream, mark_126 );
}
// Channel layout entries are written as strings one by one inside the length prefix.
if ( v.RequireChannelLayout != null ) {
RemotingUtils.WriteFlexInt( 45, stream );
var mark_127 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.RequireChannelLayout.Count, stream );
foreach ( var item_127 in v.RequireChannelLayout ) {
RemotingUtils.WriteString( item_127, stream );
}
RemotingUtils.EndLengthPrefix( stream, mark_127 );
}
if ( v.ExcludeChannelLayout != null ) {
RemotingUtils.WriteFlexInt( 46, stream );
var mark_128 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.ExcludeChannelLayout.Count, stream );
foreach ( var item_128 in v.ExcludeChannelLayout ) {
RemotingUtils.WriteString( item_128, stream );
}
RemotingUtils.EndLengthPrefix( stream, mark_128 );
}
// File formats are written as int values; Populate casts them back to FileFormat without
// validation.
if ( v.RequireFileFormats != null ) {
RemotingUtils.WriteFlexInt( 47, stream );
var mark_129 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.RequireFileFormats.Count, stream );
foreach ( var item_129 in v.RequireFileFormats ) {
RemotingUtils.WriteInteger( (int)item_129, stream );
}
RemotingUtils.EndLengthPrefix( stream, mark_129 );
}
if ( v.ExcludeFileFormats != null ) {
RemotingUtils.WriteFlexInt( 48, stream );
var mark_130 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.ExcludeFileFormats.Count, stream );
foreach ( var item_130 in v.ExcludeFileFormats ) {
RemotingUtils.WriteInteger( (int)item_130, stream );
}
RemotingUtils.EndLengthPrefix( stream, mark_130 );
}
if ( v.RequireMultipleFileFormats != false ) {
RemotingUtils.WriteFlexInt( 49, stream );
RemotingUtils.WriteBoolean( v.RequireMultipleFileFormats, stream );
}
if ( v.ExcludeMultipleFileFormats != false ) {
RemotingUtils.WriteFlexInt( 50, stream );
RemotingUtils.WriteBoolean( v.ExcludeMultipleFileFormats, stream );
}
// Each require and exclude flag pair has two ids, and both may be true at once; this method writes
// each one independently.
if ( v.RequireIsFavorite != false ) {
RemotingUtils.WriteFlexInt( 51, stream );
RemotingUtils.WriteBoolean( v.RequireIsFavorite, stream );
}
if ( v.ExcludeIsFavorite != false ) {
RemotingUtils.WriteFlexInt( 52, stream );
RemotingUtils.WriteBoolean( v.ExcludeIsFavorite, stream );
}
if ( v.RequireIsBanned != false ) {
RemotingUtils.WriteFlexInt( 53, stream );
RemotingUtils.WriteBoolean( v.RequireIsBanned, stream );
}
if ( v.ExcludeIsBanned != false ) {
RemotingUtils.WriteFlexInt( 54, stream );
RemotingUtils.WriteBoolean( v.ExcludeIsBanned, stream );
}
if ( v.RequireIsBannedTrack != false ) {
RemotingUtils.WriteFlexInt( 55, stream );
RemotingUtils.WriteBoolean( v.RequireIsBannedTrack, stream );
}
if ( v.ExcludeIsBannedTrack != false ) {
RemotingUtils.WriteFlexInt( 56, stream );
RemotingUtils.WriteBoolean( v.ExcludeIsBannedTrack, stream );
}
if ( v.RequireIsAvailableTrack != false ) {
RemotingUtils.WriteFlexInt( 57, stream );
RemotingUtils.WriteBoolean( v.RequireIsAvailableTrack, stream );
}
if ( v.ExcludeIsAvailableTrack != false ) {
RemotingUtils.WriteFlexInt( 58, stream );
RemotingUtils.WriteBoolean( v.ExcludeIsAvailableTrack, stream );
}
if ( v.RequireIsPick != false ) {
RemotingUtils.WriteFlexInt( 59, stream );
RemotingUtils.WriteBoolean( v.RequireIsPick, stream );
}
if ( v.ExcludeIsPick != false ) {
RemotingUtils.WriteFlexInt( 60, stream );
RemotingUtils.WriteBoolean( v.ExcludeIsPick, stream );
}
// Ratings are written as raw integers in a length-prefixed list.
if ( v.RequireRatings != null ) {
RemotingUtils.WriteFlexInt( 61, stream );
var mark_147 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.RequireRatings.Count, stream );
foreach ( var item_147 in v.RequireRatings ) {
RemotingUtils.WriteInteger( item_147, stream );
}
RemotingUtils.EndLengthPrefix( stream, mark_147 );
}
if ( v.ExcludeRatings != null ) {
RemotingUtils.WriteFlexInt( 62, stream );
var mark_148 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.ExcludeRatings.Count, stream );
foreach ( var item_148 in v.ExcludeRatings ) {
RemotingUtils.WriteInteger( item_148, stream );
}
RemotingUtils.EndLengthPrefix( stream, mark_148 );
}
if ( v.RequireIsExportSupported != false ) {
RemotingUtils.WriteFlexInt( 63, stream );
RemotingUtils.WriteBoolean( v.RequireIsExportSupported, stream );
}
if ( v.ExcludeIsExportSupported != false ) {
RemotingUtils.WriteFlexInt( 64, stream );
RemotingUtils.WriteBoolean( v.ExcludeIsExportSupported, stream );
}
if ( v.RequireIsDownloadSupported != false ) {
RemotingUtils.WriteFlexInt( 65, stream );
RemotingUtils.WriteBoolean( v.RequireIsDownloadSupported, stream );
}
if ( v.ExcludeIsDownloadSupported != false ) {
RemotingUtils.WriteFlexInt( 66, stream );
RemotingUtils.WriteBoolean( v.ExcludeIsDownloadSupported, stream );
}
if ( v.RequireIsMQA != false ) {
RemotingUtils.WriteFlexInt( 67, stream );
RemotingUtils.WriteBoolean( v.RequireIsMQA, stream );
}
if ( v.ExcludeIsMQA != false ) {
RemotingUtils.WriteFlexInt( 68, stream );
RemotingUtils.WriteBoolean( v.ExcludeIsMQA, stream );
}
// The image flags in this run are all simple booleans, emitted only when true.
if ( v.RequireHasMainImage != false ) {
RemotingUtils.WriteFlexInt( 69, stream );
RemotingUtils.WriteBoolean( v.RequireHasMainImage, stream );
}
if ( v.ExcludeHasMainImage != false ) {
RemotingUtils.WriteFlexInt( 70, stream );
RemotingUtils.WriteBoolean( v.ExcludeHasMainImage, stream );
}
if ( v.RequireIsIdentified != false ) {
RemotingUtils.WriteFlexInt( 71, stream );
RemotingUtils.WriteBoolean( v.RequireIsIdentified, stream );
}
if ( v.ExcludeIsIdentified != false ) {
RemotingUtils.WriteFlexInt( 72, stream );
RemotingUtils.WriteBoolean( v.ExcludeIsIdentified, stream );
}
if ( v.RequireHasCorruptTracks != false ) {
RemotingUtils.WriteFlexInt( 73, stream );
RemotingUtils.WriteBoolean( v.RequireHasCorruptTracks, stream );
}
if ( v.ExcludeHasCorruptTracks != false ) {
RemotingUtils.WriteFlexInt( 74, stream );
RemotingUtils.WriteBoolean( v.ExcludeHasCorruptTracks, stream );
}
// Count bounds are optional integers, and each one is written only when set.
if ( v.MinImageCount != null ) {
RemotingUtils.WriteFlexInt( 75, stream );
RemotingUtils.WriteOptionalInteger( v.MinImageCount, stream );
}
if ( v.MaxImageCount != null ) {
RemotingUtils.WriteFlexInt( 76, stream );
RemotingUtils.WriteOptionalInteger( v.MaxImageCount, stream );
}
if ( v.MinTrackCount != null ) {
RemotingUtils.WriteFlexInt( 77, stream );
RemotingUtils.WriteOptionalInteger( v.MinTrackCount, stream );
}
if ( v.MaxTrackCount != null ) {
RemotingUtils.WriteFlexInt( 78, stream );
RemotingUtils.WriteOptionalInteger( v.MaxTrackCount, stream );
}
if ( v.MinMediaCount != null ) {
RemotingUtils.WriteFlexInt( 79, stream );
RemotingUtils.WriteOptionalInteger( v.MinMediaCount, stream );
}
if ( v.MaxMediaCount != null ) {
RemotingUtils.WriteFlexInt( 80, stream );
RemotingUtils.WriteOptionalInteger( v.MaxMediaCount, stream );
}
// The last-N-days values are written only when set, so a zero value that is set is still sent,
// while an unset value is not.
if ( v.RequirePlayedInLastNDays != null ) {
RemotingUtils.WriteFlexInt( 81, stream );
RemotingUtils.WriteOptionalInteger( v.RequirePlayedInLastNDays, stream );
}
if ( v.ExcludePlayedInLastNDays != null ) {
RemotingUtils.WriteFlexInt( 82, stream );
RemotingUtils.WriteOptionalInteger( v.ExcludePlayedInLastNDays, stream );
}
if ( v.RequireImportedInLastNDays != null ) {
RemotingUtils.WriteFlexInt( 83, stream );
RemotingUtils.WriteOptionalInteger( v.RequireImportedInLastNDays, stream );
}
if ( v.ExcludeImportedInLastNDays != null ) {
RemotingUtils.WriteFlexInt( 84, stream );
RemotingUtils.WriteOptionalInteger( v.ExcludeImportedInLastNDays, stream );
}
if ( v.RequireInTheMostPlayedN != null ) {
RemotingUtils.WriteFlexInt( 85, stream );
RemotingUtils.WriteOptionalInteger( v.RequireInTheMostPlayedN, stream );
}
if ( v.ExcludeInTheMostPlayedN != null ) {
RemotingUtils.WriteFlexInt( 86, stream );
RemotingUtils.WriteOptionalInteger( v.ExcludeInTheMostPlayedN, stream );
}
// Live, compilation and bootleg flags each have separate require and exclude ids.
if ( v.RequireIsLive != false ) {
RemotingUtils.WriteFlexInt( 87, stream );
RemotingUtils.WriteBoolean( v.RequireIsLive, stream );
}
if ( v.ExcludeIsLive != false ) {
RemotingUtils.WriteFlexInt( 88, stream );
RemotingUtils.WriteBoolean( v.ExcludeIsLive, stream );
}
if ( v.RequireIsCompilation != false ) {
RemotingUtils.WriteFlexInt( 89, stream );
RemotingUtils.WriteBoolean( v.RequireIsCompilation, stream );
}
if ( v.ExcludeIsCompilation != false ) {
RemotingUtils.WriteFlexInt( 90, stream );
RemotingUtils.WriteBoolean( v.ExcludeIsCompilation, stream );
}
if ( v.RequireIsBootleg != false ) {
RemotingUtils.WriteFlexInt( 91, stream );
RemotingUtils.WriteBoolean( v.RequireIsBootleg, stream );
}
if ( v.ExcludeIsBootleg != false ) {
RemotingUtils.WriteFlexInt( 92, stream );
RemotingUtils.WriteBoolean( v.ExcludeIsBootleg, stream );
}
// The date is compared as a NullDate before the null test, and only a non-null date is written.
if ( (Zalsabex.NullDate)v.MinDate != null ) {
RemotingUtils.WriteFlexInt( 93, stream );
// Unlike the lists, a date block holds no count: the length mark surrounds only the custom value's
// bytes, which Populate's case 93 reads after consuming the length.
var mark_174 = RemotingUtils.BeginLengthPrefix( stream );
((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo( v.MinDate, stream );
RemotingUtils.EndLengthPrefix( stream, mark_174 );
}
// MaxDate uses the same length-prefixed layout as MinDate under id 94.
if ( (Zalsabex.NullDate)v.MaxDate != null ) {
RemotingUtils.WriteFlexInt( 94, stream );
var mark_175 = RemotingUtils.BeginLengthPrefix( stream );
((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo( v.MaxDate, stream );
RemotingUtils.EndLengthPrefix( stream, mark_175 );
}
// The invert flag does not depend on the date fields; it is written whenever true, even when
// neither MinDate nor MaxDate is present.
if ( v.InvertDateRange != false ) {
RemotingUtils.WriteFlexInt( 95, stream );
RemotingUtils.WriteBoolean( v.InvertDateRange, stream );
}
// RequireHasDate and ExcludeHasDate are written separately from the date bounds.
if ( v.RequireHasDate != false ) {
RemotingUtils.WriteFlexInt( 96, stream );
RemotingUtils.WriteBoolean( v.RequireHasDate, stream );
}
if ( v.ExcludeHasDate != false ) {
RemotingUtils.WriteFlexInt( 97, stream );
RemotingUtils.WriteBoolean( v.ExcludeHasDate, stream );
}
// Import dates repeat the NullDate block layout under ids 98 and 99.
if ( (Zalsabex.NullDate)v.MinImportDate != null ) {
RemotingUtils.WriteFlexInt( 98, stream );
var mark_179 = RemotingUtils.BeginLengthPrefix( stream );
((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo( v.MinImportDate, stream );
RemotingUtils.EndLengthPrefix( stream, mark_179 );
}
if ( (Zalsabex.NullDate)v.MaxImportDate != null ) {
RemotingUtils.WriteFlexInt( 99, stream );
var mark_180 = RemotingUtils.BeginLengthPrefix( stream );
((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo( v.MaxImportDate, stream );
RemotingUtils.EndLengthPrefix( stream, mark_180 );
}
// InvertImportDateRange is written whenever true, whether or not the import date bounds are
// present.
if ( v.InvertImportDateRange != false ) {
RemotingUtils.WriteFlexInt( 100, stream );
RemotingUtils.WriteBoolean( v.InvertImportDateRange, stream );
}
// IncludeHidden and RequireHidden are distinct flags with ids 101 and 102, and each is written
// only when true.
if ( v.IncludeHidden != false ) {
RemotingUtils.WriteFlexInt( 101, stream );
RemotingUtils.WriteBoolean( v.IncludeHidden, stream );
}
if ( v.RequireHidden != false ) {
RemotingUtils.WriteFlexInt( 102, stream );
RemotingUtils.WriteBoolean( v.RequireHidden, stream );
}
// RequireDuplicates has no exclude counterpart; it is a single flag under id 103.
if ( v.RequireDuplicates != false ) {
RemotingUtils.WriteFlexInt( 103, stream );
RemotingUtils.WriteBoolean( v.RequireDuplicates, stream );
}
if ( v.RequireHasGenres != false ) {
RemotingUtils.WriteFlexInt( 104, stream );
RemotingUtils.WriteBoolean( v.RequireHasGenres, stream );
}
if ( v.ExcludeHasGenres != false ) {
RemotingUtils.WriteFlexInt( 105, stream );
RemotingUtils.WriteBoolean( v.ExcludeHasGenres, stream );
}
// Contiguous-track flags form a require and exclude pair under ids 106 and 107.
if ( v.RequireContiguousTracks != false ) {
RemotingUtils.WriteFlexInt( 106, stream );
RemotingUtils.WriteBoolean( v.RequireContiguousTracks, stream );
}
if ( v.ExcludeContiguousTracks != false ) {
RemotingUtils.WriteFlexInt( 107, stream );
RemotingUtils.WriteBoolean( v.ExcludeContiguousTracks, stream );
}
// Back cover, additional images, liner notes and PDF flags each take a require and exclude id,
// from 108 to 115.
if ( v.RequireHasBackCover != false ) {
RemotingUtils.WriteFlexInt( 108, stream );
RemotingUtils.WriteBoolean( v.RequireHasBackCover, stream );
}
if ( v.ExcludeHasBackCover != false ) {
RemotingUtils.WriteFlexInt( 109, stream );
RemotingUtils.WriteBoolean( v.ExcludeHasBackCover, stream );
}
if ( v.RequireHasAdditionalImages != false ) {
RemotingUtils.WriteFlexInt( 110, stream );
RemotingUtils.WriteBoolean( v.RequireHasAdditionalImages, stream );
}
if ( v.ExcludeHasAdditionalImages != false ) {
RemotingUtils.WriteFlexInt( 111, stream );
RemotingUtils.WriteBoolean( v.ExcludeHasAdditionalImages, stream );
}
if ( v.RequireHasLinerNotes != false ) {
RemotingUtils.WriteFlexInt( 112, stream );
RemotingUtils.WriteBoolean( v.RequireHasLinerNotes, stream );
}
if ( v.ExcludeHasLinerNotes != false ) {
RemotingUtils.WriteFlexInt( 113, stream );
RemotingUtils.WriteBoolean( v.ExcludeHasLinerNotes, stream );
}
if ( v.RequireHasPdf != false ) {
RemotingUtils.WriteFlexInt( 114, stream );
RemotingUtils.WriteBoolean( v.RequireHasPdf, stream );
}
if ( v.ExcludeHasPdf != false ) {
RemotingUtils.WriteFlexInt( 115, stream );
RemotingUtils.WriteBoolean( v.ExcludeHasPdf, stream );
}
// Album ids are written with WriteLong, one call per id, matching the ReadLong loop in case 116.
if ( v.RequireDownloadedAlbumIds != null ) {
RemotingUtils.WriteFlexInt( 116, stream );
var mark_193 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.RequireDownloadedAlbumIds.Count, stream );
foreach ( var item_193 in v.RequireDownloadedAlbumIds ) {
RemotingUtils.WriteLong( item_193, stream );
}
RemotingUtils.EndLengthPrefix( stream, mark_193 );
}
// The exclude id list uses id 117 and the same 64-bit element writer.
if ( v.ExcludeDownloadedAlbumIds != null ) {
RemotingUtils.WriteFlexInt( 117, stream );
var mark_194 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.ExcludeDownloadedAlbumIds.Count, stream );
foreach ( var item_194 in v.ExcludeDownloadedAlbumIds ) {
RemotingUtils.WriteLong( item_194, stream );
}
RemotingUtils.EndLengthPrefix( stream, mark_194 );
}
// The last property block; its objects are written through the context, like the other object
// lists.
if ( v.SimilarToAlbums != null ) {
RemotingUtils.WriteFlexInt( 118, stream );
var mark_195 = RemotingUtils.BeginLengthPrefix( stream );
RemotingUtils.WriteInteger( v.SimilarToAlbums.Count, stream );
foreach ( var item_195 in v.SimilarToAlbums ) {
_cx.PutObject( item_195, stream, false );
}
RemotingUtils.EndLengthPrefix( stream, mark_195 );
}
// The closing 0 is written unconditionally and ends Populate's loop, so no property may ever use
// id 0.
RemotingUtils.WriteFlexInt( 0, stream );
}
/// <summary>
/// Bind has an empty body, so binding an AlbumQueryCriteria has no effect on obj.
/// </summary>
public void Bind(Object obj) {}
/// <summary>
/// Unbind is likewise empty.
/// </summary>
public void Unbind(Object obj) {}
/// <summary>
/// Method calls on this type are answered at once through cb_result with a NotSupported status;
/// args are not read and pos is left unchanged.
/// </summary>
public void Call(Object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) { cb_result( (Base.Result<byte[]>)Base.Status.NotSupported ); }
}
}
