/*
 * Converts an InstantSearchResult to and from a keyed binary record. The record carries a nullable
 * click time, a position, a list of query strings and one nested AutocompleteResult, which goes
 * through the shared context. Serialize writes only non-default fields and a closing key 0.
 * Populate maps each key through props until it reads 0.
 */
#pragma warning disable 162
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using Base;
using Zalsabex.Broker.Api;



public class Eldelin_Broker_Api_InstantSearchResult_Adapter : ITypeAdapter {
  private readonly IRemotingContext _cx;
  public Eldelin_Broker_Api_InstantSearchResult_Adapter(IRemotingContext cx) {
    _cx = cx; 
  }
  public object Create(long oid) {
    return new InstantSearchResult();
  }
  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r,  ref int pos) {
    InstantSearchResult x = (InstantSearchResult)obj;    
    int k; // property key
    while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
      if (k < 0 || k >= props.Length) {
        throw new InvalidDataException("Property key out of range.");
      }
      PropertyMapping p = props[k];
      switch(p.LocalId) {
        case 1:  // UserClickTimeInMs
         x.UserClickTimeInMs = RemotingUtils.ReadOptionalDouble(r, ref pos);
         break;
        case 2:  // Position
         x.Position = RemotingUtils.ReadInteger(r, ref pos);
         break;
        case 3:  // Queries
         // The first integer fills the slot that Serialize brackets with BeginLengthPrefix and is
         // dropped. The second integer is the number of strings that follow.
         RemotingUtils.ReadInteger(r, ref pos);
         int __Queries_c = RemotingUtils.ReadInteger(r, ref pos); // collection count
         x.Queries = new System.Collections.Generic.List<System.String>(Math.Max(0, Math.Min(__Queries_c, r.Length - pos)));
         for (int index = 0; index < __Queries_c; index++)
         {
           string _val = RemotingUtils.ReadString(r, ref pos);
           x.Queries.Add(_val);
         }
         break;
        case 4:  // AutocompleteResult
         x.AutocompleteResult = (Zalsabex.Broker.Api.AutocompleteResult)_cx.GetObject(r, ref pos);
         break;
        default:
         p.Skip(r, ref pos);
         break;
      }
    }
  }
  public void Serialize(object obj, Stream stream) {
    InstantSearchResult x = (InstantSearchResult)obj;
    if (x.UserClickTimeInMs != null) { // test for default
      RemotingUtils.WriteFlexInt(1, stream); 
      RemotingUtils.WriteOptionalDouble(x.UserClickTimeInMs, stream);
    }
    // A Position of 0 is never written, so a reader cannot tell a 0 that was sent from a key that
    // is absent.
    if (x.Position != default(int)) { // test for default
      RemotingUtils.WriteFlexInt(2, stream); 
      RemotingUtils.WriteInteger(x.Position, stream);
    }
    if (x.Queries != null) {
      RemotingUtils.WriteFlexInt(3, stream);
      int __Queries_size = RemotingUtils.BeginLengthPrefix(stream); // length of collection in bytes
      RemotingUtils.WriteInteger(((System.Collections.Generic.ICollection<System.String>)x.Queries).Count, stream);
      foreach (string _val in x.Queries) {
        RemotingUtils.WriteString(_val, stream);
      }
      RemotingUtils.EndLengthPrefix(stream, __Queries_size);
    }
    // The nested result is written by the context only when it is set. A null leaves key 4 out of
    // the record entirely.
    if (x.AutocompleteResult != null) {
      RemotingUtils.WriteFlexInt(4, stream);
      _cx.PutObject(x.AutocompleteResult, stream, false);
    }
    // Key 0 marks the end of this record.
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
