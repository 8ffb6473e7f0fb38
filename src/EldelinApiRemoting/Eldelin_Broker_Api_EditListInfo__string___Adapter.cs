/*
 * Converts an EditListInfo of strings to and from a tagged binary form. Serialize writes each set
 * field as a flex-int tag and its value, wraps each list in a length prefix and a count, and
 * closes with a zero tag. Populate loops over tags until that zero, turns each into a local id
 * through the property table and fills the field. Unlike the Image variant, elements are read and
 * written as strings with RemotingUtils directly rather than through the context.
 */
using System;
using System.Runtime.CompilerServices;
using System.IO;
using System.Collections.Generic;
using Eldelin.Broker;
using Zalsabex.Broker.Remoting;
using Base;

public class Eldelin_Broker_Api_EditListInfo__string___Adapter : ITypeAdapter
{
  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_EditListInfo__string___Adapter(IRemotingContext cx)
  {
    _cx = cx;
  }

  /// <summary>
  /// Keeps the starting capacity between zero and the bytes still unread, so a large count from the
  /// buffer cannot allocate much on its own. Example: count 500, r.Length 40, pos 10 gives min(500,
  /// 30) = 30; the list then grows if more strings are read.
  /// </summary>
  private static Int32 InitialCapacity(Int32 count, Byte[] r, Int32 pos)
  {
    return Math.Max(0, Math.Min(count, r.Length - pos));
  }

  /// <summary>
  /// The oid is ignored; fields stay at their defaults until Populate sets them.
  /// </summary>
  public Object Create(Int64 oid)
  {
    return new Zalsabex.Broker.Api.EditListInfo<System.String>();
  }

  /// <summary>
  /// Starts at pos and returns with pos just past the zero tag. Tags that do not appear leave their
  /// fields untouched, mirroring Serialize, which skips null lists, false flags and an unset
  /// PreferLocalValues.
  /// </summary>
  public void Populate(
    PropertyMapping[] props,
    Object obj,
    Boolean initial,
    Byte[] r,
    ref Int32 pos)
  {
    var target = (Zalsabex.Broker.Api.EditListInfo<System.String>)obj;

    Int32 num;
    // Zero is the end marker that Serialize writes after the last field.
    while ((num = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
    {
      // The table maps the wire tag to a LocalId, and the switch uses the LocalId, not the raw
      // tag.
      var map = props[num];
      switch (map.LocalId)
      {
        case 1:
          // Moves past the integer that Serialize's length prefix occupies; its value is not used,
          // and the next integer is the string count.
          RemotingUtils.ReadInteger(r, ref pos);
          int count0;
          count0 = RemotingUtils.ReadInteger(r, ref pos);
          // A fresh list replaces any earlier one, so a repeated tag keeps only its last list;
          // count 0 still yields a non-null empty list.
          target.LocalValues = new System.Collections.Generic.List<System.String>(InitialCapacity(count0, r, pos));
          for (var j = 0; j < count0; j++)
          {
            System.String val0;
            // Each string is decoded in place, and pos advances past it.
            val0 = RemotingUtils.ReadString(r, ref pos);
            target.LocalValues.Add(val0);
          }
          break;

        case 2:
          RemotingUtils.ReadInteger(r, ref pos);
          int count1;
          count1 = RemotingUtils.ReadInteger(r, ref pos);
          target.MetadataValues = new System.Collections.Generic.List<System.String>(InitialCapacity(count1, r, pos));
          for (var j = 0; j < count1; j++)
          {
            System.String val1;
            val1 = RemotingUtils.ReadString(r, ref pos);
            target.MetadataValues.Add(val1);
          }
          break;

        case 3:
          RemotingUtils.ReadInteger(r, ref pos);
          int count2;
          count2 = RemotingUtils.ReadInteger(r, ref pos);
          target.BaseValues = new System.Collections.Generic.List<System.String>(InitialCapacity(count2, r, pos));
          for (var j = 0; j < count2; j++)
          {
            System.String val2;
            val2 = RemotingUtils.ReadString(r, ref pos);
            target.BaseValues.Add(val2);
          }
          break;

        case 4:
          // A false flag is never sent, so reading one means the sender's value was true.
          target.ClearBaseValues = RemotingUtils.ReadBoolean(r, ref pos);
          break;

        case 5:
          target.BasePreferLocalValues = RemotingUtils.ReadBoolean(r, ref pos);
          break;

        case 6:
          // Nullable value; absent unless the sender had it set.
          target.PreferLocalValues = RemotingUtils.ReadOptionalBoolean(r, ref pos);
          break;

        case 7:
          RemotingUtils.ReadInteger(r, ref pos);
          int count3;
          count3 = RemotingUtils.ReadInteger(r, ref pos);
          target.AddValues = new System.Collections.Generic.List<System.String>(InitialCapacity(count3, r, pos));
          for (var j = 0; j < count3; j++)
          {
            System.String val3;
            val3 = RemotingUtils.ReadString(r, ref pos);
            target.AddValues.Add(val3);
          }
          break;

        case 8:
          RemotingUtils.ReadInteger(r, ref pos);
          int count4;
          count4 = RemotingUtils.ReadInteger(r, ref pos);
          target.RemoveValues = new System.Collections.Generic.List<System.String>(InitialCapacity(count4, r, pos));
          for (var j = 0; j < count4; j++)
          {
            System.String val4;
            val4 = RemotingUtils.ReadString(r, ref pos);
            target.RemoveValues.Add(val4);
          }
          break;

        case 9:
          RemotingUtils.ReadInteger(r, ref pos);
          int count5;
          count5 = RemotingUtils.ReadInteger(r, ref pos);
          target.Values = new System.Collections.Generic.List<System.String>(InitialCapacity(count5, r, pos));
          for (var j = 0; j < count5; j++)
          {
            System.String val5;
            val5 = RemotingUtils.ReadString(r, ref pos);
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

        // Unrecognised local ids are stepped over with the mapping's Skip so that pos lands on the
        // next tag.
        default:
          map.Skip(r, ref pos);
          break;
      }
    }
  }

  /// <summary>
  /// Emits set fields in ascending tag order from 1 to 12 and ends with tag 0.
  /// </summary>
  public void Serialize(Object obj, Stream stream)
  {
    var target = (Zalsabex.Broker.Api.EditListInfo<System.String>)obj;
    if (target.LocalValues != null)
    {
      RemotingUtils.WriteFlexInt(1, stream);

      // The prefix begun here is finished by EndLengthPrefix after the strings, enclosing the
      // count and the strings.
      var len0 = RemotingUtils.BeginLengthPrefix(stream);
      // The count comes first so that the reader knows how many strings follow.
      RemotingUtils.WriteInteger(target.LocalValues.Count, stream);
      foreach (var val0 in target.LocalValues)
      {
        var v0 = val0;
        // Strings are written directly to the stream, with no call into the context.
        RemotingUtils.WriteString(v0, stream);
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
        RemotingUtils.WriteString(v0, stream);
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
        RemotingUtils.WriteString(v0, stream);
      }
      RemotingUtils.EndLengthPrefix(stream, len2);
    }
    // Flags are written only when true; otherwise the tag is omitted.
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
    // Sent only when the nullable value is set.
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
        RemotingUtils.WriteString(v0, stream);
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
        RemotingUtils.WriteString(v0, stream);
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
        RemotingUtils.WriteString(v0, stream);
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
    // Closing tag; without it Populate's loop would not stop at this record.
    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(Object obj)
  {

  }

  public void Unbind(Object obj)
  {

  }

  /// <summary>
  /// No remote methods are defined, so every call is answered with NotSupported.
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
