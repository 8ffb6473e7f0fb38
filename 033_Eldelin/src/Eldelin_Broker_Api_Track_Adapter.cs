using System;
using System.IO;
using System.Runtime.CompilerServices;
using Base;
using Messaging.Extensions;
using MessagingExtensions = Messaging.Extensions.MessagingExtensions;
using Base;
using Base;
using Eldelin;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex;
using Eldelin.Broker.Messages.Client;
using MusicDb;
using Eldelin.Broker.Metadata.Pages;
using Eldelin.Broker.Protocol;
using Zalsabex.Broker.Remoting;
using Eldelin.Broker.Stores;
using Eldelin.Broker.Testing;
using static Zalsabex.Broker.Remoting.RemotingUtils;


#pragma warning disable 1591

/// <summary>
/// Maps the Track type onto the remoting wire format: creates proxies for remote ids, fills them
/// from incoming property data, writes local instances as tagged fields and dispatches incoming
/// calls.
/// </summary>
public class Eldelin_Broker_Api_Track_Adapter : ITypeAdapter {

  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_Track_Adapter( IRemotingContext cx ) {
    _cx = cx;
  }

  /// <summary>
  /// The proxy only holds the context and the object id, so remote state arrives later through
  /// Populate.
  /// </summary>
  public object Create( long oid ) {
    return new Eldelin_Broker_Api_Track_Proxy( _cx, oid );
  }

