using System;
using System.IO;
using Messaging;

namespace Eldelin.Msg.Common
{
public class StringPair : IBinaryMessage, IReportsUnknownFields
{ 
  DynamicMessage _dynamicmessage;
  
  
  private string _First;
  
  public string First {
      get { return _First; }
      set { _First = value; }
  }
  
  
  private string _Second;
  
  public string Second {
      get { return _Second; }
      set { _Second = value; }
  }
  
  
  
  
  

  public string MessageTypeName { get { return GetType().FullName; } }
  public bool HasUnknownFields { get {
    if (_dynamicmessage != null) return true;
    return false;
    } }
  public virtual int TypeId { get { return 27; } }
  public virtual int SchemaId { get { return 1; } }
  public static StringPair Empty { get { return Singleton.Instance; } }
  public StringPair(String x, String y)
    {
        First = x;
        Second = y;
    }
  public StringPair() { }
  
public virtual void Serialize(Stream s)
{
    BinaryMessageUtils.WriteString(First, s);
    BinaryMessageUtils.WriteString(Second, s);
}
public virtual void Deserialize(byte[] r, ref int pos)
{
    First = BinaryMessageUtils.ReadString(r, ref pos);
    Second = BinaryMessageUtils.ReadString(r, ref pos);
}

public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }

public void SetField(string name, object value)
    {
        switch (name[0])
        {
            case 'F':
                if (name == "First") { First = (string)value; return; }
                break;
            case 'S':
                if (name == "Second") { Second = (string)value; return; }
                break;
        }
        if (_dynamicmessage == null) _dynamicmessage = new DynamicMessage();
        _dynamicmessage.SetField(name, value);
    }
    
public object Clone()
    {
        var m = new StringPair();
        m.First = First;
        m.Second = Second;
        if (_dynamicmessage != null) m._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return m;
    }

public void Serialize(IMessageWriter writer)
{
    writer.WriteField("First", _First);
    writer.WriteField("Second", _Second);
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
    if (_First == null) throw new FormatException(String.Format("Non-nullable field {0}/First is missing", prefix));
    if (_Second == null) throw new FormatException(String.Format("Non-nullable field {0}/Second is missing", prefix));
}

public void Clear()
{
    _First = null;
    _Second = null;
}

internal class Singleton
{
    private Singleton() { }
    public static StringPair Instance = new StringPair();
}

}
}
