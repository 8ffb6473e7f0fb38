/*
 * Four type adapters convert edit-wrapper objects to and from a tagged binary stream for the
 * remoting layer. Serialize writes each field that is non-null or true as a flex-int tag followed
 * by its value, then a zero tag. Populate reads tags until it meets that zero, maps each tag
 * through the props array to a local id, and assigns the matching field. Collections and custom
 * values go inside a length prefix, which Populate reads and discards before reading the contents.
 * Bind and Unbind do nothing, and Call answers with NotSupported, so these objects carry data but
 * expose no remote methods.
 */
using System;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Adapter for EditOptionalVal&lt;PerformerType&gt;: five fields, with the enum sent as an optional
/// integer.
/// </summary>
public class Eldelin_Broker_Api_EditOptionalVal__Eldelin_Broker_Api_PerformerType___Adapter : ITypeAdapter
{
   private readonly IRemotingContext _cx;

   public Eldelin_Broker_Api_EditOptionalVal__Eldelin_Broker_Api_PerformerType___Adapter(IRemotingContext cx)
   {
      _cx = cx;
   }
   /// <summary>
   /// The oid is ignored; an empty instance is returned for Populate to fill.
   /// </summary>
   public object Create(long oid)
   {
      return new Zalsabex.Broker.Api.EditOptionalVal<Zalsabex.Broker.Api.PerformerType>();
   }
   /// <summary>
   /// Only fields whose tags appear in the buffer are assigned. Fields that are absent keep
   /// whatever value the object already had.
   /// </summary>
   public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
   {
      Zalsabex.Broker.Api.EditOptionalVal<Zalsabex.Broker.Api.PerformerType> h = (Zalsabex.Broker.Api.EditOptionalVal<Zalsabex.Broker.Api.PerformerType>)obj;
      int i;
      // Tag 0 is the terminator that Serialize writes last, so one call consumes exactly one
      // object's field list and leaves pos just after it.
      while((i = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
      {
         // The wire tag indexes props, and the switch goes by LocalId, so the sender's numbering
         // need not match the numbers used in Serialize.
         PropertyMapping p = props[i];
         switch (p.LocalId)
         {
         case 1:
            h.ClearBaseValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
            break;
         case 2:
            h.ClearEdits = RemotingUtils.ReadBoolean(r, ref pos);
            break;
         case 3:
            h.PreferLocalValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
            break;
         case 4:
            h.ClearPreferLocalValue = RemotingUtils.ReadBoolean(r, ref pos);
            break;
         case 5:
            // The enum travels as a nullable int. This cast undoes the Int32? cast in Serialize,
            // so a missing value stays null.
            h.EditValue = (PerformerType?)RemotingUtils.ReadOptionalInteger(r, ref pos);
            break;
         default:
            // For a local id this adapter does not know, Skip moves pos past the value so the
            // following tags stay aligned.
            p.Skip(r, ref pos);
            break;
         }
      }
   }
   /// <summary>
   /// Fields at their default are left out. For example, an object whose only set field is
   /// ClearEdits = true is written as tag 2, boolean true, tag 0.
   /// </summary>
   public void Serialize(object obj, System.IO.Stream stream)
   {
      Zalsabex.Broker.Api.EditOptionalVal<Zalsabex.Broker.Api.PerformerType> h = (Zalsabex.Broker.Api.EditOptionalVal<Zalsabex.Broker.Api.PerformerType>)obj;
      if (h.ClearBaseValue != null)
      {
        RemotingUtils.WriteFlexInt(1, stream);
        RemotingUtils.WriteOptionalBoolean(h.ClearBaseValue, stream);
      }
      // A plain boolean is written only when true, so the value after tag 2 is always true; false
      // is shown by the tag being absent.
      if (h.ClearEdits)
      {
        RemotingUtils.WriteFlexInt(2, stream);
        RemotingUtils.WriteBoolean(h.ClearEdits, stream);
      }
      if (h.PreferLocalValue != null)
      {
        RemotingUtils.WriteFlexInt(3, stream);
        RemotingUtils.WriteOptionalBoolean(h.PreferLocalValue, stream);
      }
      if (h.ClearPreferLocalValue)
      {
        RemotingUtils.WriteFlexInt(4, stream);
        RemotingUtils.WriteBoolean(h.ClearPreferLocalValue, stream);
      }
      if (h.EditValue != null)
      {
        RemotingUtils.WriteFlexInt(5, stream);
        RemotingUtils.WriteOptionalInteger((Int32?)h.EditValue, stream);
      }
      // The zero tag ends the field list and stops the Populate loop on the reading side.
      RemotingUtils.WriteFlexInt(0, stream);
   }
   public void Bind(object obj)
   {
   }
   public void Unbind(object obj)
   {
   }
   /// <summary>
   /// There are no callable methods, so every method id is refused through the callback rather than
   /// by throwing.
   /// </summary>
   public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
   {
       cb_result(Status.NotSupported);
   }

}
/// <summary>
/// Adapter for EditOptionalRef&lt;YearRange&gt;. Tags 1–4 are handled as in the PerformerType
/// adapter; EditValue uses a custom-value codec inside a length prefix.
/// </summary>
public class Eldelin_Broker_Api_EditOptionalRef__Eldelin_YearRange___Adapter : ITypeAdapter
{
   private readonly IRemotingContext _cx;

   public Eldelin_Broker_Api_EditOptionalRef__Eldelin_YearRange___Adapter(IRemotingContext cx)
   {
      _cx = cx;
   }
   public object Create(long oid)
   {
      return new Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.YearRange>();
   }
   /// <summary>
   /// Tag 5 must be read as a length integer followed by the codec's bytes, matching the layout
   /// written by Serialize.
   /// </summary>
   public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
   {
      Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.YearRange> h = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.YearRange>)obj;
      int i;
      while((i = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
      {
         PropertyMapping p = props[i];
         switch (p.LocalId)
         {
         case 1:
            h.ClearBaseValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
            break;
         case 2:
            h.ClearEdits = RemotingUtils.ReadBoolean(r, ref pos);
            break;
         case 3:
            h.PreferLocalValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
            break;
         case 4:
            h.ClearPreferLocalValue = RemotingUtils.ReadBoolean(r, ref pos);
            break;
         case 5:
            // This integer matches the length prefix that Serialize reserves before the YearRange
            // bytes. Its value is not needed here because the codec reads its own extent.
            RemotingUtils.ReadInteger(r, ref pos);
            // The shared YearRange codec reads the value and advances pos past it.
            h.EditValue = ((ICustomValue<Zalsabex.YearRange>)CustomValues.Eldelin_Broker_Api_YearRange_CustomValue).Read(r, ref pos);
            break;
         default:
            p.Skip(r, ref pos);
            break;
         }
      }
   }
   /// <summary>
   /// Tags 1–4 follow the same rule as the other adapters. EditValue is framed by a length prefix
   /// so a receiver that does not know tag 5 can still skip it.
   /// </summary>
   public void Serialize(object obj, System.IO.Stream stream)
   {
      Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.YearRange> h = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.YearRange>)obj;
      if (h.ClearBaseValue != null)
      {
        RemotingUtils.WriteFlexInt(1, stream);
        RemotingUtils.WriteOptionalBoolean(h.ClearBaseValue, stream);
      }
      if (h.ClearEdits)
      {
        RemotingUtils.WriteFlexInt(2, stream);
        RemotingUtils.WriteBoolean(h.ClearEdits, stream);
      }
      if (h.PreferLocalValue != null)
      {
        RemotingUtils.WriteFlexInt(3, stream);
        RemotingUtils.WriteOptionalBoolean(h.PreferLocalValue, stream);
      }
      if (h.ClearPreferLocalValue)
      {
        RemotingUtils.WriteFlexInt(4, stream);
        RemotingUtils.WriteBoolean(h.ClearPreferLocalValue, stream);
      }
      if (h.EditValue != null)
      {
        RemotingUtils.WriteFlexInt(5, stream);
        // BeginLengthPrefix returns a stream offset. EndLengthPrefix needs that offset after the
        // bytes are written so it can fill in their size, which is why the write sits between the
        // two calls.
        int ofs = RemotingUtils.BeginLengthPrefix(stream);
        ((ICustomValue<Zalsabex.YearRange>)CustomValues.Eldelin_Broker_Api_YearRange_CustomValue).WriteTo(h.EditValue, stream);
        RemotingUtils.EndLengthPrefix(stream, ofs);
      }
      RemotingUtils.WriteFlexInt(0, stream);
   }
   public void Bind(object obj)
   {
   }
   public void Unbind(object obj)
   {
   }
   /// <summary>
   /// Data-only type, so remote calls are refused.
   /// </summary>
   public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
   {
       cb_result(Status.NotSupported);
   }

}
/// <summary>
/// Adapter for EditList&lt;PerformerRelationshipEdit&gt;. Tags 5 and 6 carry the AddValues and
/// RemoveValues lists, each as a length prefix, a count, and then the elements.
/// </summary>
public class Eldelin_Broker_Api_EditList__Eldelin_Broker_Api_PerformerRelationshipEdit___Adapter : ITypeAdapter
{
   /// <summary>
   /// Used to read and write each list element as a remoting object, rather than through a fixed
   /// codec.
   /// </summary>
   private readonly IRemotingContext _cx;

   public Eldelin_Broker_Api_EditList__Eldelin_Broker_Api_PerformerRelationshipEdit___Adapter(IRemotingContext cx)
   {
      _cx = cx;
   }
   public object Create(long oid)
   {
      return new Zalsabex.Broker.Api.EditList<Zalsabex.Broker.Api.PerformerRelationshipEdit>();
   }
   public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
   {
      Zalsabex.Broker.Api.EditList<Zalsabex.Broker.Api.PerformerRelationshipEdit> h = (Zalsabex.Broker.Api.EditList<Zalsabex.Broker.Api.PerformerRelationshipEdit>)obj;
      int i;
      while((i = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
      {
         PropertyMapping p = props[i];
         switch (p.LocalId)
         {
         case 1:
            h.ClearBaseValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
            break;
         case 2:
            h.ClearEdits = RemotingUtils.ReadBoolean(r, ref pos);
            break;
         case 3:
            h.PreferLocalValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
            break;
         case 4:
            h.ClearPreferLocalValue = RemotingUtils.ReadBoolean(r, ref pos);
            break;
         // Layout for the list: a discarded length prefix, then the element count, then each
         // element. A new list replaces any earlier AddValues.
         case 5:
            RemotingUtils.ReadInteger(r, ref pos);
            int xs = RemotingUtils.ReadInteger(r, ref pos);
            // The capacity is clamped, but the loop still reads xs elements, so the count decides
            // how many objects are taken from the buffer.
            h.AddValues = new List<Zalsabex.Broker.Api.PerformerRelationshipEdit>(InitialCapacity(xs, r, pos));
            for(int xi = 0; xi < xs; xi++)
            {
               // The context decodes each element and advances pos past it, so the next element
               // starts where this one ended.
               Zalsabex.Broker.Api.PerformerRelationshipEdit v = (Zalsabex.Broker.Api.PerformerRelationshipEdit)_cx.GetObject(r, ref pos);
               h.AddValues.Add(v);
            }
            break;
         case 6:
            RemotingUtils.ReadInteger(r, ref pos);
            // Same layout as tag 5, filling RemoveValues instead.
            int xs2 = RemotingUtils.ReadInteger(r, ref pos);
            h.RemoveValues = new List<Zalsabex.Broker.Api.PerformerRelationshipEdit>(InitialCapacity(xs2, r, pos));
            for(int xi = 0; xi < xs2; xi++)
            {
               Zalsabex.Broker.Api.PerformerRelationshipEdit v = (Zalsabex.Broker.Api.PerformerRelationshipEdit)_cx.GetObject(r, ref pos);
               h.RemoveValues.Add(v);
            }
            break;
         default:
            p.Skip(r, ref pos);
            break;
         }
      }
   }
   /// <summary>
   /// Limits the list's preallocated capacity to the bytes left after pos, since a size is reserved
   /// before any element is read. For example, a count of 1000000 with 40 bytes left gives 40, and
   /// a negative count gives 0, so the constructor never gets a negative size.
   /// </summary>
   private static int InitialCapacity(int count, byte[] r, int pos)
   {
      return Math.Max(0, Math.Min(count, r.Length - pos));
   }
   /// <summary>
   /// A null list is omitted entirely, while an empty list is still written as tag, prefix and
   /// count 0. This lets the reader tell the two apart.
   /// </summary>
   public void Serialize(object obj, System.IO.Stream stream)
   {
      Zalsabex.Broker.Api.EditList<Zalsabex.Broker.Api.PerformerRelationshipEdit> h = (Zalsabex.Broker.Api.EditList<Zalsabex.Broker.Api.PerformerRelationshipEdit>)obj;
      if (h.ClearBaseValue != null)
      {
        RemotingUtils.WriteFlexInt(1, stream);
        RemotingUtils.WriteOptionalBoolean(h.ClearBaseValue, stream);
      }
      if (h.ClearEdits)
      {
        RemotingUtils.WriteFlexInt(2, stream);
        RemotingUtils.WriteBoolean(h.ClearEdits, stream);
      }
      if (h.PreferLocalValue != null)
      {
        RemotingUtils.WriteFlexInt(3, stream);
        RemotingUtils.WriteOptionalBoolean(h.PreferLocalValue, stream);
      }
      if (h.ClearPreferLocalValue)
      {
        RemotingUtils.WriteFlexInt(4, stream);
        RemotingUtils.WriteBoolean(h.ClearPreferLocalValue, stream);
      }
      if (h.AddValues != null)
      {
         RemotingUtils.WriteFlexInt(5, stream);
         int ofs = RemotingUtils.BeginLengthPrefix(stream);
         // The count comes before the elements because Populate reads it to decide how many
         // GetObject calls to make.
         RemotingUtils.WriteInteger(h.AddValues.Count, stream);
         foreach(Zalsabex.Broker.Api.PerformerRelationshipEdit apkg in h.AddValues)
         {
            // Each element is handed to the context to encode. The reading side decodes it with
            // GetObject.
            _cx.PutObject(apkg, stream, false);
         }
         // Closes the prefix opened above so it covers both the count and the elements.
         RemotingUtils.EndLengthPrefix(stream, ofs);
      }
      if (h.RemoveValues != null)
      {
         RemotingUtils.WriteFlexInt(6, stream);
         int ofs = RemotingUtils.BeginLengthPrefix(stream);
         RemotingUtils.WriteInteger(h.RemoveValues.Count, stream);
         foreach(Zalsabex.Broker.Api.PerformerRelationshipEdit apkg in h.RemoveValues)
         {
            _cx.PutObject(apkg, stream, false);
         }
         RemotingUtils.EndLengthPrefix(stream, ofs);
      }
      RemotingUtils.WriteFlexInt(0, stream);
   }
   public void Bind(object obj)
   {
   }
   public void Unbind(object obj)
   {
   }
   public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
   {
       cb_result(Status.NotSupported);
   }

}
/// <summary>
/// Adapter for EditList&lt;RelatedUrl&gt;. Its wire layout matches the PerformerRelationshipEdit
/// list adapter, with tags 5 and 6 holding the added and removed URLs.
/// </summary>
public class Eldelin_Broker_Api_EditList__Eldelin_Broker_Api_RelatedUrl___Adapter : ITypeAdapter
{
   /// <summary>
   /// Encodes and decodes each RelatedUrl element in the two lists.
   /// </summary>
   private readonly IRemotingContext _cx;

   public Eldelin_Broker_Api_EditList__Eldelin_Broker_Api_RelatedUrl___Adapter(IRemotingContext cx)
   {
      _cx = cx;
   }
   public object Create(long oid)
   {
      return new Zalsabex.Broker.Api.EditList<Zalsabex.Broker.Api.RelatedUrl>();
   }
   /// <summary>
   /// List tags replace the whole list, while the flags in tags 1–4 are assigned one by one.
   /// </summary>
   public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
   {
      Zalsabex.Broker.Api.EditList<Zalsabex.Broker.Api.RelatedUrl> h = (Zalsabex.Broker.Api.EditList<Zalsabex.Broker.Api.RelatedUrl>)obj;
      int i;
      while((i = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
      {
         PropertyMapping p = props[i];
         switch (p.LocalId)
         {
         case 1:
            h.ClearBaseValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
            break;
         case 2:
            h.ClearEdits = RemotingUtils.ReadBoolean(r, ref pos);
            break;
         case 3:
            h.PreferLocalValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
            break;
         case 4:
            h.ClearPreferLocalValue = RemotingUtils.ReadBoolean(r, ref pos);
            break;
         case 5:
            // Discards the length prefix, then reads the element count that Serialize wrote first
            // inside it.
            RemotingUtils.ReadInteger(r, ref pos);
            int xs = RemotingUtils.ReadInteger(r, ref pos);
            h.AddValues = new List<Zalsabex.Broker.Api.RelatedUrl>(InitialCapacity(xs, r, pos));
            for(int xi = 0; xi < xs; xi++)
            {
               Zalsabex.Broker.Api.RelatedUrl v = (Zalsabex.Broker.Api.RelatedUrl)_cx.GetObject(r, ref pos);
               h.AddValues.Add(v);
            }
            break;
         case 6:
            RemotingUtils.ReadInteger(r, ref pos);
            int xs2 = RemotingUtils.ReadInteger(r, ref pos);
            h.RemoveValues = new List<Zalsabex.Broker.Api.RelatedUrl>(InitialCapacity(xs2, r, pos));
            for(int xi = 0; xi < xs2; xi++)
            {
               Zalsabex.Broker.Api.RelatedUrl v = (Zalsabex.Broker.Api.RelatedUrl)_cx.GetObject(r, ref pos);
               h.RemoveValues.Add(v);
            }
            break;
         default:
            p.Skip(r, ref pos);
            break;
         }
      }
   }
   /// <summary>
   /// Clamps the preallocation to the bytes left in the buffer. For example, a count of 500 with 12
   /// bytes remaining gives a capacity of 12, and a negative count gives 0.
   /// </summary>
   private static int InitialCapacity(int count, byte[] r, int pos)
   {
      return Math.Max(0, Math.Min(count, r.Length - pos));
   }
   /// <summary>
   /// Null lists are omitted, and non-null lists, even empty ones, are written with their count.
   /// </summary>
   public void Serialize(object obj, System.IO.Stream stream)
   {
      Zalsabex.Broker.Api.EditList<Zalsabex.Broker.Api.RelatedUrl> h = (Zalsabex.Broker.Api.EditList<Zalsabex.Broker.Api.RelatedUrl>)obj;
      if (h.ClearBaseValue != null)
      {
        RemotingUtils.WriteFlexInt(1, stream);
        RemotingUtils.WriteOptionalBoolean(h.ClearBaseValue, stream);
      }
      if (h.ClearEdits)
      {
        RemotingUtils.WriteFlexInt(2, stream);
        RemotingUtils.WriteBoolean(h.ClearEdits, stream);
      }
      if (h.PreferLocalValue != null)
      {
        RemotingUtils.WriteFlexInt(3, stream);
        RemotingUtils.WriteOptionalBoolean(h.PreferLocalValue, stream);
      }
      if (h.ClearPreferLocalValue)
      {
        RemotingUtils.WriteFlexInt(4, stream);
        RemotingUtils.WriteBoolean(h.ClearPreferLocalValue, stream);
      }
      if (h.AddValues != null)
      {
         RemotingUtils.WriteFlexInt(5, stream);
         int ofs = RemotingUtils.BeginLengthPrefix(stream);
         RemotingUtils.WriteInteger(h.AddValues.Count, stream);
         foreach(Zalsabex.Broker.Api.RelatedUrl apkg in h.AddValues)
         {
            _cx.PutObject(apkg, stream, false);
         }
         RemotingUtils.EndLengthPrefix(stream, ofs);
      }
      // The removed list uses tag 6 with the same framing as tag 5, so Populate reads both with
      // the same steps.
      if (h.RemoveValues != null)
      {
         RemotingUtils.WriteFlexInt(6, stream);
         int ofs = RemotingUtils.BeginLengthPrefix(stream);
         RemotingUtils.WriteInteger(h.RemoveValues.Count, stream);
         foreach(Zalsabex.Broker.Api.RelatedUrl apkg in h.RemoveValues)
         {
            _cx.PutObject(apkg, stream, false);
         }
         RemotingUtils.EndLengthPrefix(stream, ofs);
      }
      // The terminator must come after all fields, or Populate would read past this object.
      RemotingUtils.WriteFlexInt(0, stream);
   }
   public void Bind(object obj)
   {
   }
   public void Unbind(object obj)
   {
   }
   /// <summary>
   /// No remote methods exist on this data type.
   /// </summary>
   public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
   {
       cb_result(Status.NotSupported);
   }

}
