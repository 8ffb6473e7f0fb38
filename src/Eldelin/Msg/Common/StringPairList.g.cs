using System.Collections;
using System.Collections.Generic;
using System.IO;
using Messaging;

namespace Eldelin.Msg.Common
{
public class StringPairList : IBinaryMessage, IReportsUnknownFields
{ 
  DynamicMessage _dynamicmessage;
  public StringPairList(IDictionary<string,string> dict)
    {
        foreach (var x in dict)
            Items.Add(new StringPair(x.Key, x.Value));
    }
    public IDictionary<string,string> ToDictionary()
    {
        var dict = new Dictionary<string,string>();
        foreach (var x in Items)
        {
            dict[x.First] = x.Second;
        }
        return dict;
    }
  private List<StringPair> _Items = new List<StringPair>();
  
  public IList<StringPair> Items {
      get { return _Items; }
      set { _Items = new List<StringPair>(value); }
  }
  
  public StringPairList() { }

  public string MessageTypeName { get { return GetType().FullName; } }
  public bool HasUnknownFields { get {
    if (_dynamicmessage != null) return true;
    foreach (var x in _Items) { if (x.HasUnknownFields) return true; }
    return false;
    } }
  public virtual int TypeId { get { return 28; } }
  public virtual int SchemaId { get { return 1; } }
  public static StringPairList Empty { get { return Singleton.Instance; } }
  
  
  
  
  
public virtual void Serialize(Stream s)
{
    BinaryMessageUtils.WriteObjectArray(Items, s);
}
public virtual void Deserialize(byte[] r, ref int pos)
{
    Items = BinaryMessageUtils.ReadObjectArray<StringPair>(1, 27, "Eldelin.Msg.Common.StringPair", r, ref pos);
}

public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }

public void SetField(string name, object value)
    {
        switch (name[0])
        {
            case 'I':
                if (name == "Items") { _Items.Add((StringPair)value);  return; }
                break;
        }
        if (_dynamicmessage == null) _dynamicmessage = new DynamicMessage();
        _dynamicmessage.SetField(name, value);
    }
    
public object Clone()
    {
        var m = new StringPairList();
        var item_ = _Items.GetEnumerator();
        while (item_.MoveNext())
            m.Items.Add((StringPair)item_.Current.Clone());
        if (_dynamicmessage != null) m._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return m;
    }

public void Serialize(IMessageWriter writer)
{
    writer.BeginArray("Items");
    var _Items_ = _Items.GetEnumerator();
    while (_Items_.MoveNext())
        writer.WriteObject("Items", _Items_.Current);
    writer.EndArray("Items");
    if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
}

public IMessage MakeObjectField(string name)
    {
        switch (name)
        {
            case "Items": { var obj = new StringPair(); _Items.Add(obj); return obj; }
        }
        if (_dynamicmessage == null) _dynamicmessage = new DynamicMessage();
        return _dynamicmessage.MakeObjectField(name);
    }

public void Validate(string prefix)
{
    {
        int index = 0;
        var item_ = _Items.GetEnumerator();
        while (item_.MoveNext())
        { item_.Current.Validate(prefix + "[" + index + "]/Items"); ++index; }
    }
}

public void Clear()
{
    _Items.Clear();
}

internal class Singleton
{
    private Singleton() { }
    public static StringPairList Instance = new StringPairList();
}

}
}
