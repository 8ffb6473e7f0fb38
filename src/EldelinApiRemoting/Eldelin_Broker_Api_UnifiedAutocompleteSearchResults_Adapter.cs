/*
 * Converts a UnifiedAutocompleteSearchResults to and from a keyed binary record. The record holds
 * a list object of AutocompleteResult and an InstantSearchEvent, both encoded by the context, plus
 * an enum state sent as an integer. Serialize skips null or zero fields and ends with key 0. Call
 * reports NotSupported.
 */
#pragma warning disable 162
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using Base;
using Zalsabex.Broker.Api;



public class Eldelin_Broker_Api_UnifiedAutocompleteSearchResults_Adapter : ITypeAdapter {
  private readonly IRemotingContext _cx;
  public Eldelin_Broker_Api_UnifiedAutocompleteSearchResults_Adapter(IRemotingContext cx) {
    _cx = cx; 
  }
  public object Create(long oid) {
    return new UnifiedAutocompleteSearchResults();
  }
  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r,  ref int pos) {
    UnifiedAutocompleteSearchResults x = (UnifiedAutocompleteSearchResults)obj;    
    int k; // property key
    while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
      if (k < 0 || k >= props.Length) {
        throw new InvalidDataException("Property key out of range.");
      }
      PropertyMapping p = props[k];
      switch(p.LocalId) {
        case 1:  // AutocompleteResults
         x.AutocompleteResults = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AutocompleteResult>)_cx.GetObject(r, ref pos);
         break;
        case 2:  // InstantSearchEvent
         x.InstantSearchEvent = (Zalsabex.Broker.Api.InstantSearchEvent)_cx.GetObject(r, ref pos);
         break;
        case 3:  // SearchResultState
         // The integer is cast to the enum without any check, so any value read is accepted even
         // if no named member has it.
         x.SearchResultState = (Zalsabex.Broker.Api.SearchResultState)RemotingUtils.ReadInteger(r, ref pos);
         break;
        default:
         p.Skip(r, ref pos);
         break;
      }
    }
  }
  public void Serialize(object obj, Stream stream) {
    UnifiedAutocompleteSearchResults x = (UnifiedAutocompleteSearchResults)obj;
    if (x.AutocompleteResults != null) {
      RemotingUtils.WriteFlexInt(1, stream);
      _cx.PutObject(x.AutocompleteResults, stream, false);
    }
    if (x.InstantSearchEvent != null) {
      RemotingUtils.WriteFlexInt(2, stream);
      _cx.PutObject(x.InstantSearchEvent, stream, false);
    }
    // The enum is compared through UInt32 against 0, so only a value of 0 is omitted. A value of
    // -1 becomes 4294967295, passes the test, and is then written as Int32 -1.
    if ((UInt32)x.SearchResultState != default(UInt32)) { // test for default
      RemotingUtils.WriteFlexInt(3, stream); 
      RemotingUtils.WriteInteger((Int32)x.SearchResultState, stream);
    }
    // The closing 0 ends this record.
    RemotingUtils.WriteFlexInt(0, stream);
  }
  public void Bind(object obj) {
  }
  public void Unbind(object obj) {
  }
  public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
    cb_result(Status.NotSupported);
  }
}
