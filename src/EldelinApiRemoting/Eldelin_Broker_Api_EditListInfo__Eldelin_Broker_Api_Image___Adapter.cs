/*
 * Converts an EditListInfo of Image to and from a tagged binary form. Serialize writes each set
 * field as a flex-int tag and a value, wraps each list in a length prefix and a count, and ends
 * with a zero tag. Populate reads tags until that zero, maps each one through the property table
 * to a local id and fills the matching field. Image elements go through the context's GetObject
 * and PutObject, so both directions depend on the one context given at construction.
 */
using System;
using System.Runtime.CompilerServices;
using System.IO;
using System.Collections.Generic;
using Eldelin.Broker;
using Zalsabex.Broker.Remoting;
using Base;

public class Eldelin_Broker_Api_EditListInfo__Eldelin_Broker_Api_Image___Adapter : ITypeAdapter
{
  /// <summary>
  /// Every Image element passes through this context: GetObject in Populate and PutObject in
  /// Serialize.
  /// </summary>
  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_EditListInfo__Eldelin_Broker_Api_Image___Adapter(IRemotingContext cx)
  {
    _cx = cx;
  }

  /// <summary>
  /// Caps the list's starting capacity at the bytes left after pos and floors it at zero, so a
  /// count read from the buffer cannot by itself force a huge allocation; the list still grows as
  /// elements are added. Example: count 1000, r.Length 50, pos 20 gives min(1000, 30) = 30; a count
  /// of -5 gives 0, and the element loop then runs zero times.
  /// </summary>
  private static Int32 InitialCapacity(Int32 count, Byte[] r, Int32 pos)
  {
    return Math.Max(0, Math.Min(count, r.Length - pos));
  }

  /// <summary>
  /// Returns an instance with default field values; oid is ignored, and Populate fills the fields
  /// afterwards.
  /// </summary>
  public Object Create(Int64 oid)
  {
    return new Zalsabex.Broker.Api.EditListInfo<Zalsabex.Broker.Api.Image>();
  }

