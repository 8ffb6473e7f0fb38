using System.IO;
using Messaging;

namespace Eldelin.Msg.Common
{
public class Ping : IMutedMessage, IBinaryMessage, IReportsUnknownFields
{ 
  DynamicMessage _dynamicmessage;
  

  public string MessageTypeName { get { return GetType().FullName; } }
  public bool HasUnknownFields { get {
    if (_dynamicmessage != null) return true;
    return false;
    } }
  public virtual int TypeId { get { return 22; } }
  public virtual int SchemaId { get { return 1; } }
  public static Ping Empty { get { return Singleton.Instance; } }
  
  
  
  
  
public virtual void Serialize(Stream s)
{
}
public virtual void Deserialize(byte[] r, ref int pos)
{
}

public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }

public void SetField(string name, object value)
    {
        switch (name[0])
        {
        }
        if (_dynamicmessage == null) _dynamicmessage = new DynamicMessage();
        _dynamicmessage.SetField(name, value);
    }
    
public object Clone()
    {
        var m = new Ping();
        if (_dynamicmessage != null) m._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return m;
    }

public void Serialize(IMessageWriter writer)
{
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
}

internal class Singleton
{
    private Singleton() { }
    public static Ping Instance = new Ping();
}

}
}
