/*
 * Converts an EditOptionalRefInfo of Image, a set of single Image references and flags, to and
 * from tagged binary form. Serialize writes each set field as a flex-int tag and value and ends
 * with tag 0; Populate reads tags until zero, maps them through the property table and assigns the
 * fields. Images travel through the context's GetObject and PutObject, with no length prefixes
 * since no field is a list.
 */
using System;
using System.Runtime.CompilerServices;
using System.IO;
using Eldelin.Broker;
using Zalsabex.Broker.Remoting;
using Base;

public class Eldelin_Broker_Api_EditOptionalRefInfo__Eldelin_Broker_Api_Image___Adapter : ITypeAdapter
{
  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_EditOptionalRefInfo__Eldelin_Broker_Api_Image___Adapter(IRemotingContext cx)
  {
    _cx = cx;
  }

  public Object Create(Int64 oid)
  {
    return new Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.Image>();
  }

  /// <summary>
  /// Reads fields from pos until the zero tag and leaves pos after it; tags that are absent, such
  /// as null references or false flags, leave Create's defaults in place.
  /// </summary>
  public void Populate(
    PropertyMapping[] props,
    Object obj,
    Boolean initial,
    Byte[] r,
    ref Int32 pos)
  {
    var target = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.Image>)obj;

    Int32 num;
    // Stops at the zero tag that Serialize writes last.
    while ((num = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
    {
      // The tag selects a property mapping, and the mapping's LocalId, not the tag, chooses the
      // case.
      var map = props[num];
      switch (map.LocalId)
      {
        case 1:
          // Each reference is read through the context and cast to Image, advancing pos past it.
          target.LocalValue = (Zalsabex.Broker.Api.Image)_cx.GetObject(r, ref pos);
          break;

        case 2:
          target.MetadataValue = (Zalsabex.Broker.Api.Image)_cx.GetObject(r, ref pos);
          break;

        case 3:
          target.BaseValue = (Zalsabex.Broker.Api.Image)_cx.GetObject(r, ref pos);
          break;

        case 4:
          // Only a true flag is sent, so this reads true whenever the tag is present.
          target.ClearBaseValue = RemotingUtils.ReadBoolean(r, ref pos);
          break;

        case 5:
          target.BasePreferLocalValue = RemotingUtils.ReadBoolean(r, ref pos);
          break;

        case 6:
          // Nullable Boolean, sent only when the sender's value is set.
          target.PreferLocalValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
          break;

        case 7:
          target.EditValue = (Zalsabex.Broker.Api.Image)_cx.GetObject(r, ref pos);
          break;

        case 8:
          target.Value = (Zalsabex.Broker.Api.Image)_cx.GetObject(r, ref pos);
          break;

        case 9:
          target.HasLocalLayer = RemotingUtils.ReadBoolean(r, ref pos);
          break;

        case 10:
          target.HasMetadataLayer = RemotingUtils.ReadBoolean(r, ref pos);
          break;

        case 11:
          target.HasEditLayer = RemotingUtils.ReadBoolean(r, ref pos);
          break;

        // Unknown local ids are skipped by the mapping so that pos reaches the next tag.
        default:
          map.Skip(r, ref pos);
          break;
      }
    }
  }

  /// <summary>
  /// Writes non-null references, true flags and a set PreferLocalValue in tag order 1 to 11, then
  /// tag 0.
  /// </summary>
  public void Serialize(Object obj, Stream stream)
  {
    var target = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.Image>)obj;
    if (target.LocalValue != null)
    {
      RemotingUtils.WriteFlexInt(1, stream);

      _cx.PutObject(target.LocalValue, stream, false);
    }
    if (target.MetadataValue != null)
    {
      RemotingUtils.WriteFlexInt(2, stream);

      _cx.PutObject(target.MetadataValue, stream, false);
    }
    if (target.BaseValue != null)
    {
      RemotingUtils.WriteFlexInt(3, stream);

      _cx.PutObject(target.BaseValue, stream, false);
    }
    // A false flag is represented by leaving its tag out.
    if (target.ClearBaseValue)
    {
      RemotingUtils.WriteFlexInt(4, stream);

      RemotingUtils.WriteBoolean(target.ClearBaseValue, stream);
    }
    if (target.BasePreferLocalValue)
    {
      RemotingUtils.WriteFlexInt(5, stream);

      RemotingUtils.WriteBoolean(target.BasePreferLocalValue, stream);
    }
    if (target.PreferLocalValue.HasValue)
    {
      RemotingUtils.WriteFlexInt(6, stream);

      RemotingUtils.WriteOptionalBoolean(target.PreferLocalValue, stream);
    }
    if (target.EditValue != null)
    {
      RemotingUtils.WriteFlexInt(7, stream);

      _cx.PutObject(target.EditValue, stream, false);
    }
    if (target.Value != null)
    {
      RemotingUtils.WriteFlexInt(8, stream);

      _cx.PutObject(target.Value, stream, false);
    }
    if (target.HasLocalLayer)
    {
      RemotingUtils.WriteFlexInt(9, stream);

      RemotingUtils.WriteBoolean(target.HasLocalLayer, stream);
    }
    if (target.HasMetadataLayer)
    {
      RemotingUtils.WriteFlexInt(10, stream);

      RemotingUtils.WriteBoolean(target.HasMetadataLayer, stream);
    }
    if (target.HasEditLayer)
    {
      RemotingUtils.WriteFlexInt(11, stream);

      RemotingUtils.WriteBoolean(target.HasEditLayer, stream);
    }
    // End marker needed by Populate's loop.
    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(Object obj)
  {

  }

  public void Unbind(Object obj)
  {

  }

  /// <summary>
  /// This type has no remote methods; every methodid is answered with NotSupported.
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
