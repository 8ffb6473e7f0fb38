/*
 * Converts an InstantSearchEvent to and from a keyed binary record for a remoting context. The
 * event holds strings, a list of strings, a long, required and nullable timestamps, a bool, nested
 * trace objects and a list of InstantSearchResult objects. Serialize writes only non-default
 * fields, each prefixed by its key number, and closes with key 0. Populate reads keys until 0 and
 * maps each through props to a field. Collections are written as an integer slot, a count and the
 * elements. Nested objects and list elements are encoded and decoded by the shared context. Call
 * reports NotSupported.
 */
#pragma warning disable 162
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using Base;
using Zalsabex.Broker.Api;



public class Eldelin_Broker_Api_InstantSearchEvent_Adapter : ITypeAdapter {
  private readonly IRemotingContext _cx;
  public Eldelin_Broker_Api_InstantSearchEvent_Adapter(IRemotingContext cx) {
    _cx = cx; 
  }
  public object Create(long oid) {
    return new InstantSearchEvent();
  }
  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r,  ref int pos) {
    InstantSearchEvent x = (InstantSearchEvent)obj;    
    int k; // property key
    // Each pass reads one key and exactly one value. The reader used for a key must match the
    // writer Serialize used for it; otherwise pos lands inside a value and every later key is
    // misread.
    while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
      if (k < 0 || k >= props.Length) {
        throw new InvalidDataException("Property key out of range.");
      }
      PropertyMapping p = props[k];
      switch(p.LocalId) {
        case 1:  // Query
         x.Query = RemotingUtils.ReadString(r, ref pos);
         break;
        case 2:  // Collections
         RemotingUtils.ReadInteger(r, ref pos);
         int __Collections_c = RemotingUtils.ReadInteger(r, ref pos); // collection count
         // The capacity is the smaller of the count and the bytes left, and never below 0. A count
         // of 5 with 200 bytes left reserves 5.
         x.Collections = new System.Collections.Generic.List<System.String>(Math.Max(0, Math.Min(__Collections_c, r.Length - pos)));
         for (int index = 0; index < __Collections_c; index++)
         {
           string _val = RemotingUtils.ReadString(r, ref pos);
           x.Collections.Add(_val);
         }
         break;
        case 3:  // ResponseTimeInMs
         x.ResponseTimeInMs = RemotingUtils.ReadLong(r, ref pos);
         break;
        case 4:  // SeeAllResultsClickedTimestampUtc
         x.SeeAllResultsClickedTimestampUtc = RemotingUtils.ReadOptionalDateTime(r, ref pos);
         break;
        case 5:  // Results
         // Results uses the same layout as Collections: a discarded leading integer, then the
         // count, then one object per element decoded by the context.
         RemotingUtils.ReadInteger(r, ref pos);
         int __Results_c = RemotingUtils.ReadInteger(r, ref pos); // collection count
         x.Results = new System.Collections.Generic.List<Zalsabex.Broker.Api.InstantSearchResult>(Math.Max(0, Math.Min(__Results_c, r.Length - pos)));
         for (int index = 0; index < __Results_c; index++)
         {
           Object o = _cx.GetObject(r, ref pos);
           // This cast throws InvalidCastException if the context returns another type. A null
           // element passes the cast and is added as null.
           Zalsabex.Broker.Api.InstantSearchResult _val = (Zalsabex.Broker.Api.InstantSearchResult)o;
           x.Results.Add(_val);
         }
         break;
        case 6:  // StartTimeUtc
         // StartTimeUtc uses the plain DateTime reader, while keys 4 and 7 use the optional
         // reader. Serialize keeps the same pairing for each key.
         x.StartTimeUtc = RemotingUtils.ReadDateTime(r, ref pos);
         break;
        case 7:  // EnterPressedTimestampUtc
         x.EnterPressedTimestampUtc = RemotingUtils.ReadOptionalDateTime(r, ref pos);
         break;
        case 8:  // EventResolution
         x.EventResolution = RemotingUtils.ReadString(r, ref pos);
         break;
        case 9:  // CloudTrace
         x.CloudTrace = (Zalsabex.Broker.Api.SearchCloudTrace)_cx.GetObject(r, ref pos);
         break;
        case 10:  // ClientTrace
         x.ClientTrace = (Zalsabex.Broker.Api.SearchTrace)_cx.GetObject(r, ref pos);
         break;
        case 11:  // IsClassical
         x.IsClassical = RemotingUtils.ReadBoolean(r, ref pos);
         break;
        case 12:  // TestGroup
         x.TestGroup = RemotingUtils.ReadString(r, ref pos);
         break;
        default:
         p.Skip(r, ref pos);
         break;
      }
    }
  }
  public void Serialize(object obj, Stream stream) {
    InstantSearchEvent x = (InstantSearchEvent)obj;
    if (x.Query != null) { // test for default
      RemotingUtils.WriteFlexInt(1, stream); 
      RemotingUtils.WriteString(x.Query, stream);
    }
    if (x.Collections != null) {
      RemotingUtils.WriteFlexInt(2, stream);
      int __Collections_size = RemotingUtils.BeginLengthPrefix(stream); // length of collection in bytes
      RemotingUtils.WriteInteger(((System.Collections.Generic.ICollection<System.String>)x.Collections).Count, stream);
      foreach (string _val in x.Collections) {
        RemotingUtils.WriteString(_val, stream);
      }
      RemotingUtils.EndLengthPrefix(stream, __Collections_size);
    }
    if (x.ResponseTimeInMs != default(long)) { // test for default
      RemotingUtils.WriteFlexInt(3, stream); 
      RemotingUtils.WriteLong(x.ResponseTimeInMs, stream);
    }
    // The nullable timestamp is written only when it has a value, and with the optional writer so
    // that it matches ReadOptionalDateTime in Populate.
    if (x.SeeAllResultsClickedTimestampUtc != null) { // test for default
      RemotingUtils.WriteFlexInt(4, stream); 
      RemotingUtils.WriteOptionalDateTime(x.SeeAllResultsClickedTimestampUtc, stream);
    }
    if (x.Results != null) {
      RemotingUtils.WriteFlexInt(5, stream);
      int __Results_size = RemotingUtils.BeginLengthPrefix(stream); // length of collection in bytes
      // The count is written before the elements so that Populate knows how many objects to read
      // back through the context.
      RemotingUtils.WriteInteger(((System.Collections.Generic.ICollection<Zalsabex.Broker.Api.InstantSearchResult>)x.Results).Count, stream);
      foreach (Zalsabex.Broker.Api.InstantSearchResult _val in x.Results) {
        _cx.PutObject(_val, stream, false);
      }
      RemotingUtils.EndLengthPrefix(stream, __Results_size);
    }
    // A StartTimeUtc equal to default(DateTime) is not sent. The reader then keeps whatever value
    // its freshly created object holds.
    if (x.StartTimeUtc != default(DateTime)) { // test for default
      RemotingUtils.WriteFlexInt(6, stream); 
      RemotingUtils.WriteDateTime(x.StartTimeUtc, stream);
    }
    if (x.EnterPressedTimestampUtc != null) { // test for default
      RemotingUtils.WriteFlexInt(7, stream); 
      RemotingUtils.WriteOptionalDateTime(x.EnterPressedTimestampUtc, stream);
    }
    if (x.EventResolution != null) { // test for default
      RemotingUtils.WriteFlexInt(8, stream); 
      RemotingUtils.WriteString(x.EventResolution, stream);
    }
    if (x.CloudTrace != null) {
      RemotingUtils.WriteFlexInt(9, stream);
      _cx.PutObject(x.CloudTrace, stream, false);
    }
    if (x.ClientTrace != null) {
      RemotingUtils.WriteFlexInt(10, stream);
      _cx.PutObject(x.ClientTrace, stream, false);
    }
    if (x.IsClassical != default(bool)) { // test for default
      RemotingUtils.WriteFlexInt(11, stream); 
      RemotingUtils.WriteBoolean(x.IsClassical, stream);
    }
    if (x.TestGroup != null) { // test for default
      RemotingUtils.WriteFlexInt(12, stream); 
      RemotingUtils.WriteString(x.TestGroup, stream);
    }
    // The closing key 0 ends the record for Populate.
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
