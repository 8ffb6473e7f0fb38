/*
 * Connects the Section type to the remoting layer in the same way as the Part adapter. Create and
 * Populate build proxies from an object id and then fill them from a buffer. Serialize emits only
 * non-default properties as tagged values and ends with tag 0. Any remote call throws.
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

public class Eldelin_Broker_Api_Section_Adapter : ITypeAdapter {

  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_Section_Adapter( IRemotingContext cx ) {
    _cx = cx;
  }

  public object Create( long oid ) {
    return new Eldelin_Broker_Api_Section_Proxy( _cx, oid );
  }

  /// <summary>
  /// The cast throws if obj is not a Section proxy. Decoding is left to the proxy, and pos is
  /// passed by ref so the caller sees how far it read.
  /// </summary>
  public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos ) {
    var h = (Eldelin_Broker_Api_Section_Proxy)obj;
    h.Populate( props, initial, r, ref pos );
  }

  public void Serialize( object obj, System.IO.Stream stream ) {
    Section h = (Section)obj;
    if( h.SectionId != 0L ) {
      RemotingUtils.WriteFlexInt( 1, stream );
      RemotingUtils.WriteLong( h.SectionId, stream );
    }
    // SequenceNumber is nullable here, so a value of 0 is still written under tag 2 and only a
    // missing value is left out. The Part adapter instead drops a SequenceNumber of 0.
    if( h.SequenceNumber.HasValue ) {
      RemotingUtils.WriteFlexInt( 2, stream );
      RemotingUtils.WriteOptionalInteger( h.SequenceNumber, stream );
    }
    if( h.Title != null ) {
      RemotingUtils.WriteFlexInt( 3, stream );
      RemotingUtils.WriteString( h.Title, stream );
    }
    if( h.FirstLine != null ) {
      RemotingUtils.WriteFlexInt( 4, stream );
      RemotingUtils.WriteString( h.FirstLine, stream );
    }
    if( h.Role != null ) {
      RemotingUtils.WriteFlexInt( 5, stream );
      RemotingUtils.WriteString( h.Role, stream );
    }
    if( h.Importance.HasValue ) {
      RemotingUtils.WriteFlexInt( 6, stream );
      RemotingUtils.WriteOptionalInteger( h.Importance, stream );
    }
    // Terminator tag. An all-default Section serializes to this alone.
    RemotingUtils.WriteFlexInt( 0, stream );
  }

  public void Bind( object obj ) {
  }

  public void Unbind( object obj ) {
  }

  public void Call( object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result ) {
    Section h = (Section)obj;
    {
      // The switch is empty, so every id throws below.
      switch( methodid ) {
      }
    }
    throw new Zalsabex.Broker.Remoting.MissingMethodException( "unknown method id: " + methodid.ToString() );
  }
}

#pragma warning restore 1591
