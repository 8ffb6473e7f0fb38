/*
 * Connects the Part type to the remoting layer. Create and Populate build client-side proxies from
 * an object id and then fill them from a byte buffer. Serialize writes a Part's properties as
 * numbered tags. The remoting context kept from construction is handed to each proxy and also
 * writes the nested Section. No remote methods are dispatched.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Base;
using Base;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex;
using MusicDb;
using Zalsabex.Broker.Remoting;
using static Zalsabex.Broker.Remoting.RemotingUtils;


#pragma warning disable 1591

public class Eldelin_Broker_Api_Part_Adapter : ITypeAdapter {

  /// <summary>
  /// Kept from construction. Create passes it into every proxy, and Serialize writes the nested
  /// Section through it.
  /// </summary>
  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_Part_Adapter( IRemotingContext cx ) {
    _cx = cx;
  }

  public object Create( long oid ) {
    return new Eldelin_Broker_Api_Part_Proxy( _cx, oid );
  }

  public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos ) {
    var h = (Eldelin_Broker_Api_Part_Proxy)obj;
    h.Populate( props, initial, r, ref pos );
  }

  /// <summary>
  /// Each property is written only when it differs from its default (0, null, false or no value),
  /// as a flex-int tag followed by the value. For example, PartId 5 and Title "Intro" with
  /// everything else at default produce tag 1, long 5, tag 4, string "Intro", tag 0.
  /// </summary>
  public void Serialize( object obj, System.IO.Stream stream ) {
    Part h = (Part)obj;
    if( h.PartId != 0L ) {
      RemotingUtils.WriteFlexInt( 1, stream );
      RemotingUtils.WriteLong( h.PartId, stream );
    }
    if( h.Section != null ) {
      RemotingUtils.WriteFlexInt( 2, stream );
      _cx.PutObject( h.Section, stream, false );
    }
    if( h.SequenceNumber != 0 ) {
      RemotingUtils.WriteFlexInt( 3, stream );
      RemotingUtils.WriteInteger( h.SequenceNumber, stream );
    }
    if( h.Title != null ) {
      RemotingUtils.WriteFlexInt( 4, stream );
      RemotingUtils.WriteString( h.Title, stream );
    }
    // Booleans are written only when true, so the value that follows tag 5 is always true.
    if( h.IsAlternate ) {
      RemotingUtils.WriteFlexInt( 5, stream );
      RemotingUtils.WriteBoolean( h.IsAlternate, stream );
    }
    if( h.FirstLine != null ) {
      RemotingUtils.WriteFlexInt( 6, stream );
      RemotingUtils.WriteString( h.FirstLine, stream );
    }
    if( h.Role != null ) {
      RemotingUtils.WriteFlexInt( 7, stream );
      RemotingUtils.WriteString( h.Role, stream );
    }
    if( h.Importance.HasValue ) {
      RemotingUtils.WriteFlexInt( 8, stream );
      RemotingUtils.WriteOptionalInteger( h.Importance, stream );
    }
    // Tag 0 ends the property list and is written even when no property was.
    RemotingUtils.WriteFlexInt( 0, stream );
  }

  public void Bind( object obj ) {
  }

  public void Unbind( object obj ) {
  }

  public void Call( object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result ) {
    Part h = (Part)obj;
    {
      // The switch has no cases, so every method id reaches the MissingMethodException below.
      switch( methodid ) {
      }
    }
    throw new Zalsabex.Broker.Remoting.MissingMethodException( "unknown method id: " + methodid.ToString() );
  }
}

#pragma warning restore 1591
