using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Messaging;

namespace Eldelin.Msg.Common
{
public class SooidList : ICustomLogMessage, IBinaryMessage, IReportsUnknownFields
{ 
  DynamicMessage _dynamicmessage;
  public string ToStringForLog()
    {
        return String.Format("Common.SooidList={{ <{0}> Sooids> }}", Items.Count);
    }
  private List<Sooid> _Items = new List<Sooid>();
  
  public IList<Sooid> Items {
      get { return _Items; }
      set { _Items = new List<Sooid>(value); }
  }
  
  

  public string MessageTypeName { get { return GetType().FullName; } }
  public bool HasUnknownFields { get {
    if (_dynamicmessage != null) return true;
    return false;
    } }
  public virtual int TypeId { get { return 30; } }
  public virtual int SchemaId { get { return 1; } }
  public static SooidList Empty { get { return Singleton.Instance; } }
  
  
  
  
  
public virtual void Serialize(Stream s)
{
    BinaryMessageUtils.WriteSooidArray( Items, s);
}
public virtual void Deserialize(byte[] r, ref int pos)
{
    Items = BinaryMessageUtils.ReadSooidArray(r, ref pos);
}

public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }

public void SetField(string name, object value)
    {
        switch (name[0])
        {
            case 'I':
                if (name == "Items") { _Items.Add((Sooid)value);  return; }
                break;
        }
        if (_dynamicmessage == null) _dynamicmessage = new DynamicMessage();
        _dynamicmessage.SetField(name, value);
    }
    
public object Clone()
    {
        var m = new SooidList();
        var item_ = _Items.GetEnumerator();
        while (item_.MoveNext())
            m.Items.Add(item_.Current);
        if (_dynamicmessage != null) m._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return m;
    }

public void Serialize(IMessageWriter writer)
{
    writer.BeginArray("Items");
    var _Items_ = _Items.GetEnumerator();
    while (_Items_.MoveNext())
        writer.WriteField("Items", _Items_.Current);
    writer.EndArray("Items");
    if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
}

public IMessage MakeObjectField(string name)
    {
        switch (name)
        {
        }
        if (_dynamicmessage == null) _dynamicmessage = new DynamicMessage();
        return _dynamicmessage.MakeObjectField(name);
    }

public void Validate(string prefix)
{
}

public void Clear()
{
    _Items.Clear();
}

internal class Singleton
{
    private Singleton() { }
    public static SooidList Instance = new SooidList();
}

}
}