  /// <summary>
  /// Reading is delegated to the proxy because it owns the property layout; pos is advanced past
  /// whatever the proxy consumes.
  /// </summary>
  public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos ) {
    var h = (Eldelin_Broker_Api_Track_Proxy)obj;
    h.Populate( props, initial, r, ref pos );
  }

  /// <summary>
  /// Each field is written as a FlexInt tag followed by its value, and a field is only written when
  /// it differs from its default (null, no value, false or zero). A reader must therefore treat an
  /// absent tag as the default, and tag numbers must stay fixed once they have been used.
  /// </summary>
  public void Serialize( object obj, System.IO.Stream stream ) {
    Track h = (Track)obj;
    if( h.MediaTitle != null ) {
      WriteFlexInt( 1, stream );
      WriteString( h.MediaTitle, stream );
    }
    if( h.Playlists != null ) {
      WriteFlexInt( 2, stream );
      _cx.PutObject( h.Playlists, stream, false );
    }
    if( h.SourceTrackIds != null ) {
      WriteFlexInt( 3, stream );
      _cx.PutObject( h.SourceTrackIds, stream, false );
    }
    if( h.PerformanceDetails != null ) {
      WriteFlexInt( 4, stream );
      _cx.PutObject( h.PerformanceDetails, stream, false );
    }
    // Nullable fields are tested with HasValue, so an explicit zero is still sent, while an unset
    // value is omitted.
    if( h.MQASampleRate.HasValue ) {
      WriteFlexInt( 5, stream );
      WriteOptionalInteger( h.MQASampleRate, stream );
    }
    if( h.LossyBitRate.HasValue ) {
      WriteFlexInt( 6, stream );
      WriteOptionalInteger( h.LossyBitRate, stream );
    }
    // False booleans are never written, so only the value true ever appears on the wire for tags
    // like 7.
    if( h.IsTrackHidden ) {
      WriteFlexInt( 7, stream );
      WriteBoolean( h.IsTrackHidden, stream );
    }
    if( h.PersistentTrackId != null ) {
      WriteFlexInt( 8, stream );
      _cx.PutObject( h.PersistentTrackId, stream, false );
    }
    if( h.ZalsabexTrackId.HasValue ) {
      WriteFlexInt( 9, stream );
      WriteOptionalLong( h.ZalsabexTrackId, stream );
    }
    // Enum values are compared against their zero member, and that member is never sent; a reader
    // has to default to it.
    if( (int)h.ContentSource != 0U ) {
      WriteFlexInt( 10, stream );
      WriteInteger( (int)h.ContentSource, stream );
    }
    if( h.IsDownloadSupported ) {
      WriteFlexInt( 11, stream );
      WriteBoolean( h.IsDownloadSupported, stream );
    }
    if( h.Title != null ) {
      WriteFlexInt( 12, stream );
      WriteString( h.Title, stream );
    }
    if( h.FilterKey != null ) {
      WriteFlexInt( 13, stream );
      WriteString( h.FilterKey, stream );
    }
    if( h.SortKey != null ) {
      WriteFlexInt( 14, stream );
      WriteString( h.SortKey, stream );
    }
    if( h.HasLyrics ) {
      WriteFlexInt( 15, stream );
      WriteBoolean( h.HasLyrics, stream );
    }
    if( h.HasLRC ) {
      WriteFlexInt( 16, stream );
      WriteBoolean( h.HasLRC, stream );
    }
    if( h.Album != null ) {
      WriteFlexInt( 17, stream );
      _cx.PutObject( h.Album, stream, false );
    }
    if( h.Tags != null ) {
      WriteFlexInt( 18, stream );
      _cx.PutObject( h.Tags, stream, false );
    }
    if( h.Credits != null ) {
      WriteFlexInt( 19, stream );
      _cx.PutObject( h.Credits, stream, false );
    }
    // A zero length cannot be told apart from an absent one on the receiving side.
    if( h.LengthSeconds != 0 ) {
      WriteFlexInt( 20, stream );
      WriteInteger( h.LengthSeconds, stream );
    }
    if( h.IsPick ) {
      WriteFlexInt( 21, stream );
      WriteBoolean( h.IsPick, stream );
    }
    if( h.TrackNumber != 0 ) {
      WriteFlexInt( 22, stream );
      WriteInteger( h.TrackNumber, stream );
    }
    if( h.MediaNumber != 0 ) {
      WriteFlexInt( 23, stream );
      WriteInteger( h.MediaNumber, stream );
    }
    if( h.Popularity.HasValue ) {
      WriteFlexInt( 24, stream );
      WriteOptionalDouble( h.Popularity, stream );
    }
    if( h.IsPlayable ) {
      WriteFlexInt( 25, stream );
      WriteBoolean( h.IsPlayable, stream );
    }
    if( h.IsAvailable ) {
      WriteFlexInt( 26, stream );
      WriteBoolean( h.IsAvailable, stream );
    }
    if( h.IsIdentified ) {
      WriteFlexInt( 27, stream );
      WriteBoolean( h.IsIdentified, stream );
    }
    if( h.IsDuplicate ) {
      WriteFlexInt( 28, stream );
      WriteBoolean( h.IsDuplicate, stream );
    }
    if( h.IsHidden ) {
      WriteFlexInt( 29, stream );
      WriteBoolean( h.IsHidden, stream );
    }
    if( h.IsDeleted ) {
      WriteFlexInt( 30, stream );
      WriteBoolean( h.IsDeleted, stream );
    }
    if( h.ContainsExplicitContent ) {
      WriteFlexInt( 31, stream );
      WriteBoolean( h.ContainsExplicitContent, stream );
    }
    if( h.LibraryTrackId.HasValue ) {
      WriteFlexInt( 32, stream );
      WriteOptionalLong( h.LibraryTrackId, stream );
    }
    if( h.IsExportSupported ) {
      WriteFlexInt( 33, stream );
      WriteBoolean( h.IsExportSupported, stream );
    }
    if( h.IsCorrupt ) {
      WriteFlexInt( 34, stream );
      WriteBoolean( h.IsCorrupt, stream );
    }
    if( h.IsLive ) {
      WriteFlexInt( 35, stream );
      WriteBoolean( h.IsLive, stream );
    }
    if( h.LoudnessRange.HasValue ) {
      WriteFlexInt( 36, stream );
      WriteOptionalDouble( h.LoudnessRange, stream );
    }
    if( h.ImportDate.HasValue ) {
      WriteFlexInt( 37, stream );
      WriteOptionalDateTime( h.ImportDate, stream );
    }
    // Custom-valued fields are wrapped in a length prefix, so a reader can skip tag 38 without
    // knowing the NullDate encoding. The prefix is opened before the write and patched by
    // EndLengthPrefix afterwards.
    if( h.PerformanceStartDate != (NullDate)null ) {
      WriteFlexInt( 38, stream );
      int __sz_pos = BeginLengthPrefix( stream );
      ( (ICustomValue<NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue ).WriteTo( h.PerformanceStartDate, stream );
      EndLengthPrefix( stream, __sz_pos );
    }
    if( h.PerformanceEndDate != (NullDate)null ) {
      WriteFlexInt( 39, stream );
      int __sz_pos = BeginLengthPrefix( stream );
      ( (ICustomValue<NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue ).WriteTo( h.PerformanceEndDate, stream );
      EndLengthPrefix( stream, __sz_pos );
    }
    if( h.PerformanceLocation != null ) {
      WriteFlexInt( 40, stream );
      WriteString( h.PerformanceLocation, stream );
    }
    if( h.RecordingId.HasValue ) {
      WriteFlexInt( 41, stream );
      WriteOptionalLong( h.RecordingId, stream );
    }
    if( h.Format != null ) {
      WriteFlexInt( 42, stream );
      WriteString( h.Format, stream );
    }
    if( h.FileFormat != null ) {
      WriteFlexInt( 43, stream );
      WriteString( h.FileFormat, stream );
    }
    if( h.SampleRate.HasValue ) {
      WriteFlexInt( 44, stream );
      WriteOptionalInteger( h.SampleRate, stream );
    }
    if( h.BitDepth.HasValue ) {
      WriteFlexInt( 45, stream );
      WriteOptionalInteger( h.BitDepth, stream );
    }
    if( h.Channels.HasValue ) {
      WriteFlexInt( 46, stream );
      WriteOptionalInteger( h.Channels, stream );
    }
    if( h.SectionName != null ) {
      WriteFlexInt( 47, stream );
      WriteString( h.SectionName, stream );
    }
    if( h.PartName != null ) {
      WriteFlexInt( 48, stream );
      WriteString( h.PartName, stream );
    }
    if( h.Performance != null ) {
      WriteFlexInt( 49, stream );
      _cx.PutObject( h.Performance, stream, false );
    }
    // ProfileData fields (tags 50 to 54) use the same length-prefixed wrapping and are skipped
    // entirely when null.
    if( h.IsFavorite != null ) {
      WriteFlexInt( 50, stream );
      int __sz_pos = BeginLengthPrefix( stream );
      ( (ICustomValue<ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue ).WriteTo( h.IsFavorite, stream );
      EndLengthPrefix( stream, __sz_pos );
    }
    if( h.IsBanned != null ) {
      WriteFlexInt( 51, stream );
      int __sz_pos = BeginLengthPrefix( stream );
      ( (ICustomValue<ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue ).WriteTo( h.IsBanned, stream );
      EndLengthPrefix( stream, __sz_pos );
    }
    if( h.IsListenLater != null ) {
      WriteFlexInt( 52, stream );
      int __sz_pos = BeginLengthPrefix( stream );
      ( (ICustomValue<ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue ).WriteTo( h.IsListenLater, stream );
      EndLengthPrefix( stream, __sz_pos );
    }
    if( h.PlayInfo != null ) {
      WriteFlexInt( 53, stream );
      int __sz_pos = BeginLengthPrefix( stream );
      ( (ICustomValue<ProfileData<PlayInfo>>)CustomValues.Eldelin_Broker_Api_ProfileData_PlayInfo_CustomValue ).WriteTo( h.PlayInfo, stream );
      EndLengthPrefix( stream, __sz_pos );
    }
    if( h.PlayInfoAggregated != null ) {
      WriteFlexInt( 54, stream );
      int __sz_pos = BeginLengthPrefix( stream );
      ( (ICustomValue<ProfileData<PlayInfo>>)CustomValues.Eldelin_Broker_Api_ProfileData_PlayInfo_CustomValue ).WriteTo( h.PlayInfoAggregated, stream );
      EndLengthPrefix( stream, __sz_pos );
    }
    if( h.DebugType != null ) {
      WriteFlexInt( 55, stream );
      WriteString( h.DebugType, stream );
    }
    // TrackId is a plain long, so an id of 0 is not transmitted.
    if( h.TrackId != 0L ) {
      WriteFlexInt( 56, stream );
      WriteLong( h.TrackId, stream );
    }
    if( h.Broker != null ) {
      WriteFlexInt( 57, stream );
      _cx.PutObject( h.Broker, stream, false );
    }
    if( (int)h.Source != 0U ) {
      WriteFlexInt( 58, stream );
      WriteInteger( (int)h.Source, stream );
    }
    if( h.PathName != null ) {
      WriteFlexInt( 59, stream );
      WriteString( h.PathName, stream );
    }
    if( h.FileSize.HasValue ) {
      WriteFlexInt( 60, stream );
      WriteOptionalLong( h.FileSize, stream );
    }
    if( h.TrackCount.HasValue ) {
      WriteFlexInt( 61, stream );
      WriteOptionalInteger( h.TrackCount, stream );
    }
    if( h.ModificationTime.HasValue ) {
      WriteFlexInt( 62, stream );
      WriteOptionalDateTime( h.ModificationTime, stream );
    }
    if( h.AddedTime.HasValue ) {
      WriteFlexInt( 63, stream );
      WriteOptionalDateTime( h.AddedTime, stream );
    }
    if( h.ContentLocation != null ) {
      WriteFlexInt( 64, stream );
      _cx.PutObject( h.ContentLocation, stream, false );
    }
    // Tag 0 terminates the record, so no real field may use tag 0.
    WriteFlexInt( 0, stream );
  }

  /// <summary>
  /// Binding needs no per-object work for this type.
  /// </summary>
  public void Bind( object obj ) {
  }

  public void Unbind( object obj ) {
  }

  /// <summary>
  /// Dispatches a remote call by numeric method id and reads its arguments from r, starting at pos.
  /// </summary>
  public void Call( object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result ) {
    Track h = (Track)obj;
    {
      switch( methodid ) {
        // Method 785 reads one Guid argument and calls GetIsListenLater through the
        // ListenLaterLite cast. It returns without invoking cb_result.
        case 785: {
          Guid ifTrackListenLaterChanged_id = ReadGuid( r, ref pos );
          ( (ListenLaterLite)h ).GetIsListenLater( ifTrackListenLaterChanged_id );
          return;
        }
      }
    }
    // Any id not matched above falls through to this point and is rejected.
    throw new Zalsabex.Broker.Remoting.MissingMethodException( "unknown method id: " + methodid.ToString() );
  }
}

#pragma warning restore 1591