  /// <summary>
  /// Reads tagged fields from r starting at pos and leaves pos past the closing zero tag. A field
  /// whose tag never appears keeps its value from Create, which matches Serialize leaving out null
  /// lists, false flags and an unset PreferLocalValues.
  /// </summary>
  public void Populate(
    PropertyMapping[] props,
    Object obj,
    Boolean initial,
    Byte[] r,
    ref Int32 pos)
  {
    var target = (Zalsabex.Broker.Api.EditListInfo<Zalsabex.Broker.Api.Image>)obj;

    Int32 num;
    // A zero tag ends the record, and Serialize always writes it last.
    while ((num = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
    {
      // The wire tag indexes the property table, and the table's LocalId picks the case below, so
      // the sender's numbering can differ from the case numbers here.
      var map = props[num];
      switch (map.LocalId)
      {
        case 1:
          // This integer sits where Serialize's BeginLengthPrefix placed its prefix; it is read
          // only to move pos past it, and the element count follows.
          RemotingUtils.ReadInteger(r, ref pos);
          int count0;
          count0 = RemotingUtils.ReadInteger(r, ref pos);
          // The list is replaced, not appended to, so if a tag repeats, only its last occurrence
          // is kept. A count of zero gives an empty non-null list, which differs from the field
          // being absent.
          target.LocalValues = new System.Collections.Generic.List<Zalsabex.Broker.Api.Image>(InitialCapacity(count0, r, pos));
          for (var j = 0; j < count0; j++)
          {
            Zalsabex.Broker.Api.Image val0;
            // Each element is read through the context and cast to Image, with pos moved past it.
            val0 = (Zalsabex.Broker.Api.Image)_cx.GetObject(r, ref pos);
            target.LocalValues.Add(val0);
          }
          break;

        case 2:
          RemotingUtils.ReadInteger(r, ref pos);
          int count1;
          count1 = RemotingUtils.ReadInteger(r, ref pos);
          target.MetadataValues = new System.Collections.Generic.List<Zalsabex.Broker.Api.Image>(InitialCapacity(count1, r, pos));
          for (var j = 0; j < count1; j++)
          {
            Zalsabex.Broker.Api.Image val1;
            val1 = (Zalsabex.Broker.Api.Image)_cx.GetObject(r, ref pos);
            target.MetadataValues.Add(val1);
          }
          break;

        case 3:
          RemotingUtils.ReadInteger(r, ref pos);
          int count2;
          count2 = RemotingUtils.ReadInteger(r, ref pos);
          target.BaseValues = new System.Collections.Generic.List<Zalsabex.Broker.Api.Image>(InitialCapacity(count2, r, pos));
          for (var j = 0; j < count2; j++)
          {
            Zalsabex.Broker.Api.Image val2;
            val2 = (Zalsabex.Broker.Api.Image)_cx.GetObject(r, ref pos);
            target.BaseValues.Add(val2);
          }
          break;

        case 4:
          // Flags are sent only when true, so a false value on the sender shows up here as an
          // absent tag.
          target.ClearBaseValues = RemotingUtils.ReadBoolean(r, ref pos);
          break;

        case 5:
          target.BasePreferLocalValues = RemotingUtils.ReadBoolean(r, ref pos);
          break;

        case 6:
          // Reads a nullable Boolean; Serialize sends this tag only when the value is set.
          target.PreferLocalValues = RemotingUtils.ReadOptionalBoolean(r, ref pos);
          break;

        case 7:
          RemotingUtils.ReadInteger(r, ref pos);
          int count3;
          count3 = RemotingUtils.ReadInteger(r, ref pos);
          target.AddValues = new System.Collections.Generic.List<Zalsabex.Broker.Api.Image>(InitialCapacity(count3, r, pos));
          for (var j = 0; j < count3; j++)
          {
            Zalsabex.Broker.Api.Image val3;
            val3 = (Zalsabex.Broker.Api.Image)_cx.GetObject(r, ref pos);
            target.AddValues.Add(val3);
          }
          break;

        case 8:
          RemotingUtils.ReadInteger(r, ref pos);
          int count4;
          count4 = RemotingUtils.ReadInteger(r, ref pos);
          target.RemoveValues = new System.Collections.Generic.List<Zalsabex.Broker.Api.Image>(InitialCapacity(count4, r, pos));
          for (var j = 0; j < count4; j++)
          {
            Zalsabex.Broker.Api.Image val4;
            val4 = (Zalsabex.Broker.Api.Image)_cx.GetObject(r, ref pos);
            target.RemoveValues.Add(val4);
          }
          break;

        case 9:
          RemotingUtils.ReadInteger(r, ref pos);
          int count5;
          count5 = RemotingUtils.ReadInteger(r, ref pos);
          target.Values = new System.Collections.Generic.List<Zalsabex.Broker.Api.Image>(InitialCapacity(count5, r, pos));
          for (var j = 0; j < count5; j++)
          {
            Zalsabex.Broker.Api.Image val5;
            val5 = (Zalsabex.Broker.Api.Image)_cx.GetObject(r, ref pos);
            target.Values.Add(val5);
          }
          break;

        case 10:
          target.HasLocalLayer = RemotingUtils.ReadBoolean(r, ref pos);
          break;

        case 11:
          target.HasMetadataLayer = RemotingUtils.ReadBoolean(r, ref pos);
          break;

        case 12:
          target.HasEditLayer = RemotingUtils.ReadBoolean(r, ref pos);
          break;

        // A local id with no case here is passed over by the mapping's own Skip, which moves pos
        // past the value so that the next tag is read from the right place.
        default:
          map.Skip(r, ref pos);
          break;
      }
    }
  }

  /// <summary>
  /// Writes set fields in tag order 1 to 12 and then tag 0, which Populate needs in order to stop.
  /// </summary>
  public void Serialize(Object obj, Stream stream)
  {
    var target = (Zalsabex.Broker.Api.EditListInfo<Zalsabex.Broker.Api.Image>)obj;
    if (target.LocalValues != null)
    {
      RemotingUtils.WriteFlexInt(1, stream);

      // The prefix opened here is closed by EndLengthPrefix after the last element, so it brackets
      // the count and every element.
      var len0 = RemotingUtils.BeginLengthPrefix(stream);
      // The count comes first so that Populate knows how many elements to read.
      RemotingUtils.WriteInteger(target.LocalValues.Count, stream);
      foreach (var val0 in target.LocalValues)
      {
        var v0 = val0;
        _cx.PutObject(v0, stream, false);
      }
      RemotingUtils.EndLengthPrefix(stream, len0);
    }
    if (target.MetadataValues != null)
    {
      RemotingUtils.WriteFlexInt(2, stream);

      var len1 = RemotingUtils.BeginLengthPrefix(stream);
      RemotingUtils.WriteInteger(target.MetadataValues.Count, stream);
      foreach (var val0 in target.MetadataValues)
      {
        var v0 = val0;
        _cx.PutObject(v0, stream, false);
      }
      RemotingUtils.EndLengthPrefix(stream, len1);
    }
    if (target.BaseValues != null)
    {
      RemotingUtils.WriteFlexInt(3, stream);

      var len2 = RemotingUtils.BeginLengthPrefix(stream);
      RemotingUtils.WriteInteger(target.BaseValues.Count, stream);
      foreach (var val0 in target.BaseValues)
      {
        var v0 = val0;
        _cx.PutObject(v0, stream, false);
      }
      RemotingUtils.EndLengthPrefix(stream, len2);
    }
    // Only true is written; false is conveyed by leaving the tag out.
    if (target.ClearBaseValues)
    {
      RemotingUtils.WriteFlexInt(4, stream);

      RemotingUtils.WriteBoolean(target.ClearBaseValues, stream);
    }
    if (target.BasePreferLocalValues)
    {
      RemotingUtils.WriteFlexInt(5, stream);

      RemotingUtils.WriteBoolean(target.BasePreferLocalValues, stream);
    }
    // An unset value is left out entirely rather than written as empty.
    if (target.PreferLocalValues.HasValue)
    {
      RemotingUtils.WriteFlexInt(6, stream);

      RemotingUtils.WriteOptionalBoolean(target.PreferLocalValues, stream);
    }
    if (target.AddValues != null)
    {
      RemotingUtils.WriteFlexInt(7, stream);

      var len3 = RemotingUtils.BeginLengthPrefix(stream);
      RemotingUtils.WriteInteger(target.AddValues.Count, stream);
      foreach (var val0 in target.AddValues)
      {
        var v0 = val0;
        _cx.PutObject(v0, stream, false);
      }
      RemotingUtils.EndLengthPrefix(stream, len3);
    }
    if (target.RemoveValues != null)
    {
      RemotingUtils.WriteFlexInt(8, stream);

      var len4 = RemotingUtils.BeginLengthPrefix(stream);
      RemotingUtils.WriteInteger(target.RemoveValues.Count, stream);
      foreach (var val0 in target.RemoveValues)
      {
        var v0 = val0;
        _cx.PutObject(v0, stream, false);
      }
      RemotingUtils.EndLengthPrefix(stream, len4);
    }
    if (target.Values != null)
    {
      RemotingUtils.WriteFlexInt(9, stream);

      var len5 = RemotingUtils.BeginLengthPrefix(stream);
      RemotingUtils.WriteInteger(target.Values.Count, stream);
      foreach (var val0 in target.Values)
      {
        var v0 = val0;
        _cx.PutObject(v0, stream, false);
      }
      RemotingUtils.EndLengthPrefix(stream, len5);
    }
    if (target.HasLocalLayer)
    {
      RemotingUtils.WriteFlexInt(10, stream);

      RemotingUtils.WriteBoolean(target.HasLocalLayer, stream);
    }
    if (target.HasMetadataLayer)
    {
      RemotingUtils.WriteFlexInt(11, stream);

      RemotingUtils.WriteBoolean(target.HasMetadataLayer, stream);
    }
    if (target.HasEditLayer)
    {
      RemotingUtils.WriteFlexInt(12, stream);

      RemotingUtils.WriteBoolean(target.HasEditLayer, stream);
    }
    // Terminator that ends Populate's read loop.
    RemotingUtils.WriteFlexInt(0, stream);
  }

  /// <summary>
  /// Binding and unbinding do nothing for this type.
  /// </summary>
  public void Bind(Object obj)
  {

  }

  public void Unbind(Object obj)
  {

  }

  /// <summary>
  /// The type exposes no remote methods, so every methodid gets NotSupported through the callback.
  /// </summary>
  public void Call(
    Object obj,
    Int32 methodid,
    Byte[] args,
    ref Int32 pos,
    ResultCallback<Byte[]> cb_result)
  {
    cb_result(Status.NotSupported);
  }
}
